/*
 * Keeps a session log string in memory and under a local-settings key; Log and Show do nothing,
 * and Clear empties the string and removes the stored setting.
 */
using Windows.Storage;

namespace Yandex.Disk.WP.Utils
{
    public static class SessionLogger
    {
        static string _log = string.Empty;
        static string KEY = "SessionLog";
        public static void Log(string s)
        {
        }

        public static void Show()
        {
        }
        public static void Clear()
        {
            _log = string.Empty;
            ApplicationData.Current.LocalSettings.Values.Remove(KEY);
        }
    }
}
