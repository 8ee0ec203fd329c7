/*
 * Apps that IApplicationManager can check for installation.
 */
namespace Yandex.App
{
    public enum YandexApps
    {
        Maps,
        Navigator,
        Taxi
    }
}
