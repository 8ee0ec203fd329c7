using System.Threading.Tasks;
using Yandex.Promolib.Models;

namespace Yandex.Promolib
{
    /// <summary>
    /// Сохранитель и получатель статуса кампании.
    /// </summary>
    public interface ICampaignStatusProvider
    {
        /// <summary>
        /// Получает статус кампании.
        /// </summary>
        /// <param name="campaign">Кампания, для которой нужно получить статус.</param>
        Task<CampaignStatus> GetCampaignStatusAsync(AdCampaign campaign);

        /// <summary>
        /// Сохраняет статус кампании.
        /// </summary>
        /// <param name="status">Статус кампании.</param>
        Task SetCampaignStatusAsync(CampaignStatus status);
    }
}
