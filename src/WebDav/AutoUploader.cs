/*
 * Uploads camera-roll files that are not yet recorded as sent, one at a time, and records each
 * sent file both in memory and in a local SQLite table. Load opens the table, fills the Uploaded
 * list and reads the saved settings. Restart then rebuilds a stack of pending files, and Upload
 * runs a background worker that sends the top file, records it and pops it. The parts share static
 * state: IsStarted keeps the worker loop alive, _cts lets Pause cancel the wait on the current
 * send, and the Started, Progress and Stopped events report each step. Network changes and server
 * settings can pause, resume or disable the process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Phone.Net.NetworkInformation;
using Newtonsoft.Json;
using Windows.Storage;
using Windows.Storage.Streams;
using SQLite;
using Yandex.Disk.WP.Models;
using Yandex.Disk.WP.Portable;
using Yandex.Disk.WP.Portable.Types;
using Yandex.Disk.WP.Storage;
using Yandex.Disk.WP.Utils;

namespace WebDav
{
    public static class AutoUploader
    {
        private static bool _isLoading = false;
        /// <summary>
        /// The top of the stack is the file being sent. The worker only peeks at it and pops it
        /// after the upload succeeded and its row was inserted, so a failed or cancelled send
        /// leaves the file in place to be retried.
        /// </summary>
        static Stack<StorageFile> autoUpStack = new Stack<StorageFile>();
        static Callback _finishCallback;
        /// <summary>
        /// Null until InitDb runs, and set back to null by Reset; Restart will not refill the stack
        /// while it is null.
        /// </summary>
        static SQLiteAsyncConnection _dbAsync = null;
        static readonly string DB_PATH =
            Path.Combine(ApplicationData.Current.LocalFolder.Path, "autoupload.sqlite");
        static List<StorageFile> _items;

        /// <summary>
        /// Opens the connection only once, and awaits CreateTableAsync before any insert or query
        /// so the table exists on first run.
        /// </summary>
        private static async Task InitDb()
        {
            if (_dbAsync == null)
            {
                _dbAsync = new SQLiteAsyncConnection(DB_PATH);
                await _dbAsync.CreateTableAsync<PhotostreamUploadedFile>();
            }
        }

        public static async Task UpdateList()
        {
            var files = await LocalStorage.GetAllFiles(KnownFolders.CameraRoll);
            // Skips each camera-roll file that some Uploaded entry equals, then sorts by whether
            // the content type starts with "image" (false before true) and then by creation date.
            // The stack is filled in this order, so the last file pushed is sent first: for
            // non-images A1, A2 and images I1, I2 created in that order, the list is A1, A2, I1,
            // I2 and sending goes I2, I1, A2, A1.
            _items = files.Where(x => !Uploaded.Any(e => e.Equals(x))).OrderBy(e => e.ContentType.StartsWith("image")).ThenBy(x => x.DateCreated).ToList();
        }

        /// <summary>
        /// Marks every currently pending file as uploaded without sending it, by writing it to both
        /// the list and the table, so later UpdateList calls compare against these entries too.
        /// </summary>
        public static async Task AllCurrentToUploaded()
        {
            await InitDb();
            await UpdateList();
            foreach (var file in _items)
            {
                var uploadedFile = new PhotostreamUploadedFile(file);
                Uploaded.Add(uploadedFile);
                await _dbAsync.InsertAsync(uploadedFile);
            }
            _items.Clear();
        }

        /// <summary>
        /// prevSucc is false for the first file that Upload reports and true when the worker moves
        /// on after a successful send.
        /// </summary>
        public delegate void AutouploadProgressEventHandler(StorageFile file, bool prevSucc);
        public static event AutouploadProgressEventHandler Progress;

        public delegate void AutouploadStartedEventHandler(int count);
        public static event AutouploadStartedEventHandler Started;

        /// <summary>
        /// Handlers receive "" on completion or a plain stop, "wait" when no fitting network is
        /// connected, "pause" from Stop while files remain, or the response that StopCallback
        /// passes on.
        /// </summary>
        public delegate void AutouploadStoppedEventHandler(string msg="");
        public static event AutouploadStoppedEventHandler Stopped;

        /// <summary>
        /// Runs on the thread pool, so it returns before the stack is rebuilt. The stack is cleared
        /// even when the guard then fails, and _isLoading keeps a second call from refilling it
        /// while one is running. Upload is async void and is not awaited, so the flag drops once
        /// Upload reaches its first await, not when the worker ends.
        /// </summary>
        private static void ReinitStack()
        {
            Task.Run(async () =>
            {
                try
                {
                    autoUpStack.Clear();

                    if (Uploaded != null && !IsStarted && !_isLoading)
                    {
                        _isLoading = true;
                        await UpdateList();
                        if (_items != null)
                        {
                            foreach (var item in _items)
                                autoUpStack.Push(item);

                            if (autoUpStack.Count == 0)
                            {
                                if (Stopped != null)
                                    Stopped();
                            }
                            else
                            {
                                Upload();
                            }
                        }
                        else
                        {
                            Stop();
                        }
                    }
                    else
                    {
                        Stop();
                    }
                    _isLoading = false;
                }
                catch (Exception)
                {
                    // Any failure while reading the camera roll or filling the stack ends as a
                    // Stop, and the loading flag is cleared here because the try block never
                    // reached its own reset.
                    Stop();
                    _isLoading = false;
                }
            });
        }

        static List<PhotostreamUploadedFile> _uploaded = new List<PhotostreamUploadedFile>();

        public static List<PhotostreamUploadedFile> Uploaded
        {
            get { return _uploaded; }
            set { _uploaded = value; }
        }

        /// <summary>
        /// Cancels a send in progress, drops the pending files and the connection reference, and
        /// disables autoupload. With _dbAsync null, Restart only raises Stopped until Load opens
        /// the table again.
        /// </summary>
        public static async void Reset()
        {
            Pause();
            if (autoUpStack != null)
            {
                autoUpStack.Clear();
            }
            _dbAsync = null;

            SaveSettings(false, false);
        }

#region Public properties

        public static bool AnyNetwork { get; set; }
        public static bool IsEnabled { get; set; }
        public static bool IsStarted { get; set; }

#endregion Public properties

        /// <summary>
        /// Holds the file being sent and the count of failed attempts on it; Upload runs one worker
        /// on a thread-pool task.
        /// </summary>
        private class UploadWorker
        {
            public StorageFile pic;
            public int errCount;

            public void Run()
            {
                // The loop ends when Pause, Stop or Wait clears IsStarted, or when
                // WebDavData.Abort turns false; both are tested before each attempt.
                while (IsStarted && WebDavData.Abort)
                {
                    try
                    {
                        if (!(NetHelpers.IsConnected(AnyNetwork)))
                        {
                            if (Stopped != null)
                            {
                                Stopped("wait");
                            }

                            break;
                        }
                        // A new token source for each attempt means Pause cancels only the send
                        // currently being waited on.
                        _cts = new CancellationTokenSource();
                        #pragma warning disable 4014
                        var taskUploader = AutoUploadClient.AutoUpload(pic, StopCallback);
                        // Blocks this worker thread until the send ends. If Pause cancels the
                        // token first, Wait throws OperationCanceledException and the catch below
                        // ends the loop; the token is not passed to AutoUpload itself.
                        taskUploader.Wait(_cts.Token);

                        var isUploaded = taskUploader.Result;
                        if (isUploaded)
                        {
                            var uploadedFile = new PhotostreamUploadedFile(pic);

                            Uploaded.Add(uploadedFile);
                            // The row is written before the pop, so a file leaves the stack only
                            // once it is recorded.
                            _dbAsync.InsertAsync(uploadedFile).Wait();

                            autoUpStack.Pop();

                            if (autoUpStack.Count == 0)
                            {
                                if (Stopped != null)
                                {
                                    Stopped();
                                }
                                break;
                            }
                            else
                            {
                                // Peek, not Pop: the next file stays on the stack until its own
                                // send succeeds.
                                pic = autoUpStack.Peek();
                                if (Progress != null)
                                {
                                    Progress(pic, true);
                                }
                                errCount = 0;
                            }
                        }
                        else
                        {
                            // A failed send leaves pic unchanged, so the same file is tried again.
                            // errCount resets after each success, so five failures in a row
                            // (errCount reaching 5) end the worker through Pause.
                            errCount++;
                            if (errCount > 4)
                            {
                                if (Stopped != null)
                                {
                                    Stopped();
                                }
                                Pause();
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Any exception, including the one from a cancelled Wait, ends the loop
                        // because Pause clears IsStarted.
                        if (Stopped != null)
                        {
                            Stopped();
                        }

                        Pause();
                    }
                }
            }
        }

        /// <summary>
        /// Starts the worker on the files already on the stack without refilling it; Restart is the
        /// call that refills. When no fitting network is connected it reports "wait" and returns
        /// with IsStarted still false, so a later Start or Restart can try again.
        /// </summary>
        private async static void Upload()
        {
            if (IsEnabled
                && autoUpStack.Count > 0
                && !IsStarted
                && WebDavData.Abort)
            {
                var _tmp = new UploadWorker();

                if (Started != null)
                {
                    Started(autoUpStack.Count);
                }
                _tmp.pic = autoUpStack.Peek();

                if (Progress != null)
                {
                    Progress(_tmp.pic, false);
                }

                if (!NetHelpers.IsConnected(AnyNetwork))
                {
                    if (Stopped != null)
                    {
                        Stopped("wait");
                    }
                    return;
                }
                // IsStarted must be true before Run begins, since the worker loop tests it on
                // entry.
                IsStarted = true;
                _tmp.errCount = 0;
                await Task.Run(new Action(_tmp.Run));

                // The finish callback runs only when the worker ended without cancellation and
                // sent every file. A Pause cancels _cts, and a Wait or a lost network leaves files
                // on the stack, so neither reports completion.
                if ((_finishCallback != null) && (_cts != null && !_cts.IsCancellationRequested) && autoUpStack.Count == 0)
                {
                    await Task.Delay(550);
                    _finishCallback(new NetResult(string.Empty, true));
                }
                // However the worker ended, Stop clears IsStarted and reports "pause" if files
                // remain and autoupload is enabled, or "" otherwise.
                Stop();
            }
        }

        /// <summary>
        /// Set after the first "507" report and cleared by Load and Init, so that response is
        /// reported once per load.
        /// </summary>
        static bool _isSpaceNotified = false;
        /// <summary>
        /// Handed to AutoUpload; whatever result it receives, the upload is paused.
        /// </summary>
        private static void StopCallback(NetResult nr)
        {
            if (!nr.Succeeded && nr.Response == "507" && !_isSpaceNotified)
            {
                _isSpaceNotified = true;
                if (Stopped != null)
                {
                    Stopped(nr.Response);
                }
            }
            Pause();
        }

        #region Public methods

        /// <summary>
        /// Continues with the current stack; on an empty stack, Upload's guard does nothing.
        /// </summary>
        public static void Start()
        {
            if (IsEnabled
                && !IsStarted
                && WebDavData.CanWork)
            {
                Upload();
            }
        }

        /// <summary>
        /// Rebuilds the stack from the camera roll. It needs an open connection, so it acts only
        /// after InitDb has run, as in Load; in every other case listeners get an empty Stopped
        /// message.
        /// </summary>
        public static void Restart()
        {
            if (!IsStarted
                && WebDavData.CanWork && IsEnabled && _dbAsync != null)
            {
                ReinitStack();
            }
            else
            {
                if (Stopped != null)
                {
                    Stopped("");
                }
            }
        }

        /// <summary>
        /// Only clears IsStarted and does not cancel the current send, so the worker stops after
        /// that send ends and still records the file if it went through.
        /// </summary>
        public static void Wait()
        {
            IsStarted = false;
            if (Stopped != null && autoUpStack.Count > 0 && IsEnabled)
            {
                Stopped("wait");
            }
        }

        public static void Stop()
        {
            IsStarted = false;
            if (Stopped != null)
            {
                if (autoUpStack.Count > 0 && IsEnabled)
                {
                    Stopped("pause");
                }
                else
                {
                    Stopped("");
                }
            }
        }

        public static void PauseWithoutCancel()
        {
            if (Stopped != null)
            {
                Stopped("");
            }
            IsStarted = false;
        }

        /// <summary>
        /// Cancelling _cts makes the worker's Wait throw, and its catch raises Stopped and calls
        /// Pause again. That second call does not cancel again, because the token is already
        /// cancelled, so listeners can get several Stopped calls for one pause.
        /// </summary>
        public static void Pause()
        {
            PauseWithoutCancel();
            if (_cts != null && !_cts.IsCancellationRequested)
                _cts.Cancel(false);
        }

        public static void Save()
        {
        }

        /// <summary>
        /// Being async void, it returns to callers such as BackgroundInit before the table and
        /// settings are read. The list is read from the table only when it is empty, and only then
        /// is the network handler subscribed. The settings casts expect the bool values that
        /// SaveSettings writes.
        /// </summary>
        public static async void Load(bool start = true)
        {
            _isSpaceNotified = false;

            await Task.Run(async () => 
            {
                // Создание базы
                await InitDb();

                if (Uploaded == null || Uploaded.Count == 0)
                {
                    Uploaded = await _dbAsync.Table<PhotostreamUploadedFile>().ToListAsync();

                    if (Uploaded == null)
                    {
                        Uploaded = new List<PhotostreamUploadedFile>();
                    }

                    Microsoft.Phone.Net.NetworkInformation.DeviceNetworkInformation.NetworkAvailabilityChanged += DeviceNetworkInformation_NetworkAvailabilityChanged;
                }
                if (ApplicationData.Current.LocalSettings.Values.ContainsKey("AutoUpAnyNetwork"))
                {
                    AnyNetwork = (bool)ApplicationData.Current.LocalSettings.Values["AutoUpAnyNetwork"];
                }
                if (ApplicationData.Current.LocalSettings.Values.ContainsKey("AutoUpIsEnabled"))
                {
                    IsEnabled = (bool)ApplicationData.Current.LocalSettings.Values["AutoUpIsEnabled"];
                }
            });

            if (start)
            {
                Restart();
            }
        }

        /// <summary>
        /// Writes only values that changed, so calling it with the current values touches neither
        /// storage nor the background agent. Example: with IsEnabled true and AnyNetwork false,
        /// SaveSettings(false, false) stores false for enabled, unregisters the agent and leaves
        /// AnyNetwork alone.
        /// </summary>
        public static void SaveSettings(bool isEnabled, bool anyNetwork)
        {
            if (IsEnabled != isEnabled)
            {
                IsEnabled = isEnabled;
                ApplicationData.Current.LocalSettings.Values["AutoUpIsEnabled"] = IsEnabled;
                if (isEnabled)
                    BGAgent.RegisterAutoupload();
                else
                    BGAgent.UnRegisterAutoupload();
            }

            if (AnyNetwork != anyNetwork)
            {
                AnyNetwork = anyNetwork;
                ApplicationData.Current.LocalSettings.Values["AutoUpAnyNetwork"] = AnyNetwork;
            }
        }

        /// <summary>
        /// Maps the server's value: "any" enables upload with AnyNetwork true, "wifi" enables it
        /// with AnyNetwork false, and any other value, null included, disables it. Only the local
        /// settings change here; no upload is started or stopped.
        /// </summary>
        public static async void UpdateSettingsFromServer()
        {
            if (WebDavData.CanWork)
            {
                var settings = await AutoUploadClient.GetAutouploadSettings();
                switch (settings)
                {
                    case "any":
                        SaveSettings(true, true);
                        break;
                    case "wifi":
                        SaveSettings(true, false);
                        break;
                    default:
                        SaveSettings(false, false);
                        break;
                }
            }
        }
#endregion
        /// <summary>
        /// Stores the callback that Upload invokes after a complete run and re-arms the one-time
        /// "507" report.
        /// </summary>
        public static void Init(Callback callback = null)
        {
            _finishCallback = callback;
            _isSpaceNotified = false;
        }

        /// <summary>
        /// Load is not awaited, so this returns before loading ends; with its default argument,
        /// Load then calls Restart.
        /// </summary>
        public static void BackgroundInit()
        {
            WebDavData.Load();
            Load();
        }

        /// <summary>
        /// The worker replaces this for each send attempt, so Pause and Upload only ever see the
        /// latest one.
        /// </summary>
        static CancellationTokenSource _cts = null;

#region Server requests

        /// <summary>
        /// Compares the requested values with the current IsEnabled and AnyNetwork. Example:
        /// enabling with the same network mode while already enabled sends nothing, and turning off
        /// while enabled clears IsStarted, raises Stopped and sends "off".
        /// </summary>
        public static void WriteToServer(bool isEnabled, bool anyNetwork)
        {
            if (isEnabled)
            {
                if (AnyNetwork != anyNetwork || !IsEnabled)
                {
                    AutoUploadClient.SetAutouploadSettings(anyNetwork ? "any" : "wifi");
                }
            }
            else
            {
                if (IsEnabled != isEnabled)
                {
                    IsStarted = false;
                    if (Stopped != null)
                        Stopped();
                    AutoUploadClient.SetAutouploadSettings("off");
                }
            }
        }
#endregion

        public static async void UpdateEnable(bool isEnabled, bool anyNetwork)
        {
            // WriteToServer must run before SaveSettings, because once the settings are saved the
            // values it compares would match and no request would go out.
            WriteToServer(isEnabled, anyNetwork);
            SaveSettings(isEnabled, anyNetwork);

            // When the table is open, enabling first reloads the sent list from it; it then
            // continues a non-empty stack with Start or rebuilds an empty one with Restart.
            if (isEnabled)
            {
                if (_dbAsync != null)
                    Uploaded = await _dbAsync.Table<PhotostreamUploadedFile>().ToListAsync();

                if (autoUpStack.Count == 0)
                    Restart();
                else
                    Start();
            }
            else
            {
                Stop();
            }
        }

        /// <summary>
        /// On a fitting new connection, a running upload is paused first so that Restart, which
        /// requires IsStarted false, can rebuild the stack and start again. If AnyNetwork is false,
        /// an interface other than Wi-Fi only sets the waiting state.
        /// </summary>
        public static void DeviceNetworkInformation_NetworkAvailabilityChanged(object sender, NetworkNotificationEventArgs e)
        {
            switch (e.NotificationType)
            {
                case NetworkNotificationType.InterfaceConnected:
                    if (AnyNetwork 
                        || e.NetworkInterface.InterfaceSubtype == NetworkInterfaceSubType.WiFi)
                    {
                        if (IsStarted)
                            Pause();
                        Restart();
                    }
                    else
                    {
                        Wait();
                    }
                    break;
                case NetworkNotificationType.InterfaceDisconnected:
                    // Another interface going away leaves the upload running while a fitting one
                    // is still connected.
                    if (!NetHelpers.IsConnected(AnyNetwork))
                        Wait();
                    break;
            }
        }
    }
}
