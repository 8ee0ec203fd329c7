/*
 * Keeps a Windows push notification channel registered with the WebDAV server for the items stored
 * offline, and raises a callback when the server pushes a change. Update picks the action: with
 * offline items and a non-empty id list it subscribes, opening a channel first if none exists, or
 * updates the subscription; otherwise it unsubscribes. Subscribe and Unsubscribe build a token
 * from the fixed SID, a device GUID and the channel URI, and share _lastUpdatedDataHash to skip
 * re-sending an unchanged id list.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Windows.Networking.PushNotifications;
using Windows.Web.Http;
using WebDav;
using Yandex.Disk.WP.Models;
using Yandex.Disk.WP.Utils;

namespace Yandex.Disk.WP.AlriRia
{
    public class PushService
    {
        public delegate void NeedSyncOffline();

        /// <summary>
        /// MD5 of the last id list the server accepted; empty before any success and after
        /// Unsubscribe.
        /// </summary>
        private string _lastUpdatedDataHash = string.Empty;
        private readonly string SID = "ms-app://YOUR-PACKAGE-SID";
        private PushNotificationChannel pushChannel;
        public NeedSyncOffline NeedSyncOfflineEventHandler;

        /// <summary>
        /// While true, "diff" notifications are dropped, not queued.
        /// </summary>
        public bool IsLocked { get; set; }

        public PushService()
        {
            if (pushChannel != null) 
                return;
            IsLocked = false;

            Init();
        }

        public bool IsClosed
        {
            // With no channel or an empty channel Uri, Subscribe returns false and Unsubscribe
            // returns true without a request.
            get { return pushChannel == null || string.IsNullOrEmpty(pushChannel.Uri); }
        }

        private async Task Init()
        {
            // A channel is created only when offline items exist, so with an empty OfflineDB the
            // service stays closed until Update runs with items.
            if (pushChannel == null &&
                OfflineDB.Count > 0)
            {
                pushChannel = await PushNotificationChannelManager.CreatePushNotificationChannelForApplicationAsync();
                pushChannel.PushNotificationReceived += pushChannel_PushNotificationReceived;
            }
        }

        public async Task<bool> Update()
        {
            try
            {
                if (OfflineDB.Count > 0)
                {
                    var data = await OfflineDB.GetItemsMpfsIds();
                    if (!string.IsNullOrEmpty(data))
                    {
                        // A newly created channel is registered with push=subscribe, and an
                        // existing one with push=update.
                        if (pushChannel == null)
                        {
                            await Init();
                            return await Subscribe(true, data);
                        }
                        else
                            return await Subscribe(false, data);
                    }
                }

                // Reached both when there are no offline items and when their id string is empty.
                return await Unsubscribe();
            }
            catch (Exception)
            {
                return false;
            }
        }

        private async Task<bool> Subscribe(bool isNew, string data)
        {
            try
            {
                if (IsClosed)
                    return false;

                // The hash is stored once the server has taken the ids, so a failed post with the
                // same ids is sent again.
                var hash = data.GetMd5Hash();
                if (_lastUpdatedDataHash == hash)
                    return true;

                var client = BWebDav.CreateHttpClientE();
                // The token is JSON with p "w", c the SID, d the device GUID in "D" format and t
                // the channel URI, escaped into the query string.
                var headerText = "{\"p\":\"w\",\"c\":\"" + SID + "\",\"d\":\"" + SysHelpers.GetGuid().ToString("D") + "\",\"t\":\"" + pushChannel.Uri + "\"}";
                var part = isNew ? "/?push=subscribe&token=" : "/?push=update&token=";

                var requestUri = new Uri(WebDavData.Server + part + Uri.EscapeDataString(headerText) + "&allow=diff&deny=log");

                // The id list is sent as the request body.
                var httpContent = new HttpStringContent(data);
                using (var response = await client.PostAsync(requestUri, httpContent))
                {
                    if (response != null && response.IsSuccessStatusCode)
                        _lastUpdatedDataHash = hash;
                    return response != null && response.IsSuccessStatusCode;
                }
            }
            catch (WebException)
            {
                return false;
            }
        }

        public async Task<bool> Unsubscribe()
        {
            try
            {
                if (IsClosed) 
                    return true;

                var client = BWebDav.CreateHttpClientE();
                var headerText = "{\"p\":\"w\",\"c\":\"" + SID + "\",\"d\":\"" + SysHelpers.GetGuid().ToString("D") + "\",\"t\":\"" + pushChannel.Uri + "\"}";
                
                var requestUri = new Uri(WebDavData.Server + "/?push=unsubscribe&token=" + Uri.EscapeDataString(headerText));
                var data = string.Empty;

                // The hash is cleared and the channel closed before the post, so even a failed
                // request leaves the service closed, and the next Update opens a new channel and
                // sends the full list again.
                _lastUpdatedDataHash = string.Empty;
                pushChannel.Close();
                pushChannel = null;

                var httpContent = new HttpStringContent(data);
                using (var response = await client.PostAsync(requestUri, httpContent))
                    return response != null && response.IsSuccessStatusCode;
            }
            catch (Exception)
            {
                return false;
            }
        }

        void pushChannel_PushNotificationReceived(PushNotificationChannel sender, PushNotificationReceivedEventArgs args)
        {
            // Non-raw notifications are ignored.
            if (args.RawNotification != null)
            {
                string rawString = args.RawNotification.Content;
                try
                {
                    var parsedObject = JObject.Parse(rawString);
                    // Malformed JSON or a missing "t" field throws into the empty catch, so such
                    // payloads are dropped silently.
                    if (!IsLocked && NeedSyncOfflineEventHandler != null && parsedObject["t"].ToString() == "diff")
                    {
                        NeedSyncOfflineEventHandler();
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
