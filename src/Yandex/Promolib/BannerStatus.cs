using System;

namespace Yandex.Promolib
{
    /// <summary>
    /// Баннер в статусе. По значению в UserAction определяется текущий статус.
    /// </summary>
    internal class BannerStatus
    {
        /// <summary>
        /// The status this banner is in follows from the value of UserAction; LoadTime records when
        /// it was loaded.
        /// </summary>
        public Models.Banner Banner { get; set; }
        public DateTime LoadTime { get; set; }
        public UserAction UserAction { get; set; }
    }
}
