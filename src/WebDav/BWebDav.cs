/*
 * Helpers for a WebDAV client that build requests against the WebDavData server URLs with OAuth
 * and user-agent headers, and reduce each response to a simple result. The results are a byte
 * count from a hashed HEAD, an upload status from an empty PUT, an existence flag, a preview
 * stream, quota values from PROPFIND and a user-info request. Paths are escaped with
 * Uri.EscapeDataString, then "%2F" is turned back into "/", so each segment is escaped but the
 * separators stay. Most failures come back as 0, false, null, a BadRequest status or a failed
 * NetResult rather than as an exception.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Windows.Web.Http;
using Windows.Web.Http.Filters;
using Windows.Web.Http.Headers;
using Yandex.Disk.WP.Models.Files;
using Yandex.Disk.WP.Portable.Elements;
using Yandex.Disk.WP.Portable.Types;
using Yandex.Disk.WP.Portable.Utils;
using Yandex.Disk.WP.Utils;
using Yandex.Disk.WP.AlriRia;

namespace WebDav {
    public class BWebDav {
        /// <summary>
        /// Sends a HEAD request with the target MD5 and Size headers, where full picks ServerFolder
        /// over Server. It returns Content-Length only on 200 and only when that value does not
        /// exceed size. With size 1000, a length of 400 returns 400, but a length of 1500 returns
        /// 0.
        /// </summary>
        public static async Task<long> HeadFile(string name, string dirTo, string MD5Hash, long size, bool sethash = true, bool full = true) {
            string server = full ? WebDavData.ServerFolder : WebDavData.Server;
            var uri = new Uri(server + Uri.EscapeDataString(PathHelpers.SimpleCombine(dirTo, name, "/")).Replace("%2F", "/"));
            HttpWebRequest request = CreateHttpWebRequestE(uri);
            request.Method = "HEAD";
            if (sethash) {
                request.Headers["X-Yandex-Target-MD5"] = MD5Hash;
            }
            request.Headers["Size"] = size.ToString();
            Task<WebResponse> responseTask = request.GetResponseAsync();
            // Awaiting WhenAny on this one task waits for it to finish without rethrowing its
            // fault, so a failed request is read from responseTask.Exception instead of being
            // caught.
            await Task.WhenAny(responseTask);
            if (responseTask.Exception == null) {
                var webResponse = responseTask.Result as HttpWebResponse;
                if (webResponse.StatusCode != System.Net.HttpStatusCode.OK) {
                    return 0;
                }
                long length = long.Parse(webResponse.Headers["Content-Length"]);
                return length > size ? 0 : length;
            }
            // нет такого файла
            WebException exception = responseTask.Exception.GetBaseException() as WebException;
            // Any faulted request, such as a missing file, is reported as 0 bytes.
            return 0;
        }

        /// <summary>
        /// Sends a PUT with an empty body whose Content-Range spans the whole file, so a fileLen of
        /// 1000 gives the range 0-999/1000. The hash headers go with it, and the status code plus
        /// any Location header become the upload status.
        /// </summary>
        public static async Task<UpladingFileStatus> GetUploadingFileStatus(string uri, ulong fileLen, string md5, string sha256) {
            try {
                var filter = new HttpBaseProtocolFilter();
                // With redirects turned off, a redirect response keeps its Location header, and
                // that header is passed back in the status.
                filter.AllowAutoRedirect = false;
                using (var client = CreateHttpClientE(filter)) {
                    var multipartContent = new HttpMultipartContent {
                        Headers = {
                            ContentLength = 0,
                            ContentRange = new HttpContentRangeHeaderValue(0, fileLen - 1, fileLen)
                        }
                    };
                    client.DefaultRequestHeaders["X-Yandex-Target-MD5"] = md5;
                    // The Sha256 header is sent only when a non-empty hash is given.
                    if (sha256 != string.Empty) {
                        client.DefaultRequestHeaders["Sha256"] = sha256;
                    }
                    client.DefaultRequestHeaders["Client-Capabilities"] = "put_always_redirect, base_location=/";
                    client.DefaultRequestHeaders["Expect"] = "100-continue";
                    using (var response = await client.PutAsync(new Uri(uri), multipartContent)) {
                        return response.Headers.Location == null
                            ? new UpladingFileStatus(response.StatusCode)
                            : new UpladingFileStatus(response.Headers.Location, response.StatusCode);
                    }
                }
            }
            catch (WebException e) {
                // A WebException that carries an HTTP response keeps that status; with no
                // response, the status becomes BadRequest.
                var webResponse = e.Response as HttpWebResponse;
                return webResponse != null 
                    ? new UpladingFileStatus((Windows.Web.Http.HttpStatusCode)webResponse.StatusCode) 
                    : new UpladingFileStatus(Windows.Web.Http.HttpStatusCode.BadRequest);
            }
            catch (Exception) {
                // Any other failure is also reported as BadRequest.
                return new UpladingFileStatus(Windows.Web.Http.HttpStatusCode.BadRequest);
            }
        }

        /// <summary>
        /// dir and name are joined with no separator, so dir must supply the trailing "/". The
        /// result is true only for a 200 response, and any failure gives false.
        /// </summary>
        public static async Task<bool> Exists(string name, string dir) {
            var uri = new Uri(WebDavData.ServerFolder + Uri.EscapeDataString(dir + name).Replace("%2F", "/"));
            HttpWebRequest request = CreateHttpWebRequestE(uri);
            request.Method = "HEAD";
            Task<WebResponse> responseTask = request.GetResponseAsync();
            await Task.WhenAny(responseTask);
            if (responseTask.Exception == null) {
                var webResponse = responseTask.Result as HttpWebResponse;
                return webResponse.StatusCode == System.Net.HttpStatusCode.OK;
            }
            return false;
        }

        public static async Task<Stream> GetPreviewStream(NetFile file, string size = "480") {
                // The preview query asks the server for an image scaled to size, which defaults to
                // "480".
                var uri = new Uri(WebDavData.ServerFolder + Uri.EscapeDataString(file.FullPath).Replace("%2F", "/") + "?preview&size=" + size, UriKind.Absolute);
                var request = CreateHttpWebRequestE(uri);
                // If-Modified-Since is set to the current UTC time on each request.
                request.Headers[HttpRequestHeader.IfModifiedSince] = DateTime.UtcNow.ToString();
            try {
                // The response is closed with its stream, by the caller.
                var response = await request.GetResponseAsync();
                return response?.GetResponseStream();
            }
            catch (WebException exc) {
                // A failed request yields null instead of a stream.
                return null;
            }
        }

        /// <summary>
        /// This fire-and-forget overload fetches quota only, without the default folders.
        /// </summary>
        public static async void GetSpace(Callback callback = null) {
            await GetSpace(false, callback);
        }

        /// <summary>
        /// Sends a Depth 0 PROPFIND to the folder root, using the spacefull body when default
        /// folders are wanted. It reads the first response's properties into the NetStorage quota
        /// fields, then calls back with true. Any network or XML error calls back with false
        /// instead.
        /// </summary>
        public static async Task GetSpace(bool GetDefFolders, Callback callback) {
            try {
                var web = CreateWebClientE();
                web.Headers["Depth"] = "0";
                string s = DavData.space;
                if (GetDefFolders) s = DavData.spacefull;
                var result = await web.UploadStringTaskAsync(WebDavData.ServerFolder + "/", "PROPFIND", s);
                string resultString = result;
                Stream stream = new MemoryStream(Encoding.UTF8.GetBytes(resultString));
                var xmlSer = new XmlSerializer(typeof(Root));
                var xmlResult = (Root)xmlSer.Deserialize(stream);
                var prop = xmlResult.Responses[0].propstat.prop;
                NetStorage.Available = prop.quotaAvailable;
                NetStorage.Limit = prop.quotaLimit;
                NetStorage.Used = prop.quotaUsed;
                if (GetDefFolders && prop.defaultFolders != null) {
                    // The photo folder name is the last segment of the unescaped photostream path.
                    AutoUploadClient.PhotoDirName = PathHelpers.GetName(
                        Uri.UnescapeDataString(prop.defaultFolders.photostream), "/");
                }
                callback?.Invoke(new NetResult(string.Empty, true));
            }
            catch (Exception exception) {
                callback?.Invoke(new NetResult(string.Empty, false));
            }
        }

        /// <summary>
        /// Sends device details to the userinfo endpoint. The response is ignored and every
        /// exception is swallowed.
        /// </summary>
        public static async void UserInfo() {
            try {
                var uri = new Uri(WebDavData.Server + "/?userinfo");
                var request = CreateHttpWebRequestE(uri);
                request.Headers["X-Install-DeviceId"] = SysHelpers.GetDeviceId();
                request.Headers["X-Install-Manufacturer"] = SysHelpers.Manufacturer;
                request.Headers["X-Install-Product"] = "Yandex.Disk";
                request.Headers["X-Install-OS"] = Environment.OSVersion.ToString();
                request.Headers[HttpRequestHeader.IfModifiedSince] = DateTime.UtcNow.ToString();
                await request.GetResponseAsync();
            }
            catch (Exception exception) {
            }
        }
        #region Http
        /// <summary>
        /// Request and WebClient creation both delegate to NetHelpers with the stored OAuth token
        /// and user agent.
        /// </summary>
        public static HttpWebRequest CreateHttpWebRequestE(Uri url) {
            return NetHelpers.CreateHttpWebRequest(url, WebDavData.OAuth, WebDavData.userAgent);
        }

        public static WebClient CreateWebClientE() {
            return NetHelpers.CreateWebClient(WebDavData.OAuth, WebDavData.userAgent);
        }

        /// <summary>
        /// Builds a client that sends the token under the "OAuth" authorization scheme with the
        /// app's user agent.
        /// </summary>
        public static HttpClient CreateHttpClientE () {
            var client = new HttpClient();
            client.DefaultRequestHeaders.Add("User-Agent", WebDavData.userAgent);
            client.DefaultRequestHeaders.Authorization = new HttpCredentialsHeaderValue("OAuth", WebDavData.OAuth);
            return client;
        }

        /// <summary>
        /// Same as above, but on a caller-supplied filter, for example one that does not follow
        /// redirects.
        /// </summary>
        public static HttpClient CreateHttpClientE (HttpBaseProtocolFilter filter) {
            var client = new HttpClient(filter);
            client.DefaultRequestHeaders.Add("User-Agent", WebDavData.userAgent);
            client.DefaultRequestHeaders.Authorization = new HttpCredentialsHeaderValue("OAuth", WebDavData.OAuth);
            return client;
        }
        #endregion Http

        /// <summary>
        /// Uses the same escaping as the requests above, so "/a b/c.txt" becomes the base URL
        /// followed by "/a%20b/c.txt".
        /// </summary>
        public static Uri GetUri(string path, bool full = true) {
            string server = full ? WebDavData.ServerFolder : WebDavData.Server;
            return new Uri(server + Uri.EscapeDataString(path).Replace("%2F", "/"));
        }
    }
}
