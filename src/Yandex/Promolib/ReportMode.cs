namespace Yandex.Promolib
{
    /// <summary>
    /// Режим оповещения.
    /// </summary>
    public enum ReportMode
    {
        /// <summary>
        /// Полный режим.
        /// </summary>
        Full,
        /// <summary>
        /// Аварийный режим.
        /// </summary>
        Emergency
    }
}
