/*
 * Asks the WebDAV server for a folder's index. One method fetches only the index's Etag header;
 * the others download the index body and pair it with its Etag in an IndexResult. Both build the
 * same escaped folder URL from WebDav.WebDavData.ServerFolder with a query appended and use a
 * client from WebDav.BWebDav.CreateHttpClientE. Both return null instead of throwing when the
 * request fails or the status is not a success.
 */
using Windows.Web.Http;
using Windows.Web.Http.Headers;
using Yandex.Disk.WP.Models;
using Yandex.Disk.WP.Models.Files;
using Yandex.Disk.WP.Utils;
using System;
using System.Net;
using System.Threading.Tasks;
using Windows.Web.Http.Filters;
using Yandex.Disk.WP;
using Windows.Storage.Streams;



namespace Yandex.Disk.WP.AlriRia
{
    public class IndexParser
    {
        public async Task<string> GetIndexETag(string path="")
        {
            using (var httpClient = WebDav.BWebDav.CreateHttpClientE())
            {
                httpClient.DefaultRequestHeaders.IfModifiedSince = DateTime.Now;
                // Escaping the path and then restoring its slashes keeps the path segments while
                // encoding other characters: "Docs/a b" becomes "Docs%2Fa%20b", then "Docs/a%20b".
                var target = new Uri(WebDav.WebDavData.ServerFolder + Uri.EscapeDataString(path).Replace("%2F", "/") + "?index", UriKind.Absolute);
                try
                {
                    using (var response = await httpClient.GetAsync(target))
                    {
                        if (response != null && response.IsSuccessStatusCode)
                        {
                            return response.Headers["Etag"];
                        }
                    }
                }
                catch (Exception)
                {
                    // Any exception, such as a network failure, yields null, the same as a failed
                    // status.
                    return null;
                }
            }
            // Reached when the response is null or its status is not a success.
            return null;
        }

        public Task<IndexResult> GetIndex(NetFile folder)
        {
            // A FolderIndex above 1 is passed as the oldEtag text, so it is sent in If-Match; 0 or
            // 1 requests the index with no If-Match.
            if (folder.FolderIndex > 1)
                return GetIndex(folder.FullPath, folder.FolderIndex.ToString());
            return GetIndex(folder.FullPath);
        }

        /// <summary>
        /// returns the folder index with its etag, or null when the request fails
        /// </summary>
        /// <param name="path">remote folder path</param>
        /// <param name="oldEtag">index hash</param>
        public async Task<IndexResult> GetIndex(string path, string oldEtag = "")
        {
                using (var httpClient = WebDav.BWebDav.CreateHttpClientE())
                {
                    httpClient.DefaultRequestHeaders.IfModifiedSince = DateTime.Now;
                    
                    // A null or empty oldEtag leaves If-Match unset.
                    if (!string.IsNullOrEmpty(oldEtag))
                    {
                        httpClient.DefaultRequestHeaders["If-Match"] = oldEtag;
                    }
                    Uri target = new Uri(
                        WebDav.WebDavData.ServerFolder + Uri.EscapeDataString(path).Replace("%2F", "/") + "?index&v=1&ext=media",
                        UriKind.Absolute);
                    try
                    {
                        using (var response = await httpClient.GetAsync(target))
                        {
                            if (response != null && response.IsSuccessStatusCode)
                            {
                                // The whole body is read into a buffer before the response is
                                // disposed, so the IndexResult does not depend on the open
                                // response.
                                IBuffer buffer = await response.Content.ReadAsBufferAsync();
                                var indexEtag = response.Headers["Etag"];
                                return new IndexResult(buffer, indexEtag);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                }
        
            // Reached when the response is null or its status is not a success; exceptions already
            // return null above.
            return null;
        }
    }
}
