namespace Yandex.Disk.WP.Utils
{
    #region Using Directives

    using System;
    using System.IO;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Runtime.Serialization.Json;
    using System.Text;

    using Models;
    using Portable.Utils;

    using Windows.Networking.Connectivity;
    #endregion

    public static class NetHelpers
    {
        public static HttpWebRequest CreateHttpWebRequest(Uri url, string OAuth, string userAgent)
        {
            var myHttpWebRequest = (HttpWebRequest)WebRequest.Create(url);
            // The token goes in the Authorization header with the "OAuth" scheme before it.
            myHttpWebRequest.Headers["Authorization"] = "OAuth " + OAuth;
            myHttpWebRequest.Accept = "*/*";
            myHttpWebRequest.Headers["User-Agent"] = userAgent;
            return myHttpWebRequest;
        }

        public static T Deserialise<T>(string json)
        {
            // This instance is replaced by the deserialized object, but it still requires T to
            // have a public parameterless constructor.
            T deserializedUser = Activator.CreateInstance<T>();
            // The JSON is encoded as UTF-16 (Encoding.Unicode), and DataContractJsonSerializer
            // detects this encoding from the bytes.
            using (MemoryStream ms = new MemoryStream(Encoding.Unicode.GetBytes(json)))
            {
                var ser = new DataContractJsonSerializer(typeof(T));
                deserializedUser = (T)ser.ReadObject(ms);
                return deserializedUser;
            }
        }
        
        public static bool IsConnected()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        public static bool IsConnected(bool anyNetwork)
        {
            if (anyNetwork)
                return IsConnected();
            else
            {
                ConnectionProfile connectionProfile = NetworkInformation.GetInternetConnectionProfile();
                return (connectionProfile != null && connectionProfile.IsWlanConnectionProfile);
            }
        }

        public static bool CheckUploadSize(long sz)
        {
            // Fails only when the quota is known and the file is larger than the free space; a
            // size equal to Available is still allowed.
            if (NetStorage.Available != -1 && NetStorage.Available < sz)
                return false;
            return true;
        }
        
    }
    
}
