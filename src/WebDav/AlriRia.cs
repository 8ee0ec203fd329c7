/*
 * Wraps WebDAV operations on the remote disk: PROPFIND listings, background downloads, resumable
 * PUT uploads, MKCOL, DELETE, MOVE, publishing links and quota reads. Each request URL is
 * WebDavData.ServerFolder or WebDavData.Server plus the full path, escaped with
 * Uri.EscapeDataString and with "%2F" turned back into "/". Clients come from BWebDav. Static
 * state ties the calls together: CountOp rises in CreateWebClient, CreateHttpWebRequest and
 * Download and falls in their completion or reset paths, so IsFree can report idleness;
 * WebDavData.Abort is cleared when a transfer starts and set by Cancel and the reset helpers.
 * Callback methods report through NetResult; task methods turn exceptions into null, false or
 * empty results.
 */
using Microsoft.Phone.BackgroundTransfer;
using Microsoft.Phone.Info;
using Microsoft.Phone.Net.NetworkInformation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Xml;
using System.Xml.Serialization;
using Windows.Foundation;
using Windows.Storage;
using Windows.Storage.FileProperties;
using Windows.Storage.Streams;
using Windows.Web.Http;
using Windows.Web.Http.Headers;
using Yandex.Disk.WP.Elements;
using Yandex.Disk.WP.Models;
using Yandex.Disk.WP.Models.Files;
using Yandex.Disk.WP.Portable.Elements;
using Yandex.Disk.WP.Portable.Lang;
using Yandex.Disk.WP.Portable.Types;
using Yandex.Disk.WP.Portable.Utils;
using Yandex.Disk.WP.Storage;
using Yandex.Disk.WP.Utils;

namespace WebDav
{
    /// <summary>
    /// Static WebDAV client façade; all state is shared across the app, so at most one tracked
    /// background download (_currentDownload) and one tracked upload (_currentUpload) exist at a
    /// time.
    /// </summary>
    public static class AlriRia
    {
        /// <summary>
        /// Count of tracked operations in flight. It rises in CreateWebClient, CreateHttpWebRequest
        /// and Download, and falls in DefaultRequest, GetLinkDir's handler, GetLink's finally,
        /// ResetDownData and ResetUpload. Clients made directly with BWebDav.CreateWebClientE or
        /// CreateHttpClientE are not counted.
        /// </summary>
        public static int CountOp = 0;
        /// <summary>
        /// Background request that Cancel and ResetDownData act on. Download sets it, and
        /// ResetDownData clears it on every terminal path.
        /// </summary>
        private static BackgroundTransferRequest _currentDownload;
        /// <summary>
        /// Set by the LocalFile Upload while its body is being written. While it is non-null,
        /// Cancel can call CancelAsync on it and a second such upload is refused.
        /// </summary>
        private static WebClient _currentUpload;
        /// <summary>
        /// Most recent client used by GetSimpleList. It is never cleared, so CancelSimpleGetList
        /// always targets the latest listing.
        /// </summary>
        private static WebClient _simpleListClient;
        /// <summary>
        /// Token source of the GetList request in flight. It is cleared once the response arrives,
        /// or by AbortGetList.
        /// </summary>
        private static CancellationTokenSource _currentListClient;
        /// <summary>
        /// Set by AbortGetList and consumed once by AbortCallback, so a user abort is reported
        /// differently from a network failure.
        /// </summary>
        private static bool _isGetListAbort = false;
        /// <summary>
        /// True while a GetList call is running. Its finally block resets it.
        /// </summary>
        public static bool isUpdating { get; private set; }

        static AlriRia()
        {
            isUpdating = false;
        }

        /// <summary>
        /// True only when no counted operation is pending and AppData.IsUploading is false.
        /// Uncounted clients do not affect it.
        /// </summary>
        public static bool IsFree
        {
            get
            {
                return CountOp == 0 && !AppData.IsUploading;
            }
        }

        /// <summary>
        /// Every client made here raises CountOp. Its completion handler must lower it again, as
        /// DefaultRequest and GetLinkDir's handler do, or IsFree stays false.
        /// </summary>
        private static WebClient CreateWebClient()
        {
            CountOp++;

            return BWebDav.CreateWebClientE();
        }

        /// <summary>
        /// Raises CountOp the same way. GetLink lowers it in its finally block.
        /// </summary>
        private static HttpWebRequest CreateHttpWebRequest(Uri url)
        {
            CountOp++;

            return BWebDav.CreateHttpWebRequestE(url);
        }

        /// <summary>
        /// Shared completion handler for the UploadStringAsync calls (MKCOL, DELETE, MOVE). Reading
        /// ev.Result rethrows the request's own error, so it sits inside the try, and any exception
        /// is reported as errMsg. The finally block lowers CountOp, balancing CreateWebClient for
        /// every outcome.
        /// </summary>
        private static void DefaultRequest(object sender, UploadStringCompletedEventArgs ev, Callback callback, string succMsg, string errMsg)
        {
            try
            {
                // A null body counts as a failure, even though no exception was raised.
                if (ev.Result != null)
                {
                    callback(new NetResult(succMsg, true));
                }
                else
                {
                    callback(new NetResult(errMsg, false));
                }
            }
            catch (WebException)
            {
                callback(new NetResult(errMsg, false));
            }
            catch(Exception)
            {
                callback(new NetResult(errMsg, false));
            }
            finally
            {
                CountOp--;
            }
        }

