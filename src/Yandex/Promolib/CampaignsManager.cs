using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Yandex.Promolib.Models;

namespace Yandex.Promolib
{
    /// <summary>
    /// Менеджер кампаний.
    /// </summary>
    [UsedImplicitly]
    public class CampaignsManager : ICampaignsManager
    {
        private readonly IAdClient _adClient;
        private readonly ICampaignStatusProvider _campaignStatusProvider;

        /// <summary>
        /// Null until the first successful GetAdsAsync; after that the list is reused, so campaigns
        /// are fetched from the server at most once per manager unless the first result is null.
        /// </summary>
        private IEnumerable<AdCampaign> _adCampaigns;

        /// <summary>
        /// .ctor
        /// </summary>
        public CampaignsManager([NotNull] IAdClient adClient, [NotNull] ICampaignStatusProvider campaignStatusProvider)
        {
            if (adClient == null)
            {
                throw new ArgumentNullException(nameof(adClient));
            }

            if (campaignStatusProvider == null)
            {
                throw new ArgumentNullException(nameof(campaignStatusProvider));
            }

            _adClient = adClient;
            _campaignStatusProvider = campaignStatusProvider;
        }

        /// <summary>
        /// Получает активую кампанию.
        /// </summary>
        public async Task<AdCampaign> GetActiveCampaignAsync(CancellationToken token)
        {
            // Если список кампаний ещё не получен — получим его
            if (_adCampaigns == null)
            {
                var adsResult = await _adClient.GetAdsAsync(token);
                if (adsResult == null)
                {
                    // A null result leaves _adCampaigns null, so the next call asks the server
                    // again.
                    return null;
                }

                _adCampaigns = adsResult.Campaigns;
            }

            return await GetCampaignAsync(_adCampaigns);
        }

        /// <summary>
        /// Получает кампанию с самым высоким приоритетом и которая должна быть показана на основе её истории показов.
        /// </summary>
        /// <param name="campaigns">Список кампаний.</param>
        private async Task<AdCampaign> GetCampaignAsync(IEnumerable<AdCampaign> campaigns)
        {
            if (campaigns == null)
            {
                return null;
            }

            // The campaign with the highest Priority value is tried first; campaigns with a null
            // Priority come after all others.
            var enumerator = campaigns.OrderByDescending(item => item.Priority).GetEnumerator();
            using (enumerator)
            {
                while (enumerator.MoveNext())
                {
                    var campaign = enumerator.Current;
                    var campaignStatus =
                        await _campaignStatusProvider.GetCampaignStatusAsync(campaign);
                    var exposuresCount = campaignStatus.ExposuresCount;

                    // A campaign is skipped once it reaches MaxExposures or its last action was a
                    // click or close. Example: MaxExposures 2 and ExposuresCount 2 skips it; with
                    // a null MaxExposures the comparison is false, so only click or close can skip
                    // it.
                    if (exposuresCount >= campaign.MaxExposures
                        || campaignStatus.LastAction == UserAction.Click
                        || campaignStatus.LastAction == UserAction.Close)
                    {
                        continue;
                    }

                    return campaign;
                }
            }

            // Reached when every campaign was skipped or the list is empty.
            return null;
        }

        /// <summary>
        /// Оповещает об действии пользователя с показанном баннером.
        /// </summary>
        /// <param name="campaign">Кампания, в которой было действие.</param>
        /// <param name="action">Совершённое пользователем действие.</param>
        /// <param name="actionTime">Время, в течение которого пользователь взаимодействовал с баннером.</param>
        /// <param name="mode">Режим оповещения.</param>
        /// <param name="token">Токен отмены.</param>
        public async Task ReportCampaignActionAsync(AdCampaign campaign, UserAction action, TimeSpan actionTime,
            ReportMode mode, CancellationToken token)
        {
            var campaignStatus =
                await _campaignStatusProvider.GetCampaignStatusAsync(campaign);
            // The count is raised before it is read, so the first report sends exposure number 1.
            campaignStatus.ExposuresCount++;
            campaignStatus.LastAction = action;
            var exposureNumber = campaignStatus.ExposuresCount;

            switch (mode)
            {
                case ReportMode.Full:
                    // Полный режим. Используется при оповещении о действиях пользователя с баннером
                    await TaskEx.WhenAll(
                        _campaignStatusProvider.SetCampaignStatusAsync(campaignStatus),
                        _adClient.ReportCampaignAsync(campaign, action, actionTime, exposureNumber, token));
                    break;
                case ReportMode.Emergency:
                    // Аварийный режим. Отлов ошибок или записывание неотправленных репортов
                    await _campaignStatusProvider.SetCampaignStatusAsync(campaignStatus);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(mode));
            }
        }

        /// <summary>
        /// Исключает кампанию из рассмотрения.
        /// </summary>
        /// <param name="campaign">Запрещаемая кампания.</param>
        public void DismissCampaign(AdCampaign campaign)
        {
            // Copies the list instead of changing it in place, so an enumeration still running in
            // GetCampaignAsync is not disturbed. Calling this before campaigns are loaded passes
            // null to the List constructor.
            var campaignsList = new List<AdCampaign>(_adCampaigns);
            campaignsList.Remove(campaign);
            _adCampaigns = campaignsList;
        }
    }
}
