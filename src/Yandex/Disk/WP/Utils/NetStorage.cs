/*
 * Keeps the available, used and limit counts in static fields shared across the app. Save writes
 * them to local settings under the keys available, used and limit, and Load reads them back.
 */
using Windows.Storage;

namespace Yandex.Disk.WP.Utils
{
    public static class NetStorage
    {
        /// <summary>
        /// Available stays -1 until Load finds saved values or other code assigns it.
        /// </summary>
        public static long Available = -1, Used = 0, Limit = 0;

        public static void Save()
        {
            ApplicationData.Current.LocalSettings.Values["available"] = Available;
            ApplicationData.Current.LocalSettings.Values["used"] = Used;
            ApplicationData.Current.LocalSettings.Values["limit"] = Limit;
        }

        public static void Load()
        {
            // Only the available key is checked, so all three must have been saved together; a
            // missing used or limit entry would make the cast to long fail.
            if (ApplicationData.Current.LocalSettings.Values.ContainsKey("available"))
            {
                Available = (long)ApplicationData.Current.LocalSettings.Values["available"];
                Used = (long)ApplicationData.Current.LocalSettings.Values["used"];
                Limit = (long)ApplicationData.Current.LocalSettings.Values["limit"];
            }
        }
    }
}
