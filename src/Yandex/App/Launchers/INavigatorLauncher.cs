/*
 * Contract for asking a navigator to build a route to a latitude and longitude.
 */
namespace Yandex.App.Launchers
{
    public interface INavigatorLauncher
    {
        void BuildRouteTo(double latitude, double longitude);
    }
}
