/*
 * Keeps local copies of network files for offline use in an "off" folder under the app's local
 * data folder, in step with OfflineDB records and OfflineDownloader transfers. Init must run
 * first: it opens or creates that folder, which GetFile and Size use, and then removes folders the
 * database reports as unknown. Deletes, renames and moves cancel pending downloads and update the
 * database first, then change the files on disk and any image thumbnails. When a new path fails
 * PathHelpers.IsCorrectPathLength, the item is deleted from offline storage instead of being
 * renamed or moved. IsCleaning and ClearFinished let other code follow a bulk clear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Storage;
using System.Threading.Tasks;
using System.IO;
using System.Collections.ObjectModel;
using Yandex.Disk.WP.Models;
using Yandex.Disk.WP.Models.Files;
using Yandex.Disk.WP.Portable.Utils;
using WebDav;
using Yandex.Disk.WP.Portable.Types;
using Yandex.Disk.WP.AlriRia;
using Yandex.Disk.WP.Elements;

namespace Yandex.Disk.WP.Storage
{
    public static class OfflineStorage
    {
        /// <summary>
        /// Null until the awaited CreateFolderAsync in Init completes; GetFile and Size dereference
        /// it.
        /// </summary>
        public static StorageFolder Folder;
        private static bool _isCleaning = false;
        public static bool IsCleaning { get { return _isCleaning; } private set { _isCleaning = value; } }
        public static event EventHandler ClearFinished;
        /// <summary>
        /// Because this is async void, callers cannot await it, so Folder may still be null right
        /// after Init returns. FinishDelete starts only after the folder has been opened.
        /// </summary>
        public static async void Init()
        {
            // OpenIfExists keeps content from earlier launches instead of failing or replacing it.
            Folder = await ApplicationData.Current.LocalFolder.CreateFolderAsync("off", CreationCollisionOption.OpenIfExists);
            FinishDelete();
        }

        public static string GetOfflinePath(NetFile item)
        {
            return GetOfflinePath(item.Path);
        }
        /// <summary>
        /// Uses the item's own FullPath, whereas GetOfflinePath uses Path, its parent folder. Both
        /// results are relative paths that begin with the "off" folder Init creates.
        /// </summary>
        public static string GetOfflineFullPath(NetFile item)
        {
            return GetOfflineFullPath(item.FullPath);
        }
        /// <summary>
        /// Joins the relative offline path to the local data folder, giving the absolute path the
        /// disk operations below need.
        /// </summary>
        public static string GetOfflineExtFullPath(NetFile item)
        {
            return Path.Combine(ApplicationData.Current.LocalFolder.Path, GetOfflineFullPath(item));
        }
        public static string GetOfflinePath(string path)
        {
            return Path.Combine("off", PathHelpers.ConvertNetFolderPathToLocal(path));
        }
        public static string GetOfflineFullPath(string fullPath)
        {
            return Path.Combine("off", PathHelpers.ConvertNetFolderPathToLocal(fullPath));
        }

        /// <summary>
        /// Builds the parent folder from item.Path under Folder and creates it if needed. It then
        /// opens the file named NameLocal; OpenIfExists returns an existing file rather than
        /// replacing it.
        /// </summary>
        public static async Task<StorageFile> GetFile(NetFile item)
        {
            string path = Path.Combine(Folder.Path, PathHelpers.ConvertNetFolderPathToLocal(item.Path));
            await LocalStorage.CreateFolderIfNotExists(path);
            StorageFolder folder = await StorageFolder.GetFolderFromPathAsync(path);
            return await folder.CreateFileAsync(item.NameLocal, CreationCollisionOption.OpenIfExists);
        }

        /// <summary>
        /// For a folder, the status is set to Cancel and every stored descendant is read. Then the
        /// folder's download and each descendant file's download (by DownloadGuid) are cancelled.
        /// Only after that are records and files removed. Subfolder records are only removed from
        /// the database, because the whole local folder tree is deleted at the end.
        /// </summary>
        public static async Task Delete(NetFile item)
        {
            if (item != null)
            {
                if (item.IsDirectory)
                {
                    // When the status is already Cancel, the extra database write is skipped.
                    if (item.Status != OfflineStatus.Cancel)
                        await OfflineDB.UpdateStatus(item, OfflineStatus.Cancel);
                    ObservableCollection<NetFile> items = await OfflineDB.GetAllItems(item.FullPath);
                    OfflineDownloader.CancelIfExistsFolder(item);
                    await OfflineDownloader.CancelIfExistsFiles(items.Where(e => e.IsFile).Select(e => e.DownloadGuid));
                    foreach (NetFile offline in items)
                    {
                        if (offline.IsFile)
                            await DeleteFile(offline);
                        else
                            await OfflineDB.Delete(offline);
                    }
                    await OfflineDB.Delete(item);
                    await LocalStorage.DeleteFolderIfExists(GetOfflineExtFullPath(item));
                }
                else
                {
                    await DeleteFile(item);
                }
            }
        }

        /// <summary>
        /// Works like Delete, but it keeps the folder's own database record and status and does not
        /// cancel the folder-level download. Only the contents and the local folder are removed.
        /// </summary>
        public static async Task DeleteWitoutDestroy(NetFile item)
        {
            if (item != null)
            {
                if (item.IsDirectory)
                {
                    ObservableCollection<NetFile> items = await OfflineDB.GetAllItems(item.FullPath);
                    await OfflineDownloader.CancelIfExistsFiles(items.Where(e => e.IsFile).Select(e => e.DownloadGuid));
                    foreach (NetFile offline in items)
                    {
                        if (offline.IsFile)
                            await DeleteFile(offline);
                        else
                            await OfflineDB.Delete(offline);
                    }
                    await LocalStorage.DeleteFolderIfExists(GetOfflineExtFullPath(item));
                }
                else
                {
                    await DeleteFile(item);
                }
            }
        }

        /// <summary>
        /// Does nothing unless the item is offline or cancelled. OfflineFullPath is cleared at the
        /// end, so ExtOfflineFullPath no longer refers to the removed file.
        /// </summary>
        public static async Task DeleteFile(NetFile item)
        {
            if (item.IsOffline || item.Status == OfflineStatus.Cancel)
            {
                await OfflineDB.Delete(item);
                // When no stored local path is known, a partial or complete file is looked for at
                // the path derived from the network path, but only for Synced or Syncing
                // status.
                if (!string.IsNullOrEmpty(item.OfflineFullPath))
                {
                    await LocalStorage.DeleteFile(item.ExtOfflineFullPath);
                }
                else
                {
                    if (item.Status == OfflineStatus.Synced || item.Status == OfflineStatus.Syncing)
                        await LocalStorage.DeleteFileIfExists(GetOfflineExtFullPath(item));
                }
                // A thumbnail is removed only for images with a recorded ThumbPath. Its existence
                // is checked first.
                if (!string.IsNullOrEmpty(item.ThumbPath) && item.IsImage)
                {
                    if (await LocalStorage.ExistsFile(item.ThumbPath))
                        await LocalStorage.DeleteFile(item.ThumbPath);
                }
                item.OfflineFullPath = null;
            }
        }

        /// <summary>
        /// When OfflineDB.IsInFolder reports false, the item is deleted from offline storage
        /// instead of being renamed.
        /// </summary>
        public static async Task Rename(NetFile item, string newName)
        {
            if (await OfflineDB.IsInFolder(item))
            {
                if (item.IsFile)
                {
                    await RenameFile(item, newName);
                }
                else
                {
                    await RenameFolder(item, newName);
                }
            }
            else
            {
                await OfflineStorage.Delete(item);
            }
        }

        /// <summary>
        /// The length test adds the local data folder's path length to the new network full path.
        /// For example, a 60-character folder path and a 150-character new path test 210. The
        /// database is updated in every passing case. The file on disk moves only when
        /// IsCanOpenOffline is true.
        /// </summary>
        private static async Task RenameFile(NetFile file, string newName)
        {
            string newFullPath = NetFile.GetFullPath(file.Path, newName);
            if (PathHelpers.IsCorrectPathLength(ApplicationData.Current.LocalFolder.Path.Length + newFullPath.Length))
            {
                // Returns the new local path, which is the destination of the physical move below.
                string newFullPathLocal = await OfflineDB.UpdateName(file, newName);
                if (file.IsCanOpenOffline)
                {
                    await LocalStorage.MoveFile(file.ExtOfflineFullPath, newFullPathLocal);
                    // Runs after the move and reads the file's existing thumbnail paths.
                    await UpdateFileThumbs(file, newFullPath);
                }
            }
            else
            {
                await OfflineStorage.Delete(file);
            }
        }

        /// <summary>
        /// Measures only the direct children from GetItems, using their current full paths. On
        /// success, it adds the renamed record, creates its local folder, moves the children into
        /// it, and then removes the old record by the saved old path.
        /// </summary>
        private static async Task RenameFolder(NetFile folder, string newName)
        {
            ObservableCollection<NetFile> items;
            int maxLength;
            string oldFullPath;
            OfflineDownloader.CancelIfExistsFolder(folder);
            items = await OfflineDB.GetItems(folder.FullPath);
            // With no children the maximum is 0, so only the local data folder path length is
            // tested.
            maxLength = (items.Count > 0) ? items.Max(e => e.FullPath.Length) : 0;
            if (!PathHelpers.IsCorrectPathLength(ApplicationData.Current.LocalFolder.Path.Length + maxLength))
            {
                await OfflineStorage.Delete(folder);
            }
            else
            {
                oldFullPath = folder.FullPath;
                // The folder object is changed in place before OfflineDB.Add, so Add stores the
                // new name and full path.
                folder.Name = newName;
                folder.FullPath = NetFile.GetFullPath(folder.Path, newName);
                await OfflineDB.Add(folder);
                await LocalStorage.CreateFolderIfNotExists(GetOfflineExtFullPath(folder));
                await OfflineStorage.Move(items, folder);
                await OfflineDB.Delete(oldFullPath);
            }
        }

        /// <summary>
        /// Files that are not offline are skipped. Offline folders move as a root with their whole
        /// subtree. A folder that is not offline is walked for offline descendants by
        /// MoveNotOfflineFolder.
        /// </summary>
        public static async Task Move(IEnumerable<NetFile> list, NetFile toFolder)
        {
            foreach (NetFile item in list)
            {
                if (item.IsFile)
                {
                    if (item.IsOffline)
                    {
                        await OfflineStorage.MoveFile(item, toFolder);
                    }
                }
                else
                {
                    if (item.IsOffline)
                    {
                        await OfflineStorage.MoveFolder(item, toFolder, true);
                    }
                    else
                    {
                        await OfflineStorage.MoveNotOfflineFolder(item, toFolder);
                    }
                }
            }
        }

        private static async Task MoveNotOfflineFolder(NetFile item, NetFile toFolder)
        {
            // Each descendant with a known status is placed under toFolder at the same relative
            // position. Its target folder is created on disk before the file or folder is moved.
            List<NetFile> files = await OfflineDB.GetAllNotUnknownItems(item.FullPath);
            foreach (NetFile file in files)
            {
                // The remainder of the descendant's parent path after the moved folder's own
                // parent path. An empty remainder means the descendant shares that parent.
                string fileName = file.Path.Substring(item.Path.Length);
                NetFile targetFolder = null;
                if (string.IsNullOrEmpty(fileName))
                {
                    // The target is the moved folder recreated by name directly under toFolder.
                    targetFolder = new NetFile((item.Name + "/"), null, toFolder);
                }
                else
                {
                    // Otherwise the target is rebuilt from the descendant's parent folder name.
                    // Its Path is toFolder.FullPath, or that path joined with the parent part of
                    // the remainder when that part is not empty.
                    string curFolder = PathHelpers.GetName(file.Path, "/");
                    string parentPath = PathHelpers.GetParentPath(fileName, "/");
                    targetFolder = new NetFile((curFolder + "/"), null, null);
                    targetFolder.Path = (parentPath.Length == 0) ? toFolder.FullPath : PathHelpers.SimplePathCombine(toFolder.FullPath, parentPath, "/");
                }
                await LocalStorage.CreateFolderIfNotExists(GetOfflineExtFullPath(targetFolder));
                if (file.IsFile)
                {
                    await OfflineStorage.MoveFile(file, targetFolder);
                }
                else
                {
                    await OfflineStorage.MoveFolder(file, targetFolder, true);
                }
            }
        }

        /// <summary>
        /// Follows the same pattern as RenameFile, but the new full path is built from the
        /// destination folder. OfflineDB.UpdatePathForMove gives the new local path.
        /// </summary>
        public static async Task MoveFile(NetFile file, NetFile toFolder)
        {
            string newFullPath = NetFile.GetFullPath(toFolder.FullPath, file.Name);
            if (PathHelpers.IsCorrectPathLength(ApplicationData.Current.LocalFolder.Path.Length + newFullPath.Length))
            {
                string newFullPathLocal = await OfflineDB.UpdatePathForMove(file, toFolder.FullPath);
                if (file.IsCanOpenOffline)
                {
                    await LocalStorage.MoveFile(file.ExtOfflineFullPath, newFullPathLocal);
                    await UpdateFileThumbs(file, newFullPath);
                }
            }
            else
            {
                await OfflineStorage.Delete(file);
            }
        }

        /// <summary>
        /// With isRoot true, this checks the length of every descendant and moves the whole local
        /// folder tree once. Recursive calls pass false, so they only update database records and
        /// in-memory paths, because their files have already moved with the root.
        /// </summary>
        public static async Task MoveFolder(NetFile folder, NetFile toFolder, bool isRoot)
        {
            OfflineDownloader.CancelIfExistsFolder(folder);
            
            if (isRoot)
            {
                ObservableCollection<NetFile> items = await OfflineDB.GetAllItems(folder.FullPath);
                int maxLength = (items.Count > 0) ? items.Max(e => e.FullPath.Length) : 0;
                if (!PathHelpers.IsCorrectPathLength(ApplicationData.Current.LocalFolder.Path.Length + maxLength))
                {
                    await OfflineStorage.Delete(folder);
                    return;
                }
            }
            // The children are read before UpdatePathForMove, while the folder's full path still
            // matches their stored parent path.
            ObservableCollection<NetFile> childs = await OfflineDB.GetItems(folder.FullPath);
            string newFullPathLocal = await OfflineDB.UpdatePathForMove(folder, toFolder.FullPath);
            
            if (isRoot)
            {
                // This reads the folder's old path, because the in-memory FullPath changes only
                // below. The order must be kept.
                string oldPath = OfflineStorage.GetOfflineExtFullPath(folder);
                // Any folder already at the destination is removed before the move, so the moved
                // folder's content replaces it.
                await LocalStorage.DeleteFolderIfExists(newFullPathLocal);
                await LocalStorage.CreateFolderIfNotExists(OfflineStorage.GetOfflineExtFullPath(toFolder));
                await LocalStorage.MoveFolder(oldPath, newFullPathLocal);
            }
            // The in-memory folder is updated before the children are processed, so recursive
            // calls and child updates use its new FullPath as the parent.
            folder.ParentDirectory = toFolder;
            folder.Path = toFolder.FullPath;
            folder.FullPath = NetFile.GetFullPath(folder.Path, folder.Name);
            folder.OfflinePath = toFolder.OfflineFullPath;
            folder.OfflineFullPath = newFullPathLocal;
            foreach (NetFile child in childs)
            {
                if (child.IsDirectory)
                {
                    await OfflineStorage.MoveFolder(child, folder, false);
                }
                else
                {
                    // Child files only get new database paths; their bytes moved with the root
                    // folder.
                    string newChildFullPath = await OfflineDB.UpdatePathForMove(child, folder.FullPath);
                }
            }
        }

        /// <summary>
        /// The new thumbnail path comes from the new full path and the file size. The thumbnail is
        /// moved there and the database entry is updated to match.
        /// </summary>
        private static async Task UpdateFileThumbs(NetFile file, string newFullPath)
        {
            if (file.IsImage)
            {
                if (await LocalStorage.ExistsFile(file.ThumbOfflinePath))
                {
                    string offlineThumbPath = NetFile.GetOfflineThumbPath(newFullPath, file.Size);
                    await LocalStorage.MoveFile(file.ThumbPath, offlineThumbPath);
                    await OfflineDB.UpdateThumbnailPath(newFullPath, offlineThumbPath);
                }
            }
        }

        /// <summary>
        /// Requests an "XS" preview and saves it at ThumbOfflinePath. Without a stream, it copies
        /// an existing cached thumbnail into the LocalThumbs cache folder, replacing any file with
        /// the same name. Any exception is swallowed, which leaves ThumbPath unchanged.
        /// </summary>
        public static async Task CacheImagePreview(NetFile offlineItem)
        {
            if (offlineItem.IsImage)
            {
                try
                {
                    Stream stream = await BWebDav.GetPreviewStream(offlineItem, "XS");
                    if (stream != null)
                    {
                        StorageFile sf = await LocalStorage.SaveFromStream(stream, offlineItem.ThumbOfflinePath);
                        offlineItem.ThumbPath = sf.Path;
                    }
                    else
                    {
                        string path = NetFile.GetThumbPath(offlineItem.FullPath, offlineItem.Size);
                        if (await LocalStorage.ExistsFile(path))
                        {
                            StorageFile previewSf = await StorageFile.GetFileFromPathAsync(path);
                            StorageFolder folder = await Cache.Folder.GetFolderAsync(CacheFolders.LocalThumbs);
                            StorageFile sf = await previewSf.CopyAsync(folder, Path.GetFileName(offlineItem.ThumbOfflinePath), NameCollisionOption.ReplaceExisting);
                            offlineItem.ThumbPath = sf.Path;
                        }
                    }
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Sets every view item's status to Cancel and returns the same items, for example so they
        /// can be passed to ClearItems.
        /// </summary>
        public static async Task<IList<NetFile>> AllToUnknown()
        {
            ObservableCollection<NetFile> items = await OfflineDB.GetViewItems();
            foreach (NetFile offlineItem in items)
            {
                await OfflineDB.UpdateStatus(offlineItem, OfflineStatus.Cancel);
            }
            return items;
        }

        /// <summary>
        /// Depth first: a folder's children are marked Cancel before the folder itself.
        /// </summary>
        public static async Task ToUnknown(IEnumerable<NetFile> offlineItems)
        {
            foreach (NetFile offlineItem in offlineItems)
            {
                if (offlineItem.IsDirectory)
                {
                    ObservableCollection<NetFile> items = await OfflineDB.GetItems(offlineItem.FullPath);
                    await ToUnknown(items);
                }
                await OfflineDB.UpdateStatus(offlineItem, OfflineStatus.Cancel);
            }
        }

        /// <summary>
        /// IsCleaning stays true for the whole run. All downloads are cancelled before any
        /// deletion. An exception ends the loop without being reported. The finally block always
        /// resets the flag and raises ClearFinished with a null sender and null arguments.
        /// </summary>
        public static async Task ClearItems(IList<NetFile> offlineItems)
        {
            OfflineStorage.IsCleaning = true;
            try
            {
                await OfflineDownloader.CancelAllFiles();
                foreach (NetFile offlineItem in offlineItems)
                {
                    await OfflineStorage.Delete(offlineItem);
                }
            }
            catch (Exception) { }
            finally
            {
                OfflineStorage.IsCleaning = false;
                if (ClearFinished != null)
                    ClearFinished(null, null);
            }
        }

        /// <summary>
        /// Requires Init to have set Folder.
        /// </summary>
        public static Task<UInt64> Size()
        {
            return LocalStorage.GetFolderSize(Folder);
        }

        /// <summary>
        /// Deletes, one by one, the folders OfflineDB reports as unknown. As async void, any
        /// failure cannot be observed by Init.
        /// </summary>
        private static async void FinishDelete()
        {
            List<NetFile> unknownFolders = await OfflineDB.GetUnknownFolders();
            foreach (NetFile unFolder in unknownFolders)
            {
                await OfflineStorage.Delete(unFolder);
            }
        }

    }
}
