using System;
using System.Threading.Tasks;
using Windows.Foundation;
using Yandex.Disk.WP.Elements;
using Yandex.Disk.WP.Portable.Lang;
using Yandex.Disk.WP.Portable.Net;
using Yandex.Disk.WP.Portable.Utils;
using Yandex.Disk.WP.Storage;
using Windows.Storage;
using System.Runtime.Serialization;
using System.IO;
using System.Globalization;

namespace Yandex.Disk.WP.Models.Files
{
    [DataContract]
    public class LocalFile : BaseFile
    {
        private bool? _hasThumb=null;
        public LocalFile(bool isDir, string locDir, string name)
        {
            IsDirectory = isDir;
            // An empty folder is kept as-is, and only non-empty folders are normalised through
            // CorrectPathL.
            Path = locDir == String.Empty ? locDir : PathHelpers.CorrectPathL(locDir);
            Name = name;
        }

        public string DisplayName
        {
            get { return Name; }
        }

        [DataMember]
        public string Path { get; set; }
        public Stream ImageFileStream { get; set; }

        public override bool IsCanBeSavedPhone { get { return TypeHelpers.IsImage(Name) || IsMusic; } }

        public string thumbPreviewPath
        {
            get
            {
                return GetThumbPreviewPath(FullPath, Size);
            }
        }
        public string thumbPath
        {
            get
            {
                return GetThumbPath(FullPath, Size);
            }
        }
        public string cachePath
        {
            get//Кеш от нетворк возможен!!
            {
                return GetCachedPath(FullPath);
            }
        }

        public override string FullPath
        {
            get
            {
                return PathHelpers.SimpleCombine(Path, Name, "\\");
            }
        }

        public string SizeString
        {
            get
            {
                // Size is 0 for directories, so folders, like empty files, show no size text.
                if(Size == 0) { return String.Empty; }
                return BytesInString(Size);
            }
        }

        public long Size
        {
            get
            {
                if (IsDirectory) { return 0; }
                else
                {
                    // This blocks on the asynchronous size lookup. The value is read again on
                    // every access, and every thumbnail path property goes through it.
                    return (long)LocalStorage.GetFileSize(FullPath).Result;
                }                
            }
        }

        public static string GetCachedPath(string path)
        {
            // The cache path is kept under the temp folder. Thumbnails are kept under the cache
            // folder instead.
            return System.IO.Path.Combine(Storage.Temp.Folder.Path, TempFolders.NetCache, PathHelpers.Correct(path));
        }

public static async Task<bool> ThumbCopy(String oldPath, String newdPath)
{
    var src_thumb_path = GetThumbPath(oldPath);
    var dest_thumb_path = GetThumbPath(newdPath);
    if (await LocalStorage.ExistsFile(src_thumb_path))
    {
        // Если нет файла нового ThumbFath то копируем то
        if (!await LocalStorage.ExistsFile(dest_thumb_path))
        {
            await LocalStorage.CopyFile(src_thumb_path, dest_thumb_path);
            return true;
        }
    }
    return false;
}
        public static async Task<bool> ThumbMove(String oldPath, String newdPath, long size)
        {
            var src_thumb_path = GetThumbPath(oldPath, size);
            var dest_thumb_path = GetThumbPath(newdPath, size);
            return await MoveWithCheck(src_thumb_path, dest_thumb_path);
        }
        public static async Task<bool> MoveWithCheck(String oldPath, String newdPath)
        {
            // A move replaces a file already at the destination. It returns false and does nothing
            // when the source is missing.
            if (await LocalStorage.ExistsFile(oldPath))
            {
                if (await LocalStorage.ExistsFile(newdPath))
                {
                    await LocalStorage.DeleteFile(newdPath);
                }
                await LocalStorage.MoveFile(oldPath, newdPath);
                return true;
            }
            return false;
        }

        public static async Task<bool> CopyWithCheck(String srcPath, String destPath)
        {
            // Если нет файла нового ThumbFath то копируем то
            if (await LocalStorage.ExistsFile(srcPath))
            {
                // A copy never overwrites, so it returns false when the destination already
                // exists.
                if (!await LocalStorage.ExistsFile(destPath))
                {
                   await LocalStorage.CopyFile(srcPath, destPath);
                   return true;
                }
            }
            return false;
        }

        public async Task<bool> ThumbCopy(String  newdPath)
        {
            return await ThumbCopy(FullPath, newdPath);
        }
        
        public async Task<bool> ThumbPreviewMove(String oldPath, String newPath)
        {
            return await ThumbPreviewMove(oldPath, newPath, Size);
        }
        public static async Task<bool> ThumbPreviewMove(String oldPath, String newdPath, long size)
        {
            // Only the preview move passes the paths through CorrectPathR before hashing. The
            // preview copy hashes the paths as given, so both must use the same path form to reach
            // the same file.
            var src_thumb_path = GetThumbPreviewPath(PathHelpers.CorrectPathR(oldPath), size);
            var dest_thumb_path = GetThumbPreviewPath(PathHelpers.CorrectPathR(newdPath), size);
            return await MoveWithCheck(src_thumb_path, dest_thumb_path);
        }
        public async Task<bool> ThumbPreviewCopy(String oldPath, String newPath)
        {
            return await ThumbPreviewCopy(oldPath, newPath, Size);
        }
        public static async Task<bool> ThumbPreviewCopy(String oldPath, String newdPath, long size)
        {
            var src_thumb_path = GetThumbPreviewPath(oldPath, size);
            var dest_thumb_path = GetThumbPreviewPath(newdPath, size);
            return await CopyWithCheck(src_thumb_path, dest_thumb_path);
        }

