/*
 * Runs the registered autoupload background task against a fresh disk server and checks what
 * arrives in the server's camera folder. Photos sets the exact contents of the camera roll,
 * RunTask switches autoupload on and runs the task through BackgroundTaskHost, and CameraFolder
 * lists the result as sorted name and content pairs. AutoUploader's events are static, so each
 * test attaches its handlers just before a run and detaches them afterwards. The tests cover a
 * full disk, a lost network, the new-only switch and a signed-out user.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using WebDav;
using Windows.ApplicationModel.Background;
using Windows.Storage;
using Xunit;
using Yandex.Disk.WP.Utils;

namespace YandexDisk.Tests
{
    public class AutouploadTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test and calls Dispose after it, so every test gets
        /// its own server folder and the previous one is shut down.
        /// </summary>
        readonly Disk _disk = new Disk();

        public void Dispose()
        {
            _disk.Dispose();
        }

        /// <summary>The camera roll holds these photos only, taken a second apart.</summary>
        static void Photos(params string[] names)
        {
            // Removing every file first leaves only the named photos. Write times one second apart
            // fix their order, and the expected upload names below show these times become the
            // file names.
            var roll = KnownFolders.CameraRoll.Path;
            Directory.CreateDirectory(roll);
            foreach (var file in Directory.GetFiles(roll))
                File.Delete(file);
            for (int i = 0; i < names.Length; i++)
            {
                var path = Path.Combine(roll, names[i]);
                File.WriteAllText(path, "photo " + names[i]);
                File.SetLastWriteTime(path, new DateTime(2026, 1, 1, 10, 0, i));
            }
        }

        /// <summary>Autoupload switched on, the app's tasks registered, and the phone running the autoupload task.</summary>
        static Task<bool> RunTask()
        {
            AutoUploader.SaveSettings(true, false);
            BGAgent.RegisterAll();
            // The task runs in a process of its own, where no foreground transfer holds the flag.
            WebDavData.Abort = true;
            // Single throws unless exactly one registration carries this name, which catches a
            // failed or duplicate registration.
            var task = BackgroundTaskRegistration.AllTasks.Values.Cast<BackgroundTaskRegistration>().Single(t => t.Name == "Yandex.Disk.AutouploadTask");
            // Every test expects true from the run, including runs that upload nothing.
            return BackgroundTaskHost.RunAsync(task, TimeSpan.FromSeconds(20));
        }

        string[] CameraFolder()
        {
            var folder = _disk.Local("/" + Servers.DiskServer.CameraFolder);
            // Returns an empty array when the camera folder is absent, so tests can assert Empty
            // before anything has been uploaded.
            return Directory.Exists(folder) ? Directory.GetFiles(folder).Select(f => Path.GetFileName(f) + ": " + File.ReadAllText(f)).OrderBy(f => f).ToArray() : new string[0];
        }

        [Fact]
        public async Task TheTaskUploadsTheNewPhotosOnce()
        {
            Photos("WP_1.jpg", "WP_2.jpg");
            // The phone ends the task's process once the uploader stops: each photo sent is recorded by then.
            var recorded = new System.Collections.Generic.List<int>();
            // When the uploader stops while still marked as started, the handler counts upload
            // records for both photos in its SQLite file. recorded[0] holds the count from the
            // first such stop.
            AutoUploader.AutouploadStoppedEventHandler stopped = msg =>
            {
                if (AutoUploader.IsStarted)
                    using (var db = new SQLite.SQLiteConnection(Path.Combine(ApplicationData.Current.LocalFolder.Path, "autoupload.sqlite")))
                        recorded.Add(db.ExecuteScalar<int>("SELECT count(*) FROM PhotostreamUploadedFile WHERE Name = ? OR Name = ?", "WP_1.jpg", "WP_2.jpg"));
            };
            AutoUploader.Stopped += stopped;
            Assert.True(await RunTask());
            AutoUploader.Stopped -= stopped;
            // Each uploaded name comes from the photo's write time with an upper-case extension,
            // and the content is kept unchanged.
            Assert.Equal(new[] { "2026-01-01 10-00-00.JPG: photo WP_1.jpg", "2026-01-01 10-00-01.JPG: photo WP_2.jpg" }, CameraFolder());
            Assert.Equal(2, recorded[0]);

            // The log is cleared so that the second run is judged alone. Since both photos are now
            // recorded as uploaded, that run must send no PUT.
            _disk.Server.Log.Clear();
            Assert.True(await RunTask());
            Assert.DoesNotContain(_disk.Server.Log, l => l.StartsWith("PUT"));
        }

        [Fact]
        public async Task AFullDiskEndsTheTaskAndThePhotoWaits()
        {
            Photos("WP_3.jpg");
            // A quota of 1 byte leaves no room, so the photo cannot be sent.
            _disk.Server.QuotaLimit = 1;
            // The phone runs the task again in a new process; here the uploader is let finish first.
            var paused = new TaskCompletionSource<bool>();
            AutoUploader.AutouploadStoppedEventHandler stopped = msg => { if (msg == "pause") paused.TrySetResult(true); };
            AutoUploader.Stopped += stopped;
            Assert.True(await RunTask());
            // WaitAsync throws a TimeoutException if the uploader sends no "pause" stop within 10
            // seconds.
            await paused.Task.WaitAsync(TimeSpan.FromSeconds(10));
            AutoUploader.Stopped -= stopped;
            Assert.Empty(CameraFolder());

            // With room restored, the next run sends the photo that waited.
            _disk.Server.QuotaLimit = 1000;
            Assert.True(await RunTask());
            Assert.Equal(new[] { "2026-01-01 10-00-00.JPG: photo WP_3.jpg" }, CameraFolder());
        }

        [Fact]
        public async Task LosingTheNetworkMidwayReportsNoFinishAndTheRestGoesOnReconnecting()
        {
            Photos("WP_6.jpg", "WP_7.jpg");
            var finished = false;
            AutoUploader.Init(nr => finished = true);
            // The phone leaves the network once the first photo is sent.
            AutoUploader.AutouploadProgressEventHandler progress = (file, prevSucc) => { if (prevSucc) Microsoft.Phone.Net.NetworkInformation.DeviceNetworkInformation.Disconnect(); };
            var paused = new TaskCompletionSource<bool>();
            // The pause result carries whether the finish callback ran. The test expects false,
            // meaning no finish is reported mid-way.
            AutoUploader.AutouploadStoppedEventHandler stopped = msg => { if (msg == "pause") paused.TrySetResult(finished); };
            AutoUploader.Progress += progress;
            AutoUploader.Stopped += stopped;
            try
            {
                Assert.True(await RunTask());
                Assert.False(await paused.Task.WaitAsync(TimeSpan.FromSeconds(10)));
                Assert.Single(CameraFolder());
            }
            finally
            {
                AutoUploader.Progress -= progress;
                AutoUploader.Stopped -= stopped;
                // The finally block resets the callback and reconnects Wi-Fi even if an assertion
                // fails, so later tests do not run offline with a stale handler.
                AutoUploader.Init();
                Microsoft.Phone.Net.NetworkInformation.DeviceNetworkInformation.Connect(Microsoft.Phone.Net.NetworkInformation.NetworkInterfaceSubType.WiFi);
            }
            // After reconnecting, the uploader resumes on its own. The test waits until the second
            // photo has arrived and the uploader has stopped.
            await FileJobsTests.Until(() => CameraFolder().Length == 2 && !AutoUploader.IsStarted);
        }

        [Fact]
        public async Task PhotosTakenBeforeSwitchingOnWithNewOnlyAreNotSent()
        {
            Photos("WP_5.jpg");
            // Marks every photo now in the roll as uploaded, so the run that follows has nothing
            // to send.
            await AutoUploader.AllCurrentToUploaded();
            Assert.True(await RunTask());
            Assert.Empty(CameraFolder());
        }

        [Fact]
        public async Task SignedOutTheTaskEndsWithoutUploading()
        {
            Photos("WP_4.jpg");
            // The token is cleared both in memory and from the "atoken" setting. The empty server
            // log shows the task makes no request at all.
            WebDavData.OAuth = null;
            ApplicationData.Current.LocalSettings.Values.Remove("atoken");
            Assert.True(await RunTask());
            Assert.Empty(_disk.Server.Log);
        }
    }
}
