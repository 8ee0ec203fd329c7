using System;
using System.IO;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Windows.Storage;
using SQLite;
using WebDav;
using Windows.Networking.BackgroundTransfer;
using Yandex.Disk.WP.Elements;
using Yandex.Disk.WP.Portable.Types;
using Yandex.Disk.WP.Portable.Utils;
using LocalStorage = Yandex.Disk.WP.Storage.LocalStorage;

namespace Yandex.Disk.WP.Models.Files
{
    /// <summary>
    /// One file or folder from the cloud listing; stored as a SQLite row keyed by FullPath and
    /// serialized by DataContract, so renaming a member changes both the table column and the
    /// serialized field.
    /// </summary>
    [DataContract]
    public class NetFile : BaseFile
    {
        #region fields

        private string _fullPath;

        private string _key;

        private double _offlineProgress;

        private string _path;

        private Progress<DownloadOperation> _progress;

        private OfflineStatus _status;

        private string _statusMesage;

        private string _thumbPath;

        private long _size;

        #endregion

        #region constructors

        public NetFile()
        {
            Size = 0;
            Name = string.Empty;
            FullPath = string.Empty;
            _key = string.Empty;
            FolderHash = -1;
        }

        public NetFile(string name, Prop prop, NetFile parent)
        {
            // A trailing slash marks a folder; it is removed from Name but still decides
            // IsDirectory below.
            Name = name.EndsWith("/") ? name.Substring(0, name.Length - 1) : name;
            // A property set with no content type is also treated as a folder, so a file the
            // server sends without a content type shows up as a directory.
            IsDirectory = name.EndsWith("/") || (prop != null && prop.getcontenttype == null);
            ParentDirectory = parent;
            IsOpeningLocal = false;
            FolderHash = -1;
            Status = OfflineStatus.Not;
            FolderIndex = 0;
            if (IsDirectory)
            {
                // Only the top camera folder counts as the root, meaning either no parent or a
                // parent at "/"; a folder of the same name deeper down is not a root.
                IsRootPhotoCamera = Name.Equals(AutoUploadClient.PhotoDirName) && (ParentDirectory == null || ParentDirectory.FullPath == "/");
                // The camera flag is inherited, so every folder under the root camera folder also
                // gets it. The parent must be built first.
                IsPhotoCamera = (parent != null && parent.IsPhotoCamera) || IsRootPhotoCamera;
            }
            if (prop != null)
            {
                if (prop.mpfs_file_id != null) MpfsId = prop.mpfs_file_id;
                if (prop.getetag != null) Etag = prop.getetag;
                // long.Parse throws on a non-numeric length; only null or empty falls back to 0.
                Size = string.IsNullOrEmpty(prop.getcontentlength) ? 0 : long.Parse(prop.getcontentlength);
                IsReadOnly = prop.@readonly;
                CreationTime = string.IsNullOrEmpty(prop.creationdate)
                    ? DateTime.MinValue
                    : DateTime.Parse(prop.creationdate);
                PublicUrl = prop.public_url == null ? string.Empty : prop.public_url;
                ContentType = prop.getcontenttype == null ? string.Empty : prop.getcontenttype;
                // A share is shown only at the highest shared folder; anything under a shared
                // parent gets false even if the server marks it shared.
                Shared = !HasSharedParent() && prop.shared;
                if (prop.etime != 0) ExifTime = prop.etime.ConvertFromUnixTimestamp();
                // The check uses the raw name, while the removal is on Name, which has already
                // lost its trailing slash.
                if (Name.StartsWith("/") && name.Length > 1) Name = Name.Remove(0, 1);
            }
        }

        #endregion

        #region properties

        [DataMember]
        [Indexed]
        public override string Name
        {
            get { return _name; }
            set
            {
                // Returning early on an equal value keeps NameLocal and DisplayName from being
                // rebuilt and stops needless notifications.
                if (_name == value) return;
                _name = value;
                NameLocal = _name.Correct();
                // Line breaks in a name would break single-line display, so DisplayName swaps them
                // for spaces.
                DisplayName = _name.Replace('\n', ' ');
                NotifyPropertyUpdated("Name");
            }
        }

        [Indexed]
        [DataMember]
        public string DisplayName { get; set; }

        [Indexed]
        [DataMember]
        public string MpfsId { get; set; }

        [Ignore]
        [DataMember]
        public bool IsExistsOnline { get; set; }