        public static string GetThumbPreviewPath(String path, long size)
        {

            return System.IO.Path.Combine(Storage.Temp.Folder.Path, TempFolders.LocalPreview, GetFileHashedName(path, size));
        }

        public static string GetThumbPreviewPath(String path)
        {

            return System.IO.Path.Combine(Storage.Temp.Folder.Path, TempFolders.LocalPreview, GetFileHashedName(path));
        }

        

        public static String GetThumbPath(String path, long sz)
        {
            // The thumbnail name holds both the path hash and the size, so a file whose size
            // changes gets a new thumbnail name. The "_99" suffix keeps it apart from the preview
            // name with the same hash.
            return System.IO.Path.Combine(Storage.Cache.Folder.Path, CacheFolders.LocalThumbs, GetFileHashedName(path, sz) + "_99");
        }
        public static String GetThumbPath(String path)
        {
            return System.IO.Path.Combine(Storage.Cache.Folder.Path, CacheFolders.LocalThumbs, GetFileHashedName(path) + "_99");
        }

        public static string BytesInString(long Size)
        {
            // These are binary units. 1536 bytes gives "1.5 KB", exactly 1048576 bytes still gives
            // "1024 KB", and 1572864 bytes gives "1.5 MB". The invariant culture always uses "."
            // as the separator.
            if (Size <= (1024 * 1024)) { return ((float)Size / 1024).ToString("0.#", CultureInfo.InvariantCulture) + " " + Lang.KB; }
            if (Size <= (1024 * 1024 * 1024)) { return ((float)Size / 1048576).ToString("0.#", CultureInfo.InvariantCulture) + " " + Lang.MB; }
            return ((float)Size / 1073741824).ToString("0.#", CultureInfo.InvariantCulture) + " " + Lang.GB;
        }

        public async Task<bool> Exists()
        {
            if (IsDirectory) { return await LocalStorage.ExistsFolder(FullPath); }
            return await LocalStorage.ExistsFile(FullPath);
        }

        /// <summary>
        /// This is async void, so callers cannot await the delete or catch its exceptions.
        /// </summary>
        public async void Delete()
        {
            if (IsDirectory)
            {
                await LocalStorage.DeleteFolder(FullPath);
            }
            else
            {
                await LocalStorage.DeleteFile(FullPath);
            }
        }

        public async void DeleteIfExists()
        {
            if (IsDirectory)
            {
                await LocalStorage.DeleteFolderIfExists(FullPath);
            }
            else
            {
                await LocalStorage.DeleteFileIfExists(FullPath);
            }
        }

        public static string GetPhotoName(string baseName)
        {
            DateTime now = DateTime.Now;
            // Local time is used. The result is baseName + yyyyMMdd + "_" + HHmmss + ".jpg", so
            // two photos taken within the same second get the same name.
            var name = baseName + now.ToString("yyyyMMdd");
            return (name + "_" + now.ToString("HHmmss") + ".jpg");
        }
        public static string GetPhotoNameWithDate(string baseName, DateTime date,string ext=".JPG",string addinfo="")
        {
            // An explicit empty extension falls back to ".JPG", the same as when the argument is
            // left out.
            if (ext==string.Empty) { ext = ".JPG"; }
            var name = baseName +date.ToString("yyyyMMdd");
            // addinfo goes between the time and the extension.
            return (name + "_" + date.ToString("HHmmss") + addinfo + ext);
        }

        public async static void MoveFileThumbs(LocalFile item,string newFullPath)
        {
            if (item.IsImage)
            {
                // The size is passed in by the caller because the source thumbnail name depends on
                // it. It has to match the size the thumbnail was stored under.
                await LocalFile.ThumbMove(item.FullPath, newFullPath,item.Size);
                await LocalFile.ThumbPreviewMove(item.FullPath, newFullPath, item.Size);
            }
        }
              
        
        public async static void MoveThumbsForDirectoryItems(String FullPath, String newFullPath)
        {
            // This walks subfolders recursively. Because these methods are async void, neither the
            // child moves nor the recursion are awaited, and the caller cannot tell when they
            // finish or whether they failed.
            var stFile = await Windows.Storage.StorageFolder.GetFolderFromPathAsync(FullPath);
            var files = await stFile.GetFilesAsync();
            var dirs = await stFile.GetFoldersAsync();
            foreach (var file in files)
            {
                var tempItem = new LocalFile(false, FullPath, file.Name);
                MoveFileThumbs(tempItem, System.IO.Path.Combine(newFullPath, tempItem.Name));
            }
            foreach (var dir in dirs)
            {
                MoveThumbsForDirectoryItems(System.IO.Path.Combine(FullPath,dir.Name), System.IO.Path.Combine(newFullPath, dir.Name));
            }
        }
        public static string GetFileHashedName(string path)
        {
            // Unlike the two-argument overload, this one reads the size from disk and does not add
            // a leading "/", so for the same path and size the two overloads only give the same
            // name when the path already starts with "/".
            return path.GetHashCode().ToString() +"_" + LocalStorage.GetFileSize(path).Result;
        }
        public static string GetBaseHashedName(string path)
        {
            // The leading "/" is added so "a/b" and "/a/b" hash to the same base name.
            if (!path.StartsWith("/"))
            {
                path = "/"+path;
            }
            // The name is the string hash of the path plus "_", and the callers append the size,
            // giving a form like "<hash>_2048".
            return path.GetHashCode().ToString() + "_";
        }
        public static string GetFileHashedName(string path, long len)
        {
            return GetBaseHashedName(path) + len;
        }
    }
}
