using System;
using System.IO;
using System.Net;
using System.Xml.Serialization;
using System.Threading.Tasks;
using Windows.Data.Xml.Dom;
using Windows.Web.Http.Filters;
using Windows.Web.Http.Headers;
using Yandex.Disk.WP;
using Windows.Web.Http;
using Windows.Storage.Streams;
using Yandex.Disk.WP.Models;
using Yandex.Disk.WP.Models.Files;
using Yandex.Disk.WP.Utils;
using Yandex.Disk.WP.Portable.Utils;
using Yandex.Disk.WP.Portable.WebDav;
using Yandex.Disk.WP.AlriRia;
using HttpStatusCode = System.Net.HttpStatusCode;


namespace WebDav
{
    public class BWebDav
    {
        public static async Task<long> HeadFile(string name, string dirTo, string MD5Hash, long size, bool sethash = true, bool full = true)
        {
            string uri = full ? WebDavData.ServerFolder : WebDavData.Server;
            // The escape-then-restore of %2F keeps path separators literal while escaping every
            // other character in each segment, so "a b/c" becomes "a%20b/c".
            var path = new Uri(uri + Uri.EscapeDataString(PathHelpers.SimpleCombine(dirTo, name)).Replace("%2F", "/")); 

            HttpWebRequest request = CreateHttpWebRequestE(path);
            request.Method = "HEAD";
            // The MD5 and Size headers let the server compare its stored copy with the local file
            // instead of only checking existence.
            if (sethash) request.Headers["X-Yandex-Target-MD5"] = MD5Hash;
            request.Headers["Size"] = size.ToString(); 
            Task<WebResponse> taskI = request.GetResponseAsync();
            // WhenAny never throws, so a failed request shows up only in taskI.Exception and lands
            // on the final return 0 instead of an exception.
            await Task.WhenAny(taskI);
            if (taskI.Exception == null)
            {
                HttpWebResponse response = taskI.Result as HttpWebResponse;
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string ContLeng = response.Headers["Content-Length"];
                    //if ContLeng < ServerPart then need upload
                    var i = long.Parse(ContLeng);
                    // The server's Content-Length is its partial length; if it exceeds the local
                    // size the stored data cannot be a prefix, so 0 means start from scratch. With
                    // size 1000 and server 400, 400 is returned; with server 1200, 0.
                    var need = i > size ? 0 : i;
                    return need;
                }
            }
            // Any failure or non-OK status is reported as 0, the same as "nothing stored yet".
            return 0;
        }


        public static async Task<UpladingFileStatus> GetUploadingFileStatus(string uri, ulong fileLen, string md5, string sha256)
        {
            try
            {
                var filter = new HttpBaseProtocolFilter();
                // Redirects are turned off so the Location header of the reply reaches the caller
                // as the upload target instead of being followed.
                filter.AllowAutoRedirect = false;
                var httpClient = CreateHttpClientE(filter);

                var fileContent = new HttpMultipartContent();
                fileContent.Headers.ContentLength = 0;
                // The empty body carries a Content-Range covering the whole file, bytes 0 to
                // fileLen-1 of fileLen, so the server can report status for the full upload. A
                // fileLen of 0 makes fileLen - 1 wrap around as an unsigned value.
                fileContent.Headers.ContentRange = new HttpContentRangeHeaderValue(0, fileLen - 1, fileLen);

                httpClient.DefaultRequestHeaders["X-Yandex-Target-MD5"] = md5;
                if (sha256 != string.Empty)
                    httpClient.DefaultRequestHeaders["Sha256"] = sha256;

                // Asks the server to always answer with a redirect Location for the upload.
                httpClient.DefaultRequestHeaders["Client-Capabilities"] = "put_always_redirect, base_location=/";
                httpClient.DefaultRequestHeaders["Expect"] = "100-continue";
                using (HttpResponseMessage response = await httpClient.PutAsync(new Uri(uri), fileContent))
                {
                    if (response.Headers.Location != null)
                    {
                        return new UpladingFileStatus(response.Headers.Location, response.StatusCode);
                    }
                    return new UpladingFileStatus(response.StatusCode);
                }
            }
            catch (WebException ex)
            {
                var response = ex.Response;
                var webResponse = response as HttpWebResponse;
                if (webResponse != null)
                {
                    // The System.Net status is cast by its numeric value into the Windows.Web.Http
                    // enum.
                    return new UpladingFileStatus((Windows.Web.Http.HttpStatusCode)webResponse.StatusCode);
                }
                return new UpladingFileStatus(Windows.Web.Http.HttpStatusCode.BadRequest);
            }
            catch (Exception /*ex*/)
            {
                return new UpladingFileStatus(Windows.Web.Http.HttpStatusCode.BadRequest);
            }

        }

        public static async Task<bool> Exists(string name, string dir)
        {
            // Unlike HeadFile, dir and name are joined by plain concatenation, so dir must already
            // end with a separator.
            Uri target = new Uri(WebDavData.ServerFolder + Uri.EscapeDataString(dir + name).Replace("%2F", "/"));

            HttpWebRequest request = CreateHttpWebRequestE(target);
            request.Method = "HEAD";

            Task<WebResponse> taskI = request.GetResponseAsync();
            await Task.WhenAny(taskI);
            if (taskI.Exception == null)
            {
                HttpWebResponse response = taskI.Result as HttpWebResponse;
                return response.StatusCode == HttpStatusCode.OK;
              
            }
            return false;
        }
        
        public static async Task<Stream> GetPreviewStream(NetFile file, string size = "480")
        {

            Uri targetUri = new Uri(
                WebDavData.ServerFolder + Uri.EscapeDataString(file.FullPath).Replace("%2F", "/")+"?preview&size="+size,
                UriKind.Absolute);
            HttpWebRequest request = CreateHttpWebRequestE(targetUri);
            // Sending the current time as If-Modified-Since is meant to stop a cached preview from
            // being returned.
            request.Headers[HttpRequestHeader.IfModifiedSince] = DateTime.UtcNow.ToString();
            try
            {
                // The response is disposed when the using block ends, so the returned stream
                // belongs to a response that is already disposed.
                using (var response = await request.GetResponseAsync() )
                {
                    if (response != null)
                    {
                        var responseStream = response.GetResponseStream();

                        return responseStream;
                    }
                }
            }
            catch (WebException)
            {
                
            }
            // Null means the preview could not be fetched, either from a WebException or from a
            // null response.
            return null;
        }

        public static HttpWebRequest CreateHttpWebRequestE(Uri url)
        {
            return NetHelpers.CreateHttpWebRequest(url, WebDavData.OAuth,WebDavData.userAgent);
        }

        public static HttpClient CreateHttpClientE()
        {
            var httpClient = new HttpClient();
            httpClient.DefaultRequestHeaders.Add("User-Agent", WebDavData.userAgent);
            httpClient.DefaultRequestHeaders.Authorization = new HttpCredentialsHeaderValue("OAuth", WebDavData.OAuth);
            return httpClient;
        }
        public static HttpClient CreateHttpClientE(HttpBaseProtocolFilter filter)
        {
            var httpClient = new HttpClient(filter);
            httpClient.DefaultRequestHeaders.Add("User-Agent", WebDavData.userAgent);
            httpClient.DefaultRequestHeaders.Authorization = new HttpCredentialsHeaderValue("OAuth", WebDavData.OAuth);
            return httpClient;
        }

        public static Uri GetUri(string path, bool full = true)
        {
            string uri = full ? WebDavData.ServerFolder : WebDavData.Server;
            return new Uri(uri + Uri.EscapeDataString(path).Replace("%2F", "/"));
        }
    }
}
