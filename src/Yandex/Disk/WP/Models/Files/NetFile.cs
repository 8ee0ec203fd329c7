/*
 * Represents one remote Disk entry, file or folder, as a view model that is also stored in SQLite
 * and serialized through data contracts, with FullPath as the primary key. Instances are built
 * from a WebDav Prop and a parent NetFile, and most path values are worked out lazily from that
 * parent chain. Offline download state moves between instances through SetOfflineInfo,
 * UpdateOfflineInfo and ClearOfflineInfo, and a download's Progress object drives OfflineProgress.
 * Many properties are derived flags for binding, so each setter raises change notifications for
 * the dependent properties too. Thumbnail, preview and cache file locations are built from a hash
 * of the full path and the size, so a rename has to move those files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Xml.Serialization;
using SQLite;
using WebDav;
using Windows.Networking.BackgroundTransfer;
using Windows.Storage;
using Windows.UI.Notifications;
using Yandex.Disk.WP.Elements;
using Yandex.Disk.WP.Portable.Lang;
using Yandex.Disk.WP.Portable.Types;
using Yandex.Disk.WP.Portable.Utils;
using Yandex.Disk.WP.Storage;
using Yandex.Disk.WP.Utils;
using Yandex.Disk.WP.AlriRia;
namespace Yandex.Disk.WP.Models.Files
{
    [DataContract]
    public class NetFile : BaseFile
    {
        public NetFile()
        {
            Size = 0;
            Name = string.Empty;
            FullPath = string.Empty;
            // Setting an empty key makes the Key getter work the key out again on first read.
            _key = string.Empty;
            FolderHash = -1;
        }

        /// <summary>
        /// A folder by its full path, such as the root "/".
        /// </summary>
        public NetFile(string fullPath)
            : this()
        {
            // The full path is given directly, so FullPath never falls back to being built from
            // Path and Name here.
            IsDirectory = true;
            FullPath = fullPath;
            Name = PathHelpers.GetName(fullPath);
        }

        public static NetFile CreateRootNetFolder()
        {
            return new NetFile("/");
        }

        /// <summary>
        /// Does not chain to the parameterless constructor, so FullPath stays unset and is built on
        /// first read from the parent's FullPath plus Name. For example, a parent "/Docs" and name
        /// "a.txt" give "/Docs/a.txt".
        /// </summary>
        public NetFile(string name, Prop prop, NetFile parent)
        {
            // A trailing slash marks a folder in the listing: "Photos/" becomes Name "Photos" with
            // IsDirectory true. An entry whose prop has no content type also counts as a folder.
            Name = name.EndsWith("/") ? name.Substring(0, name.Length - 1) : name;
            IsDirectory = name.EndsWith("/") || prop != null && prop.getcontenttype == null;
            // ParentDirectory must be set before HasSharedParent and the camera checks below,
            // because both walk or read the parent.
            ParentDirectory = parent;
            IsOpeningLocal = false;
            FolderHash = -1;
            Status = OfflineStatus.None;
            FolderIndex = 0;
            if (IsDirectory)
            {
                // Only the camera-upload folder that sits directly under the root, or has no
                // parent, is the root camera folder. Folders below it inherit IsPhotoCamera from
                // their parent.
                IsRootPhotoCamera = Name.Equals(AutoUploadClient.PhotoDirName)
                                    && (ParentDirectory == null || ParentDirectory.FullPath == "/");
                IsPhotoCamera = parent != null && parent.IsPhotoCamera || IsRootPhotoCamera;
            }
            if (prop != null)
            {
                if (prop.mpfs_file_id != null)
                {
                    MpfsId = prop.mpfs_file_id;
                }
                if (prop.getetag != null)
                {
                    Etag = prop.getetag;
                }
                // An empty content length gives 0. Any other text goes through long.Parse, which
                // throws if it is not a number.
                Size = string.IsNullOrEmpty(prop.getcontentlength) ? 0 : long.Parse(prop.getcontentlength);
                IsReadOnly = prop.@readonly;
                CreationTime = string.IsNullOrEmpty(prop.creationdate) ? DateTime.MinValue : DateTime.Parse(prop.creationdate);
                PublicUrl = prop.public_url == null ? string.Empty : prop.public_url;
                ContentType = prop.getcontenttype == null ? string.Empty : prop.getcontenttype;
                // An entry is flagged as shared only when no ancestor is flagged, so only the
                // topmost shared folder in a chain carries the flag.
                Shared = !HasSharedParent() && prop.shared;
                // With etime 0 the ExifTime stays at its default (year 1), and GetKey then groups
                // the file under "without date".
                if (prop.etime != 0)
                {
                    ExifTime = TimeHelpers.ConvertFromUnixTimestamp(prop.etime);
                }
                if (Name.StartsWith("/") && name.Length > 1)
                {
                    Name = Name.Remove(0, 1);
                }
            }
        }

        private string _fullPath;
        private string _key;
        private double _offlineProgress;

        private string _path;
        private Progress<DownloadOperation> _progress;
        private OfflineStatus _status;
        private string _statusMesage;
        private string _thumbPath;
        private long _size;
        [DataMember]
        [Indexed]
        public override string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // Returning early on an unchanged name avoids recomputing NameLocal and
                // DisplayName and raising a needless notification.
                if (_name == value)
                {
                    return;
                }
                _name = value;
                NameLocal = PathHelpers.Correct(_name);
                // Newlines in a name are shown as spaces, for example "a\nb" is shown as "a b".
                DisplayName = _name.Replace('\n', ' ');
                NotifyPropertyUpdated("Name");
            }
        }
        [Indexed]
        [DataMember]
        public string DisplayName { get; set; }
        [DataMember]
        [Indexed]
        public string MpfsId { get; set; }
        [DataMember]
        [Ignore]
        public bool IsExistsOnline { get; set; }
        [DataMember]
        [Indexed]
        public string NameLocal { get; set; }
        [Ignore]
        public Progress<DownloadOperation> Progress
        {
            get
            {
                return _progress;
            }
            set
            {
                // The handler is detached from the old Progress object before the new one is
                // attached. Otherwise an old download would keep updating this item.
                if (_progress != null)
                {
                    _progress.ProgressChanged -= ProgressChanged;
                }
                _progress = value;
                if (_progress != null)
                {
                    _progress.ProgressChanged += ProgressChanged;
                }
                // Every new assignment, including null, resets the shown progress to zero.
                OfflineProgress = 0;
            }
        }
        [DataMember]
        [Ignore]
        public string Key
        {
            get
            {
                // The computed key is cached. The date bucket is fixed at the first read and does
                // not move as time passes, unless Key is set again.
                if (!string.IsNullOrEmpty(_key))
                {
                    return _key;
                }
                return _key = GetKey();
            }
            set
            {
                _key = value;
            }
        }
        [Ignore]
        public bool IsHasTooLongLocalPath
        {
            get
            {
                // Checks the combined length of the app's local folder path and FullPath, the path
                // an offline copy would take under local storage.
                return !PathHelpers.IsCorrectPathLength(ApplicationData.Current.LocalFolder.Path.Length + FullPath.Length);
            }
        }
        [DataMember]
        [Ignore]
        public NetFile ParentDirectory { get; set; }
        [DataMember]
        [Indexed]
        public DateTime CreationTime { get; set; }
        [DataMember]
        public DateTime ExifTime { get; set; }
        [Indexed]
        [DataMember]
        public override long Size
        {
            get
            {
                return _size;
            }
            set
            {
                _size = value;
                NotifyPropertyUpdated("SizeString");
            }
        }
        [Indexed]
        [DataMember]
        public bool IsRootPhotoCamera { get; set; }
        [Indexed]
        [DataMember]
        public bool IsPhotoCamera { get; set; }
        [Ignore]
        public bool IsPhotoCameraItem
        {
            get
            {
                return ParentDirectory != null && ParentDirectory.IsPhotoCamera;
            }
        }
        [Indexed]
        [DataMember]
        public bool Shared { get; set; }
        [DataMember]
        [Indexed]
        public string PublicUrl { get; set; }

        public static bool vv { get; set; }
        public static bool vvo { get; set; }
        [Indexed]
        [DataMember]
        public int FolderHash { get; set; }
        [Indexed]
        [DataMember]
        public bool IsOpeningLocal { get; set; }
        [Indexed]
        [DataMember]
        public static string ImageSign { get; set; }
        [Indexed]
        [DataMember]
        public string ContentType { get; set; }
        [Ignore]
        public bool HasMenu
        {
            get
            {
                // False whenever static vv is true. Otherwise the menu is hidden only for a
                // read-only folder that is offline and has FolderIndex 0.
                return !vv && (!IsReadOnly || !IsDirectory || !IsOffline || FolderIndex != 0);
            }
        }
        [Indexed]
        [DataMember]
        public override string Etag { get; set; }
        [DataMember]
        [Indexed]
        public DateTime LastUpdateTime { get; set; }
        [Indexed]
        [DataMember]
        public DateTime LastCheckTime { get; set; }
        [DataMember]
        [Indexed]
        public long FolderIndex { get; set; }
        [DataMember]
        [Indexed]
        public string OfflinePath { get; set; }
        [DataMember]
        [Indexed]
        public string OfflineFullPath { get; set; }
        public string ExtOfflinePath
        {
            get
            {
                // OfflinePath is stored relative to the app's local folder, so it is made absolute
                // here on each read.
                return System.IO.Path.Combine(ApplicationData.Current.LocalFolder.Path, OfflinePath);
            }
        }
        public string ExtOfflineFullPath
        {
            get
            {
                return System.IO.Path.Combine(ApplicationData.Current.LocalFolder.Path, OfflineFullPath);
            }
        }
        [DataMember]
        [Indexed]
        public string OfflineSubFolderPath { get; set; }
        [DataMember]
        [Indexed]
        public OfflineStatus Status
        {
            get
            {
                return _status;
            }
            set
            {
                // The offline flags below are all derived from Status, so each one is notified
                // here to keep bindings in step.
                _status = value;
                NotifyPropertyUpdated("Status");
                NotifyPropertyUpdated("IsOffline");
                NotifyPropertyUpdated("IsNotOffline");
                NotifyPropertyUpdated("IsDownloadToOffline");
                NotifyPropertyUpdated("IsDownloadToOfflineFile");
                NotifyPropertyUpdated("IsSyncingOfflineFolder");
                NotifyPropertyUpdated("IsPendingOfflineFolder");
            }
        }
        [Ignore]
        public bool IsOffline
        {
            get
            {
                return Status != OfflineStatus.None;
            }
        }

        [Ignore]
        public bool IsSyncing
        {
            get
            {
                return Status == OfflineStatus.Syncing || Status == OfflineStatus.Pending;
            }
        }

        [Ignore]
        public bool IsSynced
        {
            get
            {
                return Status == OfflineStatus.Synced;
            }
        }


        [Ignore]
        public bool IsCanOpenOffline
        {
            get
            {
                return !string.IsNullOrEmpty(OfflineFullPath);
            }
        }
        [Ignore]
        public bool IsNotOffline
        {
            get
            {
                return !IsOffline;
            }
        }
        [Ignore]
        public bool HasStatus
        {
            get
            {
                return !string.IsNullOrEmpty(StatusMessage);
            }
        }
        [Ignore]
        public bool IsSizeVisible
        {
            get
            {
                return IsFile && !HasStatus;
            }
        }
        [Indexed]
        public string StatusMessage
        {
            get
            {
                return _statusMesage;
            }
            set
            {
                // The message changes HasStatus, and that hides the size and the shared-folder
                // badges, so those are notified too.
                _statusMesage = value;
                NotifyPropertyUpdated("StatusMessage");
                NotifyPropertyUpdated("HasStatus");
                NotifyPropertyUpdated("IsSizeVisible");
                NotifyPropertyUpdated("IsFullAccessSharedDirectory");
                NotifyPropertyUpdated("IsReadOnlySharedDirectory");
            }
        }
        [DataMember]
        [Indexed]
        public string DownloadGuid { get; set; }
        [DataMember]
        [Indexed]
        public override string Path
        {
            get
            {
                // Path is cached on first read from the parent's FullPath, or is empty when there
                // is no parent. Later changes to the parent are not reflected.
                if (_path == null)
                {
                    _path = ParentDirectory == null ? string.Empty : ParentDirectory.FullPath;
                }
                return _path;
            }
            set
            {
                _path = value;
            }
        }
        [Ignore]
        public double OfflineProgress
        {
            get
            {
                return _offlineProgress;
            }
            set
            {
                _offlineProgress = value;
                NotifyPropertyUpdated("OfflineProgress");
                NotifyPropertyUpdated("IsDownloadToOffline");
                NotifyPropertyUpdated("IsDownloadToOfflineFile");
                NotifyPropertyUpdated("IsDownloadToOfflineFolder");
            }
        }

        [Ignore]
        public bool IsDownloadToOffline
        {
            get
            {
                // True while an offline download is in progress: the item is marked offline, is
                // not yet Synced, and carries no status message such as an error.
                return Status != OfflineStatus.None && Status != OfflineStatus.Synced && !HasStatus;
            }
        }
        [Ignore]
        public bool IsDownloadToOfflineFile
        {
            get
            {
                return IsDownloadToOffline && IsFile;
            }
        }
        [Ignore]
        public bool IsSyncingOfflineFolder
        {
            get
            {
                return Status == OfflineStatus.Syncing && IsDirectory;
            }
        }
        [Ignore]
        public bool IsPendingOfflineFolder
        {
            get
            {
                return Status == OfflineStatus.Pending && IsDirectory;
            }
        }
        [Ignore]
        public string SizeText
        {
            get
            {
                if (IsDirectory)
                {
                    return string.Empty;
                }
                return Size.ToString();
            }
        }
        [Ignore]
        public bool HasBottomInfo
        {
            get
            {
                // An item has a bottom line when it is a shared item, a file, or PublicUrl differs
                // from the empty string.
                return Shared || !IsDirectory || PublicUrl != string.Empty;
            }
        }
        [Ignore]
        public bool IsFullAccessAndShared
        {
            get
            {
                return !IsReadOnly || Shared;
            }
        }
        [Ignore]
        public bool IsFullAccess
        {
            get
            {
                return !IsReadOnly;
            }
        }
        [Ignore]
        public bool IsFullAccessSharedDirectory
        {
            get
            {
                return IsFullAccess && Shared && IsDirectory && !HasStatus;
            }
        }
        [Ignore]
        public bool IsReadOnlySharedDirectory
        {
            get
            {
                return IsReadOnly && Shared && IsDirectory && !HasStatus;
            }
        }
        [Ignore]
        public bool IsCanMove
        {
            get
            {
                // A read-only item can still be moved when it is a shared folder with no status
                // message.
                return IsFullAccess || IsReadOnlySharedDirectory;
            }
        }
        [Ignore]
        public bool HasShareSign
        {
            get
            {
                return Shared && IsDirectory || !string.IsNullOrEmpty(PublicUrl);
            }
        }
        [Ignore]
        public bool IsFullItem
        {
            get
            {
                // CreationTime keeps DateTime.MinValue when the prop had no creation date. Such
                // partly filled items are not treated as full items.
                return CreationTime != DateTime.MinValue && (IsCanMove || IsFile);
            }
        }
        [Ignore]
        public string DisplayFullPath
        {
            get
            {
                // Always ends with a slash, for example FullPath "/Docs" is shown as "/Docs/".
                return FullPath.Replace('\n', ' ') + "/";
            }
        }
        [Indexed]
        [DataMember]
        [PrimaryKey]
        public override string FullPath
        {
            get
            {
                // Built once from Path and Name, then cached. Renaming afterwards does not change
                // FullPath unless it is set.
                if (_fullPath == null)
                {
                    _fullPath = GetFullPath(Path, Name);
                }
                return _fullPath;
            }
            set
            {
                _fullPath = value;
            }
        }
        [Ignore]
        public bool HasThumb
        {
            get
            {
                return File.Exists(ThumbPath);
            }
        }
        [Ignore]
        public System.Windows.Media.Imaging.BitmapImage ImageFile
        {
            get
            {
                // The thumbnail is loaded only for images whose thumbnail file is already on disk.
                // A later call to RefreshImageFile may fetch it from the network.
                if (_ImageFile == null && IsImage && HasThumb)
                {
                    _ImageFile = new System.Windows.Media.Imaging.BitmapImage();
                    // Any failure while reading the thumbnail is ignored. The created BitmapImage
                    // stays cached, so the load is not tried again until ImageFile or ThumbPath is
                    // set.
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
                NotifyPropertyUpdated("IsIconVisible");
                return _ImageFile;
            }
            set
            {
                _ImageFile = value;
                NotifyPropertyUpdated("IsIconVisible");
                NotifyPropertyUpdated("ImageFile");
            }
        }
        [Ignore]
        public bool IsCanStreamVideo
        {
            get
            {
                return TypeHelpers.IsCanStreamVideo(Name);
            }
        }
        [Ignore]
        public string ThumbPreviewPath
        {
            get
            {
                return GetThumbPreviewPath(FullPath, Size);
            }
        }
        [Indexed]
        public string ThumbPath
        {
            get
            {
                // Non-images get an empty path, so HasThumb is false for them without building a
                // hashed file name.
                if (_thumbPath == null)
                {
                    if (IsImage)
                    {
                        _thumbPath = GetThumbPath(FullPath, Size);
                    }
                    else
                    {
                        _thumbPath = string.Empty;
                    }
                }
                return _thumbPath;
            }
            set
            {
                // A new path clears the cached bitmap, so the next ImageFile read loads from the
                // new location.
                _thumbPath = value;
                ImageFile = null;
                NotifyPropertyUpdated("ImageFile");
            }
        }

        [Ignore]
        public string ThumbOfflinePath
        {
            get
            {
                return GetOfflineThumbPath(FullPath, Size);
            }
        }
        [Ignore]
        public string CachePath
        {
            get
            {
                return LocalFile.GetCachedPath(FullPath);
            }
        }
        [Ignore]
        public string CachePreviewPath
        {
            get
            {
                // Files of 256000 bytes or more use the small thumbnail as their preview, and
                // smaller ones use the full cached copy. For example, 300000 bytes gives
                // ThumbPath.
                if (Size >= 256000)
                {
                    return ThumbPath;
                }
                return CachePath;
            }
        }

        [Ignore]
        public string SizeString
        {
            get
            {
                if (IsDirectory)
                {
                    return string.Empty;
                }
                return LocalFile.BytesInString(Size);
            }
        }

        [Ignore]
        public object IconData
        {
            get
            {
                return SysHelpers.GetIconData(Type, IsDirectory, IsRootPhotoCamera, IsImage);
            }
        }
        private string GetKey()
        {
            // Folders always fall in one group. Files are grouped by how long ago their EXIF time
            // was, using the current local time.
            if (IsDirectory)
            {
                return Lang.Folders;
            }
            // Year 1 is the DateTime default, meaning the prop carried no EXIF time.
            if (ExifTime.Year == 1)
            {
                return Lang.WithoutDate;
            }
            var now = DateTime.Now;
            var span = now - ExifTime;
            // The buckets are cumulative: a photo taken 30 hours ago has TotalDays 1.25, so it
            // lands in Yesterday. One taken 5 days ago lands in SevenDays.
            if (span.TotalDays <= 1)
            {
                return Lang.Today;
            }
            if (span.TotalDays <= 2)
            {
                return Lang.Yesterday;
            }
            if (span.TotalDays <= 7)
            {
                return Lang.SevenDays;
            }
            // Older than a week but in the current calendar month, for example the 2nd of this
            // month when today is the 20th.
            if (now.Month == ExifTime.Month && now.Year == ExifTime.Year)
            {
                return Lang.ThisMonth;
            }
            // Anything older is grouped by the year-month format pattern "y" in the current
            // culture.
            return ExifTime.ToString("y");
        }
        public void SetOfflineInfo(NetFile offline)
        {
            // A reference check: copying an instance onto itself is skipped.
            if (this == offline)
            {
                return;
            }
            // Local file locations and the download id only apply to files. Folders take over just
            // the status, message and folder index.
            if (offline.IsFile)
            {
                OfflineFullPath = offline.OfflineFullPath;
                OfflinePath = offline.OfflinePath;
                DownloadGuid = offline.DownloadGuid;
            }
            Status = offline.Status;
            StatusMessage = offline.StatusMessage;
            FolderIndex = offline.FolderIndex;
        }
        public void ClearOfflineInfo()
        {
            // Assigning null detaches the ProgressChanged handler from any running download.
            Progress = null;
            OfflineProgress = 0;
            OfflineFullPath = null;
            OfflinePath = null;
            Status = OfflineStatus.None;
            StatusMessage = string.Empty;
        }
        public void UpdateOfflineInfo(NetFile offline)
        {
            if (this == offline)
            {
                return;
            }
            SetOfflineInfo(offline);
            if (offline.Progress != null)
            {
                // The other progress object is adopted when the content changed (a different Etag)
                // or when no progress is attached yet. This comparison must happen before Etag is
                // copied below, or it would always see equal tags.
                if (offline.Etag != Etag || Progress == null)
                {
                    Progress = offline.Progress;
                }
            }
            Etag = offline.Etag;
            Size = offline.Size;
            OfflineProgress = offline.OfflineProgress;
            if (IsImage)
            {
                // Setting ThumbPath also drops the cached bitmap, so the image reloads from the
                // other item's thumbnail location.
                ThumbPath = offline.ThumbPath;
            }
        }

        /// <summary>
        /// Attached to Progress&lt;DownloadOperation&gt;.ProgressChanged and runs for each reported
        /// update.
        /// </summary>
        public async void ProgressChanged(object sender, Windows.Networking.BackgroundTransfer.DownloadOperation downloadOperation)
        {
            // Percent of Size received. For example, 512000 of 1024000 bytes gives 50.
            var progress = 100.0 * (1.0 * downloadOperation.Progress.BytesReceived / Size);
            // Values of 5 percent or less are not shown, so the bar keeps its last value or zero
            // early in the download.
            if (progress > 5)
            {
                OfflineProgress = progress;
            }
            // When the transfer is paused for lack of network and free storage is below this
            // file's size, the downloader is asked to cancel operations by size.
            if (downloadOperation.Progress.Status == BackgroundTransferStatus.PausedNoNetwork && LocalStorage.FreeSpace < Size)
            {
                await OfflineDownloader.CancelAllOperationsBySize();
            }
        }


        public static string GetFullPath(string path, string name)
        {
            // A one-character path is treated as the root: ("/", "a") gives "/a", while ("/Docs",
            // "a") gives "/Docs/a".
            return (path.Length == 1 ? string.Empty : path) + '/' + name;
        }
        public Stream GetThumbStream()
        {
            // FileShare.ReadWrite lets the thumbnail be opened while another writer or reader
            // holds it.
            return File.Open(ThumbPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        }
        public Stream GetOfflineThumbStream()
        {
            return File.Open(ThumbOfflinePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        }

        public async void RefreshImageFile()
        {
            // A small "XS" preview is downloaded to ThumbPath only when the service can work,
            // there is a connection, the item is an image and no thumbnail exists yet.
            if (WebDavData.CanWork && IsImage && NetHelpers.IsConnected() && !HasThumb)
            {
                _ImageFile = await global::WebDav.AlriRia.GetPreviewImage(this, ThumbPath, "XS");
            }
            // IsIconVisible is raised every time. ImageFile is raised only when a bitmap exists.
            NotifyPropertyUpdated("IsIconVisible");
            if (_ImageFile != null)
            {
                NotifyPropertyUpdated("ImageFile");
            }
        }

        /// <summary>
        /// Must run while Name still holds the old name, because the old path is built from Name
        /// and the new one from newName.
        /// </summary>
        public async Task FinishRename(string newName)
        {
            if (IsOffline)
            {
                // Offline items are handed to offline storage to rename. Otherwise only the
                // preview thumbnail file is moved, and only when a thumbnail exists.
                await OfflineStorage.Rename(this, newName);
            }
            else if (HasThumb)
            {
                // Avoids a double slash at the root: Path "/" with name "a" gives "/a", while Path
                // "/Docs" gives "/Docs/a".
                var separator = Path == "/" ? string.Empty : "/";
                var oldPath = Path + separator + Name;
                var newPath = Path + separator + newName;
                await ThumbPreviewMove(oldPath, newPath);
            }
        }
        public async Task<bool> ThumbMove(string oldPath, string newPath)
        {
            // Passes Size along because the thumbnail file names are hashed from both path and
            // size.
            return await LocalFile.ThumbMove(oldPath, newPath, Size);
        }

        public async Task<bool> ThumbPreviewMove(string oldPath, string newPath)
        {
            return await NetFile.ThumbPreviewMove(oldPath, newPath, Size);
        }

        public static async Task<bool> ThumbPreviewMove(string oldPath, string newdPath, long size)
        {
            // Both names use the same size, so the move keeps the preview matched to the same
            // content under the new path.
            var oldThumbPath = NetFile.GetThumbPreviewPath(oldPath, size);
            var newThumbPath = NetFile.GetThumbPreviewPath(newdPath, size);
            return await LocalFile.MoveWithCheck(oldThumbPath, newThumbPath);
        }
        public async Task DeleteCache()
        {
            // For files the cached copy is removed, plus the thumbnail and preview files for
            // images. For folders the whole cached folder is removed.
            if (IsFile)
            {
                await LocalStorage.DeleteFileIfExists(CachePath);
                if (IsImage)
                {
                    await LocalStorage.DeleteFileIfExists(ThumbPath);
                    await LocalStorage.DeleteFileIfExists(ThumbPreviewPath);
                }
            }
            else
            {
                await LocalStorage.DeleteFolderIfExists(CachePath);
            }
        }

        public static string GetThumbPath(string path, long sz)
        {
            // Network thumbnails sit in the temp folder under a name hashed from the remote path
            // and size. A change to either one gives a different file.
            return System.IO.Path.Combine(Yandex.Disk.WP.Storage.Temp.Folder.Path, TempFolders.NetThumbs, LocalFile.GetFileHashedName(path, sz));
        }
        public static string GetOfflineThumbPath(string path, long sz)
        {
            // Thumbnails for offline items sit in the cache folder rather than the temp folder.
            return System.IO.Path.Combine(Yandex.Disk.WP.Storage.Cache.Folder.Path, CacheFolders.LocalThumbs, LocalFile.GetFileHashedName(path, sz));
        }
        public static string GetThumbPreviewPath(string path, long sz)
        {
            return System.IO.Path.Combine(Yandex.Disk.WP.Storage.Temp.Folder.Path, TempFolders.NetPreview, LocalFile.GetFileHashedName(path, sz));
        }
        public async Task<bool> ThumbCopy(string newdPath)
        {
            // Copies from this item's cached file location to the given path.
            return await LocalFile.ThumbCopy(CachePath, newdPath);
        }
        /// <summary>
        /// Call after Shared or PublicUrl changes outside this class, because those auto-properties
        /// raise no notifications themselves.
        /// </summary>
        public void UpdatePublicInfo()
        {
            NotifyPropertyUpdated("HasShareSign");
            NotifyPropertyUpdated("HasBottomInfo");
        }

        private bool HasSharedParent()
        {
            // Walks up from the direct parent to the top of the chain and stops at the first
            // shared ancestor. The item itself is not checked.
            var folder = this;
            while (folder.ParentDirectory != null)
            {
                if (folder.ParentDirectory.Shared)
                {
                    return true;
                }
                folder = folder.ParentDirectory;
            }
            return false;
        }
    }
}
