using System.Linq;
using Yandex.Promolib.DTO;
using Yandex.Promolib.Models;



namespace Yandex.Promolib
{
    public class AdsConverter : IAdsConverter
    {
        public AdsResult Convert(ads ads)
        {
            // A missing campaign list gives an empty array, and null entries are skipped. The ids,
            // limits and priorities are copied unchanged.
            var adCampaigns = ads.campaigns == null ? new AdCampaign[0] : ads.campaigns.Where(campaign => campaign != null).Select(campaign => new AdCampaign
            {
                Id = campaign.id,
                MaxExposures = campaign.max_exposures,
                Priority = campaign.priority
            }).ToArray();
            // Only the first host of each type counts. If a type, or the whole host list, is absent,
            // its host is null in the result.
            var bannerHost = ads.hosts == null ? null : ads.hosts.FirstOrDefault(host => host.type == "banner");
            var banner = bannerHost == null ? null : bannerHost.uri;
            var reportHost = ads.hosts == null ? null : ads.hosts.FirstOrDefault(host => host.type == "report");
            var report = reportHost == null ? null : reportHost.uri;
            return new AdsResult()
            {
                Campaigns = adCampaigns,
                BannerHost = banner,
                ReportHost = report
            };
        }
    }
}
