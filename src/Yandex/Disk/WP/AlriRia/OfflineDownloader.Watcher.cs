/*
 * Manages background downloads in the "offline" group. It saves the network and enable settings,
 * cancels one, several or all file downloads and folder syncs, and completes downloads that
 * finished while the app was not watching. Cancelling a file download subtracts its size from the
 * shared _reservedSpace counter, which ReserveSpace increases, so reservations and releases must
 * match in size. Folder syncs are tracked by path, each with its own cancellation source. Both
 * folder maps are replaced with empty ones on mass cancellation. Errors in the async cancel and
 * restore paths are caught and written to debug output.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Networking.BackgroundTransfer;
using Windows.Storage;
using Yandex.Disk.WP.Models;
using Yandex.Disk.WP.Models.Files;
using Yandex.Disk.WP.Storage;
using Yandex.Disk.WP.Utils;

#endregion

namespace Yandex.Disk.WP.AlriRia
{
    public static partial class OfflineDownloader
    {
        /// <summary>
        /// Set to true by CancelAllFiles just before it cancels every current download.
        /// </summary>
        private static bool _cancelling;

        public static bool IsOfflineFolderErrorShown;
        public static bool IsOfflineItemErrorShown;

        private static CancellationTokenSource _cts = new CancellationTokenSource();
        /// <summary>
        /// Maps a folder's full path to the token source of its running download; CancelAllFolders
        /// cancels each source not yet cancelled.
        /// </summary>
        private static Dictionary<string, CancellationTokenSource> _downloadingFolders = new Dictionary<string, CancellationTokenSource>();

        /// <summary>
        /// Reset to false by CancelAllFiles together with the cancellation of all downloads.
        /// </summary>
        private static bool _informedAboutSpace;

        private static Dictionary<NetFile, IList<string>> _syncFolders = new Dictionary<NetFile, IList<string>>();

        /// <summary>
        /// Because this is async void, callers cannot await it, and the settings are saved only
        /// after the download list is fetched. When the network choice changes and offline mode is
        /// enabled, every current offline download gets cost policy Default if any network is
        /// allowed, and UnrestrictedOnly otherwise.
        /// </summary>
        public static async void AttachWatcherAsync(bool isEnabled, bool anyNetwork)
        {
            var changed = false;
            if (OfflineDownloader.AnyNetwork != anyNetwork)
            {
                changed = true;
                OfflineDownloader.AnyNetwork = anyNetwork;
                ApplicationData.Current.LocalSettings.Values["OfflineAnyNetwork"] = OfflineDownloader.AnyNetwork;

                if (isEnabled)
                {
                    // если нет подключения к WI-FI, но разрешено загружать данные через сотовую сеть
                    // то уберем ограничения во всех текущих загрузках
                    var downloads =
                        await BackgroundDownloader.GetCurrentDownloadsAsync("offline");
                    foreach (var down in downloads)
                    {
                        down.CostPolicy = (OfflineDownloader.AnyNetwork ? BackgroundTransferCostPolicy.Default : BackgroundTransferCostPolicy.UnrestrictedOnly);
                    }
                }
            }

            // IsEnabled is saved when it differs from the new value. It is also saved again,
            // unchanged, when the network choice changed while offline mode was already on.
            if ((OfflineDownloader.IsEnabled != isEnabled) || (changed && OfflineDownloader.IsEnabled))
            {
                OfflineDownloader.IsEnabled = isEnabled;
                ApplicationData.Current.LocalSettings.Values["OfflineIsEnabled"] = OfflineDownloader.IsEnabled;
            }
        }

        public static async Task CancelIfExistsFile(string guid)
        {
            try
            {
                var downloads = await BackgroundDownloader.GetCurrentDownloadsAsync("offline");
                // The match uses the Guid's default string form, so the passed guid must be in
                // that hyphenated lowercase format.
                var down = downloads.FirstOrDefault(e => e.Guid.ToString().Equals(guid));
                if (down != null)
                {
                    CancelOperation(down);
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine("OfflineDownloader.CancelIfExists error guid=" + guid + " ex=" + ex);
            }
        }

        public static Task CancelIfExistsFolder(NetFile folder)
        {
            return CancelIfExistsFolder(folder.FullPath);
        }

        public static void CancelAllFolders()
        {
            // Cancel(true) makes the first exception thrown by a registered callback propagate out
            // of this loop.
            foreach (var key in _downloadingFolders.Keys)
            {
                if (!_downloadingFolders[key].IsCancellationRequested)
                {
                    _downloadingFolders[key].Cancel(true);
                }
            }
            _downloadingFolders = new Dictionary<string, CancellationTokenSource>();
            _syncFolders = new Dictionary<NetFile, IList<string>>();
        }

        public static async Task CancelAllFiles()
        {
            try
            {
                var downloads = await BackgroundDownloader.GetCurrentDownloadsAsync("offline");
                await OfflineDB.ResetDownloadGuid(null);
                _cancelling = true;
                _informedAboutSpace = false;
                foreach (var down in downloads)
                {
                    // A total of 0 (an unknown size) releases nothing, because FreeReservedSpace
                    // ignores sizes that are not positive.
                    FreeReservedSpace((long)down.Progress.TotalBytesToReceive);
                    // Cancelling the task returned by AttachAsync cancels the background download
                    // itself.
                    down.AttachAsync().Cancel();
                }
                _syncFolders = new Dictionary<NetFile, IList<string>>();
            }
            catch (Exception ex)
            {
                Debug.WriteLine("OfflineDownloader.CancelAllFiles error ex=" + ex);
            }
        }

        private static void CancelOperation(DownloadOperation downOperation)
        {
            if (downOperation == null) return;
            FreeReservedSpace((long)downOperation.Progress.TotalBytesToReceive);
            downOperation.AttachAsync().Cancel();
        }

        /// <summary>
        /// Sizes that are not positive, or larger than the amount reserved, are ignored. For
        /// example, with 100 reserved, freeing 150 leaves 100, so the counter never goes negative.
        /// </summary>
        private static void FreeReservedSpace(long sz)
        {
            if ((sz > 0) && (_reservedSpace >= sz))
            {
                _reservedSpace -= sz;
            }
        }

        private static void ReserveSpace(long sz)
        {
            if (sz > 0)
            {
                _reservedSpace += sz;
            }
        }

        public static Task RestoreFiles()
        {
            // Runs on the thread pool, so callers get a Task without blocking the UI thread.
            return Task.Run(async () =>
            {
                try
                {
                    var downloads = await BackgroundDownloader.GetCurrentDownloadsAsync("offline");

                    var list = await OfflineDB.GetItemsForDownload();

                    foreach (var item in list)
                    {

                        var download = downloads.FirstOrDefault(e => e.Guid.ToString().Equals(item.DownloadGuid));

                        if (download == null) continue;
                        // Only fully received downloads go on. For example, 500 of 500 bytes
                        // passes, 300 of 500 is skipped, and 0 of 0 is skipped by the zero check.
                        if ((download.Progress.BytesReceived != download.Progress.TotalBytesToReceive) || (download.Progress.BytesReceived == 0)) continue;
                        // The cache name is the MD5 of the item path and the MD5 of its etag,
                        // joined by an underscore. Items with no such file in the cache folder are
                        // skipped.
                        var name = item.FullPath.GetMd5Hash() + "_" + item.Etag.GetMd5Hash();
                        var filename = Path.Combine(Cache.Folder.Path, name);
                        if (!await LocalStorage.ExistsFile(filename)) continue;

                        var resultFile = await StorageFile.GetFileFromPathAsync(filename);

                        await Finish(item, resultFile);
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex);
                }

            });
        }

        public static async Task CancelIfExistsFiles(IEnumerable<string> guids)
        {
            try
            {
                var downloads = await BackgroundDownloader.GetCurrentDownloadsAsync("offline");

                foreach (var guid in guids)
                {
                    // The download list is fetched once and reused for every guid; guids with no
                    // matching download are ignored.
                    var down = downloads.FirstOrDefault(e => e.Guid.ToString().Equals(guid));
                    if (down != null)
                    {
                        CancelOperation(down);
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine("OfflineDownloader.CancelIfExistsFiles error ex=" + ex);
            }
        }

    }
}
