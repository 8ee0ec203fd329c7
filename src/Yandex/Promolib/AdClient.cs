/*
 * Fetches the ad list and single banners, and sends campaign reports, all as HTTP GET requests.
 * The injected URI builder supplies each URL and the HTTP client provider supplies the client. Ad
 * list and banner responses are read as streams, deserialized into DTOs and converted into model
 * objects; a null DTO yields null instead of an exception. GetAdsAsync also stores the banner and
 * report hosts from the converted result in the host provider, so a successful ad list fetch is
 * what updates them. A non-success status raises AdsConnectivityException, except a 404 on a
 * banner request, which raises AdsCampaignCompletedException.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Yandex.Net.Portable.Http;
using Yandex.Promolib.Converters;
using Yandex.Promolib.Exceptions;
using Yandex.Promolib.Models;
using Yandex.Serialization.Interfaces;
using DTO = Yandex.Promolib.DTO;

namespace Yandex.Promolib
{
    /// <summary>
    /// Реализация клиента к сервису рекламы.
    /// </summary>
    [UsedImplicitly]
    public class AdClient : IAdClient
    {
        private readonly IAdUriBuilder _adUriBuilder;
        private readonly IDeserializer<DTO.ads> _adsDeserializer;
        private readonly IAdsConverter _adsConverter;
        private readonly IDeserializer<DTO.banner> _bannerDeserializer;
        /// <summary>
        /// Unlike the other collaborators, the banner converter is built here rather than injected,
        /// so it cannot be swapped through the constructor.
        /// </summary>
        private readonly BannerConverter _bannerConverter = new BannerConverter();
        private readonly IAdHostProvider _adHostProvider;
        private readonly IHttpClientProvider _httpClientProvider;

        public AdClient([NotNull] IAdUriBuilder adUriBuilder,
                      [NotNull] IDeserializer<DTO.ads> adsDeserializer,
                      [NotNull] IAdsConverter adsConverter,
                      [NotNull] IDeserializer<DTO.banner> bannerDeserializer,
                      [NotNull] IAdHostProvider adHostProvider,
                      [NotNull] IHttpClientProvider httpClientProvider)
        {
            // The dependencies are checked in parameter order, so when several are null the
            // exception names the first of them.
            if (adUriBuilder == null)
            {
                throw new ArgumentNullException(nameof(adUriBuilder));
            }

            if (adsDeserializer == null)
            {
                throw new ArgumentNullException(nameof(adsDeserializer));
            }

            if (adsConverter == null)
            {
                throw new ArgumentNullException(nameof(adsConverter));
            }

            if (bannerDeserializer == null)
            {
                throw new ArgumentNullException(nameof(bannerDeserializer));
            }

            if (adHostProvider == null)
            {
                throw new ArgumentNullException(nameof(adHostProvider));
            }

            if (httpClientProvider == null)
            {
                throw new ArgumentNullException(nameof(httpClientProvider));
            }

            _adUriBuilder = adUriBuilder;
            _adsDeserializer = adsDeserializer;
            _adsConverter = adsConverter;
            _bannerDeserializer = bannerDeserializer;
            _adHostProvider = adHostProvider;
            _httpClientProvider = httpClientProvider;
        }

        public async Task<AdsResult> GetAdsAsync(CancellationToken token)
        {
            string url = _adUriBuilder.GetAdsUri();
            // The response is disposed when this block exits, whether the method returns a result
            // or throws.
            using (HttpResponseMessage response = await _httpClientProvider.GetHttpClient().GetAsync(url, token))
            {
                if (response.IsSuccessStatusCode)
                {
                    using (Stream stream = await response.Content.ReadAsStreamAsync())
                    {
                        DTO.ads ads = _adsDeserializer.Deserialize(stream, false);
                        if (ads == null)
                        {
                            // A null DTO returns before the host provider is touched, so the hosts
                            // stored by an earlier call stay in place.
                            return null;
                        }
                        AdsResult result = _adsConverter.Convert(ads);
                        // The hosts are overwritten on every successful conversion, so the host
                        // provider reflects the latest ad list received.
                        _adHostProvider.SetBannerHost(result.BannerHost);
                        _adHostProvider.SetReportHost(result.ReportHost);
                        return result;
                    }
                }
                throw new AdsConnectivityException();
            }
        }

        public async Task<Banner> GetBannerAsync(AdCampaign campaign, CancellationToken token)
        {
            string url = _adUriBuilder.GetBannerUri(campaign);
            using (HttpResponseMessage response = await _httpClientProvider.GetHttpClient().GetAsync(url, token))
            {
                if (response.IsSuccessStatusCode)
                {
                    using (Stream stream = await response.Content.ReadAsStreamAsync())
                    {
                        DTO.banner banner = _bannerDeserializer.Deserialize(stream, false);
                        // A null DTO gives a null banner; otherwise the requested campaign is
                        // handed to the converter along with the DTO.
                        return banner == null ? null : _bannerConverter.Convert(banner, campaign);
                    }
                }
                // A 404 is read as the campaign having ended, which lets callers tell a finished
                // campaign apart from a network or server failure.
                if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    throw new AdsCampaignCompletedException();
                }
                throw new AdsConnectivityException();
            }
        }

        public async Task ReportCampaignAsync(AdCampaign campaign, UserAction action, TimeSpan actionTime, uint exposureNumber, CancellationToken token)
        {
            // Everything reported travels in the URL of a GET request: the campaign, the action,
            // its time and the exposure count.
            string url = _adUriBuilder.GetReportUri(campaign, action, actionTime, exposureNumber);
            using (HttpResponseMessage response = await _httpClientProvider.GetHttpClient().GetAsync(url, token))
            {
                // Only the status code matters here; the response body is never read.
                if (!response.IsSuccessStatusCode)
                {
                    throw new AdsConnectivityException();
                }
            }
        }
    }
}
