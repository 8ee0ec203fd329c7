/*
 * Uploads a queue of local storage files one at a time to a WebDAV folder and reports how the
 * batch ended through a callback. The public Upload overloads record the target folder, push files
 * onto a shared stack and call the private Upload. That method pops one file, starts
 * AlriRia.Upload and chains Next on the task. Next may copy the uploaded file into offline
 * storage, then starts the next file or ends the batch with Succ or Exep. Pause, Cancel, Resume
 * and the network handler read and change the shared static state (Abort, Paused, _current,
 * _currentTask, _cts) to stop, requeue and restart the batch.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.Storage.FileProperties;
using static Yandex.Disk.App;
using Yandex.Disk.WP;
using Yandex.Disk.WP.Elements;
using Yandex.Disk.WP.Models;
using Yandex.Disk.WP.Models.Files;
using Yandex.Disk.WP.Portable.Lang;
using Yandex.Disk.WP.Portable.Types;
using Yandex.Disk.WP.Portable.Utils;
using Yandex.Disk.WP.Storage;
using Yandex.Disk.WP.Utils;
using Yandex.Disk.WP.AlriRia;
using Microsoft.Phone.Net.NetworkInformation;
using System.Collections.Generic;

namespace WebDav
{
    public static class StorageItemsUploader
    {
        #region Fields
        /// <summary>
        /// Pending files, kept last in, first out, so a list of A, B, C uploads C first.
        /// </summary>
        private static readonly Stack<StorageFile> _Files = new Stack<StorageFile>();

        private static Callback _callback;
        /// <summary>
        /// The file now being uploaded. Wait and ReuploadLast push it back onto the stack so it is
        /// sent again from the start.
        /// </summary>
        private static StorageFile _current;
        private static NetProgressInfo _upProgress;
        private static CancellationTokenSource _cts;
        /// <summary>
        /// The in-flight upload task. Resume replays Next on it if the task finished but Next never
        /// ran.
        /// </summary>
        private static Task<bool> _currentTask;
        /// <summary>
        /// Destination folder path. After an upload, the file's name is appended to it to look up
        /// the uploaded NetFile.
        /// </summary>
        private static string _rootPath = String.Empty;

        /// <summary>
        /// Starts true, meaning idle. The private Upload starts nothing while this flag is set.
        /// </summary>
        private static bool _abort = true;

        public static bool Paused = false;

        public static bool Abort
        {
            get { return _abort; }
            // Every set keeps AppData.IsUploading as the inverse of this flag.
            set
            {
                AppData.IsUploading = !value;
                _abort = value;
            }
        }

        private static NetFile _folder;
        #endregion

        #region Properties
        public static bool Waiting
        {
            get { return (_upProgress != null) && _upProgress.IsWaiting; }
        } 
        #endregion
        #region Events

        /// <summary>
        /// Succ and Exep invoke the stored callback, so this must run before any batch ends.
        /// progress may be null, and every use of it is guarded.
        /// </summary>
        public static void Init(Callback callbackFun, NetProgressInfo progress)
        {
            _callback = callbackFun;
            _upProgress = progress;
            DeviceNetworkInformation.NetworkAvailabilityChanged += DeviceNetworkInformation_NetworkAvailabilityChanged;
        }

        /// <summary>
        /// If WebDavData.CanWork is false, the batch goes straight to Exep, which itself does
        /// nothing while offline or waiting.
        /// </summary>
        public static async void Upload(IStorageItem item, NetFile folder)
        {
            if (WebDavData.CanWork)
            {
                Paused = false;
                _folder = folder;
                SaveToOffline = folder.IsOffline;
                _rootPath = folder.FullPath;
                Abort = false;
                AddToQueue(item);
                if (_upProgress != null)
                {
                    // The automatic uploader stays paused until Succ or Exep starts it again.
                    AutoUploader.Pause();
                    await _upProgress.InitProgress(0);
                    _upProgress.IsWaiting = false;
                }
                Upload();
            }
            else
            {
                Exep();
            }
        }

        private static void AddToQueue(IStorageItem item)
        {
            // Each item is cast to StorageFile, so only files can be queued.
            _Files.Push((StorageFile)item);
        }

        public static async void Upload(List<IStorageItem> files, NetFile folder)
        {
            // An empty list returns before any state changes.
            if (files.Count == 0) return;
            if (WebDavData.CanWork)
            {
                _folder = folder;
                _rootPath = folder.FullPath;
                SaveToOffline = folder.IsOffline;
                Paused = false;
                Abort = false;
                foreach (var item in files)
                {
                    AddToQueue(item);
                }
                if (_upProgress != null)
                {
                    AutoUploader.Pause();
                    // The count includes files still queued from an earlier call. Three files give
                    // InitProgress(3), while a single file gets InitProgress(0), as in the
                    // one-item overload.
                    if (_Files.Count > 1)
                    {
                        await _upProgress.InitProgress(_Files.Count);
                    }
                    else
                    {
                        await _upProgress.InitProgress(0);
                    }
                    _upProgress.IsWaiting = false;
                }
                Upload();
            }
            else
            {
                Exep();
            }
        }

        /// <summary>
        /// Pops the top file, gives it a new CancellationTokenSource and chains Next on its task,
        /// so the next file begins only after this one completes.
        /// </summary>
        private static async void Upload()
        {
            try
            {
                if (!Abort)
                {
                    if (_Files.Count > 0)
                    {
                        var file = _Files.Pop();
                        _current = file;
                        _cts = new CancellationTokenSource();
                        _currentTask = AlriRia.Upload(file, _rootPath, _upProgress, _cts);
                        _currentTask.ContinueWith(Next);
                    }
                }
            }
            catch (OperationCanceledException)
            { }
            catch
            {
                Exep();
            }
        }

        private static async void Next(Task<bool> op)
        {
            // While the app is deactivated nothing runs here, and _currentTask keeps this task so
            // Resume can replay the completion later.
            if (!AppData.IsDeactivated)
            {
                var success = op.Result;
                if (success)
                {
                    // The offline copy happens only if the folder was offline when Upload was
                    // called and OfflineDB still marks the path as offline.
                    if (SaveToOffline && _current != null)
                    {
                        // Any failure during the offline copy is swallowed, so the batch carries
                        // on as if it had succeeded.
                        try
                        {
                            var _basicProperties = await _current.GetBasicPropertiesAsync();
                            var size = (long)_basicProperties.Size;
                            var offline = await OfflineDB.IsOffline(_rootPath);
                            // Free space must exceed the file size: a 5 MB file with 4 MB free is
                            // uploaded but not copied.
                            if (offline && LocalStorage.FreeSpace > size)
                            {
                                var net_file = await WebDavUtils.GetNetFile(PathHelpers.SimpleCombine(_rootPath, _current.Name), _folder);
                                if (net_file != null)
                                {
                                    var @for = await OfflineStorage.GetFile(net_file);
                                    await _current.CopyAndReplaceAsync(@for);
                                    await OfflineStorage.CacheImagePreview(net_file);
                                    net_file.OfflineFullPath = OfflineStorage.GetOfflineFullPath(net_file);
                                    net_file.OfflinePath = OfflineStorage.GetOfflinePath(net_file);
                                    net_file.Status = OfflineStatus.Synced;
                                    net_file.IsOpeningLocal = TypeHelpers.CanOpenLocal(PathHelpers.GetExtension(net_file.Name, "/").ToLower());
                                    await OfflineDB.AddOrUpdate(net_file);
                                }
                            }
                        }
                        catch (Exception)
                        { }
                    }
                    // Cleared here because the private Upload starts nothing while Abort is set.
                    Abort = false;
                    if (_Files.Count == 0) Succ();
                    else Upload();
                }
                else
                {
                    // A failed file ends the whole batch and clears the queue, unless the device
                    // is offline or waiting, in which case Exep leaves everything in place.
                    Exep();
                }
                // Upload has already stored the next file's task, which Resume must still find.
                if (_currentTask == op) _currentTask = null;
            }
        }

        /// <summary>
        /// Clears the queue and resets progress, but leaves _current and _currentTask as they are.
        /// </summary>
        public static async void Cancel()
        {
            if (_cts != null) _cts.Cancel(true);
            if (_upProgress != null) await _upProgress.Reset(true);
            _Files.Clear();
            Abort = true;
            Paused = false;
            SaveToOffline = false;
        }

        /// <summary>
        /// Stops without clearing anything: the queue and _current stay, so a reconnect or Resume
        /// can continue the batch.
        /// </summary>
        public static void Pause()
        {
            Abort = true;
            AlriRia.Cancel(false);
        }

        /// <summary>
        /// Ends a batch whose queue has emptied. It clears state, reports success and restarts the
        /// automatic uploader, and calls Push.Update if files went to offline storage.
        /// </summary>
        private static async void Succ()
        {
            Abort = true;
            Paused = false;
            _current = null;
            _currentTask = null;
            _Files.Clear();
            if (_upProgress != null) await _upProgress.Reset(true);
            _callback.Invoke(new NetResult(Lang.SuccFilesUpload, true));
            WebDavData.Abort = true;
            AutoUploader.Start();
            if (SaveToOffline)
                Push.Update();
            SaveToOffline = false;
        }

        private static bool SaveToOffline = false;

        private static async void Exep()
        {
            // While waiting or disconnected, a failure is not reported, so the queue and _current
            // are kept for a later restart.
            if (!Waiting && NetHelpers.IsConnected())
            {
                if (_upProgress != null) await _upProgress.Reset(true);
                Abort = true;
                Paused = false;
                _Files.Clear();
                _current = null;
                _currentTask = null;
                _callback.Invoke(new NetResult(Lang.ErrFilesUpload, false));
                WebDavData.Abort = true;
                AutoUploader.Start();
                SaveToOffline = false;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// With no connection it only marks the progress as waiting. Otherwise it replays Next on a
        /// finished task whose Next never ran. After a cancellation it restarts any remaining work
        /// on the thread pool; if none remains, it closes the batch with Succ or resets the
        /// progress.
        /// </summary>
        public static async void Resume()
        {
            if ((_upProgress != null) && (!NetHelpers.IsConnected()))
                _upProgress.IsWaiting = true;
            if (!Waiting)
            {
                if ((_currentTask != null) && _currentTask.IsCompleted)
                {
                    Next(_currentTask);
                }
                else if ((_cts != null) && _cts.IsCancellationRequested)
                {
                    if ((_Files.Count > 0) || (_current != null))
                    {
                        // The restart delegate is created once and reused, and it checks the
                        // connection again before starting.
                        if (_resumeUpload == null)
                            _resumeUpload = () =>
                            {
                                if (NetHelpers.IsConnected())
                                {
                                    Abort = false;
                                    Paused = false;
                                    Upload();
                                }
                            };
                        Task.Run(_resumeUpload);
                    }
                    else
                    {
                        // Abort or Paused being set means the batch was stopped rather than
                        // finished, so no success is reported.
                        if (!Abort && !Paused)
                        {
                            Succ();
                        }
                        else
                        {
                            if (_upProgress != null) await _upProgress.Reset(true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pushes the in-flight file back onto the stack, restarts and returns true. It does
        /// nothing if there is no such file or it is already on top of the stack, so the file is
        /// never queued twice.
        /// </summary>
        private static bool ReuploadLast()
        {
            if ((_current != null) && ((_Files.Count == 0) || (_Files.Peek() != _current)))
            {
                _Files.Push(_current);
                _current = null;
                Abort = false;
                Upload();
                return true;
            }
            return false;
        }

        private static Action _resumeUpload = null;

        /// <summary>
        /// Runs on a disconnect during a batch. It marks the batch stopped and paused, returns the
        /// current file to the stack, cancels its token and marks the progress as waiting.
        /// </summary>
        private static void Wait()
        {
            if ((!Abort) && ((_Files.Count > 0) || (_current != null)))
            {
                Abort = true;
                Paused = true;
                if (_current != null)
                {
                    _Files.Push(_current);
                    _current = null;
                }
                if (_cts != null) _cts.Cancel(true);
                if (_upProgress != null) _upProgress.IsWaiting = true;
                // Cleared so that Resume does not replay Next on the cancelled task.
                _currentTask = null;
                if (_upProgress != null)
                {
                    _upProgress.BackTotalCount();
                }
            }
        }

        #endregion

        #region Network

        /// <summary>
        /// When Abort is set, a reconnect first requeues the interrupted file, and otherwise
        /// restarts a non-empty queue. A disconnect during a running batch hands over to Wait.
        /// </summary>
        private static void DeviceNetworkInformation_NetworkAvailabilityChanged(object sender, NetworkNotificationEventArgs e)
        {
            // A connection while a batch is running leaves it as it is; only a stopped one goes on.
            if (e.NotificationType == NetworkNotificationType.InterfaceConnected && Abort)
            {
                if (ReuploadLast()) return;
                else
                {
                    if (_Files.Count > 0)
                    {
                        Abort = false;
                        Paused = false;
                        Upload();
                    }
                }
            }
            else if ((e.NotificationType == NetworkNotificationType.InterfaceDisconnected) && !Abort) Wait();
        }
        #endregion
    }
}
