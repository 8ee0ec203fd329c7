using System;
using System.Threading;
using System.Threading.Tasks;
using Yandex.Promolib.Models;

namespace Yandex.Promolib
{
    /// <summary>
    /// Менеджер кампаний.
    /// </summary>
    public interface ICampaignsManager
    {
        /// <summary>
        /// Получает активую кампанию.
        /// </summary>
        Task<AdCampaign> GetActiveCampaignAsync(CancellationToken token);

        /// <summary>
        /// Оповещает об действии пользователя с показанном баннером.
        /// </summary>
        /// <param name="campaign">Кампания, в которой было действие.</param>
        /// <param name="action">Совершённое пользователем действие.</param>
        /// <param name="actionTime">Время, в течение которого пользователь взаимодействовал с баннером.</param>
        /// <param name="mode">Режим оповещения.</param>
        /// <param name="token">Токен отмены.</param>
        Task ReportCampaignActionAsync(AdCampaign campaign, UserAction action, TimeSpan actionTime, ReportMode mode,
            CancellationToken token);

        /// <summary>
        /// Исключает кампанию из рассмотрения.
        /// </summary>
        /// <param name="campaign">Запрещаемая кампания.</param>
        void DismissCampaign(AdCampaign campaign);
    }
}
