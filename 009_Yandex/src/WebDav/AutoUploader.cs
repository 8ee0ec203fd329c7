#region usings
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SQLite;
using Windows.Storage;
using Windows.Storage.Search;
using Windows.Storage.FileProperties;
using Yandex.Disk.WP.Models;
using Yandex.Disk.WP.Portable.Types;
using Yandex.Disk.WP.Storage;

#endregion

#pragma warning disable 4014

namespace WebDav
{
    public static class AutoUploader
    {

        #region fields
        public delegate void AutouploadProgressEventHandler(StorageFile file, bool prevSucc);

        public delegate void AutouploadStartedEventHandler(int count);

        public delegate void AutouploadStoppedEventHandler(string msg = "");

        private static Boolean _isLoading = false;
        private static Stack<StorageFile> autoUpStack = new Stack<StorageFile>();
        private static Callback _finishCallback = null;
        private static SQLiteAsyncConnection _dbAsync;
        private static readonly string DB_PATH = System.IO.Path.Combine(ApplicationData.Current.LocalFolder.Path, "autoupload.sqlite");


        private static event AutouploadProgressEventHandler _progress;
        private static event AutouploadStartedEventHandler _started;
        private static event AutouploadStoppedEventHandler _stopped;

        public static event AutouploadProgressEventHandler Progress
        {
            add
            {
                _progress += value;
            }
            remove
            {
                _progress -= value;
            }
        }

        public static event AutouploadStartedEventHandler Started
        {
            add
            {
                _started += value;
            }
            remove
            {
                _started -= value;
            }
        }

        public static event AutouploadStoppedEventHandler Stopped
        {
            add
            {
                _stopped += value;
            }
            remove
            {
                _stopped -= value;
            }
        }
        #endregion

        #region props
        private static List<PhotostreamUploadedFile> _uploaded = new List<PhotostreamUploadedFile>();
        public static List<PhotostreamUploadedFile> Uploaded
        {
            set
            {
                _uploaded = value;
            }
            get
            {
                return _uploaded;
            }
        }

        private static CancellationTokenSource _cts;

        public static bool AnyNetwork { get; set; }
        public static bool IsEnabled { get; set; }
        public static bool IsStarted { get; set; }
        #endregion

        #region private methods
        public static async Task UpdateList()
        {
            // Keeps only camera-roll files with no matching entry in Uploaded. OrderBy on a bool
            // puts false first, so videos and other non-image files come before images, each group
            // ordered by creation date.
            _items = (await LocalStorage.GetAllFiles(KnownFolders.CameraRoll))
            .Where(x => !Uploaded.Any(e => e.Equals(x)))
            .OrderBy(e => e.ContentType.StartsWith("image"))
            .ThenBy(x => x.DateCreated)
            .ToList();
        }

        private static List<StorageFile> _items;

        /// <summary>
        /// Marks every camera-roll file that is not yet recorded as uploaded without sending it, so
        /// later runs upload only newer files.
        /// </summary>
        public static async Task AllCurrentToUploaded()
        {
            await InitDb();
            await UpdateList();
            foreach (var e in _items)
            {
                PhotostreamUploadedFile f = new PhotostreamUploadedFile(e);
                Uploaded.Add(f);
                await _dbAsync.InsertAsync(f);
            }
            _items.Clear();
        }

        private static void ReinitStack()
        {
            Task.Run(async () =>
            {
                try
                {
                    autoUpStack.Clear();

                    // The _isLoading flag stops a second ReinitStack from rebuilding the list
                    // while one is in progress; it is cleared on both the normal and the exception
                    // path.
                    if (Uploaded != null && !IsStarted && !_isLoading)
                    {
                        _isLoading = true;
                        await UpdateList();
                        if (_items != null)
                        {

                            // The list is pushed in order, so the stack pops in reverse: the
                            // newest image is uploaded first and the oldest non-image last.
                            foreach (var e in _items)
                            {
                                autoUpStack.Push(e);
                            }
                            if (autoUpStack.Count == 0)
                            {
                                if (_stopped != null)
                                    _stopped("");
                            }
                            else
                                Upload();
                        }
                        else
                            Stop();
                    }
                    else
                    {
                        Stop();
                    }
                    _isLoading = false;
                }
                catch (Exception)
                {
                    Stop();
                    _isLoading = false;
                }
            });
        }

