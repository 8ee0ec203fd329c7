/*
 * Tests the app's file operations against a fresh disk server: listing, download, upload, delete,
 * share, move, rename, previews, quota, video streams, and cache sizing and clearing. Many calls
 * report through callbacks, so List, Upload and the inline TaskCompletionSources turn them into
 * awaitable tasks. Item fetches a NetFile from its parent's listing, and Until polls for work that
 * signals nothing when it ends. Each test gets its own server through xUnit's per-test instance
 * and Dispose.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using WebDav;
using Windows.Storage;
using Xunit;
using Yandex.Disk.WP.Elements;
using Yandex.Disk.WP.Models;
using Yandex.Disk.WP.Models.Files;
using Yandex.Disk.WP.Portable.Types;
using Yandex.Disk.WP.Storage;
using Yandex.Disk.WP.Utils;

namespace YandexDisk.Tests
{
    public class FileJobsTests : IDisposable
    {
        readonly Disk _disk = new Disk();

        public void Dispose()
        {
            _disk.Dispose();
        }

        /// <summary>
        /// The parent is everything before the last '/', with "/" used for items at the root. For
        /// example, "/docs" gives "" and so "/", while "/pics/one.jpg" gives "/pics". Single throws
        /// unless exactly one entry matches.
        /// </summary>
        internal static async Task<NetFile> Item(string fullPath)
        {
            var parent = fullPath.Substring(0, fullPath.LastIndexOf('/'));
            var list = await AlriRia.GetSimpleList(new NetFile(parent.Length == 0 ? "/" : parent));
            return list.Single(f => f.FullPath == fullPath);
        }

        static Task<(NetListResult Result, ObservableCollection<GroupedOC> Groups, int Hash)> List(NetFile folder, int count, int offset, bool isPhotoList = false)
        {
            // TrySetResult ignores any callback after the first instead of throwing.
            var done = new TaskCompletionSource<(NetListResult, ObservableCollection<GroupedOC>, int)>();
            // count and offset select one page of the folder. The calls below pass -1 as the count
            // when the whole folder is wanted.
            AlriRia.GetList(folder, (nr, list, hash) => done.TrySetResult((nr, list, hash)), count, offset, isPhotoList);
            return done.Task;
        }

        /// <summary>Files picked on the phone uploaded into a folder, as the file list does.</summary>
        internal static Task<NetResult> Upload(List<IStorageItem> files, NetFile folder)
        {
            var uploaded = new TaskCompletionSource<NetResult>();
            // Init stores the callback and progress in static state, so only one batch can be
            // followed at a time.
            StorageItemsUploader.Init(nr => uploaded.TrySetResult(nr), new NetProgressInfo());
            StorageItemsUploader.Upload(files, folder);
            return uploaded.Task;
        }

        /// <summary>Waits for work the code does without a way to await it.</summary>
        internal static async Task Until(Func<bool> done)
        {
            // Polls up to 200 times at 25 ms, which is about 5 seconds. The final assertion turns
            // a timeout into a test failure.
            for (int i = 0; i < 200 && !done(); i++)
                await Task.Delay(25);
            Assert.True(done());
        }

        [Fact]
        public async Task BrowseAFolderPagedAndTheCameraFolderByDate()
        {
            _disk.Put("/docs/b.txt", "bb");
            _disk.Put("/docs/a.txt", "a");
            _disk.Put("/docs/sub/c.txt", "c");
            var docs = await Item("/docs");

            // The first page of two holds the folder "sub" before a.txt, so folders come first and
            // files follow by name. Offset 2 then gives b.txt, whose size is 2 for its content
            // "bb".
            var first = await List(docs, 2, 0);
            Assert.True(first.Result.Succeeded);
            Assert.Equal("/docs", first.Result.Response);
            Assert.Equal(new[] { "/docs/sub", "/docs/a.txt" }, first.Groups.SelectMany(g => g).Select(f => f.FullPath));
            Assert.True(first.Groups[0][0].IsDirectory);
            var next = await List(docs, 2, 2);
            Assert.Equal("/docs/b.txt", next.Groups.Single().Single().FullPath);
            Assert.Equal(2, next.Groups[0][0].Size);

            // The same reply again is "unchanged": success without items.
            docs.FolderHash = next.Hash;
            var unchanged = await List(docs, 2, 2);
            Assert.True(unchanged.Result.Succeeded);
            Assert.Null(unchanged.Groups);

            var camera = _disk.Local("/" + Servers.DiskServer.CameraFolder);
            _disk.Put("/" + Servers.DiskServer.CameraFolder + "/today.jpg", "1");
            _disk.Put("/" + Servers.DiskServer.CameraFolder + "/old.jpg", "2");
            Directory.CreateDirectory(Path.Combine(camera, "Album"));
            // old.jpg is set 40 days back. The photo list puts the folder in group 0 and each date
            // in its own group, so today.jpg and old.jpg get different keys.
            File.SetLastWriteTimeUtc(Path.Combine(camera, "old.jpg"), DateTime.UtcNow.AddDays(-40));
            var photos = await List(new NetFile("/" + Servers.DiskServer.CameraFolder), -1, 0, true);
            Assert.Equal(new[] { "Album" }, photos.Groups[0].Select(f => f.Name));
            Assert.Equal("today.jpg", photos.Groups[1].Single().Name);
            Assert.Equal("old.jpg", photos.Groups[2].Single().Name);
            Assert.NotEqual(photos.Groups[1].Key, photos.Groups[2].Key);

            // The simple list is not paged and returns all three entries of /docs.
            var simple = await AlriRia.GetSimpleList(docs);
            Assert.Equal(3, simple.Count);
        }

        [Fact]
        public async Task DownloadAFileAndAFolderTreeSavingPicturesIntoThePhone()
        {
            _disk.Put("/pics/one.jpg", "jpeg one");
            _disk.Put("/pics/notes/readme.txt", "read me");
            var target = Path.Combine(ApplicationData.Current.LocalFolder.Path, "Downloads-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(target);

            var one = await Item("/pics/one.jpg");
            // The listing's thumbnail is made from the preview; the download keeps it for the local copy.
            var preview = await AlriRia.GetPreviewImage(one, one.ThumbPath, "XS");
            Assert.Equal("jpeg one", System.Text.Encoding.UTF8.GetString(preview.Source));
            var downloaded = new TaskCompletionSource<(NetResult, LocalFile)>();
            AlriRia.Download(one, (nr, nf, lf) => downloaded.TrySetResult((nr, lf)), target, new NetProgressInfo());
            var (result, local) = await downloaded.Task;
            Assert.True(result.Succeeded);
            Assert.Equal("jpeg one", File.ReadAllText(local.FullPath));
            // The local thumbnail is written after the download callback fires, so the test has to
            // poll for it.
            await Until(() => File.Exists(local.thumbPath));

            var finished = new TaskCompletionSource<NetResult>();
            RecursiveDownload.Init((nr, last) => finished.TrySetResult(nr), new NetProgressInfo());
            // With the last argument true, the picture goes to SavedPictures instead of the target
            // tree, as the last two assertions show, while readme.txt keeps its folder path.
            RecursiveDownload.Download(await Item("/pics"), target, true);
            Assert.True((await finished.Task).Succeeded);
            Assert.Equal("read me", File.ReadAllText(Path.Combine(target, "pics", "notes", "readme.txt")));
            Assert.Equal("jpeg one", File.ReadAllText(Path.Combine(KnownFolders.SavedPictures.Path, "one.jpg")));
            Assert.False(File.Exists(Path.Combine(target, "pics", "one.jpg")));
        }
    
        [Fact]
        public async Task UploadPickedFilesResumingAndNotSendingWhatTheServerHolds()
        {
            Directory.CreateDirectory(_disk.Local("/up"));
            var picked = Path.Combine(ApplicationData.Current.LocalFolder.Path, "picked-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(picked);
            File.WriteAllText(Path.Combine(picked, "a.txt"), "first file");
            File.WriteAllText(Path.Combine(picked, "b.txt"), "second file");
            var files = new List<IStorageItem>();
            foreach (var name in new[] { "a.txt", "b.txt" })
                files.Add(await StorageFile.GetFileFromPathAsync(Path.Combine(picked, name)));

            Assert.True((await Upload(files, await Item("/up"))).Succeeded);
            Assert.Equal("first file", File.ReadAllText(_disk.Local("/up/a.txt")));
            Assert.Equal("second file", File.ReadAllText(_disk.Local("/up/b.txt")));

            // The same content again is only probed.
            Directory.CreateDirectory(_disk.Local("/up/copy"));
            _disk.Server.Log.Clear();
            // Uploads the same content to a second folder. After clearing the log, the server must
            // record no HEAD request.
            Assert.True(await AlriRia.Upload((StorageFile)files[0], "/up/copy"));
            Assert.Equal("first file", File.ReadAllText(_disk.Local("/up/copy/a.txt")));
            Assert.DoesNotContain(_disk.Server.Log, l => l.StartsWith("HEAD"));

            // An upload cut short goes on from the bytes the server holds.
            File.WriteAllText(Path.Combine(picked, "c.txt"), "0123456789");
            var c = await StorageFile.GetFileFromPathAsync(Path.Combine(picked, "c.txt"));
            // The MD5 and size are announced first. A raw PUT with Content-Range 0-4/10 then sends
            // the first 5 bytes and gets 202, so the app's upload must finish the remaining bytes
            // to give the full "0123456789".
            var md5 = await StreamHelpers.GetMD5(c);
            var uri = BWebDav.GetUri("/up/c.txt");
            await BWebDav.GetUploadingFileStatus(uri.ToString(), 10, md5, string.Empty);
            using (var client = new System.Net.Http.HttpClient())
            {
                var part = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Put, uri) { Content = new System.Net.Http.ByteArrayContent(System.Text.Encoding.UTF8.GetBytes("01234")) };
                part.Headers.Add("Authorization", "OAuth " + Disk.Token);
                part.Content.Headers.ContentRange = new System.Net.Http.Headers.ContentRangeHeaderValue(0, 4, 10);
                Assert.Equal(202, (int)(await client.SendAsync(part)).StatusCode);
            }
            Assert.True(await AlriRia.Upload(c, "/up"));
            Assert.Equal("0123456789", File.ReadAllText(_disk.Local("/up/c.txt")));

            // A disk with no room left: the batch ends with an error.
            _disk.Server.QuotaLimit = 1;
            File.WriteAllText(Path.Combine(picked, "d.txt"), "no room");
            Assert.False((await Upload(new List<IStorageItem> { await StorageFile.GetFileFromPathAsync(Path.Combine(picked, "d.txt")) }, await Item("/up"))).Succeeded);
        }

        [Fact]
        public async Task DeleteItemsAndShareTheirLinks()
        {
            _disk.Put("/del/a.txt", "a");
            _disk.Put("/del/b.txt", "b");
            _disk.Put("/del/dir/c.txt", "c");
            _disk.Put("/share/f.txt", "f");
            Directory.CreateDirectory(_disk.Local("/share/folder"));

            var deleted = new TaskCompletionSource<NetResult>();
            // The delete callback's Response holds the path that was removed.
            AlriRia.Delete(await Item("/del/a.txt"), nr => deleted.TrySetResult(nr));
            var result = await deleted.Task;
            Assert.True(result.Succeeded);
            Assert.Equal("/del/a.txt", result.Response);
            Assert.False(File.Exists(_disk.Local("/del/a.txt")));
            // One stack holds a file and a folder with a nested file, and both are removed
            // completely. A path that does not exist makes StartDelete return false.
            Assert.True(await RecursiveDeleteNF.StartDelete(new Stack<NetFile>(new[] { await Item("/del/b.txt"), await Item("/del/dir") })));
            Assert.Empty(Directory.GetFileSystemEntries(_disk.Local("/del")));
            Assert.False(await RecursiveDeleteNF.StartDelete(new Stack<NetFile>(new[] { new NetFile("/del/gone") })));

            var file = await Item("/share/f.txt");
            var folder = await Item("/share/folder");
            var shared = new TaskCompletionSource<(NetResult, List<NetFile>, List<NetFile>)>();
            // The callback passes the result, all items, files and folders. Same proves that the
            // very NetFile instances passed in come back, each with its PublicUrl set in the form
            // "name: link".
            RecursiveShare.Init((nr, all, files, folders) => shared.TrySetResult((nr, files, folders)));
            RecursiveShare.GetLinks(new Stack<NetFile>(new[] { file, folder }));
            var (links, sharedFiles, sharedFolders) = await shared.Task;
            Assert.True(links.Succeeded);
            Assert.Same(file, sharedFiles.Single());
            Assert.Same(folder, sharedFolders.Single());
            Assert.StartsWith("f.txt: " + _disk.Server.BaseUrl + "/public/", file.PublicUrl);
            Assert.StartsWith("folder: " + _disk.Server.BaseUrl + "/public/", folder.PublicUrl);
            // Listing the file again gives the link the server recorded as published.
            Assert.Equal(_disk.Server.Published["/share/f.txt"], (await Item("/share/f.txt")).PublicUrl);
        }

        [Fact]
        public async Task MoveRenameAndMakeFolders()
        {
            _disk.Put("/m/a.txt", "a");
            _disk.Put("/m/b.txt", "b");
            _disk.Put("/dest/b.txt", "old b");
            // Creating the same folder a second time returns false.
            Assert.True(await AlriRia.CreateDirectory("dest2", "/"));
            Assert.False(await AlriRia.CreateDirectory("dest2", "/"));
            // CreateDefaultDirectory gives nothing to await, so the test polls until the camera
            // folder exists.
            AlriRia.CreateDefaultDirectory("photostream");
            await Until(() => Directory.Exists(_disk.Local("/" + Servers.DiskServer.CameraFolder)));

            var items = new ObservableCollection<NetFile>(await AlriRia.GetSimpleList(new NetFile("/m")));
            // The whole listing is passed as group data. a.txt moves, while b.txt, already present
            // in /dest, is reported in ExistsItems and the destination keeps "old b".
            var moved = await AlriRia.Move(items[0], "/dest", AlriRia.GetGroupDavData(items).ToString());
            Assert.True(moved.Succeeded);
            Assert.Equal(new[] { "/m/b.txt" }, moved.ExistsItems);
            Assert.Equal("a", File.ReadAllText(_disk.Local("/dest/a.txt")));
            Assert.Equal("old b", File.ReadAllText(_disk.Local("/dest/b.txt")));

            var renamed = new TaskCompletionSource<NetResult>();
            AlriRia.RenameFile(await Item("/dest/a.txt"), "c.txt", nr => renamed.TrySetResult(nr));
            Assert.True((await renamed.Task).Succeeded);
            Assert.Equal("a", File.ReadAllText(_disk.Local("/dest/c.txt")));

            // Leaving the app keeps the move page's folder lists with the settings, which the phone
            // writes with DataContractSerializer.
            var cache = new Dictionary<string, Yandex.Disk.Elements.FolderCacheItem> { { "/", new Yandex.Disk.Elements.FolderCacheItem(new NetFile("/"), new ObservableCollection<BaseFile>(await AlriRia.GetSimpleList(new NetFile("/")))) } };
            // The folder cache must survive a DataContractSerializer round trip. dest2, made
            // above, must still appear in the restored root listing.
            var serializer = new System.Runtime.Serialization.DataContractSerializer(cache.GetType());
            var stored = new MemoryStream();
            serializer.WriteObject(stored, cache);
            stored.Position = 0;
            Assert.Contains(((Dictionary<string, Yandex.Disk.Elements.FolderCacheItem>)serializer.ReadObject(stored))["/"].Files, f => f.Name == "dest2");
        }

        [Fact]
        public async Task PreviewsQuotaVideoStreamAndTheAutouploadSetting()
        {
            _disk.Put("/p/pic.png", "png bytes");
            _disk.Put("/p/clip.mp4", "video");
            var pic = await Item("/p/pic.png");
            // The image refresh runs without a handle to await, so the test polls until both the
            // image and the thumbnail file exist.
            pic.RefreshImageFile();
            await Until(() => pic.ImageFile != null && File.Exists(pic.ThumbPath));
            Assert.Equal("png bytes", File.ReadAllText(pic.ThumbPath));
            Assert.Equal("icon_pict", pic.IconData);
            Assert.Equal(pic.ThumbPreviewPath, await AlriRia.SaveThumb(pic));
            using (var stream = await BWebDav.GetPreviewStream(pic))
                Assert.Equal("png bytes", new StreamReader(stream).ReadToEnd());

            // Used is 14 because "png bytes" is 9 bytes and "video" is 5. Available is 1000 - 14 =
            // 986.
            _disk.Server.QuotaLimit = 1000;
            var space = new TaskCompletionSource<NetResult>();
            await AlriRia.GetSpace(true, nr => space.TrySetResult(nr));
            Assert.True((await space.Task).Succeeded);
            Assert.Equal(1000, NetStorage.Limit);
            Assert.Equal(14, NetStorage.Used);
            Assert.Equal(986, NetStorage.Available);
            Assert.Equal(Servers.DiskServer.CameraFolder, AutoUploadClient.PhotoDirName);

            // The stream URL is the server's /disk path of the file. A picture gives an error
            // instead.
            var video = await AlriRia.GetVideoStream(await Item("/p/clip.mp4"), 5);
            Assert.Equal(_disk.Server.BaseUrl + "/disk/p/clip.mp4", video.streamUrl);
            Assert.NotNull((await AlriRia.GetVideoStream(pic)).error);

            // The setting is sent without a task to await, so the test polls the server until it
            // holds "wifi".
            AutoUploadClient.SetAutouploadSettings("wifi");
            await Until(() => _disk.Server.Autoupload == "wifi");
            Assert.Equal("wifi", await AutoUploadClient.GetAutouploadSettings());
        }

        [Fact]
        public async Task SettingsStorageFiguresAndClearing()
        {
            // Clearing the cache and re-creating the temp folders starts the size checks from
            // empty folders.
            await Cache.Clear();
            await Temp.Init();
            File.WriteAllText(Path.Combine(Temp.Folder.Path, TempFolders.NetCache, "file"), "12345");
            Directory.CreateDirectory(Path.Combine(Cache.Folder.Path, "Lists"));
            File.WriteAllText(Path.Combine(Cache.Folder.Path, "Lists", "list"), "123");
            var thumb = Path.Combine(Cache.Folder.Path, CacheFolders.LocalThumbs, "thumb");
            File.WriteAllText(thumb, "1234567");
            var transfers = Path.Combine(ApplicationData.Current.LocalFolder.Path, "Shared", "Transfers");
            Directory.CreateDirectory(transfers);
            File.WriteAllText(Path.Combine(transfers, "part"), "1");
            File.WriteAllText(Path.Combine(transfers, "keep.tmp"), "1");
            // Temp counts only the 5-byte NetCache file. The transfer files outside it are not
            // included.
            Assert.Equal(5UL, await Temp.Size());
            // The cache figure is what clearing frees: thumbnails are kept and not counted.
            Assert.Equal(8UL, await Cache.Size());

            // Settings' "clear cache": the temp area, the finished transfers, then the temp folders again.
            await Temp.Clear();
            // Per the assertion below, deleting the transfer folder's files keeps the .tmp file.
            await LocalStorage.DeleteFolderFiles(Path.Combine(ApplicationData.Current.LocalFolder.Path, AppData.TransferDir));
            // Temp.Init after Clear re-creates the temp subfolders, such as NetThumbs.
            await Temp.Init();
            Assert.Equal(0UL, await Temp.Size());
            Assert.True(Directory.Exists(Path.Combine(Temp.Folder.Path, TempFolders.NetThumbs)));
            Assert.Equal(new[] { "keep.tmp" }, Directory.GetFiles(transfers).Select(Path.GetFileName));

            // Signing out clears the whole cache but the thumbnails.
            await Cache.Clear();
            Assert.Equal(0UL, await Cache.Size());
            Assert.True(File.Exists(thumb));
        }

        [Fact]
        public async Task SigningOutClearsTheUsersLocalFilesAndOfflineCopiesButNotTheAppsOwn()
        {
            var local = ApplicationData.Current.LocalFolder.Path;
            File.WriteAllText(Path.Combine(local, "downloaded.txt"), "mine");
            Directory.CreateDirectory(Path.Combine(local, "Folder"));
            File.WriteAllText(Path.Combine(local, "Folder", "b.txt"), "mine");
            File.WriteAllText(Path.Combine(local, "__ApplicationSettings"), "app");
            Directory.CreateDirectory(Path.Combine(local, "off", "o"));
            File.WriteAllText(Path.Combine(local, "off", "o", "c.txt"), "offline copy");
            // Per the assertions, user files, user folders and the "off" copies are removed, while
            // __ApplicationSettings stays.
            await LocalStorage.Clear();
            Assert.False(File.Exists(Path.Combine(local, "downloaded.txt")));
            Assert.False(Directory.Exists(Path.Combine(local, "Folder")));
            Assert.True(File.Exists(Path.Combine(local, "__ApplicationSettings")));
            Assert.False(Directory.Exists(Path.Combine(local, "off")));
        }

        [Fact]
        public async Task ServerDownOrWrongTokenFailsTheCalls()
        {
            var space = new TaskCompletionSource<NetResult>();
            // A wrong token makes GetSpace fail. The real token is restored so that the remaining
            // failures come only from the stopped server.
            WebDavData.Init("wrong");
            await AlriRia.GetSpace(false, nr => space.TrySetResult(nr));
            Assert.False((await space.Task).Succeeded);
            WebDavData.Init(Disk.Token);
            var docs = new NetFile("/");
            // With the server disposed, every call below fails: the list reports failure, Move
            // reports failure, and the others return null.
            _disk.Server.Dispose();
            var list = await List(docs, -1, 0);
            Assert.False(list.Result.Succeeded);
            Assert.Null(await AlriRia.GetSimpleList(docs));
            Assert.False((await AlriRia.Move(docs, "/x")).Succeeded);
            Assert.Null(await Yandex.Disk.WP.AlriRia.WebDavUtils.GetNetFile("/x", null));
            Assert.Null(await Yandex.Disk.WP.AlriRia.WebDavUtils.GetGroupListOfItems(new[] { docs }, new System.Threading.CancellationTokenSource()));
            Assert.Null(await new Yandex.Disk.WP.AlriRia.IndexParser().GetIndex("/"));
            Assert.Null(await new Yandex.Disk.WP.AlriRia.IndexParser().GetIndexETag());
        }
    }
}
