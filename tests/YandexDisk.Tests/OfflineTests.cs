/*
 * Drives the app's offline feature end to end against the Disk fixture's server. Files and folders
 * are put on the server and made offline through the same calls that the file list, settings, move
 * page, push service and background task use. The tests then check the local copies and the rows
 * in the offline database. Downloads finish asynchronously, so tests poll a row's status until it
 * reaches the state they expect. Each test uses its own paths so rows left by earlier tests don't
 * interfere, and network or settings changes are put back before the test ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using Yandex.Disk.WP.AlriRia;
using Yandex.Disk.WP.Models;
using Yandex.Disk.WP.Models.Files;
using Yandex.Disk.WP.Portable.Types;
using Yandex.Disk.WP.Storage;

namespace YandexDisk.Tests
{
    public class OfflineTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance of the class for each test, so each test gets a fresh Disk,
        /// which Dispose releases.
        /// </summary>
        readonly Disk _disk = new Disk();

        /// <summary>
        /// This runs before every test; Wait blocks because a constructor can't await the
        /// database's set-up.
        /// </summary>
        public OfflineTests()
        {
            // What the app's file list does when it starts (NetCollection.Init).
            OfflineDB.InitOrCreate().Wait();
            OfflineStorage.Init();
            OfflineDownloader.Init();
        }

        public void Dispose()
        {
            _disk.Dispose();
        }

        static Task<NetFile> Item(string fullPath)
        {
            return FileJobsTests.Item(fullPath);
        }

        /// <summary>The checked items made offline, as the file list does (NetCollection.ToOffline).</summary>
        static async Task ToOffline(params NetFile[] items)
        {
            // The items StartAddGroup returns are handed to EndAddGroup with a token source that
            // is never cancelled, so the group is not stopped from the test's side.
            var added = await OfflineDownloader.StartAddGroup(items.ToList());
            await OfflineDownloader.EndAddGroup(added, new CancellationTokenSource());
        }

        /// <summary>A folder listed, and its listing compared with the offline copies.</summary>
        static async Task<System.Collections.ObjectModel.ObservableCollection<GroupedOC>> List(NetFile folder)
        {
            // GetList reports through a callback, which this source turns into something
            // awaitable. TrySetResult keeps a second callback from throwing.
            var listed = new TaskCompletionSource<System.Collections.ObjectModel.ObservableCollection<GroupedOC>>();
            WebDav.AlriRia.GetList(folder, (nr, list, hash) => listed.TrySetResult(list), -1, 0);
            var groups = await listed.Task;
            // Update compares the listing with the offline copies. That is what refreshes changed
            // files when a folder is listed.
            await OfflineUpdater.Update(groups, folder);
            return groups;
        }

        static string Local(string fullPath)
        {
            // Maps a path on the disk to the place where its offline copy is kept locally.
            return OfflineStorage.GetOfflineExtFullPath(new NetFile(fullPath));
        }

        /// <summary>
        /// Polls up to 200 times, 25 ms apart, which is about 5 seconds. It then fails with the
        /// row's actual status, or "no row" if none exists.
        /// </summary>
        static async Task Synced(string fullPath, OfflineStatus status = OfflineStatus.Synced)
        {
            for (int i = 0; i < 200; i++)
            {
                var row = await OfflineDB.GetItem(fullPath);
                if (row != null && row.Status == status) return;
                await Task.Delay(25);
            }
            var r = await OfflineDB.GetItem(fullPath);
            Assert.Fail(fullPath + " not " + status + ": " + (r == null ? "no row" : r.Status.ToString()));
        }

        /// <summary>Waits until the file's download is under way.</summary>
        static async Task UnderWay(string fullPath)
        {
            // Waits up to about 5 seconds for a background download whose URI path equals the disk
            // path. It doesn't fail on timeout; callers go on regardless.
            for (int i = 0; i < 200 && !(await Windows.Networking.BackgroundTransfer.BackgroundDownloader.GetCurrentDownloadsAsync()).Any(d => d.RequestedUri.AbsolutePath == fullPath); i++)
                await Task.Delay(25);
        }

        [Fact]
        public async Task AFileMadeOfflineIsStoredWithTheServersContent()
        {
            _disk.Put("/o1/a.txt", "offline a");
            await ToOffline(await Item("/o1/a.txt"));
            await Synced("/o1/a.txt");
            Assert.Equal("offline a", File.ReadAllText(Local("/o1/a.txt")));
        }
    
        [Fact]
        public async Task AFolderMadeOfflineGetsAllItsFiles()
        {
            _disk.Put("/o2/a.txt", "folder a");
            _disk.Put("/o2/sub/b.txt", "folder b");
            _disk.Put("/o2/sub/deep/c.txt", "folder c");
            // Put only writes files, so empty folders are made directly in the server's local
            // folder.
            Directory.CreateDirectory(_disk.Local("/o2/empty"));
            // An empty folder whose name begins the name of its sibling "sub".
            Directory.CreateDirectory(_disk.Local("/o2/su"));
            await ToOffline(await Item("/o2"));
            await Synced("/o2/a.txt");
            await Synced("/o2/sub/b.txt");
            await Synced("/o2/sub/deep/c.txt");
            Assert.Equal("folder a", File.ReadAllText(Local("/o2/a.txt")));
            Assert.Equal("folder b", File.ReadAllText(Local("/o2/sub/b.txt")));
            // The folder rows themselves, and empty subfolders, must reach Synced too. "/o2/su"
            // must get its own status even though its name is a prefix of "/o2/sub".
            await Synced("/o2");
            await Synced("/o2/su");

            // A folder queued before it has a row of its own.
            _disk.Put("/o12/a.txt", "no row yet");
            // The folder is passed straight to AddAllFilesInFolder without going through ToOffline
            // first.
            Assert.True(await OfflineDownloader.AddAllFilesInFolder(await Item("/o12"), true));
            await Synced("/o12/a.txt");
            await Synced("/o12");
        }
    
        static Task<bool> RunTask()
        {
            // Registers the background tasks, then picks the offline task by its name. Single
            // throws unless exactly one task has that name.
            Yandex.Disk.WP.Utils.BGAgent.RegisterAll();
            var task = Windows.ApplicationModel.Background.BackgroundTaskRegistration.AllTasks.Values.Cast<Windows.ApplicationModel.Background.BackgroundTaskRegistration>().Single(t => t.Name == "Yandex.Disk.OfflineTask");
            // The task gets 30 seconds. The tests assert a true result, taking it to mean the task
            // completed.
            return Windows.ApplicationModel.Background.BackgroundTaskHost.RunAsync(task, TimeSpan.FromSeconds(30));
        }

        [Fact]
        public async Task AChangedFileIsRefreshedWhenItsFolderIsListedAndByTheTask()
        {
            _disk.Put("/o3/a.txt", "old a");
            _disk.Put("/o4/b.txt", "old b");
            _disk.Put("/o4/sub/s.txt", "s");
            // One file on its own and one folder with a subfolder, so both kinds of offline item
            // are refreshed.
            await ToOffline(await Item("/o3/a.txt"), await Item("/o4"));
            await Synced("/o3/a.txt");
            await Synced("/o4/b.txt");
            await Synced("/o4/sub/s.txt");

            // The file list: a folder's items are compared with their offline copies when it is
            // listed, and the offline folder listed from there brings its files up to date too.
            _disk.Put("/o3/a.txt", "new a");
            _disk.Put("/o4/b.txt", "b of the list");
            _disk.Put("/o4/listed.txt", "new in the list");
            // The root is listed first so that o4 comes from a listing, as the file list would
            // supply it, rather than from Item.
            var root = await List(new NetFile("/"));
            var o4 = root.SelectMany(g => g).Single(f => f.FullPath == "/o4");
            await List(await Item("/o3"));
            await List(o4);
            // The changed files are checked right after the listings return, so the refresh must
            // have finished within Update. The new file is downloaded later, so its row is polled
            // first.
            Assert.Equal("new a", File.ReadAllText(Local("/o3/a.txt")));
            Assert.Equal("b of the list", File.ReadAllText(Local("/o4/b.txt")));
            await Synced("/o4/listed.txt");
            Assert.Equal("new in the list", File.ReadAllText(Local("/o4/listed.txt")));

            _disk.Put("/o3/a.txt", "newer a");
            _disk.Put("/o4/b.txt", "new b");
            _disk.Put("/o4/c.txt", "new c");
            _disk.Put("/o4/sub/new2.txt", "new 2");
            // The second round of changes is picked up only by the background task, with no
            // listing.
            Assert.True(await RunTask());
            Assert.Equal("newer a", File.ReadAllText(Local("/o3/a.txt")));
            Assert.Equal("new b", File.ReadAllText(Local("/o4/b.txt")));
            Assert.Equal("new c", File.ReadAllText(Local("/o4/c.txt")));
            Assert.Equal("new 2", File.ReadAllText(Local("/o4/sub/new2.txt")));
            // The subfolder row must be back to Synced after its new file arrives.
            await Synced("/o4/sub");
        }

        [Fact]
        public async Task AFileUploadedIntoAnOfflineFolderIsKeptOfflineWithItsNewSize()
        {
            _disk.Put("/o14/a.txt", "old");
            await ToOffline(await Item("/o14"));
            await Synced("/o14/a.txt");
            // A unique folder for the picked file, so repeated runs don't collide.
            var picked = Path.Combine(Windows.Storage.ApplicationData.Current.LocalFolder.Path, "picked-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(picked);
            File.WriteAllText(Path.Combine(picked, "a.txt"), "new content");
            // The app's start makes the push service, which the upload then updates.
            Yandex.Disk.App.Push = new PushService();
            var picks = new List<Windows.Storage.IStorageItem> { await Windows.Storage.StorageFile.GetFileFromPathAsync(Path.Combine(picked, "a.txt")) };
            // The upload target is the offline folder's database row.
            Assert.True((await FileJobsTests.Upload(picks, await OfflineDB.GetItem("/o14"))).Succeeded);
            Assert.Equal("new content", File.ReadAllText(Local("/o14/a.txt")));
            var row = await OfflineDB.GetItem("/o14/a.txt");
            // "new content" is 11 bytes, replacing the 3 of "old".
            Assert.Equal(11, row.Size);
            Assert.Equal("/o14", row.Path);
        }

        [Fact]
        public async Task RemovingFromOfflineAndClearingDeleteTheCopiesAndRows()
        {
            _disk.Put("/o5/a.txt", "a");
            _disk.Put("/o5/dir/b.txt", "b");
            _disk.Put("/o6/c.txt", "c");
            _disk.Put("/o6/d.txt", "d");
            await ToOffline(await Item("/o5/a.txt"), await Item("/o5/dir"), await Item("/o6/c.txt"), await Item("/o6/d.txt"));
            await Synced("/o5/dir/b.txt");
            await Synced("/o6/d.txt");
            // Subtracting the size of rows outside /o5 and /o6 leaves this test's four one-letter
            // files, 4 bytes in all, so the folder row adds nothing.
            Assert.Equal(4L, await OfflineDB.GetOfflineItemsSize() - await SizeOutside("/o5", "/o6"));

            // The file list's "remove from offline" for checked items.
            var removed = new List<NetFile> { await OfflineDB.GetItem("/o5/a.txt"), await OfflineDB.GetItem("/o5/dir") };
            // Downloads still running for these items are cancelled before their copies and rows
            // are deleted.
            await OfflineDownloader.CancelIfExists(removed);
            foreach (var item in removed)
                await OfflineStorage.Delete(item);
            // Deleting the folder also removes the rows of the files inside it.
            Assert.Null(await OfflineDB.GetItem("/o5/dir/b.txt"));
            Assert.False(File.Exists(Local("/o5/a.txt")));
            Assert.False(Directory.Exists(Local("/o5/dir")));
            Assert.True(File.Exists(Local("/o6/c.txt")));

            // Settings' "clear offline".
            OfflineDownloader.Flush();
            OfflineUpdater.Flush();
            await OfflineStorage.ClearItems(await OfflineStorage.AllToUnknown());
            Assert.Null(await OfflineDB.GetItem("/o6/c.txt"));
            Assert.False(File.Exists(Local("/o6/d.txt")));
            // The total must be 0, so clearing also removes rows left by earlier tests.
            Assert.Equal(0L, await OfflineDB.GetOfflineItemsSize());
        }

        /// <summary>
        /// Sums the sizes of all rows not inside the given folders. The trailing "/" keeps "/o5"
        /// from matching "/o50/x".
        /// </summary>
        static async Task<long> SizeOutside(params string[] folders)
        {
            var synced = await OfflineDB.GetAllItems();
            return synced.Where(e => !folders.Any(f => e.FullPath.StartsWith(f + "/"))).Sum(e => e.Size);
        }

        [Fact]
        public async Task SignedOutTheTaskCompletesAndDoesNothing()
        {
            // Both the in-memory token and the stored "atoken" are removed, so the task finds no
            // sign-in. The empty server log shows it sent no requests.
            WebDav.WebDavData.OAuth = null;
            Windows.Storage.ApplicationData.Current.LocalSettings.Values.Remove("atoken");
            Assert.True(await RunTask());
            Assert.Empty(_disk.Server.Log);
        }
    
        [Fact]
        public async Task OfflineCopiesFollowARenameAndAMove()
        {
            _disk.Put("/o7/a.txt", "a");
            _disk.Put("/o8/keep.txt", "k");
            await ToOffline(await Item("/o7/a.txt"), await Item("/o8"));
            await Synced("/o7/a.txt");
            await Synced("/o8/keep.txt");

            var a = await OfflineDB.GetItem("/o7/a.txt");
            var renamed = new TaskCompletionSource<NetResult>();
            // The rename is done on the server first. FinishRename then moves the local copy and
            // row, leaving no row under the old name.
            WebDav.AlriRia.RenameFile(a, "b.txt", nr => renamed.TrySetResult(nr));
            Assert.True((await renamed.Task).Succeeded);
            await a.FinishRename("b.txt");
            Assert.Equal("a", File.ReadAllText(Local("/o7/b.txt")));
            Assert.Null(await OfflineDB.GetItem("/o7/a.txt"));

            // The move page: offline copies follow the items into an offline folder.
            var b = await OfflineDB.GetItem("/o7/b.txt");
            Assert.True((await WebDav.AlriRia.Move(b, "/o8")).Succeeded);
            // Copies are moved only when the target folder is offline, as the move page does.
            if (await OfflineDB.IsOffline("/o8"))
                await OfflineStorage.Move(new[] { b }, await OfflineDB.GetItem("/o8"));
            Assert.Equal("a", File.ReadAllText(Local("/o8/b.txt")));
            Assert.Equal("/o8", (await OfflineDB.GetItem("/o8/b.txt")).Path);
        }
    
        [Fact]
        public async Task SwitchedOffTheDownloadWaitsUntilOfflineIsSwitchedOn()
        {
            _disk.Put("/o9/a.txt", "waits");
            var settings = Windows.Storage.ApplicationData.Current.LocalSettings.Values;
            // The settings are written asynchronously, so the test waits until OfflineIsEnabled
            // reads false before adding.
            OfflineDownloader.SaveSettings(false, false);
            await FileJobsTests.Until(() => settings.ContainsKey("OfflineIsEnabled") && !(bool)settings["OfflineIsEnabled"]);
            await ToOffline(await Item("/o9/a.txt"));
            // With offline switched off, the row is recorded as Pending and no copy is written.
            Assert.Equal(OfflineStatus.Pending, (await OfflineDB.GetItem("/o9/a.txt")).Status);
            Assert.False(File.Exists(Local("/o9/a.txt")));

            OfflineDownloader.SaveSettings(true, true);
            await Synced("/o9/a.txt");
            Assert.Equal("waits", File.ReadAllText(Local("/o9/a.txt")));
            // Waits for OfflineAnyNetwork to be true again, so later tests start from the
            // switched-on settings.
            await FileJobsTests.Until(() => (bool)settings["OfflineAnyNetwork"]);
        }
    
        [Fact]
        public async Task SigningOutCancelsTheDownloadsUnderWay()
        {
            _disk.Put("/o10/a.txt", "never");
            // With the network off, the download can't complete, so it is still listed when Cancel
            // runs.
            Microsoft.Phone.Net.NetworkInformation.DeviceNetworkInformation.Disconnect();
            try
            {
                var adding = ToOffline(await Item("/o10/a.txt"));
                await UnderWay("/o10/a.txt");
                await OfflineDownloader.Cancel();
                await adding;
                // After Cancel the row goes back to None, not Pending.
                Assert.Equal(OfflineStatus.None, (await OfflineDB.GetItem("/o10/a.txt")).Status);
            }
            finally
            {
                // WiFi is restored even if an assertion fails, so later tests have a network.
                Microsoft.Phone.Net.NetworkInformation.DeviceNetworkInformation.Connect(Microsoft.Phone.Net.NetworkInformation.NetworkInterfaceSubType.WiFi);
            }
            Assert.False(File.Exists(Local("/o10/a.txt")));
        }
    
        [Fact]
        public async Task ADownloadLeftWaitingWhenTheAppEndedIsFinishedByTheTask()
        {
            _disk.Put("/o11/a.txt", "left");
            // The settings and a cellular connection are set before adding; the test relies on the
            // transfer still being listed, not finished, when it is cancelled.
            OfflineDownloader.SaveSettings(true, false);
            Microsoft.Phone.Net.NetworkInformation.DeviceNetworkInformation.Connect(Microsoft.Phone.Net.NetworkInformation.NetworkInterfaceSubType.Cellular_3G);
            try
            {
                var adding = ToOffline(await Item("/o11/a.txt"));
                await UnderWay("/o11/a.txt");
                // The app's process ends: its transfer is gone, its row stays.
                foreach (var download in await Windows.Networking.BackgroundTransfer.BackgroundDownloader.GetCurrentDownloadsAsync())
                    download.AttachAsync().Cancel();
                // Cancelling the attached transfers leaves the row without a download, which the
                // task must then finish.
                await adding;
            }
            finally
            {
                Microsoft.Phone.Net.NetworkInformation.DeviceNetworkInformation.Connect(Microsoft.Phone.Net.NetworkInformation.NetworkInterfaceSubType.WiFi);
            }
            Assert.True(await RunTask());
            await Synced("/o11/a.txt");
            Assert.Equal("left", File.ReadAllText(Local("/o11/a.txt")));
            // Puts the setting back for later tests.
            OfflineDownloader.SaveSettings(true, true);
        }

        [Fact]
        public async Task PushCarriesTheOfflineIdsAndADiffSyncsTheCopies()
        {
            // As the app starts its services (App.InitServices).
            var push = new PushService();
            // Wired as the app does it, a "diff" push triggers OfflineUpdater.Sync.
            push.NeedSyncOfflineEventHandler = () => OfflineUpdater.Sync();
            _disk.Put("/p1/a.txt", "a");
            _disk.Put("/p1/b.txt", "b");
            await ToOffline(await Item("/p1/a.txt"));
            await Synced("/p1/a.txt");
            // Unsubscribing first makes the next Update send "subscribe" rather than "update".
            Assert.True(await push.Unsubscribe());

            Assert.True(await push.Update());
            // The server records each push request. Its Ids are the comma-separated MpfsIds of
            // offline items, and its Token carries the channel's URI.
            var subscribe = _disk.Server.Pushes.Last();
            Assert.Equal("subscribe", subscribe.Action);
            Assert.Contains((await OfflineDB.GetItem("/p1/a.txt")).MpfsId, subscribe.Ids.Split(','));
            Assert.Contains(Windows.Networking.PushNotifications.PushNotificationChannel.Current.Uri, subscribe.Token);

            await ToOffline(await Item("/p1/b.txt"));
            await Synced("/p1/b.txt");
            // With a subscription in place, a new offline item makes Update send "update" carrying
            // the new id.
            Assert.True(await push.Update());
            var update = _disk.Server.Pushes.Last();
            Assert.Equal("update", update.Action);
            Assert.Contains((await OfflineDB.GetItem("/p1/b.txt")).MpfsId, update.Ids.Split(','));

            // A change on the disk comes as a "diff" push.
            _disk.Put("/p1/a.txt", "a changed");
            // Delivers an incoming notification of type "diff"; the test then polls until the copy
            // holds the new content.
            Windows.Networking.PushNotifications.PushNotificationChannel.Current.Deliver("{\"t\":\"diff\"}");
            await FileJobsTests.Until(() => File.ReadAllText(Local("/p1/a.txt")) == "a changed");

            Assert.True(await push.Unsubscribe());
            Assert.Equal("unsubscribe", _disk.Server.Pushes.Last().Action);
            // Unsubscribing also closes the channel, so Current becomes null.
            Assert.Null(Windows.Networking.PushNotifications.PushNotificationChannel.Current);
        }

        [Fact]
        public async Task TheOfflinePageListsTheOfflineItems()
        {
            _disk.Put("/v1/a.txt", "a");
            _disk.Put("/v2/b.txt", "b");
            await ToOffline(await Item("/v1/a.txt"), await Item("/v2"));
            await Synced("/v2/b.txt");
            var page = new Yandex.Disk.ViewModels.OfflineViewModel();
            // Update loads asynchronously, so the test waits until the offline folder appears.
            page.Update(false);
            await FileJobsTests.Until(() => page.Items.Any(e => e.FullPath == "/v2"));
            Assert.Contains(page.Items, e => e.FullPath == "/v1/a.txt");
            // The page lists the items made offline, not the files inside an offline folder.
            Assert.DoesNotContain(page.Items, e => e.FullPath == "/v2/b.txt");
            // Hide removes the item from the page's list at once, with no wait.
            page.Hide(await OfflineDB.GetItem("/v1/a.txt"));
            Assert.DoesNotContain(page.Items, e => e.FullPath == "/v1/a.txt");
        }
    }
}
