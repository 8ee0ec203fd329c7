// Stand-in for Silverlight's BitmapImage (System.Windows.Media.Imaging) and IsolatedStorageSettings
// (System.IO.IsolatedStorage): a bitmap keeps its source bytes (there is no renderer here), and the
// application settings are kept for the process's run (the phone writes them when the app closes,
// and nothing closes the app here).
using System;
using System.Collections.Generic;
using System.IO;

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
        }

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

        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                lock (typeof(IsolatedStorageSettings))
                    return _application ?? (_application = new IsolatedStorageSettings());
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
    }
}
