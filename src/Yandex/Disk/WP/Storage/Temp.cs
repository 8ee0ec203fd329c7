/*
 * Manages the app's temporary storage folder. Init creates five fixed subfolders under it, and the
 * other methods query, size or empty that tree. GetCachedTempFile looks under the NetCache
 * subfolder in a folder that mirrors the network file's path. Clear deletes every subfolder, so
 * Init must run again before ExistsFile or GetCachedTempFile can find anything.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.Foundation;
using Windows.Storage.Streams;
using Yandex.Disk.WP.Elements;
using Yandex.Disk.WP.Models;
using Yandex.Disk.WP.Models.Files;
using Yandex.Disk.WP.Portable;

namespace Yandex.Disk.WP.Storage
{
    public static class Temp
    {
        /// <summary>
        /// Static root that every method resolves its paths against.
        /// </summary>
        public static StorageFolder Folder = ApplicationData.Current.TemporaryFolder;

        public static async Task Init()
        {
            // OpenIfExists keeps existing folders and their contents, so calling Init again after
            // Clear or on every start is harmless.
            await Folder.CreateFolderAsync(TempFolders.LocalCache, CreationCollisionOption.OpenIfExists);
            await Folder.CreateFolderAsync(TempFolders.LocalPreview, CreationCollisionOption.OpenIfExists);
            await Folder.CreateFolderAsync(TempFolders.NetPreview, CreationCollisionOption.OpenIfExists);
            await Folder.CreateFolderAsync(TempFolders.NetThumbs, CreationCollisionOption.OpenIfExists);
            await Folder.CreateFolderAsync(TempFolders.NetCache, CreationCollisionOption.OpenIfExists);
        }

        public static async Task<bool> ExistsFolderRoot(string name)
        {
            return await LocalStorage.ExistsFolder(Folder, name);
        }

        public static async Task<bool> ExistsFolder(string smallPath)
        {
            // The path is split on "/", so nested relative paths are looked up by opening the
            // parent folder and then testing for the last segment.
            string parentPath = Portable.Utils.PathHelpers.GetParentPath(smallPath, "/");
            string name = Portable.Utils.PathHelpers.GetName(smallPath, "/");

            StorageFolder parent = await StorageFolder.GetFolderFromPathAsync(System.IO.Path.Combine(Folder.Path, parentPath));
            return await LocalStorage.ExistsFolder(parent, name);
        }

        public static async Task<bool> ExistsFile(string folderName, string fileName)
        {
            // The folder is opened directly rather than probed, so a missing folderName fails here
            // instead of returning false.
            StorageFolder folder = await Folder.GetFolderAsync(folderName);
            var items = await folder.GetFilesAsync();
            // Matches names with string equality, which is ordinal and case-sensitive.
            return items.Any(e => e.Name == fileName);
        }

        public static Task<UInt64> Size()
        {
            return LocalStorage.GetFolderSize(Folder);
        }

        public static async Task<StorageFile> GetCachedTempFile(NetFile item)
        {
            // The cached copy sits in a folder that repeats the corrected network path, with the
            // corrected item name as the file name.
            var tempPath = new string[] { Folder.Path, TempFolders.NetCache, Portable.Utils.PathHelpers.Correct(item.Path) };
            string path = System.IO.Path.Combine(tempPath);
            if (await LocalStorage.ExistsFolder(path))
            {
                string fileName = Portable.Utils.PathHelpers.Correct(item.Name);
                string file = Portable.Utils.PathHelpers.SimpleCombine(path, fileName, @"\");

                // Passes the expected size so that LocalStorage can check the file against it.
                return await LocalStorage.GetFileWithSize(file, item.Size);
            }

            // Null means nothing is cached for this item's path.
            return null;
        }

        public static async Task Clear()
        {
            // Only subfolders are enumerated, so files lying directly in the temp root survive
            // Clear.
            var items = await Folder.GetFoldersAsync();
            foreach (var e in items)
            {
                await e.DeleteAsync(StorageDeleteOption.PermanentDelete);
            }
        }


    }
}
