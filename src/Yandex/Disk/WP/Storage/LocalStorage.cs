/*
 * Manages files and folders under the app's local folder through the Windows Runtime storage APIs,
 * addressing items by full paths with backslashes that PathHelpers splits into a parent folder and
 * a name. Higher-level operations are built from lower ones: MoveFolder uses
 * CreateFolderIfNotExists, MoveFile and DeleteFolder, GetFileSize uses OpenFile, and the
 * free-space properties all come from GetFreeSpace. Methods differ on missing items: some return
 * false, null, DateTime.MinValue or 0, while others let the exception through. MoveOffline ties
 * the file moves to the offline database by removing an item's row, rewriting its paths, moving
 * the file and its thumbnail, then adding the row back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.Storage.Streams;
using Yandex.Disk.WP.Models;
using Yandex.Disk.WP.Models.Files;
using Yandex.Disk.WP.Portable.Utils;

namespace Yandex.Disk.WP.Storage
{
    public static class LocalStorage
    {
        /// <summary>
        /// Names are compared exactly, including case, against each top-level file in the local
        /// folder by Clear; files nested in subfolders are never checked against this list.
        /// </summary>
        public static string[] HiddenFiles =
        {
            "Yandex.Metrica.Config",
            "Yandex.Metrica.Sessions",
            "Yandex.Metrica.SessionIDsToRequestParameters",
            "__ApplicationSettings",
            "logFile.set",
            "Campaigns",
            "offline.sqlite",
            "autoupload.sqlite",
            "autoupload.sqlite-journal",
            "offline.sqlite-journal"
        };

        /// <summary>
        /// Top-level folder names that Clear keeps, except "off", which Clear deletes even though
        /// it is listed here.
        /// </summary>
        public static string[] HiddenFolders =
        {
            "Flurry",
            "Shared",
            "PlatformData",
            "off",
            "__ca_che__"
        };

        /// <summary>
        /// Deletes the user's files and folders from the local folder; the app's own ones, named
        /// in HiddenFiles and HiddenFolders, stay. The offline copies ("off") go with their rows,
        /// which the sign-out deletes.
        /// </summary>
        public static async Task Clear()
        {
            // Only direct children of the local folder are checked against the lists; a deleted
            // subfolder takes its whole contents with it.
            var folder = ApplicationData.Current.LocalFolder;
            foreach (var file in await folder.GetFilesAsync())
                if (!HiddenFiles.Contains(file.Name))
                    await file.DeleteAsync();
            foreach (var subfolder in await folder.GetFoldersAsync())
                if (!HiddenFolders.Contains(subfolder.Name) || subfolder.Name == "off")
                    await subfolder.DeleteAsync(StorageDeleteOption.PermanentDelete);
        }

        public static long TotalFreeSpace
        {
            get
            {
               // Blocks on the async query, run on the thread pool so that it never needs the
               // caller's thread to finish. The value is in bytes.
               return (long)Task.Run(() => GetFreeSpace(ApplicationData.Current.LocalFolder)).Result;
            }
        }

        /// <summary>
        /// 6 * 1024 * 1024 = 6,291,456 bytes held back as a reserve.
        /// </summary>
        public static long MIN_FREE_SPACE
        {
            get { return 6 * 1024 * 1024; }
        }

        public static long FreeSpace
        {
            // This can be negative: with 4 MiB free on disk it returns 4,194,304 - 6,291,456 =
            // -2,097,152.
            get { return TotalFreeSpace - MIN_FREE_SPACE; }
        }

        public static bool HasSpace
        {
            get
            {
                // Strictly greater, so exactly 6 MiB free counts as no space.
                return TotalFreeSpace > MIN_FREE_SPACE;
            }
        }

        public static async Task CreateFolder(string path)
        {
            // The parent folder must already exist, and creation fails if an item with that name
            // is already there; CreateFolderIfNotExists handles both of these cases.
            var parent = await StorageFolder.GetFolderFromPathAsync(PathHelpers.GetParentPath(path, "\\"));
            await parent.CreateFolderAsync(PathHelpers.GetName(path, "\\"));
        }

        public static async Task<StorageFile> CreateFile(string fullPath)
        {
            var parent = await StorageFolder.GetFolderFromPathAsync(PathHelpers.GetParentPath(fullPath, "\\"));
            // ReplaceExisting means any file already at this path is replaced by an empty one.
            return await parent.CreateFileAsync(PathHelpers.GetName(fullPath, "\\"), CreationCollisionOption.ReplaceExisting);
        }

        public static async Task CreateFolderIfNotExists(string path)
        {
            if (!(await ExistsFolder(path)))
            {
                // Missing parents are made first; a folder made meanwhile by another caller is kept.
                await CreateFolderIfNotExists(PathHelpers.GetParentPath(path, "\\"));
                // The recursive call above has made sure this parent exists before it is opened.
                var parent = await StorageFolder.GetFolderFromPathAsync(PathHelpers.GetParentPath(path, "\\"));
                await parent.CreateFolderAsync(PathHelpers.GetName(path, "\\"), CreationCollisionOption.OpenIfExists);
            }
        }

        public static async Task<bool> ExistsFolder(string path)
        {
            try
            {
                var folder = await StorageFolder.GetFolderFromPathAsync(path);
                return true;
            }
            catch
            {
                // Any error, not only a missing folder, is reported as false.
                return false;
            }
        }

        public static async Task<bool> ExistsFolder(StorageFolder rootFolder, string name)
        {
            var folders = await rootFolder.GetFoldersAsync();
            // Only direct subfolders are checked, with an exact, case-sensitive name match.
            return folders.Any(e => e.Name == name);
        }

        public static async Task<bool> ExistsFile(string fullPath)
        {
            try
            {
                var file = await StorageFile.GetFileFromPathAsync(fullPath);
            }
            catch (FileNotFoundException)
            {
                // Only a missing file gives false; other errors, such as a bad path, propagate to
                // the caller.
                return false;
            }
            return true;
        }

        public static async Task<bool> ExistsFile(StorageFolder folder, string fileName)
        {
            try
            {
                var file = await folder.GetFileAsync(fileName);
            }
            catch (FileNotFoundException)
            {
                return false;
            }
            return true;
        }

        public static async Task<bool> ExistsFileCheckByEnum(StorageFolder folder, string fileName)
        {
            // Lists the folder's files and matches by name, so a missing file gives false without
            // any exception being caught.
            var files = await folder.GetFilesAsync();
            var find = files.FirstOrDefault(x => x.Name == fileName);
            return find != null;
        }

        public static async Task<bool> ExistsFileWithSize(string fullPath, long size)
        {
            var file = await GetFileWithSize(fullPath, size);
            return file != null;
        }

        public static async Task<StorageFile> GetFileWithSize(string fullPath, long size)
        {
            try
            {
                var file = await StorageFile.GetFileFromPathAsync(fullPath);
                var props = await file.GetBasicPropertiesAsync();
                var realSize = (long) props.Size;
                // A file whose size differs, larger or smaller, is deleted as a side effect, so
                // the caller gets null and the path becomes free for a fresh copy.
                var isEquals = realSize == size;
                if (!isEquals)
                {
                    await file.DeleteAsync();
                    return null;
                }
                else
                {
                    return file;
                }
            }
            catch (FileNotFoundException)
            {
                return null;
            }
        }

        public static async Task<bool> Exists(string fullPath, bool isDirectory)
        {
            if (isDirectory)
            {
                 // The two checks differ: the folder check turns any error into false, while the
                 // file check catches only FileNotFoundException.
                 return await ExistsFolder(fullPath);
            }
            else
            {
                return await ExistsFile(fullPath);
            }
        }

        public static async Task CopyFile(string fromFullPath, string toFullPath)
        {
            StorageFile file = await StorageFile.GetFileFromPathAsync(fromFullPath);
            var toFolderPath = PathHelpers.GetParentPath(toFullPath, "\\");
            var toFolder = await StorageFolder.GetFolderFromPathAsync(toFolderPath);
            // The copy takes the name part of toFullPath, and it throws if a file with that name
            // already exists in the target folder.
            await file.CopyAsync(toFolder, PathHelpers.GetName(toFullPath, "\\"), NameCollisionOption.FailIfExists);
        }

        /// <summary>
        /// Moves a folder tree: its files and subfolders go into toFullPath, which is created if
        /// needed, and the emptied folder is deleted.
        /// </summary>
        public static async Task MoveFolder(string fromFullPath, string toFullPath)
        {
            await CreateFolderIfNotExists(toFullPath);
            // Files are moved before subfolders, and subfolders are handled by recursion, so the
            // tree is emptied from the bottom before DeleteFolder removes the source.
            foreach (var file in await GetFiles(fromFullPath))
            {
                // MoveFile replaces same-named files already in the target.
                await MoveFile(file.Path, Path.Combine(toFullPath, file.Name));
            }
            foreach (var folder in await GetFolders(fromFullPath))
            {
                await MoveFolder(folder.Path, Path.Combine(toFullPath, folder.Name));
            }
            await DeleteFolder(fromFullPath);
        }

        public static async Task MoveFile(string fromFullPath, string toFullPath)
        {
            StorageFile file = await StorageFile.GetFileFromPathAsync(fromFullPath);
            var toFolderPath = PathHelpers.GetParentPath(toFullPath, "\\");
            var toFolder = await StorageFolder.GetFolderFromPathAsync(toFolderPath);
            var toName = PathHelpers.GetName(toFullPath, "\\");
            await file.MoveAsync(toFolder, toName, NameCollisionOption.ReplaceExisting);
        }

        public static Task MoveOffline(string fullPath, string newPath, string newName)
        {
            // The whole sequence runs on the thread pool as one task, and the returned task
            // completes only after the row has been added back.
            return Task.Run(async () =>
            {
                var item = await OfflineDB.GetItem(fullPath);
                await OfflineDB.Delete(item);
                // Read before the fields below are reassigned, so it still names where the offline
                // copy is now.
                var fromOfflinePath = item.ExtOfflineFullPath;
                //Общее
                item.Path = newPath;
                item.Name = newName;
                item.FullPath = NetFile.GetFullPath(item.Path, item.Name);
                item.OfflinePath = OfflineStorage.GetOfflinePath(item);
                item.OfflineFullPath = OfflineStorage.GetOfflineFullPath(item);
                //После
                var existsFolder = await LocalStorage.ExistsFolder(item.ExtOfflinePath);
                if (!existsFolder)
                {
                    // CreateFolder makes only the last level, so the parent of the new offline
                    // folder must already exist.
                    await LocalStorage.CreateFolder(item.ExtOfflinePath);
                }
                await LocalStorage.MoveFile(fromOfflinePath, item.ExtOfflineFullPath);
                if (item.IsImage)
                {
                    // The thumbnail is moved only for images whose thumbnail file exists;
                    // otherwise ThumbPath keeps its old value.
                    var existsFileToMove = await LocalStorage.ExistsFile(item.ThumbPath);
                    if (existsFileToMove)
                    {
                        var oldThumbPath = item.ThumbPath;
                        item.ThumbPath = NetFile.GetOfflineThumbPath(item.FullPath, item.Size);
                        await LocalStorage.MoveFile(oldThumbPath, item.ThumbPath);

                    }
                }
                // The row is stored again with the new path, name, offline paths and, if moved,
                // thumbnail path.
                await OfflineDB.Add(item);
            });
        }

        public static async Task Delete(IStorageItem file)
        {
            await file.DeleteAsync(StorageDeleteOption.PermanentDelete);
        }

        public static Task Delete(string path, bool isDirectory)
        {
            if (!isDirectory)
            {
                // The two branches differ: DeleteFile ignores a missing file, but DeleteFolder
                // throws if the folder is missing.
                return DeleteFile(path);
            }
            else
            {
                return DeleteFolder(path);
            }
        }

        public static async Task DeleteFile(string path)
        {
            try
            {
                StorageFile file = await StorageFile.GetFileFromPathAsync(path);
                await file.DeleteAsync();
            }
            catch (FileNotFoundException)
            {
            }
        }

        public static Task<DateTime> GetCreationTime(string path, bool isDirectory)
        {
            if (!isDirectory)
            {
                return GetFileCreationTime(path);
            }
            else
            {
                return GetDirectoryCreationTime(path);
            }
        }

        public static async Task<DateTime> GetFileCreationTime(string path)
        {
            try
            {
                StorageFile file = await StorageFile.GetFileFromPathAsync(path);
                
                // DateCreated is a DateTimeOffset, and only its DateTime part is returned, so the
                // offset is dropped.
                return file.DateCreated.DateTime;
            }
            catch (FileNotFoundException)
            {
                // DateTime.MinValue is the marker for a missing file; other errors propagate.
                return DateTime.MinValue;
            }
        }

        public static async Task<DateTime> GetDirectoryCreationTime(string path)
        {
            try
            {
                StorageFolder folder = await StorageFolder.GetFolderFromPathAsync(path);

                return folder.DateCreated.DateTime;
            }
            catch (FileNotFoundException)
            {
                return DateTime.MinValue;
            }
        }

        public static async Task DeleteFolder(string dir)
        {
                var folder = await StorageFolder.GetFolderFromPathAsync(dir);
                // Unlike Delete(IStorageItem), this passes no delete option, and it throws if the
                // folder is missing.
                await folder.DeleteAsync();
        }

        public static async Task DeleteFileIfExists(string path)
        {
            if (await LocalStorage.ExistsFile(path))
            {
                // DeleteFile already ignores a missing file, so the existence check only spares a
                // second lookup.
                await LocalStorage.DeleteFile(path);
            }
        }

        public static async Task DeleteFolderIfExists(string path)
        {
            if (await LocalStorage.ExistsFolder(path))
            {
                await LocalStorage.DeleteFolder(path);
            }
        }

        public static async Task<IRandomAccessStream> OpenFile(string path, FileAccessMode access)
        {
            try
            {
                var file = await StorageFile.GetFileFromPathAsync(path);
                return await file.OpenAsync(access);
            }
            catch (FileNotFoundException)
            {
                // Callers must check for null; GetFileSize relies on this to reach its catch
                // block.
                return null;
            }
        }
        
        /// <summary>
        /// Воз区щает пустое значений, если файл был удален
        /// </summary>
        public static async Task<Stream> OpenReadStream(string fullPath)
        {
            try
            {
                var file = await StorageFile.GetFileFromPathAsync(fullPath);
                // ConfigureAwait(false) lets the rest of the method resume off the caller's
                // synchronization context.
                return await file.OpenStreamForReadAsync().ConfigureAwait(false);
            }
            catch (FileNotFoundException)
            {
                return null;
            }
        }

        public static async Task<Stream> OpenWriteStream(string fullPath)
        {
            // The file must already exist; use OpenWriteStreamAndCreate to make or replace it
            // first.
            var file = await StorageFile.GetFileFromPathAsync(fullPath);
            return await file.OpenStreamForWriteAsync();
        }

        public static async Task<Stream> OpenWriteStreamAndCreate(string fullPath)
        {
            var file = await CreateFile(fullPath);
            return await file.OpenStreamForWriteAsync();
        }

        public static async Task<StorageFile> SaveFromStream(Stream streamFrom, string path, string name)
        {
            var fullPath = Path.Combine(path, name);

            return await SaveFromStream(streamFrom, fullPath);
        }

        public static async Task<StorageFile> SaveFromStream(Stream streamFrom, string fullPath)
        {
            // Any existing file at fullPath is replaced before the copy starts.
            var file = await CreateFile(fullPath);
            using(Stream streamTo = await file.OpenStreamForWriteAsync())
            {
                // Copies from streamFrom's current position to its end; streamFrom is left open
                // for the caller.
                await streamFrom.CopyToAsync(streamTo);
            }
            return file;
        }

        public static async Task<ulong> GetFileSize(string fullPath)
        {
            try
            {
                // When the file is missing, OpenFile gives null, stream.Size then throws, and the
                // catch returns 0.
                using (var stream = await LocalStorage.OpenFile(fullPath, FileAccessMode.Read).ConfigureAwait(false))
                {
                    return stream.Size;
                }
            }
            catch
            {
                // Every failure, including a missing file, reads as size 0.
                return 0;
            }
        }


        public static async Task DeleteFolderFiles(string dir)
        {
            var folder = await StorageFolder.GetFolderFromPathAsync(dir);
            var files = await folder.GetFilesAsync();
            foreach (var file in files)
            {
                // Files named __ApplicationSettings or whose type is ".tmp" are kept, and
                // subfolders are not touched.
                if (file.Name != "__ApplicationSettings" && Portable.Utils.TypeHelpers.FileType(file.Name) != ".tmp")
                {
                    await file.DeleteAsync();
                }
            }
        }

        public static async Task<ulong> GetFolderSize(StorageFolder folder)
        {
            var folders = await folder.GetFoldersAsync();
            ulong size = 0;
            foreach (var memberFolder in folders)
            {
                // Recursion adds every nested level: a folder with a 10-byte file and a subfolder
                // holding a 5-byte file gives 15.
                size += await GetFolderSize(memberFolder);
            }
            size += await GetFolderContentSize(folder);
            return size;
        }

        public static async Task<ulong> GetFolderContentSize(StorageFolder folder)
        {
                // Only the folder's own files are counted here; GetFolderSize adds the subfolders.
                var files = await folder.GetFilesAsync();
                ulong size = 0;
                foreach (var memberFile in files)
                {
                    var props = await memberFile.GetBasicPropertiesAsync();
                    size += props.Size;
                }
                return size;
        }

        public static async Task<List<StorageFile>> GetAllFiles(StorageFolder folder)
        {
            var list = new List<StorageFile>();
            var folders = await folder.GetFoldersAsync();
            foreach (var subFolder in folders)
            {
                // Files from subfolders, found depth first, come before the folder's own files in
                // the result.
                list.AddRange(await GetAllFiles(subFolder));
            }
            var files = await folder.GetFilesAsync();
            list.AddRange(files);
            return list.ToList();
        }

        public static string CombineAndCorrect(string path, string nameToCorrect)
        {
            // Only the name goes through PathHelpers.Correct; the folder path is used as given.
            return Path.Combine(path, PathHelpers.Correct(nameToCorrect));
        }

        public static async Task<IReadOnlyList<StorageFile>> GetFiles(string fullPath)
        {
            var folder = await StorageFolder.GetFolderFromPathAsync(fullPath);
            var files  = await folder.GetFilesAsync();
            return files;
        }
       
        public static async Task<List<StorageFile>> GetFileNames(string fullPath)
        {
            var files = await GetFiles(fullPath);
            return files.ToList();
        }

        public static async Task<IReadOnlyList<StorageFolder>> GetFolders(string fullPath)
        {
            var folder = await StorageFolder.GetFolderFromPathAsync(fullPath);
            return await folder.GetFoldersAsync();

        }
        
        public static async Task<List<StorageFolder>> GetFoldersNames(string fullPath)
        {
            var folders = await GetFolders(fullPath);
            return folders.ToList();
        }

        public static async Task<ulong>  GetFreeSpace(StorageFolder folder)
        {
            var props =  await folder.Properties.RetrievePropertiesAsync(new string[] { "System.FreeSpace" });
            // The value of the System.FreeSpace property is in bytes, and TotalFreeSpace turns it
            // into a signed long.
            return (ulong) props["System.FreeSpace"];
        }

        public static string SimplifyLocalPath(string fullPath)
        {
            // fullPath must start with the local folder path, because that many leading characters
            // are cut: "<local>\a\b.txt" becomes "/a/b.txt". A shorter path throws
            // ArgumentOutOfRangeException.
            return fullPath.Remove(0, ApplicationData.Current.LocalFolder.Path.Length).Replace('\\', '/');
        }
    }
}
