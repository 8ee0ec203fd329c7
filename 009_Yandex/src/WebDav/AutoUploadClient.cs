using System;
using System.Threading.Tasks;
using Yandex.Disk.WP.AlriRia;
using System.IO;
using Windows.Storage;
using Windows.Web.Http;
using Windows.Storage.Streams;
using System.Net;
using Yandex.Disk.WP.Portable.Types;
using Yandex.Disk.WP;
using Yandex.Disk.WP.Utils;
using Windows.Storage.FileProperties;
using HttpStatusCode = System.Net.HttpStatusCode;

namespace WebDav
{
    public static class AutoUploadClient
    {
        const string path = "/photostream/";
        public static string PhotoDirName = "Фотокамера";

        public delegate void Callback(NetResult nr);



        public async static Task<bool> AutoUpload(StorageFile pic, Callback stopCallback)
        {
            try
            {
                var props = await pic.GetBasicPropertiesAsync();
                ulong fileLen = props.Size;
                string md5 = await StreamHelpers.GetMD5(pic);
                string sha256 = await StreamHelpers.GetSHA256(pic);
                string path2 = await GetAutouploadName(pic);
                string uri = WebDavData.Server + Path.Combine(path, path2);

                UpladingFileStatus ps = await BWebDav.GetUploadingFileStatus(uri, fileLen, md5, sha256);
                Uri urip = ps.Location;
                switch (ps.Status)
                {
                    // Created and Conflict both count as done, so the photo is not sent again.
                    case HttpStatusCode.Created:
                        return true;
                    case HttpStatusCode.Accepted:
                    case HttpStatusCode.Redirect:
                        return await AutoUploadClient.Upload(pic, urip, fileLen, md5, sha256);
                    case HttpStatusCode.Conflict:
                        return true;
                    // 507 means storage is full; the callback lets the caller stop further
                    // uploads.
                    case (HttpStatusCode)507:
                        if (stopCallback != null)
                            stopCallback(new NetResult("507", false));
                        return false;
                    default:
                        return false;
                }
            }
            catch (FileNotFoundException)
            {
                //файл удалён до конца отправки
                return true;
            }
            catch (WebException wex)
            {
                return false;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        public async static Task<bool> Upload(StorageFile file, Uri uri, ulong fileLen, string md5, string sha256)
        {
            long pos = 0;
            try
            {
                // Asks the server how many bytes of this file it already has, so the upload
                // resumes from that offset.
                pos = await BWebDav.HeadFile(file.Name, path, md5, (long)fileLen, true, true);

                var httpClient = BWebDav.CreateHttpClientE();

                if (sha256 != String.Empty)
                    httpClient.DefaultRequestHeaders["Sha256"] = sha256;
                httpClient.DefaultRequestHeaders["X-Yandex-Target-MD5"] = md5;
                httpClient.DefaultRequestHeaders["Expect"] = "100-continue";


                using (var rrstream = await file.OpenReadAsync())
                {
                    // The body starts at the offset the server already holds, so only the
                    // remaining bytes are sent; with pos 0 the whole file goes.
                    var stream = new HttpStreamContent(rrstream.GetInputStreamAt((ulong)pos));
                    // Content-Range covers pos through the last byte of the total length; for a
                    // 1000-byte file resumed at 400 this is bytes 400-999/1000.
                    stream.Headers.ContentRange = new Windows.Web.Http.Headers.HttpContentRangeHeaderValue((ulong)pos, fileLen - 1, fileLen);
                    // Length must equal the bytes left after pos, 1000 - 400 = 600 in the example
                    // above.
                    stream.Headers.ContentLength = fileLen - (ulong)pos;

                    using (HttpResponseMessage response = await httpClient.PutAsync(uri, stream))
                    {
                        if (response != null)
                            if (response.IsSuccessStatusCode)
                                return true;
                    }
                }
            }
            catch (OperationCanceledException oc)
            {
                // A cancelled request counts as success, so the caller does not retry it as a
                // failure.
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
            return false;
        }


        public async static Task<string> GetAutouploadName(StorageFile pic)
        {
            var props = await pic.GetBasicPropertiesAsync();
            string extension = Path.GetExtension(pic.Name).ToUpper();
            // A file without an extension is named as a JPG.
            if (extension == String.Empty)
                extension = ".JPG";
            // The name comes from the item date to the second, so two photos from the same second
            // get the same name.
            string name = props.ItemDate.ToString("yyyy-MM-dd HH-mm-ss") +
                extension;
            return name;
        }

        public async static Task<string> GetAutouploadSettings()
        {
            return String.Empty;
        }
    }
}
