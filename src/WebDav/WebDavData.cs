/*
 * Holds process-wide WebDAV connection state in static members: the OAuth token, the server
 * address read from local settings, and a user-agent string built from the stored app version and
 * device id. Load restores a token saved earlier under "atoken", together with the user name, into
 * both this class and AppData. Init takes a new token, saves it and sets the same fields. Get
 * turns a parsed server listing into grouped collections for display.
 */
using System.Collections.ObjectModel;
using Windows.Storage;
using Newtonsoft.Json;
using Yandex.Disk.WP.Elements;
using Yandex.Disk.WP.Models;
using Yandex.Disk.WP.Models.Files;
using Yandex.Disk.WP.Utils;

namespace WebDav
{
    public class WebDavData
    {
        public static int BlockSize = 16384;
        public static bool Abort = true;
        
        public static string OAuth { get; set; }

        /// <summary>
        /// The "Server" setting, else the disk's own address.
        /// </summary>
        public static string Server
        {
            get { return ApplicationData.Current.LocalSettings.Values["Server"] as string ?? "https://webdav.yandex.ru"; }
        }
        public static string AuthServer
        {
            get { return "https://oauth.yandex.ru/token"; }
        }
        public static string ServerFolder
        {
            get { return (Server + "/disk"); }
        }

        public static bool CanWork
        {
            // Becomes true once Init or Load has set a non-empty token; Load checks it so a token
            // already in memory is not replaced from settings.
            get { return !string.IsNullOrEmpty(OAuth); }
        }

        public static string userAgent { get; protected set; }

        public static void Load()
        {
            // If AppVersion or DeviceId is not in settings, the null value is joined as empty
            // text.
            userAgent = "Yandex.Disk (\"os\":\"wp\",\"vsn\":\"" + ApplicationData.Current.LocalSettings.Values["AppVersion"] + "\",\"id\":\"" +
                        ApplicationData.Current.LocalSettings.Values["DeviceId"] + "\")";

            if (!CanWork)
                if (ApplicationData.Current.LocalSettings.Values.ContainsKey("atoken"))
                {
                    OAuth = (string)ApplicationData.Current.LocalSettings.Values["atoken"];
                    // The stored token is copied into both OAuth and AppData.access_token so the
                    // two stay in step.
                    AppData.access_token = (string)ApplicationData.Current.LocalSettings.Values["atoken"];
                    AppData.username = (string)ApplicationData.Current.LocalSettings.Values["username"];
                }
        }

        public static void Init(string oAuth)
        {
            userAgent = "Yandex.Disk (\"os\":\"wp\",\"vsn\":\"" + ApplicationData.Current.LocalSettings.Values["AppVersion"] + "\",\"id\":\"" +
                        ApplicationData.Current.LocalSettings.Values["DeviceId"] + "\")";
            OAuth = oAuth;
            // Saving under "atoken" lets a later Load restore the token; the user name is not
            // saved here.
            ApplicationData.Current.LocalSettings.Values["atoken"] = oAuth;
            AppData.access_token = oAuth;
        }

        public static ObservableCollection<GroupedOC> Get(Root r, NetFile parent, bool isPhotoList)
        {

            // A listing without Responses yields null, while one with exactly one response yields
            // an empty collection, so callers can tell a missing result from an empty one.
            if (r.Responses == null)
                return null;

            if (r.Responses.Count == 1)
                return new ObservableCollection<GroupedOC>();

            // Photo lists go to the image grouping; all others use the general grouping with its
            // flag false.
            if (isPhotoList)
                return CollectionHelpers.CreateGroupedOCImages(r, parent);
            else
                return CollectionHelpers.CreateGroupedOC(r, parent, false);
        }

    }
}
