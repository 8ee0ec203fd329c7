/*
 * Runs the ad promoter against a local AdServer holding four campaigns. It checks which banner is
 * served, which parameters the campaign request carries, and how reported actions change later
 * choices. Every step shares the server's request and report logs and the promoter's stored state,
 * so the order is fixed. The steps are: point the settings at the server, configure, fetch, report
 * a view, fetch, report a click, fetch, take the server down, close in emergency mode, and fetch
 * again.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Servers;
using Windows.Storage;
using Xunit;
using Yandex.App;
using Yandex.App.Startup;
using Yandex.Promolib;
using Yandex.Promolib.Exceptions;

namespace YandexDisk.Tests
{
    public class AdsTests
    {
        [Fact]
        public async Task BannersOfActiveCampaignsAndReports()
        {
            using (var server = new AdServer())
            {
                // Priorities decide the order, and a finished campaign is skipped. The assertions
                // below expect high to be served while it is shown, then low, then none once low
                // is closed.
                server.Campaigns.Add(new AdServer.Campaign { Id = "done", Priority = 9, Finished = true });
                server.Campaigns.Add(new AdServer.Campaign { Id = "low", Priority = 1, Title = "Low" });
                server.Campaigns.Add(new AdServer.Campaign { Id = "high", Priority = 5, Title = "High", MaxExposures = 3 });
                server.Campaigns.Add(new AdServer.Campaign { Id = "none", Title = "None" });
                server.Start();
                // The promoter reads its host from the "AdsHost" local setting, so this must be
                // set before SetConfiguration and the first fetch.
                ApplicationData.Current.LocalSettings.Values["AdsHost"] = server.BaseUrl + "/campaigns";
                // The neutral "ru" culture set here reaches the request as "ru-RU", as the locale
                // assertion below expects.
                CultureInfo.CurrentUICulture = new CultureInfo("ru");

                AdPromoter.SetConfiguration(new Yandex.Promolib.Configuration("uuid-1"));
                // The finished campaign answers 404 and is dismissed; the next by priority is served.
                var banner = await AdPromoter.GetBannerAsync(CancellationToken.None);
                Assert.Equal("high", banner.Campaign.Id);
                Assert.Equal("High", banner.Title);
                Assert.Equal(TimeSpan.FromHours(1), banner.Timeout);

                // These are the query parameters of the first campaign request the server
                // recorded.
                var sent = server.CampaignRequests[0];
                var version = Assembly.GetEntryAssembly().GetVersion();
                // Two forms of the entry assembly's version are sent: app_version uses its startup
                // string and app_version_name its ToString.
                Assert.Equal(version.ToStartupString(), sent["app_version"]);
                Assert.Equal(version.ToString(), sent["app_version_name"]);
                Assert.Equal("ru-RU", sent["locale"]);
                Assert.Equal("uuid-1", sent["uuid"]);
                Assert.Equal("2", sent["protocol_version"]);

                // A view is counted and the campaign is served again; a click stops it.
                await AdPromoter.ReportBannerActionAsync(banner, UserAction.None, TimeSpan.FromSeconds(2.4), ReportMode.Full, CancellationToken.None);
                // After a view with no reaction, high is fetched a second time, so the click
                // report below carries exposure_num "2".
                Assert.Equal("high", (await AdPromoter.GetBannerAsync(CancellationToken.None)).Campaign.Id);
                await AdPromoter.ReportBannerActionAsync(banner, UserAction.Click, TimeSpan.FromSeconds(5), ReportMode.Full, CancellationToken.None);
                // The two recorded reports are the view and the click. reaction_time is sent in
                // whole seconds, so a 5 second delay becomes "5".
                Assert.Equal(2, server.Reports.Count);
                Assert.Equal("click", server.Reports[1]["reaction"]);
                Assert.Equal("2", server.Reports[1]["exposure_num"]);
                Assert.Equal("5", server.Reports[1]["reaction_time"]);
                Assert.Equal("uuid-1", server.Reports[1]["uuid"]);

                // The click stops high, so the next campaign by priority, low, is served.
                var next = await AdPromoter.GetBannerAsync(CancellationToken.None);
                Assert.Equal("low", next.Campaign.Id);

                server.Down = true;
                // With the server down, the fetch throws AdsConnectivityException instead of
                // returning a banner.
                await Assert.ThrowsAsync<AdsConnectivityException>(() => AdPromoter.GetBannerAsync(CancellationToken.None));

                // Emergency mode only saves the close, with no request.
                await AdPromoter.ReportBannerActionAsync(next, UserAction.Close, TimeSpan.Zero, ReportMode.Emergency, CancellationToken.None);
                // The close of low saved in emergency mode takes effect once the server is back,
                // so none is served. The report count stays at 2, showing that the close sent no
                // request.
                server.Down = false;
                Assert.Equal("none", (await AdPromoter.GetBannerAsync(CancellationToken.None)).Campaign.Id);
                Assert.Equal(2, server.Reports.Count);
            }
        }
    }
}
