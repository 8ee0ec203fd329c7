// Stand-in for WinRT Windows.Storage (the app's folders, files, streams and settings): the phone's app
// data lives under one folder of this machine, named by the environment variable PHONE_DATA (else
// "phone-data" in the temporary folder): Local, LocalCache, Temp, Settings (LocalSettings, persisted as
// on the phone) and the libraries: Pictures/Camera Roll, Pictures/Saved Pictures and Music. Paths
// written with "\" are mapped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage.FileProperties;
using Windows.Storage.Streams;

namespace Windows.Storage
{
    public sealed class ApplicationData
    {
        static ApplicationData _current;
        static readonly object _lock = new object();

        internal readonly string Root;

        ApplicationData(string root)
        {
            Root = root;
            LocalFolder = StorageFolder.Open(Path.Combine(root, "Local"));
            LocalCacheFolder = StorageFolder.Open(Path.Combine(root, "LocalCache"));
            TemporaryFolder = StorageFolder.Open(Path.Combine(root, "Temp"));
            LocalSettings = new ApplicationDataContainer(Path.Combine(root, "Settings", "settings.json"));
        }

        public static ApplicationData Current
        {
            get
            {
                lock (_lock)
                {
                    var root = Environment.GetEnvironmentVariable("PHONE_DATA");
                    if (string.IsNullOrEmpty(root))
                        root = Path.Combine(Path.GetTempPath(), "phone-data");
                    root = Path.GetFullPath(root);
                    if (_current == null || _current.Root != root)
                        _current = new ApplicationData(root);
                    return _current;
                }
            }
        }

        public StorageFolder LocalFolder { get; private set; }
        public StorageFolder LocalCacheFolder { get; private set; }
        public StorageFolder TemporaryFolder { get; private set; }
        public ApplicationDataContainer LocalSettings { get; private set; }
    }

    public static class KnownFolders
    {
        public static StorageFolder CameraRoll
        {
            get { return StorageFolder.Open(Path.Combine(ApplicationData.Current.Root, "Pictures", "Camera Roll")); }
        }

        public static StorageFolder SavedPictures
        {
            get { return StorageFolder.Open(Path.Combine(ApplicationData.Current.Root, "Pictures", "Saved Pictures")); }
        }

        public static StorageFolder MusicLibrary
        {
            get { return StorageFolder.Open(Path.Combine(ApplicationData.Current.Root, "Music")); }
        }
    }

    public sealed class ApplicationDataContainer
    {
        internal ApplicationDataContainer(string file)
        {
            Values = new ApplicationDataContainerSettings(file);
        }

        public ApplicationDataContainerSettings Values { get; private set; }
    }

    /// <summary>
    /// The settings dictionary: a missing key reads as null, and every change is written to the file.
    /// </summary>
    public sealed class ApplicationDataContainerSettings : IDictionary<string, object>
    {
        readonly string _file;
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        internal ApplicationDataContainerSettings(string file)
        {
            _file = file;
            if (!File.Exists(file)) return;
            foreach (var p in JsonDocument.Parse(File.ReadAllText(file)).RootElement.EnumerateObject())
                _values[p.Name] = FromText(p.Value.GetProperty("type").GetString(), p.Value.GetProperty("value").GetString());
        }

        static object FromText(string type, string text)
        {
            switch (type)
            {
                case "Guid": return Guid.Parse(text);
                case "DateTimeOffset": return DateTimeOffset.Parse(text, CultureInfo.InvariantCulture);
                case "DateTime": return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                default: return Convert.ChangeType(text, Type.GetType("System." + type), CultureInfo.InvariantCulture);
            }
        }

        void Save()
        {
            lock (_values)
            {
                var data = new Dictionary<string, Dictionary<string, string>>();
                foreach (var kv in _values)
                    data[kv.Key] = new Dictionary<string, string>
                    {
                        { "type", kv.Value.GetType().Name },
                        { "value", kv.Value is DateTime ? ((DateTime)kv.Value).ToString("o") : Convert.ToString(kv.Value, CultureInfo.InvariantCulture) }
                    };
                Directory.CreateDirectory(Path.GetDirectoryName(_file));
                File.WriteAllText(_file, JsonSerializer.Serialize(data));
            }
        }

