/*
 * Contract for reporting support and whether a given YandexApps app is installed.
 */
namespace Yandex.App.Interfaces
{
    public interface IApplicationManager
    {
        bool IsSupported { get; }
        bool IsApplicationInstalled(YandexApps app);
    }
}
