/*
 * Manages offline downloads of cloud files through the background transfer group "offline": it
 * cancels or resumes running transfers, restarts queued folder downloads, and registers files for
 * offline use. Before a file is queued, its size is checked against local free space minus the
 * space already reserved. Files with enough room are then added to or updated in OfflineDB. Batch
 * adds share a single cancellation source, so starting a new batch stops the one already running.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Windows.Networking.BackgroundTransfer;
using Windows.Storage;
using Windows.Storage.Streams;
using Yandex.Disk.WP.Models;
using Yandex.Disk.WP.Models.Files;
using Yandex.Disk.WP.Portable.Lang;
using Yandex.Disk.WP.Storage;

namespace Yandex.Disk.WP.AlriRia
{
    public static partial class OfflineDownloader
    {
        /// <summary>
        /// Token source of the batch Add that is running now; it is null when no batch is running.
        /// </summary>
        private static CancellationTokenSource _singleCts;

        /// <summary>
        /// Cancels the shared _cts first, then attaches to each transfer in the "offline" group and
        /// cancels that attach operation.
        /// </summary>
        public async static Task RestartDownloaders()
        {
            if (_cts != null && !_cts.IsCancellationRequested)
                _cts.Cancel();

            FileUpdated += null;

            var folders = await BackgroundDownloader.GetCurrentDownloadsAsync("offline");

            foreach (var operation in folders)
                operation.AttachAsync().Cancel();
        }

        /// <summary>
        /// Because this is async void, callers cannot await it or catch its exceptions.
        /// </summary>
        public async static void RestartOfflineDownload()
        {
            var folders = await BackgroundDownloader.GetCurrentDownloadsAsync("offline");

            foreach (var operation in folders)
                operation.Resume();
        }

        /// <summary>
        /// Folders whose own token is already cancelled are skipped. ct is only checked between
        /// folders, so cancelling it stops the loop before the next folder rather than during one.
        /// </summary>
        public async static Task RestartPendingDownloadFolders(CancellationToken ct)
        {
            foreach (var pair in _downloadingFolders)
            {
                if (pair.Value.IsCancellationRequested)
                    continue;

                ct.ThrowIfCancellationRequested();

                var item = pair.Key;

                await RestartAddFolder(item);
            }
        }

        public async static Task<bool> Add(IEnumerable<NetFile> list, bool isOfflineFolder, bool insertInDb = true)
        {
            using (var ects = new CancellationTokenSource())
            {
                try
                {
                    // A new batch cancels the previous one, which stops after its current item
                    // finishes.
                    if (_singleCts != null)
                        _singleCts.Cancel();

                    _singleCts = ects;

                    foreach (var six in list)
                    {
                        await Add(six, true, true);
                        // Cancellation is checked only after each item completes, so the current
                        // item is never interrupted.
                        ects.Token.ThrowIfCancellationRequested();
                    }
                }
                catch (OperationCanceledException)
                {
                }
                finally
                {
                    // Clear the field only if no newer batch has replaced this source in the
                    // meantime.
                    if (_singleCts == ects)
                        _singleCts = null;
                }
            }

            // Returns true even when the batch was cancelled.
            return true;
        }

        public async static Task AddSingle(NetFile item, bool isOfflineFolder, bool insertInDb = true)
        {
            if (item.IsHasTooLongLocalPath)
                return;

            switch (await InitAddOfflineSpace(item, true))
            {
                case -1:
                    return;
                case 1:
                {
                    await Add(item, false, true);
                    break;
                }
            }
        }

        /// <summary>
        /// 1 if need add offline
        /// -1 if not enough space (error)
        /// </summary>
        public async static Task<int> InitAddOfflineSpace(NetFile item, bool insertInDb)
        {
            // Example: with 100 free, 30 reserved and a size of 70, availableFreeSpace is 70 and
            // needNewSpace is 0. That counts as an error, so the file must be strictly smaller
            // than the available space.
            var availableFreeSpace = LocalStorage.FreeSpace - _reservedSpace;
            var needNewSpace = item.Size - availableFreeSpace;

            if (needNewSpace >= 0)
            {
                item.StatusMessage = Lang.ErrSpace;
                await UpdateInDbForDownload(item, true);
                ShowItemSpaceError(item);

                return -1;
            }

            var isOffline = await OfflineDB.IsOffline(item.FullPath);
            // Pending info is set on the item before it is written, so the stored record reflects
            // it.
            SetPendingInfo(item, true);

            if (isOffline)
                await OfflineDB.Update(item);
            else
                await OfflineDB.Add(item);

            return 1;
        }

        public async static Task<List<NetFile>> CheckFreeSpaceForListFiles(List<NetFile> list)
        {
            var needFiles = new List<NetFile>();
            var noSpaceFiles = new List<NetFile>();

            foreach (var item in list)
            {
                // Files whose local path is too long are left out of the result and are never
                // registered.
                if (item.IsHasTooLongLocalPath)
                {
                    noSpaceFiles.Add(item);
                    continue;
                }

                var spaceMessage = await InitAddOfflineSpace(item, true);
                // Stops at the first file that lacks space. Files earlier in the list have already
                // been written to OfflineDB.
                if (spaceMessage == -1)
                    return null;

                if (spaceMessage == 1)
                    needFiles.Add(item);
            }

            return needFiles;
        }
    }
}
