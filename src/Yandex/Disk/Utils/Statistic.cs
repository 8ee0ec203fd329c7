/*
 * Sends start-up and named events to two analytics services, Yandex Metrica and Flurry. Init
 * starts both and tags them with App.ver, and SendEvent reports the same event name to each.
 */
using FlurryWP8SDK;
using Yandex.Metrica;

namespace Yandex.Disk.Utils
{
public static class Statistic
{
    public static void Init()
    {
        YandexMetrica.Start(0U);
        Api.StartSession("YOUR_FLURRY_API_KEY");
        YandexMetrica.CustomAppVersion = new System.Version(App.ver);
        Api.SetVersion(App.ver) ;
    }

    public static void SendEvent(string msg)
    {
        YandexMetrica.ReportEvent(msg);
        Api.LogEvent(msg);
    }
}
}