        [Indexed]
        [DataMember]
        public string NameLocal { get; set; }

        [Ignore]
        public Progress<DownloadOperation> Progress
        {
            get { return _progress; }
            set
            {
                // Detaching the old handler first keeps a replaced download from still updating
                // this item.
                if (_progress != null) _progress.ProgressChanged -= ProgressChanged;
                _progress = value;
                if (_progress != null) _progress.ProgressChanged += ProgressChanged;
                // Every new or cleared progress source starts again from 0.
                OfflineProgress = 0;
            }
        }

        [Ignore]
        [DataMember]
        public string Key
        {
            get
            {
                // The date group is computed once and cached; changing ExifTime later does not
                // refresh it unless Key is cleared.
                if (!string.IsNullOrEmpty(_key)) return _key;
                _key = GetKey();
                return _key;
            }
            set => _key = value;
        }

        [Ignore]
        public bool IsHasTooLongLocalPath =>
            !((ApplicationData.Current.LocalFolder.Path.Length + FullPath.Length).IsCorrectPathLength());

        [Ignore]
        [DataMember]
        public NetFile ParentDirectory { get; set; }

        [Indexed]
        [DataMember]
        public DateTime CreationTime { get; set; }

        [DataMember]
        public DateTime ExifTime { get; set; }

