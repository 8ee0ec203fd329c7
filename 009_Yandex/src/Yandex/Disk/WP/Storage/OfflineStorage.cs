using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Storage;
using WebDav;
using Yandex.Disk.WP.Models;
using Yandex.Disk.WP.Models.Files;
using Yandex.Disk.WP.Portable.Types;
using Yandex.Disk.WP.Portable.Utils;
using Yandex.Disk.WP.AlriRia;

namespace Yandex.Disk.WP.Storage
{
    public static class OfflineStorage
    {
        public static StorageFolder Folder;
        private static bool _isCleaning = false;
        public static bool IsCleaning
        {
            get { return _isCleaning; }
            private set { _isCleaning = value; }
        }
        public static event EventHandler ClearFinished;

        /// <summary>
        /// Folder stays null until this finishes. GetFile and Size rely on it.
        /// </summary>
        public static async void Init()
        {
            Folder = await ApplicationData.Current.LocalFolder.CreateFolderAsync("off", CreationCollisionOption.OpenIfExists);
        }

        public static string GetOfflinePath(NetFile item)
        {
            return GetOfflinePath(item.Path);
        }

        public static string GetOfflineFullPath(NetFile item)
        {
            return GetOfflineFullPath(item.FullPath);
        }

        public static string GetOfflineExtFullPath(NetFile item)
        {
            // Turns the relative "off\..." path into an absolute one under the app's local folder.
            return Path.Combine(ApplicationData.Current.LocalFolder.Path, GetOfflineFullPath(item));
        }

        public static string GetOfflinePath(string path)
        {
            // Paths are relative to the local folder and always start with "off". Example: "off"
            // combined with the converted path.
            return Path.Combine("off", PathHelpers.ConvertNetFolderPathToLocal(path));
        }

        public static string GetOfflineFullPath(string fullPath)
        {
            return Path.Combine("off", PathHelpers.ConvertNetFolderPathToLocal(fullPath));
        }

        public static async Task<StorageFile> GetFile(NetFile item)
        {
            // The directory comes from item.Path and the file name from NameLocal. Both are
            // created or opened, never replaced.
            var path = Path.Combine(Folder.Path, PathHelpers.ConvertNetFolderPathToLocal(item.Path));
            await LocalStorage.CreateFolderIfNotExists(path);
            var folder = await StorageFolder.GetFolderFromPathAsync(path);
            return await folder.CreateFileAsync(item.NameLocal, CreationCollisionOption.OpenIfExists);
        }

        public static async Task Delete(NetFile item)
        {
            if (item == null) return;

            if (item.IsDirectory)
            {
                // The folder is marked Unknown before its children are collected and deleted.
                if (item.Status != OfflineStatus.Unknown)
                {
                    await OfflineDB.UpdateStatus(item, OfflineStatus.Unknown);
                }
                var items = await OfflineDB.GetAllItems(item.FullPath);
                // Downloads for the folder and its files are cancelled before the children are
                // deleted, so nothing recreates their files afterwards.
                OfflineDownloader.CancelIfExistsFolder(item);
                await OfflineDownloader.CancelIfExistsFiles(items.Where(e => e.IsFile).Select(e => e.DownloadGuid));

                foreach (var child in items)
                {
                    if (child.IsFile)
                    {
                        await DeleteFile(child);
                    }
                    else
                    {
                        await OfflineDB.Delete(child);
                    }
                }

                // The folder's own record and directory go only after every child record has been
                // handled.
                await OfflineDB.Delete(item);
                await LocalStorage.DeleteFolderIfExists(GetOfflineExtFullPath(item));
            }
            else
            {
                await DeleteFile(item);
            }
        }

        /// <summary>
        /// Works like Delete but leaves the folder's own record and status untouched and cancels
        /// only file downloads, not the folder's.
        /// </summary>
        public static async Task DeleteWitoutDestroy(NetFile item)
        {
            if (item == null) return;

            if (item.IsDirectory)
            {
                var items = await OfflineDB.GetAllItems(item.FullPath);
                await OfflineDownloader.CancelIfExistsFiles(items.Where(e => e.IsFile).Select(e => e.DownloadGuid));
                foreach (var child in items)
                {
                    if (child.IsFile)
                    {
                        await DeleteFile(child);
                    }
                    else
                    {
                        await OfflineDB.Delete(child);
                    }
                }
                await LocalStorage.DeleteFolderIfExists(GetOfflineExtFullPath(item));
            }
            else
            {
                await DeleteFile(item);
            }
        }

