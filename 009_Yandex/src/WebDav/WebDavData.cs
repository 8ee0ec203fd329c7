using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;
using Windows.Storage;
using WebDav;
using Yandex.Disk.WP.Elements;
using Yandex.Disk.WP.Models;
using Yandex.Disk.WP.Models.Files;
using Yandex.Disk.WP.Models.XML;
using Yandex.Disk.WP.Utils;

namespace WebDav
{
	public class WebDavData
	{
        public static int BlockSize = 16384;
		public static string OAuth { get; set; }
        public static string Server { get { return "https://webdav.yandex.ru";}}
        public static string AuthServer { get { return "https://oauth.yandex.ru/token";}}
        public static string ServerFolder { get { return Server + "/disk";}}
        /// <summary>
        /// Requests can be made only once a non-empty token is held.
        /// </summary>
        public static bool CanWork { get { return !String.IsNullOrEmpty(OAuth); } }		
        public static bool Abort = true;
        public static string userAgent { get; protected set; }

        public static void Load()
        {
            // Built again on every call so it picks up the current stored version and device id.
            userAgent = "Yandex.Disk (\"os\":\"wp\",\"vsn\":\"" + ApplicationData.Current.LocalSettings.Values["AppVersion"] + "\",\"id\":\"" + ApplicationData.Current.LocalSettings.Values["DeviceId"] + "\")";
            // A token already set in memory is kept; the saved one is read only when none is
            // present.
            if (!CanWork && ApplicationData.Current.LocalSettings.Values.ContainsKey("atoken"))
            {
                OAuth = (string)ApplicationData.Current.LocalSettings.Values["atoken"];
                AppData.access_token = (string)ApplicationData.Current.LocalSettings.Values["atoken"];
                AppData.username = (string)(ApplicationData.Current.LocalSettings.Values["username"]);
            }
        }
		
        public static void Init(string oAuth)
        {
            userAgent = "Yandex.Disk (\"os\":\"wp\",\"vsn\":\"" + ApplicationData.Current.LocalSettings.Values["AppVersion"] + "\",\"id\":\"" + ApplicationData.Current.LocalSettings.Values["DeviceId"] + "\")";
			OAuth = oAuth;
            // Stored so that Load can restore the login on the next start.
            ApplicationData.Current.LocalSettings.Values["atoken"] = oAuth;
            AppData.access_token = oAuth;
        }

        public static ObservableCollection<GroupedOC> Get(Root r, NetFile parent, bool isPhotoList)
        {
            var rs = r.Responses;
            // A missing response list yields null, which callers can tell apart from an empty
            // folder.
            if (rs == default(List<Response>))
            {
                return null;
            }
            // A listing with one response holds only the requested folder itself, so there are no
            // children to show and an empty collection is returned.
            if (r.Responses.Count == 1)
            {
                return new ObservableCollection<GroupedOC>();
            }

            if (isPhotoList)
            {
                return CollectionHelpers.CreateGroupedOCImages(r, parent);
            } 
            
            return CollectionHelpers.CreateGroupedOC(r, parent, false);
        }
	}
}
