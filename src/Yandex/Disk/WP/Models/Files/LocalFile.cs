/*
 * Represents a file or folder in local device storage and keeps its thumbnail and preview files in
 * step with it. Thumbnail and preview names are built from an MD5 hash of the item's path plus its
 * byte length, so a derived file is found again only while both stay unchanged; thumbnails live
 * under the cache folder with a "_99" suffix, previews under the temp folder without one. Move
 * therefore relocates the derived files first, while the source still exists to give its length,
 * and only then moves the item itself. The static helpers copy or move the derived files through
 * LocalStorage and return whether anything was done.
 */
using System;
using System.Windows.Media.Imaging;
using System.Collections.Generic;
using Yandex.Disk.WP.Portable.Utils;
using System.IO;
using System.Windows;
using Yandex.Disk.WP.Portable.Lang;
using Yandex.Disk.WP.Portable;
using Yandex.Disk.WP.Storage;
using Yandex.Disk.WP.Utils;
using System.Threading.Tasks;
using Windows.Storage;
using PathHelpers = Yandex.Disk.WP.Portable.Utils.PathHelpers;

namespace Yandex.Disk.WP.Models.Files
{
    using System.Runtime.Serialization;

    using Elements;

    /// <summary>
    /// Of the members declared here, only Path is marked as a data member for serialization.
    /// </summary>
    [DataContract]
    public class LocalFile : BaseFile
    {
        public LocalFile(bool isDir, string locDir, string name)
        {
            IsDirectory = isDir;
            // An empty directory is kept as is; any other value is normalized by CorrectPathL, and
            // FullPath and every derived thumbnail name are built from the stored form.
            Path = locDir == string.Empty ? locDir : PathHelpers.CorrectPathL(locDir);
            Name = name;
        }

        public string DisplayName { get { return Name; } }


        private bool? _hasThumb;
        public bool hasThumb
        {
            get
            {
                // The result is cached on the first read, so a thumbnail created or deleted
                // afterwards is not seen by this instance.
                if (!_hasThumb.HasValue)
                {
                    // thumbPath reads Size, which opens the file, so this check needs the file
                    // itself to exist, not just its thumbnail.
                    _hasThumb = File.Exists(thumbPath);
                }
                return (bool)_hasThumb;
            }
        }

        /// <summary>
        /// Имаж не выгружается - нет у него механизма Dispose
        /// </summary>
        public BitmapImage ImageFile
        {
            get
            {
                // Loads only once; if SetSource fails, the catch leaves an empty BitmapImage
                // assigned, so later reads neither retry nor enter this block again.
                if (_ImageFile == null && IsImage && hasThumb)
                {
                    _ImageFile = new BitmapImage();
                    try
                    {
                        using (var stream = GetThumbStream())
                        {
                            _ImageFile.SetSource(stream);
                        }
                    }
                    catch
                    {
                    }
                    
                }

                // Raised on every read, so bindings on IsIconVisible are refreshed each time the
                // image is fetched.
                NotifyPropertyChanged("IsIconVisible");

                return _ImageFile;
            }
            set
            {
                _ImageFile = value;
                NotifyPropertyChanged("IsIconVisible");
                NotifyPropertyChanged("ImageFile");
            }
        }

        /// <summary>
        /// The icon depends only on the type and on whether this is a folder, so it is looked up
        /// again on every read.
        /// </summary>
        public Object IconData { get { return SysHelpers.GetIconData(Type, IsDirectory); } }

        [DataMember]
        public string Path { get; set; }
        public Stream ImageFileStream { get; set; }

        public override bool IsCanBeSavedPhone
        {
            get
            {
                // Images are recognized from the name alone, while music uses the IsMusic check.
                return TypeHelpers.IsImage(Name) || IsMusic;
            }
        }

        public string thumbPreviewPath
        {
            // Preview names use both the full path and the current length, so a file whose content
            // length changes gets a different preview path.
            get { return GetThumbPreviewPath(FullPath, Size); }
        }
        public string thumbPath
        {
            get { return GetThumbPath(FullPath, Size); }
        }
        public string cachePath
        {
            get { return GetCachedPath(FullPath); }
        }

        public override string FullPath
        {
            get { return PathHelpers.SimpleCombine(Path, Name); }
        }

        public string SizeString
        {
            get
            {
                // Zero covers folders as well as empty files, and both show no size text.
                if (Size == 0)
                {
                    return string.Empty;

                }
                return BytesInString(Size);
            }
        }

        public long Size
        {
            get
            {
                if (IsDirectory)
                {
                    return 0;
                }
                // The length is read from disk on every call, and File.OpenRead throws if the file
                // is not present at FullPath.
                using (var stream = File.OpenRead(FullPath))
                {
                    return stream.Length;
                }
            }
        }

