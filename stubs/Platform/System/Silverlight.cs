// Stand-in for Silverlight's BitmapImage (System.Windows.Media.Imaging) and IsolatedStorageSettings
// (System.IO.IsolatedStorage): a bitmap keeps its source bytes (there is no renderer here), and the
// application settings persist in "__ApplicationSettings" of the app's local folder, as on the phone.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;

namespace System.Windows.Media.Imaging
{
    public enum BitmapCreateOptions
    {
        None = 0,
        DelayCreation = 2,
        IgnoreImageCache = 8,
        BackgroundCreation = 16
    }

    public class BitmapImage
    {
        public BitmapImage()
        {
        }

        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
        }

        public Uri UriSource { get; set; }
        public BitmapCreateOptions CreateOptions { get; set; }

        /// <summary>The image's bytes, read from its source.</summary>
        public byte[] Source { get; private set; }

        public void SetSource(Stream streamSource)
        {
            var copy = new MemoryStream();
            streamSource.CopyTo(copy);
            Source = copy.ToArray();
        }
    }
}

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings
    {
        static IsolatedStorageSettings _application;
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        readonly string _file;

        IsolatedStorageSettings(string file)
        {
            _file = file;
            if (!File.Exists(file)) return;
            using (var reader = XmlReader.Create(file))
            {
                reader.ReadStartElement("settings");
                while (reader.IsStartElement("entry"))
                {
                    var key = reader.GetAttribute("key");
                    var type = Type.GetType(reader.GetAttribute("type"));
                    reader.ReadStartElement("entry");
                    _values[key] = new DataContractSerializer(type).ReadObject(reader);
                    reader.ReadEndElement();
                }
            }
        }

        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                lock (typeof(IsolatedStorageSettings))
                    return _application ?? (_application = new IsolatedStorageSettings(Path.Combine(global::Windows.Storage.ApplicationData.Current.LocalFolder.Path, "__ApplicationSettings")));
            }
        }

        public object this[string key]
        {
            get { lock (_values) return _values[key]; }
            set { lock (_values) _values[key] = value; }
        }

        public bool Contains(string key)
        {
            lock (_values) return _values.ContainsKey(key);
        }

        public bool Remove(string key)
        {
            lock (_values) return _values.Remove(key);
        }

        public void Add(string key, object value)
        {
            lock (_values) _values.Add(key, value);
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            lock (_values)
            {
                object v;
                var found = _values.TryGetValue(key, out v) && v is T;
                value = found ? (T)v : default(T);
                return found;
            }
        }

        /// <summary>Writes the settings to the app's storage; the phone also does this when the app closes.</summary>
        public void Save()
        {
            lock (_values)
                using (var writer = XmlWriter.Create(_file))
                {
                    writer.WriteStartElement("settings");
                    foreach (var kv in _values)
                    {
                        writer.WriteStartElement("entry");
                        writer.WriteAttributeString("key", kv.Key);
                        writer.WriteAttributeString("type", kv.Value.GetType().AssemblyQualifiedName);
                        new DataContractSerializer(kv.Value.GetType()).WriteObject(writer, kv.Value);
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
        }
    }
}