        public object this[string key]
        {
            get { lock (_values) { object v; return _values.TryGetValue(key, out v) ? v : null; } }
            set { lock (_values) { _values[key] = value; Save(); } }
        }

        public bool ContainsKey(string key) { lock (_values) return _values.ContainsKey(key); }
        public bool Remove(string key) { lock (_values) { var r = _values.Remove(key); Save(); return r; } }
        public void Add(string key, object value) { this[key] = value; }
        public bool TryGetValue(string key, out object value) { lock (_values) return _values.TryGetValue(key, out value); }
        public void Clear() { lock (_values) { _values.Clear(); Save(); } }
        public ICollection<string> Keys { get { lock (_values) return new List<string>(_values.Keys); } }
        public ICollection<object> Values { get { lock (_values) return new List<object>(_values.Values); } }
        public int Count { get { lock (_values) return _values.Count; } }
        public bool IsReadOnly { get { return false; } }
        public void Add(KeyValuePair<string, object> item) { Add(item.Key, item.Value); }
        public bool Contains(KeyValuePair<string, object> item) { lock (_values) return ((ICollection<KeyValuePair<string, object>>)_values).Contains(item); }
        public void CopyTo(KeyValuePair<string, object>[] array, int index) { lock (_values) ((ICollection<KeyValuePair<string, object>>)_values).CopyTo(array, index); }
        public bool Remove(KeyValuePair<string, object> item) { return Remove(item.Key); }
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() { lock (_values) return new List<KeyValuePair<string, object>>(_values).GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public enum CreationCollisionOption
    {
        GenerateUniqueName,
        ReplaceExisting,
        FailIfExists,
        OpenIfExists
    }

    public enum NameCollisionOption
    {
        GenerateUniqueName,
        ReplaceExisting,
        FailIfExists
    }

    public enum StorageDeleteOption
    {
        Default,
        PermanentDelete
    }

    public enum FileAccessMode
    {
        Read,
        ReadWrite
    }

    [Flags]
    public enum StorageItemTypes
    {
        None = 0,
        File = 1,
        Folder = 2
    }

    public interface IStorageItem
    {
        string Name { get; }
        string Path { get; }
        DateTimeOffset DateCreated { get; }
        IAsyncAction DeleteAsync();
        IAsyncAction DeleteAsync(StorageDeleteOption option);
        bool IsOfType(StorageItemTypes type);
    }

    public interface IStorageFile : IStorageItem
    {
    }

    public sealed class StorageFolder : IStorageItem
    {
        StorageFolder(string path)
        {
            Path = path;
        }

        internal static StorageFolder Open(string path)
        {
            Directory.CreateDirectory(path);
            return new StorageFolder(path);
        }

        /// <summary>A path written with "\" as on the phone, on this machine.</summary>
        internal static string Map(string path)
        {
            return path.Replace('\\', System.IO.Path.DirectorySeparatorChar);
        }

        internal string Combine(string name)
        {
            return System.IO.Path.Combine(Path, Map(name));
        }

        public string Path { get; private set; }
        public string Name { get { return System.IO.Path.GetFileName(Path.TrimEnd(System.IO.Path.DirectorySeparatorChar)); } }
        public DateTimeOffset DateCreated { get { return Directory.GetCreationTime(Path); } }
        public StorageItemContentProperties Properties { get { return new StorageItemContentProperties(Path); } }

        public bool IsOfType(StorageItemTypes type)
        {
            return type == StorageItemTypes.Folder;
        }

        public static IAsyncOperation<StorageFolder> GetFolderFromPathAsync(string path)
        {
            return Op.Run(() =>
            {
                path = Map(path);
                if (!Directory.Exists(path)) throw new FileNotFoundException(path);
                return new StorageFolder(System.IO.Path.GetFullPath(path));
            });
        }

        public IAsyncOperation<StorageFolder> CreateFolderAsync(string name)
        {
            return CreateFolderAsync(name, CreationCollisionOption.FailIfExists);
        }

        public IAsyncOperation<StorageFolder> CreateFolderAsync(string name, CreationCollisionOption option)
        {
            return Op.Run(() =>
            {
                var path = Combine(name);
                // GenerateUniqueName is handled like OpenIfExists here: an existing folder is
                // returned as it is. Windows instead creates a new folder under a free name such
                // as "name (2)".
                if (Directory.Exists(path))
                {
                    if (option == CreationCollisionOption.FailIfExists) throw new IOException("Cannot create a file when that file already exists: " + path);
                    if (option == CreationCollisionOption.ReplaceExisting) Directory.Delete(path, true);
                }
                return Open(path);
            });
        }

        public IAsyncOperation<StorageFile> CreateFileAsync(string name, CreationCollisionOption option)
        {
            return Op.Run(() =>
            {
                var path = Combine(name);
                if (File.Exists(path) && option == CreationCollisionOption.FailIfExists) throw new IOException("Cannot create a file when that file already exists: " + path);
                // With GenerateUniqueName, an existing file is returned unchanged. Windows instead
                // creates a new file under a free name.
                if (!File.Exists(path) || option == CreationCollisionOption.ReplaceExisting)
                    File.WriteAllBytes(path, new byte[0]);
                return new StorageFile(path);
            });
        }

        public IAsyncOperation<StorageFolder> GetFolderAsync(string name)
        {
            return GetFolderFromPathAsync(Combine(name));
        }

        public IAsyncOperation<StorageFile> GetFileAsync(string name)
        {
            return StorageFile.GetFileFromPathAsync(Combine(name));
        }

        public IAsyncOperation<IReadOnlyList<StorageFile>> GetFilesAsync()
        {
            return Op.Run(() => (IReadOnlyList<StorageFile>)Directory.GetFiles(Path).OrderBy(f => f, StringComparer.Ordinal).Select(f => new StorageFile(f)).ToList());
        }

        public IAsyncOperation<IReadOnlyList<StorageFolder>> GetFoldersAsync()
        {
            return Op.Run(() => (IReadOnlyList<StorageFolder>)Directory.GetDirectories(Path).OrderBy(f => f, StringComparer.Ordinal).Select(f => new StorageFolder(f)).ToList());
        }

        public IAsyncAction DeleteAsync()
        {
            return DeleteAsync(StorageDeleteOption.Default);
        }

        public IAsyncAction DeleteAsync(StorageDeleteOption option)
        {
            // The option is ignored, and the folder and everything in it are deleted permanently.
            // On Windows, Default moves the item to the Recycle Bin if one is available.
            return Op.Do(() => Directory.Delete(Path, true));
        }
    }

    public sealed class StorageFile : IStorageFile
    {
        internal StorageFile(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }
        public string Name { get { return System.IO.Path.GetFileName(Path); } }
        public string DisplayName { get { return System.IO.Path.GetFileNameWithoutExtension(Path); } }
        public string FileType { get { return System.IO.Path.GetExtension(Path); } }
        public DateTimeOffset DateCreated { get { return File.GetCreationTime(Path); } }

        /// <summary>The MIME type by the file's extension.</summary>
        public string ContentType
        {
            get
            {
                switch (FileType.ToLowerInvariant())
                {
                    case ".jpg": case ".jpeg": return "image/jpeg";
                    case ".png": return "image/png";
                    case ".gif": return "image/gif";
                    case ".bmp": return "image/bmp";
                    case ".mp4": return "video/mp4";
                    case ".3gp": return "video/3gpp";
                    case ".mov": return "video/quicktime";
                    case ".mp3": return "audio/mpeg";
                    case ".txt": return "text/plain";
                    default: return "application/octet-stream";
                }
            }
        }

        public bool IsOfType(StorageItemTypes type)
        {
            return type == StorageItemTypes.File;
        }

        public static IAsyncOperation<StorageFile> GetFileFromPathAsync(string path)
        {
            return Op.Run(() =>
            {
                path = StorageFolder.Map(path);
                if (!File.Exists(path)) throw new FileNotFoundException(path);
                return new StorageFile(System.IO.Path.GetFullPath(path));
            });
        }

        public IAsyncOperation<BasicProperties> GetBasicPropertiesAsync()
        {
            return Op.Run(() =>
            {
                var info = new FileInfo(Path);
                if (!info.Exists) throw new FileNotFoundException(Path);
                return new BasicProperties((ulong)info.Length, info.LastWriteTime);
            });
        }

        public IAsyncOperation<IRandomAccessStreamWithContentType> OpenReadAsync()
        {
            return Op.Run(() => (IRandomAccessStreamWithContentType)new RandomAccessStream(File.OpenRead(Path), ContentType));
        }

        public IAsyncOperation<IRandomAccessStream> OpenAsync(FileAccessMode mode)
        {
            return Op.Run(() => (IRandomAccessStream)new RandomAccessStream(mode == FileAccessMode.Read ? File.OpenRead(Path) : File.Open(Path, FileMode.Open, FileAccess.ReadWrite), ContentType));
        }

        /// <summary>The thumbnail of a picture is the picture itself; there is no renderer here.</summary>
        public IAsyncOperation<StorageItemThumbnail> GetThumbnailAsync(ThumbnailMode mode)
        {
            return Op.Run(() => new StorageItemThumbnail(File.OpenRead(Path), ContentType));
        }

        public IAsyncOperation<StorageFile> CopyAsync(StorageFolder folder)
        {
            return CopyAsync(folder, Name, NameCollisionOption.FailIfExists);
        }

        public IAsyncOperation<StorageFile> CopyAsync(StorageFolder folder, string name, NameCollisionOption option)
        {
            return Op.Run(() =>
            {
                var path = folder.Combine(name);
                // A free name "name (2).ext", "name (3).ext"... when asked for one.
                for (int n = 2; option == NameCollisionOption.GenerateUniqueName && File.Exists(path); n++)
                    path = folder.Combine(System.IO.Path.GetFileNameWithoutExtension(name) + " (" + n + ")" + System.IO.Path.GetExtension(name));
                File.Copy(Path, path, option == NameCollisionOption.ReplaceExisting);
                return new StorageFile(path);
            });
        }

        public IAsyncAction CopyAndReplaceAsync(IStorageFile file)
        {
            return Op.Do(() => File.Copy(Path, file.Path, true));
        }

        public IAsyncAction MoveAsync(StorageFolder folder, string name, NameCollisionOption option)
        {
            return Op.Do(() =>
            {
                var path = folder.Combine(name);
                // When the target exists, both GenerateUniqueName and FailIfExists make File.Move
                // throw IOException. Windows picks a free name for GenerateUniqueName.
                File.Move(Path, path, option == NameCollisionOption.ReplaceExisting);
                Path = path;
            });
        }

        public IAsyncAction MoveAndReplaceAsync(IStorageFile file)
        {
            return Op.Do(() =>
            {
                File.Move(Path, file.Path, true);
                Path = file.Path;
            });
        }

        public IAsyncAction DeleteAsync()
        {
            return DeleteAsync(StorageDeleteOption.Default);
        }

        public IAsyncAction DeleteAsync(StorageDeleteOption option)
        {
            return Op.Do(() =>
            {
                // The option is ignored, and the file is always deleted permanently. On Windows,
                // Default moves it to the Recycle Bin if one is available.
                if (!File.Exists(Path)) throw new FileNotFoundException(Path);
                File.Delete(Path);
            });
        }
    }
}

namespace Windows.Storage.FileProperties
{
    public enum ThumbnailMode
    {
        PicturesView,
        VideosView,
        MusicView,
        DocumentsView,
        ListView,
        SingleItem
    }

