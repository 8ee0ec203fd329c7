/*
 * Restarts offline downloading: DownloadAllAsync runs one background pass that re-syncs the list,
 * resumes folders, then reconciles each item the offline DB wants downloaded against the
 * background transfers in the "offline" group. Update either finishes an item from a complete temp
 * file, queues it again, or finishes one whose transfer has received every byte. The static
 * _restarting flag and _cts source, shared across calls, keep passes from overlapping.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Networking.BackgroundTransfer;
using Windows.Storage;
using Windows.Storage.FileProperties;
using Yandex.Disk.WP.Models;
using Yandex.Disk.WP.Models.Files;
using Yandex.Disk.WP.Storage;
using Yandex.Disk.WP.Utils;

namespace Yandex.Disk.WP.AlriRia
{
    public static partial class OfflineDownloader
    {
        /// <summary>
        /// Invoked only when a pass gets through every item without an exception; a cancelled or
        /// failed pass skips it.
        /// </summary>
        private static Action _toDoCallBack;

        public static async Task DownloadAllAsync(bool attach = true)
        {
            
            // A new pass starts only when none is running or the last one was cancelled; otherwise
            // the call returns at once.
            if (_restarting == false || _cts.IsCancellationRequested)
            {
                _cts = new CancellationTokenSource();
                // This pass keeps its own token, so a later pass's new source does not hide a
                // cancellation of this one.
                var token = _cts.Token;
                // If the token is already cancelled when the task would start, the delegate never
                // runs and awaiting it throws OperationCanceledException to the caller.
                await Task.Run(async () =>
                {
                    // Checked again inside the task, so a cancelled pass that has not reached its
                    // finally block yet makes this pass exit without work.
                    if (_restarting || _bd == null)
                    {
                        return;
                    }

                    try
                    {
                        _restarting = true;
                        await ReinitSyncList();
                        await ResumeFolders(token);
                        var currentDownloads = await BackgroundDownloader.GetCurrentDownloadsAsync("offline");
                        var itemsToDownload = await OfflineDB.GetItemsForDownload();
                        foreach (var item in itemsToDownload)
                        {

                            // Cancellation is seen only between items; the exception lands in the
                            // catch, so the callback is skipped.
                            token.ThrowIfCancellationRequested();
                            await Update(currentDownloads, item, attach);
                        }

                        if (_toDoCallBack != null)
                        {
                            _toDoCallBack();
                        }
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                    finally
                    {
                        // Cleared even after a failure so that the next call can start a pass.
                        _restarting = false;
                    }
                }, token);
            }
        }

        public static async Task DeletePending()
        {
            try
            {
                // A NullReferenceException anywhere here ends deletion quietly; items already
                // deleted stay deleted.
                var pendingItems = await OfflineDB.GetPendingItems();
                foreach (var item in pendingItems)
                {
                    await OfflineStorage.Delete(item);
                }
            }
            catch (NullReferenceException)
            {
            }
        }

        /// <summary>
        /// Transfers are paused, not cancelled; as async void, callers cannot await it.
        /// </summary>
        public static async void WaitPending()
        {
            var currentDownloads = await BackgroundDownloader.GetCurrentDownloadsAsync("offline");
            foreach (var e in currentDownloads)
            {
                e.Pause();
            }
        }

        private static async Task Update(IEnumerable<DownloadOperation> operationsList, NetFile item, bool attach)
        {
            // The name hashes both path and Etag, so a new version of a file never reuses bytes of
            // an older one.
            var tempFolderName = item.FullPath.GetMd5Hash() + "_" + item.Etag.GetMd5Hash();
            var tempFilePath = Path.Combine(Yandex.Disk.WP.Storage.Cache.Folder.Path, tempFolderName);
            // A null DownloadGuid matches no transfer, so the item is handled as having none.
            var operation = operationsList.FirstOrDefault(e => e.Guid.ToString().Equals(item.DownloadGuid));
            if (operation == null)
            {
                if (await LocalStorage.ExistsFile(tempFilePath))
                {
                    var file = await StorageFile.GetFileFromPathAsync(tempFilePath);
                    var size = (await file.GetBasicPropertiesAsync()).Size;
                    if ((long) size == item.Size)
                    {
                        await Finish(item, file);
                    }
                    else
                    {
                        // A partial or mismatched temp file is not resumed here; the item is
                        // downloaded again.
                        await StartAddItem(item, true);
                    }
                }
                else
                {
                    await StartAddItem(item, true);
                }
            }
            else
            {
                // Both counts are zero before a transfer learns its size, so the zero test keeps
                // that case from counting as finished.
                if (operation.Progress.BytesReceived == operation.Progress.TotalBytesToReceive && operation.Progress.BytesReceived != 0)
                {
                    // только что закончили загрузку, но уже добавили файл к списку (ибо старый таск нашелся уже после перезапуска приложения)
                    if (await LocalStorage.ExistsFile(tempFilePath))
                    {
                        var file = await StorageFile.GetFileFromPathAsync(tempFilePath);
                        await Finish(item, file);
                    }
                }
            }
        }

    }
}