        public static async void Reset()
        {
            Pause();
            if (autoUpStack != null)
                autoUpStack.Clear();

            // Clearing the connection makes Restart refuse to run until InitDb is called again.
            _dbAsync = null;
            SaveSettings(false, false);
        }

        private static bool _isSpaceNotified = false;

        private static void StopCallback(NetResult nr)
        {
            if (!nr.Succeeded)
            {
                // "507" is the WebDAV code for insufficient storage. It is reported once until
                // Init clears the flag, and every failure pauses the run whatever its code.
                if (nr.Response == "507" && !_isSpaceNotified)
                {
                    _isSpaceNotified = true;
                    if (_stopped != null)
                        _stopped(nr.Response);
                }
            }

            Pause();
        }

        private static async void Upload()
        {
            // Uploading begins only when it is enabled, there is work to do, no loop is already
            // running and WebDavData.Abort is true; the loop below also stops as soon as Abort
            // becomes false.
            if (!IsEnabled || autoUpStack.Count <= 0 || (IsStarted || !WebDavData.Abort))
            {
                return;
            }

            if (_started != null)
                _started(autoUpStack.Count);

            // Peek, not Pop: a file leaves the stack only after its upload succeeds, so a failed
            // or cancelled file is tried again on the next pass.
            var pic = autoUpStack.Peek();
            if (_progress != null)
                _progress(pic, false);

            if (!Yandex.Disk.WP.Utils.NetHelpers.IsConnected(AnyNetwork))
            {
                if (_stopped != null)
                    _stopped("wait");
                return;
            }

            IsStarted = true;
            int errCount = 0;

            await Task.Run(() =>
            {
                // Pause and Stop clear IsStarted, and that is how the loop is ended from outside.
                while (IsStarted && WebDavData.Abort)
                {
                    try
                    {
                        if (!Yandex.Disk.WP.Utils.NetHelpers.IsConnected(AnyNetwork))
                        {
                            if (_stopped != null)
                                _stopped("wait");
                            break;
                        }

                        // A new token source is made for each file, so Pause cancels only the wait
                        // on the current upload. The cancelled Wait throws, and the catch below
                        // turns that into a stop.
                        _cts = new CancellationTokenSource();
                        Task<bool> r = AutoUploadClient.AutoUpload(pic, StopCallback);
                        r.Wait(_cts.Token);
                        bool p = r.Result;



                        if (p)
                        {
                            PhotostreamUploadedFile f = new PhotostreamUploadedFile(pic);
                            Uploaded.Add(f);
                            // The row is queued without awaiting. Uploaded is updated first, so
                            // the file is skipped at once even if the database write has not
                            // finished.
                            _dbAsync.InsertAsync(f);

                            autoUpStack.Pop();
                            if (autoUpStack.Count == 0)
                            {
                                if (_stopped != null)
                                    _stopped();
                                break;
                            }
                            else
                            {
                                pic = autoUpStack.Peek();
                                if (_progress != null)
                                    _progress(pic, true);

                                errCount = 0;
                            }
                        }
                        else
                        {
                            errCount++;
                            // After five failures in a row the run is paused. The count is reset
                            // after every success.
                            if (errCount > 4)
                            {
                                if (_stopped != null)
                                    _stopped();
                                Pause();
                            }
                        }
                    }
                    catch (Exception)
                    {
                        if (_stopped != null)
                            _stopped();
                        Pause();
                    }
                }
            });

            if (_finishCallback != null)
            {
                // The finish callback runs only when the last token was not cancelled, so it fires
                // after a normal end but not after Pause. Without a single pass of the loop _cts
                // can be null, and then it is skipped.
                if (_cts != null && !_cts.IsCancellationRequested)
                {
                    await Task.Delay(550);
                    _finishCallback(new NetResult(String.Empty, true));
                }
            }
            Stop();
        }


