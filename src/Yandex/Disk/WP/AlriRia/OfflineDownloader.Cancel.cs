/*
 * Cancels offline downloads, which run as background transfers in the "offline" group, either by
 * transfer GUID or by the files and folders they belong to. A file is cancelled through its own
 * download GUID, or through the GUID in its offline database record when it has none. A folder
 * first stops and forgets any folder download tracked for its path in _downloadingFolders and
 * _syncFolders, then cancels every item the database lists under that path. Directory entries in
 * that list lead back through CancelIfExistsFolders into CancelIfExistsFolder, so nested folders
 * are handled recursively. DoAttach hands each running transfer of the group to
 * HandleDownloadAsync.
 */
namespace Yandex.Disk.WP.AlriRia
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Threading.Tasks;
  using Windows.Networking.BackgroundTransfer;
  using Yandex.Disk.WP.Models.Files;
  using Yandex.Disk.WP.Models;
  using System.Runtime.CompilerServices;

  public static partial class OfflineDownloader
    {
        public static async Task Cancel(string guid)
        {
            // A null, empty or whitespace GUID returns at once, without querying the transfer
            // list.
            if (!string.IsNullOrWhiteSpace(guid))
            {
                var downloads = await BackgroundDownloader.GetCurrentDownloadsAsync("offline");
                // The match compares the GUID's default string form ordinally, so the argument
                // must use the same lowercase, hyphenated format. With no match, item is null and
                // is passed to CancelOperation as is.
                var item = downloads.FirstOrDefault(e => e.Guid.ToString().Equals(guid));
                CancelOperation(item);
            }
        }

        private static async Task DoAttach()
        {
            var downloads = await BackgroundDownloader.GetCurrentDownloadsAsync("offline");
            foreach (var e in downloads)
            {
                // Reattaches every download still running in the "offline" group, so that
                // downloads left running in the background report to this process again and are
                // finished by it.
                _ = HandleDownloadAsync(e.AttachAsync().AsTask());
            }
        }

        public static async Task CancelIfExists(NetFile item)
        {
            if (item.IsDirectory)
            {
                await CancelIfExistsFolder(item);
                return;
            }
            // When the item carries no GUID, the offline database record for its path supplies
            // one. If no record exists, nothing is cancelled.
            if (string.IsNullOrEmpty(item.DownloadGuid))
            {
                var l = await OfflineDB.GetItem(item.FullPath);
                if (l != null)
                {
                    await CancelIfExistsFile(l.DownloadGuid);
                }
                return;
            }
            await CancelIfExistsFile(item.DownloadGuid);
        }

        public static async Task CancelIfExists(IEnumerable<NetFile> list)
        {
            await
                CancelIfExistsFiles(
                    from e in list
                    select e.DownloadGuid into e
                    where !string.IsNullOrEmpty(e)
                    select e);

            await
                CancelIfExistsFolders(
                    from e in list
                    where e.IsDirectory
                    select e.FullPath);
        }

        public static async Task CancelIfExistsFolder(string fullPath)
        {
            if (_downloadingFolders.ContainsKey(fullPath))
            {
                _downloadingFolders[fullPath].Cancel(true);
                _downloadingFolders.Remove(fullPath);

                var item = _syncFolders.Keys.FirstOrDefault(e => e.FullPath.Equals(fullPath));
                if (item != null)
                {
                    _syncFolders.Remove(item);
                }
            }
            // This runs even when no folder download was tracked, so files stored earlier under
            // the path are still cancelled.
            var files = await OfflineDB.GetItems(fullPath);
            await CancelIfExists(files);
        }

        public static async Task CancelIfExistsFolders(IEnumerable<string> fullPathList)
        {
            foreach (var item in fullPathList)
            {
                await CancelIfExistsFolder(item);
            }
        }
    }
}
