using System;
using System.Threading;
using System.Threading.Tasks;
using Yandex.Promolib.Models;

namespace Yandex.Promolib
{
    /// <summary>
    /// Клиент для работы с рекламой
    /// </summary>
    public interface IAdClient
    {
        /// <summary>
        /// Получает описания рекламных кампаний
        /// </summary>
        /// <param name="token">Токен для отмены действия</param>
        /// <returns>Рекламные кампании, которые нужно показывать</returns>
        Task<AdsResult> GetAdsAsync(CancellationToken token);

        /// <summary>
        /// Получает баннер
        /// </summary>
        /// <param name="campaign">Рекламная кампания</param>
        /// <param name="token">Токен для отмены действия</param>
        Task<Banner> GetBannerAsync(AdCampaign campaign, CancellationToken token);

        /// <summary>
        /// Оповещает сервер о взаимодействии пользователя с рекламной кампанией
        /// </summary>
        /// <param name="campaign">Рекламная кампания</param>
        /// <param name="action">Действие, которое совершил пользователь. default - просмотр.</param>
        /// <param name="actionTime">Время, в течение которого пользователь взаимодействовал с баннером</param>
        /// <param name="exposuresCount">Номер просмотра</param>
        /// <param name="token">Токен для отмены действия</param>
        /// <exception cref="System.OperationCanceledException">При отмене действия через token</exception>
        /// <exception cref="Exception">При любых неполадках</exception>
        /// <exception cref="AdClient.OfflineException">При невозможности выполнить запрос в данный момент. Говорит о том, что данный запрос нужно сохранить для повторного выполнения</exception>
        Task ReportCampaignAsync(AdCampaign campaign, UserAction action, TimeSpan actionTime, uint exposuresCount, CancellationToken token);
    }
}
