/*
 * Builds HTTP clients that carry an OAuth authorization header, an accept-anything header and a
 * caller-given user agent, deserialises JSON into data-contract objects, and answers connectivity
 * and upload-size questions. The two client factories set the same headers, one on a reusable
 * WebClient and one on a single HttpWebRequest. Upload checks compare against
 * NetStorage.Available, where -1 lets any size pass.
 */
using System;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.Serialization.Json;
using System.Text;
using Windows.Networking.Connectivity;

namespace Yandex.Disk.WP.Utils
{
    public static class NetHelpers
    {
        public static WebClient CreateWebClient(string OAuth, string userAgent)
        {
            var wc = new WebClient();
            wc.Headers["Authorization"] = "OAuth " + OAuth;
            wc.Headers["Accept"] = "*/*";
            wc.Headers["user-agent"] = userAgent;
            return wc;
        }
        public static HttpWebRequest CreateHttpWebRequest(Uri url, string OAuth, string userAgent)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Headers["Authorization"] = "OAuth " + OAuth;
            request.Accept = "*/*";
            request.Headers["User-Agent"] = userAgent;
            return request;
        }

        public static T Deserialise<T>(string json)
        {
            var deserialisedObject = Activator.CreateInstance<T>();
            // The JSON text is handed to the serializer as UTF-16 bytes from Encoding.Unicode.
            using (var ms = new MemoryStream(Encoding.Unicode.GetBytes(json)))
            {
                var serialiser = new DataContractJsonSerializer(typeof(T));
                deserialisedObject = (T)serialiser.ReadObject(ms);
            }

            return deserialisedObject;
        }
        public static bool IsConnected()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }
        public static bool IsConnected(bool anyNetwork)
        {
            // With anyNetwork false, only a current internet profile that is a WLAN profile
            // counts, and a null profile gives false.
            return anyNetwork ? IsConnected() : NetworkInformation.GetInternetConnectionProfile()?.IsWlanConnectionProfile == true;
        }
        public static bool CheckUploadSize(long sz)
        {
            return NetStorage.Available == -1 || NetStorage.Available >=  sz;
        }
    }
}
