using System;

namespace Yandex.Promolib.Models
{
    /// <summary>
    /// Описывает баннерную рекламу.
    /// </summary>
    public class Banner
    {
        /// <summary>
        /// Тип баннера (картинка или html страница).
        /// </summary>
        public BannerType Type { get; set; }

        /// <summary>
        /// Время, по истечении которого баннер становится невалиден.
        /// </summary>
        public TimeSpan Timeout { get; set; }

        /// <summary>
        /// Заголовок баннера.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Текст баннера.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Ссылка на иконку.
        /// </summary>
        public string IconUrl { get; set; }

        /// <summary>
        /// Ссылка, ведущая на баннер.
        /// </summary>
        public Uri Uri { get; set; }

        /// <summary>
        /// Ссылка на баннер, если он является картинкой. Иначе null.
        /// </summary>
        public string ImageUrl { get; set; }

        /// <summary>
        /// Создавшая баннер кампания.
        /// </summary>
        public AdCampaign Campaign { get; set; }
    }
}