        public static void Start()
        {
            // Start goes straight to Upload with the stack as it is now. Use Restart to rebuild
            // the stack from the camera roll.
            if (IsEnabled && !IsStarted && WebDavData.CanWork)
                Upload();
        }

        public static void Restart()
        {
            // A null _dbAsync means Load or AllCurrentToUploaded has not run yet, and Upload would
            // have nowhere to record results.
            if (!IsStarted && WebDavData.CanWork && IsEnabled && _dbAsync != null)
            {
                ReinitStack();
            }
            else
                if (_stopped != null)
                    _stopped();
        }

        public static void Wait()
        {
            IsStarted = false;
            if (_stopped != null && autoUpStack.Count != 0 && IsEnabled)
                _stopped("wait");
        }

        public static void Stop()
        {
            IsStarted = false;
            if (_stopped != null)
            {
                if (autoUpStack.Count != 0 && IsEnabled)
                    _stopped("pause");
                else
                    _stopped("");
            }
        }

        public static void PauseWithoutCancel()
        {
            if (_stopped != null)
            {
                _stopped();
            }
            IsStarted = false;
        }

        public static void Pause()
        {
            PauseWithoutCancel();
            if (_cts != null && !_cts.IsCancellationRequested)
                _cts.Cancel(false);
        }

        public static void Save()
        {
        }

        #endregion

        #region storage methods
        private static async Task InitDb()
        {
            if (_dbAsync == null)
            {
                _dbAsync = new SQLiteAsyncConnection(DB_PATH, storeDateTimeAsTicks: false);
                await _dbAsync.CreateTableAsync<PhotostreamUploadedFile>();
            }
        }

        public static async void Load(bool start = true)
        {
            await Task.Run(async () =>
            {
                await InitDb();
                // Rows are read from the database only while the in-memory list is empty, so
                // entries added in this session are not replaced.
                if (Uploaded == null || Uploaded.Count == 0)
                {
                    Uploaded = await _dbAsync.Table<PhotostreamUploadedFile>().ToListAsync();
                    if (Uploaded == null)
                        Uploaded = new List<PhotostreamUploadedFile>();
                }

                // The casts assume these keys were written as bool by SaveSettings. A missing key
                // leaves the current value unchanged.
                if (ApplicationData.Current.LocalSettings.Values.ContainsKey("AutoUpAnyNetwork"))
                    AnyNetwork = (bool)ApplicationData.Current.LocalSettings.Values["AutoUpAnyNetwork"];

                if (ApplicationData.Current.LocalSettings.Values.ContainsKey("AutoUpIsEnabled"))
                    IsEnabled = (bool)ApplicationData.Current.LocalSettings.Values["AutoUpIsEnabled"];
            });

            if (start)
                Restart();
        }

        public static void SaveSettings(bool isEnabled, bool anyNetwork)
        {
            // Local settings are written only when a value changes.
            if (IsEnabled != isEnabled)
            {
                IsEnabled = isEnabled;
                ApplicationData.Current.LocalSettings.Values["AutoUpIsEnabled"] = IsEnabled;
            }
            if (AnyNetwork != anyNetwork)
            {
                AnyNetwork = anyNetwork;
                ApplicationData.Current.LocalSettings.Values["AutoUpAnyNetwork"] = AnyNetwork;
            }
        }

        public static async void UpdateSettingsFromServer()
        {
            if (WebDavData.CanWork)
            {
                string type = await AutoUploadClient.GetAutouploadSettings();
                // "any" means any network and "wifi" means Wi-Fi only. Any other reply, including
                // null, turns auto-upload off.
                switch (type)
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

        #region public methods

        /// <summary>
        /// Sets the callback used after a normal finish and allows the storage-full notice to be
        /// shown again.
        /// </summary>
        public static void Init(Callback callback = null)
        {
            _finishCallback = callback;
            _isSpaceNotified = false;
        }

        public static void BackgroundInit()
        {
            WebDavData.Load();
            Load(true);
        }

        #endregion
    }
}
