/*
 * Holds the folder checks for offline download: a free-space test that records a space error on
 * the folder, a test of whether a folder counts as downloaded (resetting some synced folders to
 * Pending on the way), a batch update of items for download, and starting a folder by its path.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Yandex.Disk.WP.Models;
using Yandex.Disk.WP.Models.Files;
using Yandex.Disk.WP.Portable.Types;
using Yandex.Disk.WP.Storage;

namespace Yandex.Disk.WP.AlriRia
{
    public static partial class OfflineDownloader
    {
        private async static Task<bool> CheckFolderSpace(IndexFolder indexFolder, NetFile dbfolder)
        {
            // The reserve is kept free, e.g. free 500, reserve 100, size 450: 400 < 450 fails.
            if (LocalStorage.FreeSpace - _reservedSpace < indexFolder.Size)
            {
                // Read before StatusMessage is set, so the folder message shows only when no
                // status was present.
                bool showMessage = !dbfolder.HasStatus;
                dbfolder.StatusMessage = Portable.Lang.Lang.ErrSpace;
                await UpdateInDbForDownload(dbfolder, true);
                ShowFolderSpaceError(dbfolder, showMessage);
                ShowItemSpaceError(dbfolder);
                return false;
            }
            return true;
        }

        public static async Task<bool> IsAlreadyDownloaded(NetFile dbfolder, IndexFolder indexFolder)
        {
            // A Synced folder passes even when its index differs.
            if (dbfolder.FolderIndex != indexFolder.Index && dbfolder.Status != OfflineStatus.Synced)
            {
                return false;
            }
            // When this returns false, each folder from GetSyncFolders and this folder go back to
            // Pending, yet the result stays true.
            if (dbfolder.Status == OfflineStatus.Synced && !await OfflineDB.IsHasSyncOrPendingFiles(dbfolder.FullPath))
            {
                var syncFolders = await OfflineDB.GetSyncFolders(dbfolder.FullPath);
                foreach (var item in syncFolders)
                {
                    item.Status = Portable.Types.OfflineStatus.Pending;
                    await UpdateInDbForDownload(item);
                }
                dbfolder.Status = Portable.Types.OfflineStatus.Pending;
                await OfflineDB.Update(dbfolder);
            }
            return true;
        }

        public async static Task<bool> UpdateInDbForDownload(IEnumerable<NetFile> itemsToDownload)
        {
            var longPathFiles = itemsToDownload.Where(e => e.IsHasTooLongLocalPath);
            if (longPathFiles.Count() > 0) itemsToDownload = itemsToDownload.Except(longPathFiles).ToList();

            // Items whose local path is too long are left out.
            foreach (var indexItem in itemsToDownload)
            {
                await UpdateInDbForDownload(indexItem);
            }
            return true;
        }

        private static async Task<bool> AddFolder(string folderFullPath)
        {
            var folder = await OfflineDB.GetItem(folderFullPath);
            // A missing or Pending folder gives false without starting; the flag is true for a
            // nonzero FolderIndex.
            return folder != null && folder.Status != OfflineStatus.Pending
                && await StartAddFolder(folder, folder.FolderIndex != 0);
        }
    }
}
