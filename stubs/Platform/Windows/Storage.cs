// Stand-in for WinRT Windows.Storage (the app's data folders and settings): the phone's app data lives
// under one folder of this machine, named by the environment variable PHONE_DATA (else "phone-data" in
// the temporary folder). LocalSettings persist in that folder, as on the phone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace Windows.Storage
{
    public sealed class ApplicationData
    {
        static ApplicationData _current;
        static readonly object _lock = new object();

        readonly string _root;

        ApplicationData(string root)
        {
            _root = root;
            LocalFolder = StorageFolder.Open(Path.Combine(root, "Local"));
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
                    if (_current == null || _current._root != root)
                        _current = new ApplicationData(root);
                    return _current;
                }
            }
        }

        public StorageFolder LocalFolder { get; private set; }
        public ApplicationDataContainer LocalSettings { get; private set; }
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
        ReplaceExisting,
        OpenIfExists
    }

    public sealed class StorageFolder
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

        /// <summary>A path written with "\\" as on the phone, on this machine.</summary>
        internal static string Map(string path)
        {
            return path.Replace('\\', System.IO.Path.DirectorySeparatorChar);
        }

        internal string Combine(string name)
        {
            return System.IO.Path.Combine(Path, Map(name));
        }

        public string Path { get; private set; }

        public Task<StorageFile> GetFileAsync(string name)
        {
            var path = Combine(name);
            if (!File.Exists(path)) throw new FileNotFoundException(path);
            return Task.FromResult(new StorageFile(path));
        }
    }

    public sealed class StorageFile
    {
        internal StorageFile(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }

        public Task DeleteAsync()
        {
            File.Delete(Path);
            return Task.CompletedTask;
        }
    }
}

namespace System.IO
{
    /// <summary>Stand-in for WindowsRuntimeStorageExtensions: .NET streams over storage items.</summary>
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
            var mode = option == global::Windows.Storage.CreationCollisionOption.ReplaceExisting ? FileMode.Create : FileMode.OpenOrCreate;
            return Task.FromResult((Stream)new FileStream(path, mode, FileAccess.ReadWrite));
        }
    }
}