    public sealed class BasicProperties
    {
        internal BasicProperties(ulong size, DateTimeOffset itemDate)
        {
            Size = size;
            ItemDate = itemDate;
        }

        public ulong Size { get; private set; }
        public DateTimeOffset ItemDate { get; private set; }
    }

    /// <summary>Properties of a folder; "System.FreeSpace" is the free space of its drive, in bytes.</summary>
    public sealed class StorageItemContentProperties
    {
        readonly string _path;

        internal StorageItemContentProperties(string path)
        {
            _path = path;
        }

        public IAsyncOperation<IDictionary<string, object>> RetrievePropertiesAsync(IEnumerable<string> names)
        {
            return Op.Run(() =>
            {
                var result = new Dictionary<string, object>();
                foreach (var name in names)
                    if (name == "System.FreeSpace")
                        result[name] = (ulong)new DriveInfo(_path).AvailableFreeSpace;
                return (IDictionary<string, object>)result;
            });
        }
    }

    public sealed class StorageItemThumbnail : RandomAccessStream
    {
        internal StorageItemThumbnail(Stream stream, string contentType)
            : base(stream, contentType)
        {
        }
    }
}

namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
        uint Capacity { get; }
        uint Length { get; set; }
    }

    /// <summary>Bytes in memory.</summary>
    public sealed class Buffer : IBuffer
    {
        internal readonly byte[] Data;