        [Indexed]
        [DataMember]
        public override long Size
        {
            get { return _size; }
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
        public bool IsPhotoCameraItem => ParentDirectory != null && ParentDirectory.IsPhotoCamera;

        [Indexed]
        [DataMember]
        public bool Shared { get; set; }

        [Indexed]
        [DataMember]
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

        /// <summary>
        /// The static vv switch turns off the menu for every item at once.
        /// </summary>
        [Ignore]
        public bool HasMenu => !vv && (!IsReadOnly || !IsDirectory || !IsOffline || FolderIndex != 0);

        [Indexed]
        [DataMember]
        public override string Etag { get; set; }

        [Indexed]
        [DataMember]
        public DateTime LastUpdateTime { get; set; }

        [Indexed]
        [DataMember]
        public DateTime LastCheckTime { get; set; }

        [Indexed]
        [DataMember]
        public long FolderIndex { get; set; }

        [Indexed]
        [DataMember]
        public string OfflinePath { get; set; }

        [Indexed]
        [DataMember]
        public string OfflineFullPath { get; set; }

        public string ExtOfflinePath => System.IO.Path.Combine(ApplicationData.Current.LocalFolder.Path, OfflinePath);

        public string ExtOfflineFullPath => System.IO.Path.Combine(ApplicationData.Current.LocalFolder.Path, OfflineFullPath);

        [Indexed]
        [DataMember]
        public string OfflineSubFolderPath { get; set; }

        [Indexed]
        [DataMember]
        public OfflineStatus Status
        {
            get { return _status; }
            set
            {
                _status = value;
                NotifyPropertyUpdated("Status");
                // These derived flags depend on Status and are not raised by anything else, so a
                // new Status-based property must be added here.
                NotifyPropertyUpdated("IsOffline");
                NotifyPropertyUpdated("IsNotOffline");
                NotifyPropertyUpdated("IsDownloadToOffline");
                NotifyPropertyUpdated("IsDownloadToOfflineFile");
                NotifyPropertyUpdated("IsSyncingOfflineFolder");
                NotifyPropertyUpdated("IsPendingOfflineFolder");
            }
        }

        [Ignore]
        public bool IsOffline => Status != OfflineStatus.Not;

        [Ignore]
        public bool IsSyncing => Status == OfflineStatus.Syncing || Status == OfflineStatus.Pending;

        [Ignore]
        public bool IsSynced => Status == OfflineStatus.Synced;

        [Ignore]
        public bool IsCanOpenOffline => !string.IsNullOrEmpty(OfflineFullPath);

        [Ignore]
        public bool IsNotOffline => !IsOffline;

        [Ignore]
        public bool HasStatus => !string.IsNullOrEmpty(StatusMessage);

        [Ignore]
        public bool IsSizeVisible => IsFile && !HasStatus;

        [Indexed]
        public string StatusMessage
        {
            get { return _statusMesage; }
            set
            {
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

        [Indexed]
        [DataMember]
        public override string Path
        {
            get
            {
                // A null path is worked out from the parent once and then cached; if the parent
                // moves, this keeps the old value until it is set again.
                if (_path == null) _path = ParentDirectory == null ? string.Empty : ParentDirectory.FullPath;
                return _path;
            }
            set { _path = value; }
        }

        [Ignore]
        public double OfflineProgress
        {
            get { return _offlineProgress; }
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
        public bool IsDownloadToOffline =>
            Status != OfflineStatus.Not && Status != OfflineStatus.Synced && !HasStatus;

        [Ignore]
        public bool IsDownloadToOfflineFile => IsDownloadToOffline && IsFile;

        [Ignore]
        public bool IsSyncingOfflineFolder => Status == OfflineStatus.Syncing && IsDirectory;

        [Ignore]
        public bool IsPendingOfflineFolder => Status == OfflineStatus.Pending && IsDirectory;

        [Ignore]
        public string SizeText => IsDirectory ? string.Empty : Size.ToString();

        [Ignore]
        public bool HasBottomInfo => Shared || !IsDirectory || PublicUrl != string.Empty;

        [Ignore]
        public bool IsFullAccessAndShared => !IsReadOnly || Shared;

        [Ignore]
        public bool IsFullAccess => !IsReadOnly;

        [Ignore]
        public bool IsFullAccessSharedDirectory => IsFullAccess && Shared && IsDirectory && !HasStatus;

        [Ignore]
        public bool IsReadOnlySharedDirectory => IsReadOnly && Shared && IsDirectory && !HasStatus;

        [Ignore]
        public bool IsCanMove => IsFullAccess || IsReadOnlySharedDirectory;

        [Ignore]
        public bool HasShareSign => (Shared && IsDirectory) || !string.IsNullOrEmpty(PublicUrl);

        [Ignore]
        public bool IsFullItem => CreationTime != DateTime.MinValue && (IsCanMove || IsFile);

        [Ignore]
        public string DisplayFullPath => FullPath.Replace('\n', ' ') + "/";

        [PrimaryKey]
        [DataMember]
        [Indexed]
        public override string FullPath
        {
            get
            {
                // FullPath is the primary key. It is built lazily from Path and Name and cached,
                // so renaming does not change it unless it is reset.
                if (_fullPath == null) _fullPath = GetFullPath(Path, Name);
                return _fullPath;
            }
            set { _fullPath = value; }
        }

        [Ignore]
        public bool IsCanStreamVideo => Name.IsCanStreamVideo();

        [Ignore]
        public string ThumbPreviewPath => GetThumbPreviewPath(FullPath, Size);

        /// <summary>
        /// Полный путь к превью файла в Temp папке
        /// </summary>
        [Indexed]
        public string ThumbPath
        {
            get
            {
                if (_thumbPath == null)
                    _thumbPath = IsImage
                        ? GetThumbPath(FullPath, Size)
                        : string.Empty;
                return _thumbPath;
            }
            set { _thumbPath = value; }
        }

        [Ignore]
        public string ThumbOfflinePath => GetOfflineThumbPath(FullPath, Size);

        [Ignore]
        public string CachePath => LocalFile.GetCachedPath(FullPath);

        /// <summary>
        /// Files under 256000 bytes use the full cached copy as their preview; larger ones use the
        /// thumbnail.
        /// </summary>
        [Ignore]
        public string CachePreviewPath => Size < 256000 ? CachePath : ThumbPath;

        [Ignore]
        public string SizeString => IsDirectory ? string.Empty : LocalFile.BytesInString(Size);

        #endregion

        #region notify-property

        private string GetKey()
        {
            if (IsDirectory) return Portable.Lang.Lang.Folders;
            // Year 1 means ExifTime was never set (DateTime.MinValue), because the constructor
            // skips an etime of 0.
            if (ExifTime.Year == 1) return Portable.Lang.Lang.WithoutDate;
            var t = DateTime.Now;
            var d = t - ExifTime;
            // Groups use rolling 24-hour windows, not calendar days; a photo from 30 hours ago
            // counts as Yesterday.
            if (d.TotalDays <= 1) return Portable.Lang.Lang.Today;
            if (d.TotalDays <= 2) return Portable.Lang.Lang.Yesterday;
            if (d.TotalDays <= 7) return Portable.Lang.Lang.SevenDays;
            if (t.Month == ExifTime.Month && t.Year == ExifTime.Year) return Portable.Lang.Lang.ThisMonth;
            // Older items are grouped by the "y" year-month pattern of the current culture.
            return ExifTime.ToString("y");
        }

        public void SetOfflineInfo(NetFile offline)
        {
            if (this == offline) return;
            // Only files carry local paths and a download id; for folders, only the status fields
            // are copied.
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
            Progress = null;
            OfflineProgress = 0;
            OfflineFullPath = null;
            OfflinePath = null;
            Status = OfflineStatus.Not;
            StatusMessage = string.Empty;
        }

        public void UpdateOfflineInfo(NetFile offline)
        {
            if (this == offline) return;
            SetOfflineInfo(offline);
            // The download progress is taken over only when the content changed (different Etag)
            // or this item has none of its own.
            if (offline.Progress != null && (offline.Etag != Etag || Progress == null))
                Progress = offline.Progress;
            Etag = offline.Etag;
            Size = offline.Size;
            OfflineProgress = offline.OfflineProgress;
            if (IsImage) ThumbPath = offline.ThumbPath;
        }

        public async void ProgressChanged(object sender, DownloadOperation downloadOperation)
        {
            // Size is assumed to be greater than 0. With a size of 0 the division gives infinity
            // or NaN. Example: 512000 of 1024000 bytes gives 50.
            var percentage = 100 * ((double)downloadOperation.Progress.BytesReceived / Size);
            // Values of 5% or below are ignored, so the bar stays at 0 until the download is past
            // 5%.
            if (percentage > 5) OfflineProgress = percentage;
        }

        public static string GetFullPath(string path, string name)
        {
            var path2 = path;
            // A one-character path means the root "/". Without this the result would be "//name";
            // with it, "/" + "a" gives "/a". Path must not be null.
            if (path2.Length == 1) path2 = string.Empty;
            return path2 + "/" + name;
        }

        public async Task<bool> ThumbMove(string oldPath, string newPath)
        {
            return await LocalFile.ThumbMove(oldPath, newPath, Size);
        }

        public async Task<bool> ThumbPreviewMove(string oldPath, string newPath)
        {
            return await ThumbPreviewMove(oldPath, newPath, Size);
        }

        public static async Task<bool> ThumbPreviewMove(string oldPath, string newdPath, long size)
        {
            // Thumbnail names are hashed from path and size, so a move must rebuild the name for
            // both the old path and the new one.
            var pathSmall = GetThumbPreviewPath(oldPath, size);
            var thumbPath = GetThumbPreviewPath(newdPath, size);
            return await LocalFile.MoveWithCheck(pathSmall, thumbPath);
        }

        public async Task DeleteCache()
        {
            if (IsFile)
            {
                await LocalStorage.DeleteFileIfExists(CachePath);
                if (IsImage)
                {
                    await LocalStorage.DeleteFileIfExists(ThumbPath);
                    await LocalStorage.DeleteFileIfExists(ThumbPreviewPath);
                }
            }
            else await LocalStorage.DeleteFolderIfExists(CachePath);
        }

        public static string GetThumbPath(string path, long sz)
        {
            return System.IO.Path.Combine(Storage.Temp.Folder.Path, TempFolders.NetThumbs,
                        LocalFile.GetFileHashedName(path, sz));
        }

        public static string GetOfflineThumbPath(string path, long sz)
        {
            return System.IO.Path.Combine(Yandex.Disk.WP.Storage.Cache.Folder.Path, CacheFolders.LocalThumbs, LocalFile.GetFileHashedName(path, sz));
        }

        public static string GetThumbPreviewPath(string path, long sz)
        {
            return System.IO.Path.Combine(Storage.Temp.Folder.Path, TempFolders.NetPreview,
                        LocalFile.GetFileHashedName(path, sz));
        }

        public async Task<bool> ThumbCopy(string newdPath)
        {
            return await LocalFile.ThumbCopy(CachePath, newdPath);
        }

        public void UpdatePublicInfo()
        {
            NotifyPropertyUpdated("HasShareSign");
            NotifyPropertyUpdated("HasBottomInfo");
        }

        private bool HasSharedParent()
        {
            var parent = this;
            // Walks every ancestor and stops at the first shared one.
            while (parent.ParentDirectory != null)
            {
                if (parent.ParentDirectory.Shared) return true;
                parent = parent.ParentDirectory;
            }
            return false;
        }

        #endregion
    }
}