        /// <summary>
        /// Matches by RequestId against the requests the service currently holds. Cancel uses it so
        /// Remove is only called for a request that is still queued.
        /// </summary>
        private static bool ContainsInBackgrReq(BackgroundTransferRequest req)
        {
            foreach (BackgroundTransferRequest bts in BackgroundTransferService.Requests)
            {
                if (bts.RequestId == req.RequestId)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Always sets Abort and always cancels a running WebClient upload. The background download
        /// is removed only when bgdownfree is true; by default it keeps running in the service.
        /// Clear passes true.
        /// </summary>
        public static void Cancel(bool bgdownfree = false)
        {
            WebDavData.Abort = true;
            if (bgdownfree && _currentDownload != null)
            {
                // If the service no longer holds the request, _currentDownload is left set and
                // CountOp is not lowered here. The status handler's own reset handles that case.
                if (ContainsInBackgrReq(_currentDownload))
                {
                    BackgroundTransferService.Remove(_currentDownload);
                    ResetDownData();
                }
            }
            if (_currentUpload != null)
            {
                _currentUpload.CancelAsync();
                ResetUpload();
            }
        }

        /// <summary>
        /// Cancelling makes the pending UploadStringTaskAsync in GetSimpleList throw, which that
        /// method turns into a null result.
        /// </summary>
        public static void CancelSimpleGetList()
        {
            if (_simpleListClient != null)
            {
                _simpleListClient.CancelAsync();
            }
        }

        /// <summary>
        /// The null guard makes this idempotent. The Completed branch can reach it from both its
        /// try and its catch, and Cancel can call it too, but CountOp is lowered only once per
        /// download. It also sets Abort.
        /// </summary>
        private static void ResetDownData()
        {
            if (_currentDownload != null)
            {
                _currentDownload = null;
                CountOp--;
                WebDavData.Abort = true;
            }
        }

        /// <summary>
        /// Queues a background GET into AppData.TransferDir. On completion the file is moved to
        /// folder sp under the corrected name, the callback gets the LocalFile, and thumbnails are
        /// saved. The callback fires for the Completed, Unknown and battery-saver states, or when
        /// Add fails. Other status changes are ignored.
        /// </summary>
        public static void Download(NetFile file, DownCallback callback, string sp = "", NetProgressInfo progress = null)
        {
            WebDavData.Abort = false;

            // Balanced by ResetDownData on each terminal path, including a failed Add.
            CountOp++;
            // The temporary file name comes from hashes of the path and creation time, so the same
            // remote file always maps to the same transfer file: the path's MD5 in hex, "_", and
            // the creation time's hash code.
            string uniqueIdString = file.FullPath.GetMd5Hash() + "_" + file.CreationTime.GetHashCode();

            // Example of the escaping: path "/a b/c.jpg" becomes "%2Fa%20b%2Fc.jpg", then
            // "/a%20b/c.jpg". The destination URI is relative, inside the transfer directory.
            BackgroundTransferRequest bst = new BackgroundTransferRequest(
                new Uri(WebDavData.Server + "/" + Uri.EscapeDataString(file.FullPath).Replace("%2F", "/")),
                new Uri(System.IO.Path.Combine(AppData.TransferDir, uniqueIdString), UriKind.Relative))
            {
                Method = "GET"
            };
            // The token from WebDavData.OAuth is sent with the "OAuth " scheme.
            bst.Headers["Authorization"] = "OAuth " + WebDavData.OAuth;

            // A size above 104857599 means 104857600 bytes (100 MiB) or more. For such files on
            // Wi-Fi or Ethernet, the preferences are set to None, which in the platform's transfer
            // service means waiting for Wi-Fi and external power. Every other case allows cellular
            // and battery.
            if (file.Size > 104857599L)
            {
                var nti = NetworkInterface.NetworkInterfaceType;
                if (nti == NetworkInterfaceType.Wireless80211 || nti == NetworkInterfaceType.Ethernet)
                {
                    bst.TransferPreferences = TransferPreferences.None;
                }
                else
                {
                    bst.TransferPreferences = TransferPreferences.AllowCellularAndBattery;
                }
            }
            else
            {
                bst.TransferPreferences = TransferPreferences.AllowCellularAndBattery;
            }

            // Recorded before the handlers are attached and Add runs, so Cancel can find the
            // request as soon as it is queued.
            _currentDownload = bst;

            // The local target is fixed here so the completion handler can move the file into it
            // and pass it to the callback.
            var dlf = new LocalFile(false, sp, Yandex.Disk.WP.Portable.Utils.PathHelpers.Correct(file.Name));
            if (progress != null)
            {
                progress.StartItem(file);
                // BytesReceived is an absolute count for this request, so SetProgress gets the
                // running total rather than a delta. This only happens when a progress sink is
                // given.
                bst.TransferProgressChanged += delegate(object s, BackgroundTransferEventArgs e)
                {
                    progress.SetProgress(e.Request.BytesReceived);
                };
            }
            // Runs on every status change. Only the three branches below end the download;
            // transferring and waiting states fall through untouched.
            bst.TransferStatusChanged += async delegate (object sender, BackgroundTransferEventArgs e)
            {
                if (e.Request.TransferStatus == TransferStatus.Completed)
                {
                    try
                    {
                        // The request leaves the service queue first. Completed also covers failed
                        // transfers, so TransferError is checked only after removal.
                        BackgroundTransferService.Remove(e.Request);
                        if (e.Request.TransferError != null)
                        {
                            ResetDownData();
                            callback(new NetResult(Lang.ErrFilesDown, false), file, null);
                            return;
                        }

                        // DownloadLocation is relative, so it is joined to the app's local folder
                        // path with a "\\" separator to get the absolute file that MoveFile needs.
                        string strSourceFile = Yandex.Disk.WP.Portable.Utils.PathHelpers.SimplePathCombine(Windows.Storage.ApplicationData.Current.LocalFolder.Path, e.Request.DownloadLocation.OriginalString, "\\");
                        await LocalStorage.MoveFile(strSourceFile, dlf.FullPath);

                        // The reset runs before the callback, so CountOp and IsFree already show
                        // the download as finished when the caller reacts. The thumbnail save runs
                        // last, in the background.
                        ResetDownData();
                        callback(new NetResult(Lang.SuccFilesDown, true), file, dlf);
                        SaveForLocalThumbs(file, dlf);
                    }
                    catch (Exception)
                    {
                        // Abort is set by Cancel, and also by ResetDownData. When it is set, the
                        // failure is reported as success with an empty message instead of
                        // Lang.ErrFilesDown.
                        if (WebDavData.Abort)
                        {
                            callback(new NetResult(string.Empty, true), file, null);
                        }
                        else
                        {
                            callback(new NetResult(Lang.ErrFilesDown, false), file, null);
                        }
                        ResetDownData();
                    }
                    return;
                }
                else if (e.Request.TransferStatus == TransferStatus.Unknown)
                {
                    // Unknown ends the transfer: any partial file is deleted, the request is
                    // removed and an error is reported. A failure during the cleanup reports the
                    // same error.
                    try
                    {
                        if (await LocalStorage.ExistsFile(bst.DownloadLocation.OriginalString))
                        {
                            await LocalStorage.DeleteFile(bst.DownloadLocation.OriginalString);
                        }
                        BackgroundTransferService.Remove(e.Request);
                        ResetDownData();
                        callback(new NetResult(Lang.ErrFilesDown, false), file, null);
                    }
                    catch (Exception)
                    {
                        ResetDownData();
                        callback(new NetResult(Lang.ErrFilesDown, false), file, null);
                    }
                    return;
                }
                else if (e.Request.TransferStatus == TransferStatus.WaitingForExternalPowerDueToBatterySaverMode)
                {
                    // Battery-saver mode stops the download and reports failure with the message
                    // "0". That differs from Lang.ErrFilesDown, so the caller can tell this case
                    // apart.
                    BackgroundTransferService.Remove(e.Request);
                    ResetDownData();
                    callback(new NetResult("0", false), file, null);
                }
            };
            try
            {
                // Any exception from Add, such as the service refusing the request, is passed on
                // as the callback message after the count is released.
                BackgroundTransferService.Add(bst);
            }
            catch(Exception e)
            {
                ResetDownData();
                callback(new NetResult(e.Message, false), file, null);
            }
        }

        /// <summary>
        /// Returns ThumbPreviewPath at once when that file exists. Otherwise it fetches a preview
        /// of width AppData.thumbWidth and saves it there. Non-images, a null stream and any
        /// exception all give string.Empty.
        /// </summary>
        public static async Task<string> SaveThumb(NetFile nf)
        {
            try
            {
                if (nf.IsImage)
                {
                    string savePath = nf.ThumbPreviewPath;
                    if (await LocalStorage.ExistsFile(savePath))
                    {
                        return savePath;
                    }
                    var s = await BWebDav.GetPreviewStream(nf, AppData.thumbWidth.ToString());
                    if (s != null)
                    {
                        await StreamHelpers.SaveFromStream(s, savePath);
                        return savePath;
                    }
                }
            }
            catch (Exception)
            {
            }
            return string.Empty;
        }

        /// <summary>
        /// Fire-and-forget (async void) with errors swallowed. It first copies the remote file's
        /// cached thumbnail to the local file's thumbnail path. For images larger than
        /// AppData.imageForThumbSize, it then overwrites that copy with a freshly fetched 480
        /// preview.
        /// </summary>
        private async static void SaveForLocalThumbs(NetFile nf, LocalFile lf)
        {
            try
            {
                if (nf.IsImage)
                {
                    await LocalFile.CopyWithCheck(nf.ThumbPath, lf.thumbPath);
                    if (nf.Size > AppData.imageForThumbSize)
                    {
                        var s = await BWebDav.GetPreviewStream(nf, "480");
                        if (s != null)
                        {
                            await StreamHelpers.SaveFromStream(s, lf.thumbPath);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Hashes the local file with MD5 and passes name, target folder, hash and size to
        /// BWebDav.HeadFile. The LocalFile Upload uses the returned count as its resume offset.
        /// </summary>
        public static async Task<long> HeadFile(LocalFile file, string dirTo, bool sethash = true)
        {
            string MD5 = await StreamHelpers.GetMD5(file.FullPath);
            return await BWebDav.HeadFile(file.Name, dirTo, MD5, file.Size, sethash, true);
        }

        /// <summary>
        /// Fetches the file path with "?stream=video" and deserialises the response text into
        /// VideoInfo. With timeFrom 30 the query becomes "?stream=video&amp;ss=30"; with 0 the
        /// "&amp;ss" part is left off. Any failure returns null. The client is not counted in
        /// CountOp.
        /// </summary>
        public static async Task<VideoInfo> GetVideoStream(NetFile file, long timeFrom = 0)
        {
            WebDavData.Abort = false;
            WebClient wc = BWebDav.CreateWebClientE();
            wc.Headers["Method"] = "GET";

            string timestr = (timeFrom == 0) ? string.Empty : "&ss=" + timeFrom;

            Uri url = new Uri(WebDavData.ServerFolder + Uri.EscapeDataString(file.FullPath).Replace("%2F", "/") + "?stream=video" + timestr);
            try
            {
                string res = await wc.DownloadStringTaskAsync(url);
                return NetHelpers.Deserialise<VideoInfo>(res);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Holds the resume offset and the progress sink together, so the PUT progress lambda can
        /// add the offset to the bytes sent.
        /// </summary>
        private class ProgressManager
        {
            public UInt64 len;
            public NetProgressInfo progress;
        }

        /// <summary>
        /// Computes MD5 and SHA-256, then asks the server for the file's upload status. Created or
        /// Conflict means nothing needs sending, so progress is set to full and true is returned.
        /// Accepted or Found continues to a ranged PUT of the remainder. Any other status returns
        /// false. A cancelled PUT also returns true.
        /// </summary>
        public async static Task<bool> Upload(StorageFile file, string savePath = "/", NetProgressInfo progress = null, CancellationTokenSource cts = null)
        {
            var manager = new ProgressManager();
            manager.progress = progress;
            var props = await file.GetBasicPropertiesAsync();
            var bytesTotal = props.Size;

            if (manager.progress != null)
            {
                manager.progress.StartItem(file, Lang.FilesUpP, bytesTotal);
            }

            string MD5 = await StreamHelpers.GetMD5(file);
            string SHA256 = await StreamHelpers.GetSHA256(file);

            Uri nurl = BWebDav.GetUri(Yandex.Disk.WP.Portable.Utils.PathHelpers.CorrectPath(savePath) + file.Name, true);

            // Status is read as an HTTP status code, and Location is used as the upload URL when
            // there is no offset.
            var uurl = await BWebDav.GetUploadingFileStatus(nurl.ToString(), bytesTotal, MD5, SHA256);
            switch ((System.Net.HttpStatusCode)uurl.Status)
            {
                case System.Net.HttpStatusCode.Created:
                case System.Net.HttpStatusCode.Conflict:
                    if (manager.progress != null)
                    {
                        manager.progress.SetProgress((long)bytesTotal);
                    }
                    return true;
                case System.Net.HttpStatusCode.Accepted:
                case System.Net.HttpStatusCode.Found:
                    break;
                default:
                    return false;
            }

            // When the offset is 0 the body goes to the Location from the status call; otherwise
            // it goes to the original path URL. The LocalFile variant switches to Location
            // whenever one is present.
            manager.len = (ulong)(await BWebDav.HeadFile(file.Name, savePath, MD5, (long)bytesTotal, true, true));
            if (manager.len == 0)
            {
                nurl = uurl.Location;
            }

            var client = BWebDav.CreateHttpClientE();
            try
            {
                WebDavData.Abort = false;

                // Set on the client's default headers so they travel with the PUT below. Expect:
                // 100-continue lets the server answer before the body is streamed.
                client.DefaultRequestHeaders["Sha256"] = SHA256;
                client.DefaultRequestHeaders["X-Yandex-Target-MD5"] = MD5;
                client.DefaultRequestHeaders["Expect"] = "100-continue";

                try
                {
                    IRandomAccessStreamWithContentType streamIn = await file.OpenReadAsync();

                    try
                    {
                        // The body starts at the offset. For a 1000-byte file with len 400,
                        // Content-Range is 400-999/1000 and Content-Length is 600.
                        var content = new HttpStreamContent(streamIn.GetInputStreamAt(manager.len));

                        content.Headers.ContentRange = new HttpContentRangeHeaderValue(manager.len, (ulong)bytesTotal - 1, (ulong)bytesTotal);
                        content.Headers.ContentLength = (ulong)bytesTotal - manager.len;

                        var sender = client.PutAsync(nurl, content);
                        ulong totalSent = 0;
                        if (manager.progress != null)
                        {
                            // data.BytesSent counts only this request, so the offset is added to
                            // keep reported progress absolute.
                            sender.Progress += (ss, data) =>
                            {
                                totalSent = manager.len + data.BytesSent;
                                manager.progress.SetProgress((long)totalSent);
                            };
                        }
                        // With a token source, AsTask lets cancellation stop the PUT, which lands
                        // in the OperationCanceledException handler. Without one, the operation is
                        // awaited directly.
                        if (cts == null)
                        {
                            await sender;
                        }
                        else
                        {
                            await sender.AsTask(cts.Token);
                        }
                        // Called after the await, so the operation has finished. Only a 2xx status
                        // counts as success.
                        using (HttpResponseMessage result = sender.GetResults())
                        {
                            return result != null && result.IsSuccessStatusCode;
                        }
                    }
                    finally
                    {
                        if (streamIn != null)
                        {
                            streamIn.Dispose();
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    return true;
                }
                catch (Exception )
                {
                    return false;
                }
            }
            finally
            {
                // The client is disposed on every path, including the early returns inside the
                // try.
                if (client != null)
                {
                    client.Dispose();
                }
            }
        }

        /// <summary>
        /// WebClient variant of the resumable upload. Only one can run at a time; a second call
        /// returns a failure at once while _currentUpload is set.
        /// </summary>
        public async static Task<Yandex.Disk.WP.Portable.Types.NetResult> Upload(LocalFile file, string savePath = "/", NetProgressInfo progress = null)
        {
            if (_currentUpload != null)
            {
                return new NetResult(string.Empty, false);
            }

            WebClient wc = null;
            if (progress != null)
            {
                // Unlike the StorageFile variant, StartItem is awaited here and takes no size.
                await progress.StartItem(file, Lang.FilesUpP);
            }

            var nurl = BWebDav.GetUri(Yandex.Disk.WP.Portable.Utils.PathHelpers.CorrectPath(savePath) + file.Name, true);

            string md5 = await StreamHelpers.GetMD5(file.FullPath);
            string sha256 = await StreamHelpers.GetSHA256(file.FullPath);

            // Both hashes and the size go to the status call. The switch below decides whether to
            // upload at all.
            var uurl = await BWebDav.GetUploadingFileStatus(nurl.ToString(), (ulong)file.Size, md5, sha256);

            switch ((System.Net.HttpStatusCode)uurl.Status)
            {
                case System.Net.HttpStatusCode.Created:
                case System.Net.HttpStatusCode.Conflict:
                    if (progress != null)
                    {
                        progress.SetProgress((long)file.Size);
                    }
                    // The message is the status value rendered as text.
                    return new NetResult(uurl.Status.ToString(), true);
                case System.Net.HttpStatusCode.Accepted:
                case System.Net.HttpStatusCode.Found:
                    // Here the URL moves to Location whenever one is given, before the resume
                    // offset is known.
                    if (uurl.Location != null)
                    {
                        nurl = uurl.Location;
                    }
                    break;
                default:
                    return new NetResult(uurl.Status.ToString(), false);
            }
            var tcs = new TaskCompletionSource<bool>();
            try
            {
                // If 3000 of 10000 bytes are already stored, Content-Length becomes 7000 and
                // Content-Range becomes "bytes 3000-9999/10000". With 0, no Content-Range is sent
                // and the whole file goes.
                long len = await HeadFile(file, savePath, true);

                // This client raises CountOp. The finally block's ResetUpload lowers it.
                wc = CreateWebClient();
                WebDavData.Abort = false;
                // Cancel can reach the client from this point.
                _currentUpload = wc;

                wc.Headers["X-Yandex-Target-MD5"] = md5;
                wc.Headers["Content-Length"] = (file.Size - len).ToString();
                wc.Headers["Expect"] = "100-continue";
                if (len != 0)
                {
                    wc.Headers["Content-Range"] = string.Format("bytes {0}-{1}/{2}", len, file.Size - 1, file.Size);
                }

                // OpenWriteTaskAsync yields the request body stream. WhenAny over the single task
                // waits for it to finish without rethrowing, so its Exception is inspected
                // instead.
                Task<Stream> streamTask = wc.OpenWriteTaskAsync(nurl, "PUT");

                await TaskEx.WhenAny(streamTask);

                if (streamTask.Exception != null)
                {
                    // The finally block still runs ResetUpload after this return.
                    return new NetResult(string.Empty, false);
                }
                else
                {
                    Stream strw = streamTask.Result;
                    try
                    {
                        long sent = len;

                        Stream str = await LocalStorage.OpenReadStream(file.FullPath);
                        try
                        {
                            // Reads WebDavData.BlockSize bytes at a time, starting at the resume
                            // offset.
                            var buffer = new byte[WebDavData.BlockSize];
                            int writed;
                            str.Position = len;
                            while ((writed = str.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                // Each block write gets 5000 ms. On timeout the result is fixed to
                                // false and the loop stops. The later TrySetResult(true) then has
                                // no effect, because the first result wins.
                                var t = strw.WriteAsync(buffer, 0, writed);
                                var d = t.Wait(5000);
                                if (!d)
                                {
                                    tcs.TrySetResult(false);
                                    break;
                                }

                                strw.Flush();

                                // sent starts at len, so progress is absolute. Nothing is reported
                                // for an empty file.
                                if (progress != null && file.Size != 0)
                                {
                                    sent += writed;
                                    progress.SetProgressWithCheck(sent);
                                }
                            }
                        }
                        finally
                        {
                            if (str != null)
                            {
                                str.Dispose();
                            }
                        }
                    }
                    finally
                    {
                        if (strw != null)
                        {
                            // Closing the write stream sends the request; it throws when the
                            // body was not delivered.
                            strw.Dispose();
                            // Reached only if closing the stream did not throw. A throw goes to
                            // the catch blocks and gives failure instead.
                            tcs.TrySetResult(true);
                        }
                    }
                }
            }
            catch (WebException)
            {
                return new NetResult(string.Empty, false);
            }
            catch (Exception)
            {
                return new NetResult(string.Empty, false);
            }
            finally
            {
                // Clears _currentUpload and decrements CountOp on every path, including early returns; it
                // also sets Abort.
                ResetUpload();
            }
            // Nothing assigns it later, so a result from this path always carries an empty
            // message.
            string answLocation = string.Empty;
            // Completed once the write stream is closed, or false when a block timed out.
            bool answ = await tcs.Task;
            return new NetResult(answLocation, answ);
        }

        /// <summary>
        /// Guarded by the null check, so Cancel followed by Upload's finally lowers CountOp only
        /// once.
        /// </summary>
        private static void ResetUpload()
        {
            if (_currentUpload != null)
            {
                _currentUpload = null;
                WebDavData.Abort = true;
                CountOp--;
            }
        }

        /// <summary>
        /// Downloads a preview of the given size into path, then builds the BitmapImage on the UI
        /// thread through the dispatcher. A BitmapImage is a dependency object tied to that thread.
        /// The dispatcher task is awaited after the try, so ImageFile is assigned before it is
        /// returned. A WebException returns null.
        /// </summary>
        public static async Task<BitmapImage> GetPreviewImage(NetFile file, string path, string size = "480")
        {
            BitmapImage ImageFile = null;
            Task action = null;
            try
            {
                WebClient wc = BWebDav.CreateWebClientE();
                wc.Headers["Method"] = "GET";
                wc.Headers[HttpRequestHeader.IfModifiedSince] = DateTime.UtcNow.ToString();

                Uri url = new Uri(WebDavData.ServerFolder + Uri.EscapeDataString(file.FullPath).Replace("%2F", "/") + "?preview&size=" + size, UriKind.Absolute);
                Stream str = await wc.OpenReadTaskAsync(url);
                await StreamHelpers.SaveFromStream(str, path);
                action = Deployment.Current.Dispatcher.InvokeAsync(() =>
                {
                    ImageFile = new BitmapImage();
                    // The network stream is read to its end by the save, so the image is decoded
                    // from the saved file.
                    using (var saved = File.OpenRead(path))
                        ImageFile.SetSource(saved);
                });
            }
            catch (WebException)
            {
                return null;
            }
            catch (Exception) { }
            if (action != null)
            {
                await action;
            }
            return ImageFile;
        }

        /// <summary>
        /// Sends MKCOL for path plus name. DefaultRequest reports Lang.SuccDirCreate or
        /// Lang.ErrDirCreate and releases the count taken by CreateWebClient.
        /// </summary>
        public static void CreateDirectory(string name, Callback callback, string Path = "/")
        {
            WebClient client = CreateWebClient();
            client.UploadStringCompleted += new UploadStringCompletedEventHandler((s, ev) => DefaultRequest(s, ev, callback, Lang.SuccDirCreate, Lang.ErrDirCreate));
            client.UploadStringAsync(BWebDav.GetUri(Yandex.Disk.WP.Portable.Utils.PathHelpers.CorrectPath(Path) + name, true), "MKCOL", string.Empty);
        }

        /// <summary>
        /// Task variant of MKCOL. It is not counted in CountOp, returns true only for a 2xx status,
        /// and returns false on any exception.
        /// </summary>
        public static async Task<bool> CreateDirectory(string name, string path = "/")
        {
            try
            {
                Uri url = BWebDav.GetUri(Yandex.Disk.WP.Portable.Utils.PathHelpers.CorrectPath(path) + name, true);
                var client = BWebDav.CreateHttpClientE();
                
                HttpRequestMessage req = new HttpRequestMessage(new HttpMethod("MKCOL"), url);
                HttpResponseMessage response = await client.SendRequestAsync(req);
                return response.IsSuccessStatusCode;
            }
            catch(Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Sends MKCOL with a "?default" query and no completion handler, so the result is never
        /// observed. Only exceptions thrown while building the URI or client are caught here.
        /// </summary>
        public static void CreateDefaultDirectory(string name)
        {
            try
            {
                Uri url = new Uri(System.IO.Path.Combine(WebDavData.Server, name) + "?default");
                WebClient wc = BWebDav.CreateWebClientE();
                wc.UploadStringAsync(url, "MKCOL", string.Empty);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The success message is the deleted item's full path, so the callback learns which item
        /// went.
        /// </summary>
        public static void Delete(NetFile file, Callback callback)
        {
            WebClient c = CreateWebClient();
            c.UploadStringCompleted += new UploadStringCompletedEventHandler((s, ev) => DefaultRequest(s, ev, callback, file.FullPath, Lang.ErrFilesDel));
            c.UploadStringAsync(BWebDav.GetUri(file.FullPath, true), "DELETE", string.Empty);
        }

        public static void RenameFile(NetFile file, string newName, Callback callback)
        {
            RenameFile(file.FullPath, file.Path, newName, callback);
        }

        /// <summary>
        /// Sends MOVE with a Destination of "/disk" plus the escaped new path. With a corrected
        /// path "/docs/" and new name "a b.txt", the Destination is "/disk/docs/a%20b.txt".
        /// Overwrite "T" lets the move replace an existing target.
        /// </summary>
        public static void RenameFile(string fullPath, string path, string newName, Callback callback)
        {
            WebClient wc = CreateWebClient();
            string newUrl = "/disk" + Uri.EscapeDataString(Yandex.Disk.WP.Portable.Utils.PathHelpers.CorrectPath(path) + newName).Replace("%2F", "/");
            wc.Headers["Destination"] = newUrl;
            wc.Headers["Overwrite"] = "T";
            wc.UploadStringCompleted += new UploadStringCompletedEventHandler((s, ev) => DefaultRequest(s, ev, callback, Lang.SuccRename, Lang.ErrRename));
            wc.UploadStringAsync(BWebDav.GetUri(fullPath, true), "MOVE", string.Empty);
        }

        /// <summary>
        /// Sends a MOVE. With empty groupData it moves one item to pathTo plus the item's name.
        /// With groupData (see GetGroupDavData), it sends the multiple-resource body to the folder
        /// pathTo and parses a per-item status list. Overwrite "F" makes WebDAV answer 412 for a
        /// destination that already exists; those paths are collected rather than failing the move.
        /// </summary>
        public async static Task<NetResultMove> Move(NetFile item, string pathTo, string groupData = "")
        {
            try
            {
                HttpClient wc = BWebDav.CreateHttpClientE();

                HttpRequestMessage req = new HttpRequestMessage();
                req.RequestUri = BWebDav.GetUri(item.FullPath, true);
                req.Method = new HttpMethod("MOVE");

                string newUrl = "/disk" + Uri.EscapeDataString(Yandex.Disk.WP.Portable.Utils.PathHelpers.CorrectPath(pathTo)).Replace("%2F", "/");
                if (groupData != string.Empty)
                {
                    wc.DefaultRequestHeaders.Add("X-Yandex-Multiple", "Y");
                    req.Content = new HttpStringContent(groupData);
                }
                else
                {
                    newUrl += item.Name;
                }
                // Added to the client's defaults so they are sent with req.
                wc.DefaultRequestHeaders.Add("Destination", newUrl);
                wc.DefaultRequestHeaders.Add("Overwrite", "F");
                wc.DefaultRequestHeaders.Add("X-Yandex-Create", "F");
                
                HttpResponseMessage response = await wc.SendRequestAsync(req);
                if (response != null)
                {
                    if (groupData != string.Empty && response.IsSuccessStatusCode)
                    {
                        List<string> errList = new List<string>();
                        var buffer = await response.Content.ReadAsBufferAsync();
                        Stream strmRes = buffer.AsStream();
                        try
                        {
                            XmlSerializer serializer = new XmlSerializer(typeof(Root));
                            Root parsedDoc = (Root)serializer.Deserialize(strmRes);
                            foreach (Response ri in parsedDoc.Responses)
                            {
                                // A response with no status, or with any status other than OK or
                                // 412, fails the whole group move, even if other items succeeded.
                                if (ri.status == null)
                                {
                                    return new NetResultMove(string.Empty, false);
                                }
                                else if (ri.status.EndsWith("412 Precondition Failed"))
                                {
                                    // The full path of the item, as the caller compares it: the href
                                    // without its "/disk".
                                    errList.Add(WebUtility.UrlDecode(ri.href).Substring(5));
                                }
                                else if (!ri.status.EndsWith("OK"))
                                {
                                    return new NetResultMove(string.Empty, false);
                                }
                            }
                            // Success, carrying the paths that were not moved because their
                            // destination exists. The list may be empty.
                            return new NetResultMove(string.Empty, true, errList);
                        }
                        finally
                        {
                            if (strmRes != null)
                            {
                                strmRes.Dispose();
                            }
                        }
                    }
                    else
                    {
                        return new NetResultMove(string.Empty, response.IsSuccessStatusCode);
                    }
                }
                else
                {
                    return new NetResultMove(string.Empty, false);
                }
            }
            catch (Exception)
            {
                return new NetResultMove(string.Empty, false);
            }
        }

        /// <summary>
        /// Builds a &lt;multiple&gt; document with one &lt;resource path="/disk..."/&gt; per item,
        /// used as the group MOVE body. An empty list gives an empty &lt;multiple&gt; element.
        /// </summary>
        public static StringBuilder GetGroupDavData(ObservableCollection<NetFile> list)
        {
            StringBuilder sb = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(sb))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("multiple");
                foreach (NetFile item in list)
                {
                    writer.WriteStartElement("resource");
                    writer.WriteAttributeString("path", "/disk" + item.FullPath);
                    writer.WriteEndElement();
                }
                // WriteEndDocument closes every element still open, including <multiple>.
                writer.WriteEndDocument();
            }
            return sb;
        }

        /// <summary>
        /// Builds a DAV: propfind asking for allprop plus getetag, followed by a &lt;multiple&gt;
        /// list. The list holds "/" first, then each item's "/disk" path.
        /// </summary>
        public static StringBuilder GetGroupPropfindData(ObservableCollection<NetFile> list)
        {
            StringBuilder sb = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(sb))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("propfind", "DAV:");
                writer.WriteStartElement("allprop", "DAV:");
                writer.WriteEndElement();
                writer.WriteStartElement("include", "DAV:");
                writer.WriteStartElement("getetag", "DAV:");
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteStartElement("multiple");
                writer.WriteStartElement("resource");
                writer.WriteAttributeString("path", "/");
                writer.WriteEndElement();
                foreach (NetFile item in list)
                {
                    writer.WriteStartElement("resource");
                    writer.WriteAttributeString("path", "/disk" + item.FullPath);
                    writer.WriteEndElement();
                }
                // Closes <multiple>; WriteEndDocument then closes <propfind>.
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
            return sb;
        }

        /// <summary>
        /// POSTs to the path with "?publish" and returns the Location header as the public link.
        /// With withFileName it returns "Name: link" instead. Any exception gives string.Empty. The
        /// finally block lowers CountOp to balance CreateHttpWebRequest.
        /// </summary>
        public static async Task<string> GetLink(string fullPath, string Name, bool withFileName = false)
        {
            try
            {
                HttpWebRequest request = CreateHttpWebRequest(new Uri(WebDavData.ServerFolder + Uri.EscapeDataString(fullPath).Replace("%2F", "/") + "?publish", UriKind.Absolute));
                // Without auto-redirect the response keeps its Location header, instead of the
                // client following it.
                request.AllowAutoRedirect = false;
                request.Method = "POST";
                WebResponse response = await request.GetResponseAsync();
                if (withFileName)
                {
                    return Name + ": " + response.Headers["Location"];
                }
                return response.Headers["Location"];
            }
            catch (Exception)
            {
                return string.Empty;
            }
            finally
            {
                CountOp--;
            }
        }

        /// <summary>
        /// Fire-and-forget wrapper. A non-empty link means success. UpdatePublicInfo runs only when
        /// a callback is given and item is not null.
        /// </summary>
        public static async void GetLink(string fullPath, string Name, LinkCallback callback, bool withFileName = false, NetFile item = null)
        {
            string val = await GetLink(fullPath, Name, withFileName);
            if (callback != null)
            {
                callback(new NetResult(val, val != string.Empty), item);
                if (item != null)
                {
                    item.UpdatePublicInfo();
                }
            }
        }

        /// <summary>
        /// Directories are published through PROPPATCH in GetLinkDir; files go through the POST
        /// "?publish" path.
        /// </summary>
        public static void GetLink(NetFile file, LinkCallback callback, bool withFileName = false)
        {
            if (file.IsDirectory)
            {
                GetLinkDir(file.FullPath, file.Name, callback, withFileName, file);
                return;
            }
            GetLink(file.FullPath, file.Name, callback, withFileName, file);
        }

        /// <summary>
        /// Sends PROPPATCH with the DavData.getdirlink body and takes the link from the response
        /// text. A link of " " or empty is a failure. The error branches pass a null item. The
        /// finally block lowers CountOp for the client from CreateWebClient.
        /// </summary>
        private static void GetLinkDir(string fullPath, string name, LinkCallback callback, bool withFileName, NetFile item = null)
        {
            WebClient client = CreateWebClient();
            client.UploadStringCompleted += new UploadStringCompletedEventHandler((s, ev) =>
            {
                try
                {
                    if (ev.Result != null)
                    {
                        // The lookbehind and lookahead keep only the text between the public_url
                        // start tag with that namespace and its end tag; for example, a body of
                        // "<public_url xmlns=...>abc</public_url>" yields "abc". The greedy ".*"
                        // does not cross line breaks.
                        string val = Regex.Match(ev.Result, @"(?<=<public_url xmlns=""urn:yandex:disk:meta"">).*(?=</public_url>)").Value;
                        if (val == " " || val == string.Empty)
                        {
                            callback(new NetResult(string.Empty, false), item);
                        }
                        else
                        {
                            if (withFileName)
                            {
                                callback(new NetResult(name + ": " + val, true), item);
                            }
                            else
                            {
                                callback(new NetResult(val, true), item);
                            }
                            item.UpdatePublicInfo();
                        }
                    }
                    else
                    {
                        callback(new NetResult(string.Empty, false), null);
                    }
                }
                catch (WebException e)
                {
                    callback(new NetResult(GetWebExeption(e), false), null);
                }
                catch (Exception e)
                {
                    callback(new NetResult(e.Message, false), null);
                }
                finally
                {
                    CountOp--;
                }
            });
            client.UploadStringAsync(BWebDav.GetUri(fullPath, true), "PROPPATCH", DavData.getdirlink);
        }

        /// <summary>
        /// Does nothing when no GetList request is in flight.
        /// </summary>
        public static void AbortGetList()
        {
            if (_currentListClient != null)
            {
                // Set before Cancel, which may run the listing's continuation at once.
                _isGetListAbort = true;
                _currentListClient.Cancel(true);
                _currentListClient = null;
            }
        }

        /// <summary>
        /// After an abort it reports success with the folder path and clears the flag, so the flag
        /// applies to one result only. Otherwise it reports failure with resp. Both cases pass a
        /// null list and hash -1.
        /// </summary>
        private static void AbortCallback(CallbackList callback, string resp, NetFile folder)
        {
            if (_isGetListAbort)
            {
                _isGetListAbort = false;
                callback(new NetListResult(folder.FullPath, true), null, -1);
                return;
            }
            callback(new NetListResult(resp, false), null, -1);
        }

        /// <summary>
        /// Sends PROPFIND with Depth 1, sorted by name ascending. offset is always sent; amount
        /// only when positive. offset 20 with amount 10 gives
        /// "?sort=name&amp;order=asc&amp;offset=20&amp;amount=10". Any error, including a cancel
        /// through CancelSimpleGetList, returns null.
        /// </summary>
        public async static Task<List<NetFile>> GetSimpleList(NetFile folder, int offset = 0, int amount = -1)
        {
            try
            {
                WebClient wc = BWebDav.CreateWebClientE();
                _simpleListClient = wc;

                wc.Headers["Depth"] = "1";
                string wAmount = "&offset=" + offset;
                if (amount > 0)
                {
                    wAmount += "&amount=" + amount;
                }
                Uri url = new Uri(WebDavData.ServerFolder + Uri.EscapeDataString(folder.FullPath).Replace("%2F", "/") 
                    + "?sort=name&order=asc" + wAmount);
                string result = await wc.UploadStringTaskAsync(url, "PROPFIND", DavData.list);

                string response = result;
                // Storing the response hash means a later GetList for this folder with an
                // identical response takes the unchanged branch.
                folder.FolderHash = response.GetHashCode();

                MemoryStream memStream = new MemoryStream(Encoding.UTF8.GetBytes(response));
                XmlSerializer serializer = new XmlSerializer(typeof(Root));
                Root parsedDoc = (Root)serializer.Deserialize(memStream);
                memStream.Close();

                return CollectionHelpers.CreateList(parsedDoc, folder);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Fire-and-forget listing. A null or non-directory folder returns with no callback and
        /// leaves isUpdating untouched. Photo lists sort by etime descending, others by name
        /// ascending. Paging is added only when count is not -1: count 50 with offset 100 gives
        /// "&amp;amount=50&amp;offset=100".
        /// </summary>
        public static async void GetList(NetFile folder, CallbackList callback, int count, int offset = 0, bool isPhotoList = false)
        {
            if (folder == null)
            {
                return;
            }
            if (!folder.IsDirectory)
            {
                return;
            }

            try
            {
                isUpdating = true;

                string lcnt = (isPhotoList) ? "?sort=etime&order=desc" : "?sort=name&order=asc";

                string lAmount = string.Empty;
                if (count != -1)
                {
                    lAmount = "&amount=" + count + "&offset=" + offset;
                }
                Uri url = new Uri(WebDavData.ServerFolder + Uri.EscapeDataString(folder.FullPath).Replace("%2F", "/") + lcnt + lAmount);

                var client = BWebDav.CreateHttpClientE();
                try
                {
                    HttpRequestMessage req = new HttpRequestMessage(new HttpMethod("PROPFIND"), url);
                    req.Content = new HttpStringContent(DavData.list);

                    var listCts = new CancellationTokenSource();
                    _currentListClient = listCts;
                    client.DefaultRequestHeaders["Depth"] = "1";
                    // AsTask with the token lets AbortGetList cancel the request. The resulting
                    // TaskCanceledException goes to AbortCallback.
                    var pm = client.SendRequestAsync(req).AsTask(listCts.Token);
                    await pm;

                    // The task has already finished, so Result does not block.
                    var resp = pm.Result;
                    // The listing is no longer running, so there is nothing left to abort.
                    _currentListClient = null;

                    if (resp.IsSuccessStatusCode)
                    {
                        var sres = await resp.Content.ReadAsStringAsync();
                        string response = sres;

                        // If the hash matches, the callback gets success, a null list and the old
                        // hash, so the caller keeps what it shows. Otherwise the first response
                        // entry, the folder itself, becomes fld, WebDavData.Get groups the
                        // entries, and the new hash is passed on. This method does not store
                        // FolderHash itself.
                        if (folder.FolderHash != response.GetHashCode())
                        {
                            MemoryStream memStream = new MemoryStream(Encoding.UTF8.GetBytes(response));
                            try
                            {
                                XmlSerializer serializer = new XmlSerializer(typeof(Root));
                                Root parsedDoc = (Root)serializer.Deserialize(memStream);
                                memStream.Close();

                                NetFile fld = CollectionHelpers.GetNetFile(parsedDoc.Responses[0], null, parsedDoc.Responses[0].href);
                                ObservableCollection<GroupedOC> dirs = WebDavData.Get(parsedDoc, folder, isPhotoList);
                                callback(new NetListResult(folder.FullPath, true, fld), dirs, response.GetHashCode());
                            }
                            finally
                            {
                                if (memStream != null)
                                {
                                    memStream.Dispose();
                                }
                            }
                        }
                        else
                        {
                            callback(new NetListResult(folder.FullPath, true), null, folder.FolderHash);
                        }
                    }
                    else
                    {
                        // A non-2xx status is reported through AbortCallback. If an abort was
                        // requested meanwhile, it is reported as success instead.
                        AbortCallback(callback, resp.StatusCode.ToString(), folder);
                    }
                }
                finally
                {
                    if (client != null)
                    {
                        client.Dispose();
                    }
                }
            }
            catch (TaskCanceledException e)
            {
                AbortCallback(callback, e.Message, folder);
            }
            catch (Exception)
            {
                AbortCallback(callback, string.Empty, folder);
            }
            finally
            {
                // Reset on every path that set it, including cancellation.
                isUpdating = false;
            }
        }

        /// <summary>
        /// Fire-and-forget wrapper that skips the default-folder lookup.
        /// </summary>
        public static async void GetSpace(Callback callback = null)
        {
            await GetSpace(false, callback);
        }

        /// <summary>
        /// Sends PROPFIND with Depth 0 on the root, using DavData.spacefull when default folders
        /// are wanted and DavData.space otherwise. Quota values come from the first response's
        /// prop. With getDefFolders and a defaultFolders entry, AutoUploadClient.PhotoDirName
        /// becomes the name GetName takes from the unescaped photostream path.
        /// </summary>
        public async static Task GetSpace(bool getDefFolders, Callback callback)
        {
            try
            {
                WebClient wc = BWebDav.CreateWebClientE();

                wc.Headers["Depth"] = "0";

                string space = getDefFolders ? DavData.spacefull : DavData.space;
                string response = await wc.UploadStringTaskAsync(WebDavData.ServerFolder + "/", "PROPFIND", space);

                MemoryStream memStream = new MemoryStream(Encoding.UTF8.GetBytes(response));
                XmlSerializer serializer = new XmlSerializer(typeof(Root));
                Root parsedDoc = (Root)serializer.Deserialize(memStream);
                Prop dat = parsedDoc.Responses[0].propstat.prop;

                // NetStorage is updated before the callback runs, so the callback sees the new
                // figures.
                NetStorage.Available = dat.quotaAvailable;
                NetStorage.Limit = dat.quotaLimit;
                NetStorage.Used = dat.quotaUsed;

                if (getDefFolders && dat.defaultFolders != null)
                {
                    AutoUploadClient.PhotoDirName = Yandex.Disk.WP.Portable.Utils.PathHelpers.GetName(Uri.UnescapeDataString(dat.defaultFolders.photostream), "/");
                }

                if (callback != null)
                {
                    callback(new NetResult(string.Empty, true));
                }
            }
            catch(Exception)
            {
                if (callback != null)
                {
                    callback(new NetResult(string.Empty, false));
                }
            }
        }

        /// <summary>
        /// With a response, returns the status name followed by the response headers and a trailing
        /// "Status:" label. Without one, returns just the status name.
        /// </summary>
        public static string GetWebExeption(System.Net.WebException e)
        {
            if (e.Response != null)
            {
                return e.Status.ToString() + "\r\n\r\nHeaders:\r\n" + e.Response.Headers.ToString() + "\r\nStatus:\r\n";
            }
            return e.Status.ToString();
        }

        /// <summary>
        /// The checks run in order. External power on Wi-Fi or Ethernet allows any size; even 3 GiB
        /// returns true. Otherwise 104857600 bytes or more on Wi-Fi fails. Next, 20971520 bytes or
        /// more on CDMA or GSM fails, so 50 MiB on GSM returns false while 50 MiB on Wi-Fi returns
        /// true. Finally anything above int.MaxValue fails. Ethernet on battery is limited only by
        /// that last check.
        /// </summary>
        public static bool CheckFileSize(long size)
        {
            var nti = NetworkInterface.NetworkInterfaceType;
            var intNW = nti == NetworkInterfaceType.Wireless80211;
            var intED = nti == NetworkInterfaceType.Ethernet;
            var intMBWM = nti == NetworkInterfaceType.MobileBroadbandCdma || nti == NetworkInterfaceType.MobileBroadbandGsm;

            var pws = DeviceStatus.PowerSource;
            if (pws == PowerSource.External)
            {
                if (intNW || intED)
                {
                    return true;
                }
            }
            if (size > 104857599L)
            {
                if (intNW)
                {
                    return false;
                }
            }
            if (size > 20971519L)
            {
                if (intMBWM)
                {
                    return false;
                }
            }
            if (size > 2147483647L)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Cancels everything, including removing the background download, and forgets the
        /// in-memory token. It then deletes the two cached list entries from isolated settings and
        /// the stored "atoken" value from local settings.
        /// </summary>
        public static void Clear()
        {
            Cancel(true);
            WebDavData.OAuth = String.Empty;
            if (IsolatedStorageSettings.ApplicationSettings.Contains("ListCache15"))
                IsolatedStorageSettings.ApplicationSettings.Remove("ListCache15");
            if (IsolatedStorageSettings.ApplicationSettings.Contains("FoldersCache15"))
                IsolatedStorageSettings.ApplicationSettings.Remove("FoldersCache15");
            Windows.Storage.ApplicationData.Current.LocalSettings.Values.Remove("atoken");
        }
    }
}