        public Buffer(uint capacity)
        {
            Data = new byte[capacity];
        }

        internal Buffer(byte[] data)
        {
            Data = data;
            Length = (uint)data.Length;
        }

        public uint Capacity { get { return (uint)Data.Length; } }
        public uint Length { get; set; }
    }

    public interface IInputStream : IDisposable
    {
    }

    public interface IRandomAccessStream : IInputStream
    {
        ulong Size { get; }
        IInputStream GetInputStreamAt(ulong position);
    }

    public interface IRandomAccessStreamWithContentType : IRandomAccessStream
    {
        string ContentType { get; }
    }

    /// <summary>A .NET stream seen as a WinRT random-access stream.</summary>
    public class RandomAccessStream : IRandomAccessStreamWithContentType
    {
        internal readonly Stream Stream;

        internal RandomAccessStream(Stream stream, string contentType)
        {
            Stream = stream;
            ContentType = contentType;
        }

        public string ContentType { get; private set; }
        public ulong Size { get { return (ulong)Stream.Length; } }

        public IInputStream GetInputStreamAt(ulong position)
        {
            Stream.Position = (long)position;
            return new InputStream(Stream);
        }

        public void Dispose()
        {
            Stream.Dispose();
        }
    }

    internal sealed class InputStream : IInputStream
    {
        internal readonly Stream Stream;

