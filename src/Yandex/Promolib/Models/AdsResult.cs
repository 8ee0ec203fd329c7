namespace Yandex.Promolib.Models
{
    /// <summary>
    /// Результат получения данных о кампаниях.
    /// </summary>
    public class AdsResult
    {
        /// <summary>
        /// Кампании.
        /// </summary>
        public AdCampaign[] Campaigns { get; set; }

        /// <summary>
        /// Хост, где распологаются баннеры.
        /// </summary>
        public string BannerHost { get; set; }

        /// <summary>
        /// Хост для отправки репортов.
        /// </summary>
        public string ReportHost { get; set; }
    }
}
