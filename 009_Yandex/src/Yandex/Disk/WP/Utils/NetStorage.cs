namespace Yandex.Disk.WP.Utils
{
    #region Using Directives

    using System;

    using Windows.Networking.Connectivity;
    using global::Windows.Storage;
    #endregion

    public static class NetStorage
    {
        /// <summary>
        /// -1 means the quota is not known yet; CheckUploadSize then lets any size through.
        /// </summary>
        public static long Available = -1;
        public static long Used = 0;
        public static long Limit = 0;
        /// <summary>
        /// The values are kept in local settings so the last known quota is still there after a
        /// restart.
        /// </summary>
        public static void Save()
        {
            ApplicationData.Current.LocalSettings.Values["available"] = Available;
            ApplicationData.Current.LocalSettings.Values["used"] = Used;
            ApplicationData.Current.LocalSettings.Values["limit"] = Limit;
        }
        public static void Load()
        {
            // Only "available" is checked; the three keys are always written together by Save, so
            // the other two are assumed to exist.
            if (ApplicationData.Current.LocalSettings.Values.ContainsKey("available"))
            {
                Available = (Int64)ApplicationData.Current.LocalSettings.Values["available"];
                Used = (Int64)ApplicationData.Current.LocalSettings.Values["used"];
                Limit = (Int64)ApplicationData.Current.LocalSettings.Values["limit"];
            }
        }
    }
}
