using System;
using System.IO;
using Servers;
using Windows.Storage;

namespace YandexDisk.Tests
{
    /// <summary>
    /// A disk server stand-in on a fresh folder, the app pointed at it and signed in.
    /// </summary>
    public sealed class Disk : IDisposable
    {
        public const string Token = "test-token";
        public readonly DiskServer Server;

        public Disk()
        {
            Server = new DiskServer(Path.Combine(Path.GetTempPath(), "disk-" + Guid.NewGuid().ToString("N")), Token);
            Server.Start();
            var settings = ApplicationData.Current.LocalSettings.Values;
            settings["Server"] = Server.BaseUrl;
            settings["AppVersion"] = "1.0.0.0";
            settings["DeviceId"] = "DEVICE";
            WebDav.WebDavData.Init(Token);
            // The app's start sets up its cache and temp folders.
            Yandex.Disk.WP.Storage.Cache.Init();
        }

        /// <summary>A file of the disk, with its folders.</summary>
        public string Put(string diskPath, string content)
        {
            var path = Local(diskPath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        public string Local(string diskPath)
        {
            return Path.Combine(Server.Root, diskPath.TrimStart('/'));
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }
}