        internal InputStream(Stream stream)
        {
            Stream = stream;
        }

        public void Dispose()
        {
            Stream.Dispose();
        }
    }
}

namespace System.IO
{
    /// <summary>Stand-in for WindowsRuntimeStorageExtensions and WindowsRuntimeStreamExtensions: .NET streams over storage items.</summary>
    public static class WindowsRuntimeStorageExtensions
    {
        public static Task<Stream> OpenStreamForReadAsync(this global::Windows.Storage.StorageFolder folder, string name)
        {
            return Task.FromResult((Stream)File.OpenRead(folder.Combine(name)));
        }

        public static Task<Stream> OpenStreamForWriteAsync(this global::Windows.Storage.StorageFolder folder, string name, global::Windows.Storage.CreationCollisionOption option)
        {
            var path = folder.Combine(name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Only ReplaceExisting is honoured. FailIfExists and GenerateUniqueName both open an
            // existing file without truncating it, while the Windows extension throws or picks a
            // free name for them.
            var mode = option == global::Windows.Storage.CreationCollisionOption.ReplaceExisting ? FileMode.Create : FileMode.OpenOrCreate;
            return Task.FromResult((Stream)new FileStream(path, mode, FileAccess.ReadWrite));
        }

        public static Task<Stream> OpenStreamForReadAsync(this global::Windows.Storage.IStorageFile file)
        {
            return Task.Run(() => (Stream)File.OpenRead(file.Path));
        }

        public static Task<Stream> OpenStreamForWriteAsync(this global::Windows.Storage.IStorageFile file)
        {
            return Task.Run(() => (Stream)new FileStream(file.Path, FileMode.OpenOrCreate, FileAccess.ReadWrite));
        }

        public static Stream AsStream(this global::Windows.Storage.Streams.IRandomAccessStream stream)
        {
            return ((global::Windows.Storage.Streams.RandomAccessStream)stream).Stream;
        }
    }
}
