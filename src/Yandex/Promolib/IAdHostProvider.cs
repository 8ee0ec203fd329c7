namespace Yandex.Promolib
{
    /// <summary>
    /// Провайдер хоста для баннеров и репортов.
    /// </summary>
    public interface IAdHostProvider
    {
        /// <summary>
        /// Устанавливает хост для баннеров.
        /// </summary>
        void SetBannerHost(string host);

        /// <summary>
        /// Получает хост для баннеров.
        /// </summary>
        string GetBannerHost();

        /// <summary>
        /// Устанавливает хост для репортов.
        /// </summary>
        void SetReportHost(string host);

        /// <summary>
        /// Получает хост для репортов.
        /// </summary>
        string GetReportHost();
    }
}
