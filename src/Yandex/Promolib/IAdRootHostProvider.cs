namespace Yandex.Promolib
{
    /// <summary>
    /// Провайдер корневого хоста.
    /// </summary>
    public interface IAdRootHostProvider
    {
        /// <summary>
        /// Получает корневой хост.
        /// </summary>
        string GetAdsHost();
    }
}
