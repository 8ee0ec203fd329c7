/*
 * Keeps app-wide settings and state in static members that any code can read or change. Only the
 * wizard flag is saved in the app's local settings store. The token, user name, transfer folder,
 * thumbnail limits and activity flags exist only in memory.
 */
using Windows.Storage;
using Yandex.Disk.WP.Models;
using Yandex.Disk.WP.Models.Files;

namespace Yandex.Disk.WP.Elements
{
    public static class AppData
    {
        public static bool ShowWizzard
        {
            // A missing key counts as true, so the wizard shows until false is stored. The cast
            // expects the saved value to be a bool.
            get { return !ApplicationData.Current.LocalSettings.Values.ContainsKey("ShowWizzard") || (bool)ApplicationData.Current.LocalSettings.Values["ShowWizzard"]; }
            set { ApplicationData.Current.LocalSettings.Values["ShowWizzard"] = value; }
        }

        public const string FOLDERS_CACHE_KEY = "FoldersCache15";

        public const string LIST_CACHE_KEY = "ListCache15";

        public static string access_token = "";
        public static string username = string.Empty;

        public static string TransferDir = @"Shared\Transfers\"; 
        public static double thumbWidth = 480;
        /// <summary>
        /// 1024 * 1024 * 3 = 3,145,728 bytes.
        /// </summary>
        public static long imageForThumbSize = 1024 * 1024 * 3;

        public static bool IsDeactivated = false;

        public static bool IsUploading = false;//флаг того что происходит загрузка
        
        public static bool IsFilePickerWorking = false;
    }
}
