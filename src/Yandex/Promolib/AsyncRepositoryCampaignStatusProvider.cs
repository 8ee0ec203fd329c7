/*
 * Keeps one status per campaign inside the Campaigns model held by an async repository. Reads and
 * writes both fetch the model first. A read falls back to a fresh status with zero exposures and
 * no action when the campaign has none. A write rebuilds the list without that campaign's old
 * entries, appends the new status, then saves.
 */
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Yandex.Promolib.Models;
using Yandex.Serialization.Interfaces;

namespace Yandex.Promolib
{
    [UsedImplicitly]
    public class AsyncRepositoryCampaignStatusProvider : ICampaignStatusProvider
    {
        private readonly IAsyncRepositoryBase<Campaigns> _campaignsRepository;

        public AsyncRepositoryCampaignStatusProvider([NotNull] IAsyncRepositoryBase<Campaigns> campaignsRepository)
        {
            if (campaignsRepository == null) throw new ArgumentNullException("campaignsRepository");
            _campaignsRepository = campaignsRepository;
        }

        #region ICampaignStatusProvider

        public async Task<CampaignStatus> GetCampaignStatusAsync(AdCampaign campaign)
        {
            var campaigns = await _campaignsRepository.GetModel();
            // An unknown campaign id yields a status that is not added to the model, so it is
            // persisted only once passed to SetCampaignStatusAsync.
            return campaigns.Statuses.FirstOrDefault(item => item.CampaignId == campaign.Id) ?? new CampaignStatus {CampaignId = campaign.Id, ExposuresCount = 0, LastAction = UserAction.None};
        }

        public async Task SetCampaignStatusAsync(CampaignStatus status)
        {
            var campaigns = await _campaignsRepository.GetModel();
            // Filtering by CampaignId drops every earlier entry for that campaign, duplicates
            // included, and the new status goes last.
            var statuses = new List<CampaignStatus>(campaigns.Statuses.Where(item => item.CampaignId != status.CampaignId)) {status};
            campaigns.Statuses = statuses;
            // SaveModelAsync takes no model argument; the Statuses replaced just above are the
            // only change made before it.
            await _campaignsRepository.SaveModelAsync();
        }

        #endregion ICampaignStatusProvider
    }
}
