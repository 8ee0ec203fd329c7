/*
 * Serves ad banners through static entry points that forward to one shared instance resolved from
 * the IoC container. SetConfiguration stores the UUID and releases pending banner requests, so
 * GetBannerAsync waits until configuration has been set at least once. Banner lookup walks through
 * active campaigns and dismisses each one that yields no banner. Reporting passes user actions to
 * the campaign manager for the banner's campaign.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Yandex.Promolib.Exceptions;
using Yandex.Promolib.Models;

namespace Yandex.Promolib {
    [UsedImplicitly]
    public class AdPromoter {
        /// <summary>
        /// Created during static initialization, so all static methods share one campaign manager,
        /// ad client and UUID repository.
        /// </summary>
        private static readonly AdPromoter SingleInstance = Ioc.IocSingleton<PromolibInitializer>.Resolve<AdPromoter>();

        private readonly ICampaignsManager _campaignsManager;
        private readonly IAdClient _adClient;

        private readonly IUuidRepository _uuidRepository;

        /// <summary>
        /// One-shot gate that banner requests await until the first configuration arrives.
        /// </summary>
        private readonly TaskCompletionSource<Configuration> _configurationTask = new TaskCompletionSource<Configuration>();

        public AdPromoter([NotNull] ICampaignsManager campaignsManager, [NotNull] IAdClient adClient, [NotNull] IUuidRepository uuidRepository) {
            if (campaignsManager == null) throw new ArgumentNullException("campaignsManager");
            if (adClient == null) throw new ArgumentNullException("adClient");
            if (uuidRepository == null) throw new ArgumentNullException("uuidRepository");
            _campaignsManager = campaignsManager;
            _adClient = adClient;
            _uuidRepository = uuidRepository;
        }

        public static void SetConfiguration(Configuration configuration) {
            SingleInstance.SetConfigurationInternal(configuration);
        }

        private void SetConfigurationInternal(Configuration configuration) {
            _uuidRepository.SetUuid(configuration.UUID);
            // TrySetResult keeps the first configuration, so a repeated call updates the UUID
            // without failing or replacing the result.
            _configurationTask.TrySetResult(configuration);
        }

        public static Task<Banner> GetBannerAsync(CancellationToken token) {
            return SingleInstance.GetBannerInternalAsync(token);
        }

        private async Task<Banner> GetBannerInternalAsync(CancellationToken token) {
            // The token is not observed while waiting here, only in the calls below.
            await _configurationTask.Task;
            // Repeats until the manager reports no active campaign or a banner is obtained; a
            // campaign that yields nothing is dismissed before the next pass.
            while (true) {
                var campaign = await _campaignsManager.GetActiveCampaignAsync(token);
                if (campaign == null) {
                    return null;
                }
                try {
                    var banner = await _adClient.GetBannerAsync(campaign, token);
                    if (banner == null) {
                        _campaignsManager.DismissCampaign(campaign);
                        continue;
                    }
                    return banner;
                } catch (AdsCampaignCompletedException) {
                    _campaignsManager.DismissCampaign(campaign);
                    //ничего не нужно делать, так как у нас цикл
                }
            }
        }

        public static Task ReportBannerActionAsync(Banner banner, UserAction action, TimeSpan actionTime, ReportMode mode, CancellationToken token) {
            return SingleInstance.ReportBannerActionInternalAsync(banner, action, actionTime, mode, token);
        }

        private async Task ReportBannerActionInternalAsync(Banner banner, UserAction action, TimeSpan actionTime, ReportMode mode, CancellationToken token) {
            await _campaignsManager.ReportCampaignActionAsync(banner.Campaign, action, actionTime, mode, token);
        }
    }
}