        public Stream GetThumbStream()
        {
            // FileShare.ReadWrite lets the thumbnail stay open for reading while another handle
            // writes to it.
            return File.Open(thumbPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        }

        public static string GetCachedPath(string path)
        {
            // Unlike thumbnails, the network cache copy is named by the corrected path itself
            // rather than by a hash.
            return System.IO.Path.Combine(Storage.Temp.Folder.Path, TempFolders.NetCache, PathHelpers.Correct(path));
        }

        /// <summary>
        /// Отличается от LocalStorage только тем, что можно проверить, есть ли все необходимое для превьюшек и в случае чего - вызывать методы из LocalFile для смены всех нужных файлов
        /// </summary>
        public static async Task<bool> ThumbCopy(string oldPath, string newdPath)
        {
            // These one-argument overloads read the length from disk, so both oldPath and newdPath
            // must already name existing files.
            var oldthumb = GetThumbPath(oldPath);
            var newthumb = GetThumbPath(newdPath);
            if (await LocalStorage.ExistsFile(oldthumb))
            {
                // An existing destination thumbnail is left untouched and reported as false;
                // MoveWithCheck instead overwrites.
                if (await LocalStorage.ExistsFile(newthumb))
                {
                    return false;
                }
                await LocalStorage.CopyFile(oldthumb, newthumb);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Отличается от LocalStorage только тем, что можно проверить, есть ли все необходимое для превьюшек и в случае чего - вызывать методы из LocalFile для смены всех нужных файлов
        /// </summary>
        public static async Task<bool> ThumbMove(string oldPath, string newdPath, long size)
        {
            return await LocalFile.MoveWithCheck(GetThumbPath(oldPath, size), GetThumbPath(newdPath, size));
        }

        /// <summary>
        /// Сейчас почти только для превьюшек и тумб
        /// </summary>
        public static async Task<bool> MoveWithCheck(string oldPath, string newdPath)
        {
            if (await LocalStorage.ExistsFile(oldPath))
            {
                if (await LocalStorage.ExistsFile(newdPath))
                {
                    // The destination is removed first so that the move can take its place; the
                    // result is false only when the source is missing.
                    await LocalStorage.DeleteFile(newdPath);
                }
                await LocalStorage.MoveFile(oldPath, newdPath);
                return true;
            }
            return false;
        }


        public static async Task<bool> CopyWithCheck(string srcPath, string destPath)
        {
            if (await LocalStorage.ExistsFile(srcPath))
            {
                if (await LocalStorage.ExistsFile(destPath))
                {
                    // Returns false both when the source is missing and when the destination
                    // already exists, so nothing is ever overwritten.
                    return false;
                }
                await LocalStorage.CopyFile(srcPath, destPath);
                return true;
            }
            return false;
        }


        /// <summary>
        /// Отличается от LocalStorage только тем, что можно проверить, есть ли все необходимое для превьюшек и в случае чего - вызывать методы из LocalFile для смены всех нужных файлов
        /// </summary>
        public async Task<bool> ThumbCopy(string newdPath)
        {
            return await LocalFile.ThumbCopy(FullPath, newdPath);
        }

        public async Task<bool> ThumbPreviewMove(string oldPath, string newPath)
        {
            // Size is read from this instance, so the file at FullPath must exist even though the
            // two path arguments may differ from it.
            return await LocalFile.ThumbPreviewMove(oldPath, newPath, Size);
        }


        public static async Task<bool> ThumbPreviewMove(string oldPath, string newdPath, long size)
        {
            // Both paths go through CorrectPathR before hashing, while ThumbPreviewCopy hashes its
            // paths unchanged.
            return await LocalFile.MoveWithCheck(GetThumbPreviewPath(PathHelpers.CorrectPathR(oldPath), size), GetThumbPreviewPath(PathHelpers.CorrectPathR(newdPath), size));
        }

        public async Task<bool> ThumbPreviewCopy(string oldPath, string newPath)
        {
            return await LocalFile.ThumbPreviewCopy(oldPath, newPath, Size);
        }

        public static async Task<bool> ThumbPreviewCopy(string oldPath, string newdPath, long size)
        {
            var src = LocalFile.GetThumbPreviewPath(oldPath, size);
            var dest = LocalFile.GetThumbPreviewPath(newdPath, size);
            return await LocalFile.CopyWithCheck(src, dest);
        }

        public static string GetThumbPreviewPath(string path, long size)
        {
            return System.IO.Path.Combine(Storage.Temp.Folder.Path, TempFolders.LocalPreview, GetFileHashedName(path, size));
        }

        public static string GetThumbPreviewPath(string path)
        {
            return System.IO.Path.Combine(Storage.Temp.Folder.Path, TempFolders.LocalPreview, GetFileHashedName(path));
        }

        public static string GetThumbPath(string path, long sz)
        {
            // For example "/a.jpg" with 2048 bytes becomes the MD5 of "/a.jpg", then "_2048_99",
            // inside the cache thumbnails folder.
            return System.IO.Path.Combine(Storage.Cache.Folder.Path, CacheFolders.LocalThumbs, GetFileHashedName(path, sz) + "_99");
        }

        public static string GetThumbPath(string path)
        {
            // This overload hashes the path exactly as given, without the leading slash that the
            // sized overload adds, so both give the same name only for paths that already start
            // with "/".
            return System.IO.Path.Combine(Storage.Cache.Folder.Path, CacheFolders.LocalThumbs, GetFileHashedName(path) + "_99");
        }

        public static string BytesInString(long Size)
        {
            // Values up to and including 1048576 are shown in KB, so 1536 gives "1.5 KB" and
            // exactly 1 MiB gives "1024 KB"; 2621440 falls to the next line and gives "2.5 MB".
            if (Size <= 1048576) return (Size / 1024f).ToString("0.#", System.Globalization.CultureInfo.InvariantCulture) + " " + Lang.KB;
            if (Size <= 1073741824) return (Size / 1048576f).ToString("0.#", System.Globalization.CultureInfo.InvariantCulture) + " " + Lang.MB;
            return (Size / 1073741824f).ToString("0.#", System.Globalization.CultureInfo.InvariantCulture) + " " + Lang.GB;
        }

        public async Task<bool> Exists()
        {
            if (IsDirectory)
            {
                return await LocalStorage.ExistsFolder(FullPath);
            }
            return await LocalStorage.ExistsFile(FullPath);
        }

        /// <summary>
        /// Declared async void, so callers cannot await the deletion or catch its exceptions.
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
            var now = DateTime.Now;
            var extension = ".jpg";
            // The current local time goes into the name as yyyyMMdd_HHmmss, so two names made
            // within the same second are identical.
            return baseName + now.ToString("yyyyMMdd") +
                "_" + now.ToString("HHmmss") + extension;
        }

        public static string GetPhotoNameWithDate(string baseName, DateTime date, string ext = ".JPG", string addinfo = "")
        {
            // An explicitly empty extension falls back to ".JPG", the same as when the argument is
            // omitted.
            if (ext == string.Empty)
            {
                ext = ".JPG";
            }
            // addinfo is inserted after the time and before the extension.
            return baseName + date.ToString("yyyyMMdd") +
                "_" + date.ToString("HHmmss") + addinfo + ext;
        }


        public async Task Move(string toPath)
        {
            // The target keeps the same Name; this instance's own Path is not updated after the
            // move.
            var thisPath = System.IO.Path.Combine(toPath, Name);
            if (IsFile)
            {
                // Thumbnails must move first because their names need the file's length, which
                // Size can read only while the file is still at FullPath.
                await MoveFileThumbs(this, thisPath);

                await LocalStorage.MoveFile(FullPath, thisPath);
            }
            else
            {
                // The walk reads lengths from the old location, so it has to finish before the
                // folder itself is moved.
                await MoveThumbsForDirectoryItems(FullPath, thisPath);
                await LocalStorage.MoveFolder(FullPath, thisPath);
            }
        }

        //Потенциальная проблема - прерывания процесса упаковки и прочего в процессе перемещения файла и создание неконсистентности

        public static async Task MoveFileThumbs(LocalFile item, string newFullPath)
        {
            // Only images have thumbnails and previews to move; for other files nothing happens.
            if (item.IsImage)
            {
                // Thumbnails and previews are moved with the same length, since moving does not
                // change the file's content.
                await LocalFile.ThumbMove(item.FullPath, newFullPath, item.Size);
                await LocalFile.ThumbPreviewMove(item.FullPath, newFullPath, item.Size);
            }
        }


        /// <summary>
        /// Recurses into each subfolder, and the whole walk is awaited by Move.
        /// </summary>
        public static async Task MoveThumbsForDirectoryItems(string FullPath, string newFullPath)
        {
            IReadOnlyList<StorageFile> files;
            IReadOnlyList<StorageFolder> folders;
            var folder = await StorageFolder.GetFolderFromPathAsync(FullPath);

            files = await folder.GetFilesAsync();
            folders = await folder.GetFoldersAsync();

            foreach (var file in files)
            {
                // Each item is rebuilt as a LocalFile so that MoveFileThumbs can read its type and
                // size from the old location.
                var item = new LocalFile(false, FullPath, file.Name);
                await LocalFile.MoveFileThumbs(item, System.IO.Path.Combine(newFullPath, item.Name));
            }

            foreach (var subfolder in folders)
            {
                await LocalFile.MoveThumbsForDirectoryItems(System.IO.Path.Combine(FullPath, subfolder.Name), System.IO.Path.Combine(newFullPath, subfolder.Name));
            }
        }

        public static string GetFileHashedName(string path)
        {
            using (Stream stream = File.Open(path, FileMode.Open, FileAccess.Read))
            {
                // This overload opens the file, so it throws when the path does not exist.
                return path.GetMd5Hash() + "_" + stream.Length;
            }
        }

        public static string GetBaseHashedName(string path)
        {
            if (!path.StartsWith("/"))
            {
                path = "/" + path;
            }
            // The added leading slash makes "a/b.jpg" and "/a/b.jpg" hash alike; the trailing
            // underscore is there so the caller can append the length.
            return path.GetMd5Hash() + "_";
        }


        public static string GetFileHashedName(string path, long len)
        {
            return GetBaseHashedName(path) + len;
        }

    }
}