        public static async Task DeleteFile(NetFile item)
        {
            // Only does anything when the entry is offline or its status is Unknown; any other
            // entry is left as it is.
            if (item.IsOffline || item.Status == OfflineStatus.Unknown)
            {
                await OfflineDB.Delete(item);
                if (!String.IsNullOrEmpty(item.OfflineFullPath))
                {
                    await LocalStorage.DeleteFile(item.ExtOfflineFullPath);
                }
                else if (item.Status == OfflineStatus.Processing ||
                        item.Status == OfflineStatus.Waiting)
                {
                    await LocalStorage.DeleteFileIfExists(GetOfflineExtFullPath(item));
                }

                if (!String.IsNullOrEmpty(item.ThumbPath) && item.IsImage)
                {
                    if (await LocalStorage.ExistsFile(item.ThumbPath))
                    {
                        await LocalStorage.DeleteFile(item.ThumbPath);
                    }
                }
                // The path is cleared so the entry no longer points at the removed file.
                item.OfflineFullPath = null;
            }
        }

        public static async Task CacheImagePreview(NetFile offlineItem)
        {
            if (offlineItem.IsImage)
            {
                try
                {
                    // The preview is fetched at size "XS". Any failure is swallowed, which leaves
                    // ThumbPath unchanged.
                    var previewStream = await BWebDav.GetPreviewStream(offlineItem, "XS");

                    if (previewStream != null)
                    {
                        var file = await LocalStorage.SaveFromStream(previewStream, offlineItem.ThumbOfflinePath);
                        offlineItem.ThumbPath = file.Path;
                    }
                    else
                    {
                        // An empty ThumbPath records that the service returned no preview stream.
                        offlineItem.ThumbPath = string.Empty;
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Returns the same items it just marked as Unknown.
        /// </summary>
        public static async Task<IList<NetFile>> AllToUnknown()
        {
            var items = await OfflineDB.GetViewItems();
            foreach (var child in items)
            {
                await OfflineDB.UpdateStatus(child, OfflineStatus.Unknown);
            }
            return items;
        }

        public static async Task ToUnknown(IEnumerable<NetFile> offlineItems)
        {
            foreach (var offlineItem in offlineItems)
            {
                if (offlineItem.IsDirectory)
                {
                    // Recursion is depth-first, so a folder's contents are marked Unknown before
                    // the folder itself.
                    var items = await OfflineDB.GetItems(offlineItem.FullPath);
                    await ToUnknown(items);
                }
                await OfflineDB.UpdateStatus(offlineItem, OfflineStatus.Unknown);
            }
        }

        public static async Task ClearItems(IList<NetFile> offlineItems)
        {
            try
            {
                OfflineStorage.IsCleaning = true;
                // Every pending download is cancelled before any deletion starts, so no download
                // keeps writing into files being removed.
                await AlriRia.OfflineDownloader.CancelAllFiles();
                foreach (var offlineItem in offlineItems)
                {
                    await Delete(offlineItem);
                }
            }
            catch(Exception)
            {  }
            finally
            {
                OfflineStorage.IsCleaning = false;
                // The event fires from finally, so listeners hear that clean-up ended even when a
                // deletion threw. IsCleaning is reset first, so handlers already see it as false.
                if (OfflineStorage.ClearFinished != null)
                    OfflineStorage.ClearFinished(null, null);
            }
        }

        private static async void FinishDelete()
        {
            var unknownFolders = await OfflineDB.GetUnknownFolders();
            foreach (var child in unknownFolders)
            {
                await Delete(child);
            }
            await OfflineDB.Delete();
        }

        public static Task<ulong> Size()
        {
            return LocalStorage.GetFolderSize(OfflineStorage.Folder);
        }
    }
}
