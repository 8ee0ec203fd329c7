using System;
using Yandex.Promolib.Models;

namespace Yandex.Promolib
{
    /// <summary>
    /// Билдер запросов
    /// </summary>
    public interface IAdUriBuilder
    {
        /// <summary>
        /// Создаёт URI запроса на получение кампаний
        /// </summary>
        string GetAdsUri();

        /// <summary>
        /// Создаёт URI запроса на получение баннера
        /// </summary>
        /// <param name="campaign">Рекламная кампания</param>
        string GetBannerUri(AdCampaign campaign);

        /// <summary>
        /// Создаёт URI запроса на оповещение сервера о взаимодействии пользователя с рекламной кампанией
        /// </summary>
        /// <param name="campaign">Рекламная кампания</param>
        /// <param name="action">Действие, которое совершил пользователь. default - просмотр.</param>
        /// <param name="actionTime">Время, в течение которого пользователь взаимодействовал с баннером</param>
        /// <param name="exposureNumber">Номер просмотра</param>
        string GetReportUri(AdCampaign campaign, UserAction action, TimeSpan actionTime, uint exposureNumber);
    }
}
