using Yandex.App.Startup;

namespace Yandex.Promolib
{
    /// <summary>
    /// Репозиторий UUID's
    /// </summary>
    public interface IUuidRepository : IUuidProvider
    {
        /// <summary>
        /// Задаёт UUID
        /// </summary>
        /// <param name="uuid">Uuid приложения</param>
        void SetUuid(string uuid);
    }
}
