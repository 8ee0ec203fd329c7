namespace Yandex.Promolib
{
    /// <summary>
    /// Тип баннера.
    /// </summary>
    public enum BannerType
    {
        /// <summary>
        /// Неизвестный тип баннера.
        /// </summary>
        Unknown,
        /// <summary>
        /// Баннер с текстом.
        /// </summary>
        Text,
        /// <summary>
        /// Баннер с картинкой.
        /// </summary>
        Image
    }
}
