/*
 * Downloads a chosen set of remote files and folders into local storage one file at a time,
 * walking folders depth-first. Two static stacks hold the pending work: folders are popped, listed
 * through AlriRia and their children pushed, while files are popped by Down and handed to
 * AlriRia.Download, whose completion in DownloadCallBack calls Down again. The Abort, Paused and
 * Current flags are shared by every path and decide whether a stop is reported, turned into
 * waiting for the network, or passed over. Pause copies both stacks into PhoneApplicationService
 * state and Resume rebuilds them. Init supplies the callback and progress view that the result and
 * waiting paths use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Phone.Net.NetworkInformation;
using Microsoft.Phone.Shell;
using Windows.Storage;
using Yandex.Disk.WP.Elements;
using Yandex.Disk.WP.Models.Files;
using Yandex.Disk.WP.Portable.Elements;
using Yandex.Disk.WP.Portable.Lang;
using Yandex.Disk.WP.Portable.Types;
using Yandex.Disk.WP.Portable.Utils;
using Yandex.Disk.WP.Storage;
using Yandex.Disk.WP.Utils;
using Yandex.Disk.WP.Models;
using Yandex.Disk.Types;

namespace WebDav
{
    public static class RecursiveDownload
    {
        #region Propertyes
        /// <summary>
        /// Each NFwaiter pairs a remote item with the local parent path it is saved under; because
        /// these are stacks, the last pushed item is handled first.
        /// </summary>
        private static Stack<NFwaiter> _folders = new Stack<NFwaiter>();
        private static Stack<NFwaiter> _files = new Stack<NFwaiter>();

        /// <summary>
        /// True means idle or stopped. Download() clears it when work starts, and Free, Succ,
        /// Cancel and Wait set it again.
        /// </summary>
        public static bool Abort = true;
        /// <summary>
        /// Holds the file most recently handed to AlriRia. While it is non-null, Download() and
        /// Wait still act even with both stacks empty, for example while the last file is in
        /// flight.
        /// </summary>
        public static NFwaiter Current = null;
        /// <summary>
        /// Set by Pause and Wait; the next Exep call sees it, clears it and sends no report.
        /// </summary>
        public static bool Paused = false;
        private static readonly IsolatedStorageFile FileStore =
            IsolatedStorageFile.GetUserStoreForApplication();

        public static string RootPath = string.Empty;

        public static bool Waiting
        {
            get { return _downProgress != null && _downProgress.IsWaiting && _downProgress.IsVisible; }
        }

        #endregion

        #region PublicMethods
        public static void Init(DownGCallback callbackFun, NetProgressInfo progress)
        {
            _callback = callbackFun;
            _downProgress = progress;
            DeviceNetworkInformation.NetworkAvailabilityChanged += DeviceNetworkInformation_NetworkAvailabilityChanged;
        }

        /// <summary>
        /// When nothing is pending, stale saved keys are removed instead, so a later Resume finds
        /// no snapshot to restore.
        /// </summary>
        public static void Pause()
        {
            Paused = true;
            if (_files.Count != 0 || _folders.Count != 0)
            {
                // ToArray lists top first, and the Stack constructor in Resume pushes in array
                // order, so order flips on restore: A on top of B gives [A, B], rebuilt with B on
                // top.
                PhoneApplicationService.Current.State["RDFolders"] = _folders.ToArray();
                PhoneApplicationService.Current.State["RDFiles"] = _files.ToArray();
            }
            else ClearStates();
        }

        public static void ClearStates()
        {
            if (PhoneApplicationService.Current.State.ContainsKey("RDFolders"))
                PhoneApplicationService.Current.State.Remove("RDFolders");
            if (PhoneApplicationService.Current.State.ContainsKey("RDFiles"))
                PhoneApplicationService.Current.State.Remove("RDFiles");
        }

        /// <summary>
        /// The saved snapshot is loaded only when both keys exist and the in-memory stacks are
        /// empty, so live work is never overwritten. With no snapshot, it only enters waiting when
        /// offline.
        /// </summary>
        public static void Resume()
        {
            if (PhoneApplicationService.Current.State.ContainsKey("RDFolders") &&
                PhoneApplicationService.Current.State.ContainsKey("RDFiles"))
            {
                if (_files == null || _folders == null || (_files.Count == 0 && _folders.Count == 0))
                {
                    //GETTING OLD TASK
                    NFwaiter[] old = (NFwaiter[])PhoneApplicationService.Current.State["RDFolders"];
                    PhoneApplicationService.Current.State.Remove("RDFolders");
                    _folders = new Stack<NFwaiter>(old);
                    old = (NFwaiter[])PhoneApplicationService.Current.State["RDFiles"];
                    PhoneApplicationService.Current.State.Remove("RDFiles");
                    _files = new Stack<NFwaiter>(old);
                }

                StartOldTask();
                return;
            }
            if (!NetHelpers.IsConnected()) Wait();
        }

        public static void StartOldTask()
        {
            if (NetHelpers.IsConnected())
            {
                Start();
            }
            else Wait();
        }

        /// <summary>
        /// Clears the waiting flag, then on a pool thread calls Download() only if
        /// WebDavData.CanWork, work is pending and AlriRia.IsFree.
        /// </summary>
        private static void Start()
        {
            if (_downProgress != null)
                _downProgress.IsWaiting = false;

            ThreadPool.QueueUserWorkItem(o =>
            {
                if (WebDavData.CanWork &&
                    (_folders.Count != 0 || _files.Count != 0))
                    if (AlriRia.IsFree) Download();
            });
        }

        private static Task CreateTransferDir()
        {
            var rtf = Path.Combine(ApplicationData.Current.LocalFolder.Path, AppData.TransferDir);
            return LocalStorage.CreateFolderIfNotExists(rtf);
        }

        /// <summary>
        /// Resets the error text, report flag, root path and Paused for a new run. A folder also
        /// gets its local destination created before the traversal starts.
        /// </summary>
        public async static void Download(NetFile item, String path, bool savePhone = false)
        {
            if (WebDavData.CanWork)
            {
                _errResp = Lang.ErrSave;
                _expFlag = false;
                RootPath = path;
                Paused = false;
                _savePhone = savePhone;

                await CreateTransferDir();
                if (item.IsDirectory)
                {
                    _folders.Push(new NFwaiter(item, path));
                    //Create all dir
                    var tp = path;
                    if (!await LocalStorage.ExistsFolder(tp)) await LocalStorage.CreateFolder(tp);
                }
                else _files.Push(new NFwaiter(item, path));
                // Pauses AutoUploader for the whole run; Free, Succ and Cancel start it again.
                if (_downProgress != null)
                {
                    AutoUploader.Pause();
                    _downProgress.InitProgress(0, false);
                    _downProgress.IsWaiting = false;
                }
                Download();
            }
            else Exep();
        }

        public async static void Download(IList<NetFile> files, string pathFrom, string pathTo, bool savePhone = false)
        {
            if (WebDavData.CanWork)
            {
                _errResp = Lang.ErrSave;
                _expFlag = false;
                RootPath = pathTo;
                Paused = false;
                _savePhone = savePhone;
                await CreateTransferDir();
                foreach (var nf in files)
                {
                    if (nf.IsDirectory) _folders.Push(new NFwaiter(nf, pathTo)); else _files.Push(new NFwaiter(nf, pathTo));
                }
                if (_downProgress != null)
                {
                    AutoUploader.Pause();
                    // Counted progress is used only for a flat selection of several files: three
                    // files give InitProgress(3), while any folder or a single file gives 0.
                    if (_folders.Count == 0 && _files.Count > 1) _downProgress.InitProgress(_files.Count, false);
                    else _downProgress.InitProgress(0, false);
                    _downProgress.IsWaiting = false;
                }
                Download();
            }
            else Exep();
        }

        public static void Download()
        {
            // Trace: idle with one file queued means Abort is true and files > 0, so it starts.
            // Running with only folders left passes on the folder count. A file in flight passes
            // on Current.
            if ((Abort && _files.Count > 0) || _folders.Count > 0 || Current != null)
            {
                Abort = false;
                AddToQueue();
            }
        }

        /// <summary>
        /// Files are always drained before the next folder is expanded. A null listing or any
        /// exception ends the run through Exep.
        /// </summary>
        private static async void AddToQueue()
        {
            if (!Abort)
            {
                if (_files.Count != 0) Down();
                else if (_folders.Count != 0)
                {
                    try
                    {
                        var folder = _folders.Pop();
                        // _fpath is shared and replaced on every folder expansion; children pushed
                        // here capture its value at this point.
                        _fpath = PathHelpers.SimpleCombine(folder.Path, PathHelpers.Correct(folder.NetFile.Name), "\\");
                        folder.NetFile.FolderHash = -1;
                        var list = await AlriRia.GetSimpleList(folder.NetFile, 0, -1);
                        if (list != null)
                        {
                            foreach (var i in list)
                            {
                                if (i.IsDirectory) _folders.Push(new NFwaiter(i, _fpath));
                                else _files.Push(new NFwaiter(i, _fpath));
                            }
                        }
                        else
                        {
                            Exep();
                            return;
                        }

                        // The local folder is created after its children are queued, and before
                        // Down pulls the first child file.
                        if (!await LocalStorage.ExistsFolder(_fpath)) await LocalStorage.CreateFolder(_fpath);
                        Down();
                    }
                    catch (Exception)
                    {
                        Exep();
                    }
                }
            }
        }

        /// <summary>
        /// Leaves an empty message and a true flag behind, so a later Exep reports those values.
        /// </summary>
        public static void Cancel()
        {
            Abort = true;
            AlriRia.Cancel(true);
            _folders.Clear();
            _files.Clear();
            _errResp = "";
            _expFlag = true;
            if (_downProgress != null)
            {
                _downProgress.Reset(true);
            }
            Current = null;
            AutoUploader.Start();
            ApplicationData.Current.LocalSettings.Values.Remove("DownloadFolderProcessing");
        }

        private static DownGCallback _callback;
        private static bool _savePhone;
        private static NetProgressInfo _downProgress;
        private static bool _expFlag;

        /// <summary>
        /// Paused turns one failure into silence and clears Paused. Online, it frees all state and
        /// reports _errResp; offline, it switches to waiting and keeps the stacks.
        /// </summary>
        private static void Exep()
        {
            if (!Paused)
            {
                if (NetHelpers.IsConnected())
                {
                    Free();
                    _callback(new NetResult(_errResp, _expFlag), true);
                }
                else Wait();
            }
            else Paused = false;
        }

        /// <summary>
        /// Acts only when something is active. Setting Abort and Paused makes Down stop and makes
        /// the next Exep, such as a failure of the in-flight file, silent.
        /// </summary>
        private static void Wait()
        {
            if (!Abort || _files.Count != 0 || _folders.Count != 0 || Current != null)
            {
                Abort = true;
                Paused = true;
                _downProgress.IsWaiting = true;
            }
        }

        /// <summary>
        /// Passes false as the callback's second argument, unlike Exep and Succ, which pass true.
        /// </summary>
        private static void ExepSpace()
        {
            Free();
            _callback(new NetResult(Lang.ErrLocalFreeSpace, false), false);
        }    
        private static void ExepBattery()
        {
            Free();
            _callback(new NetResult(Lang.ErrLowBattery, false), false);
        }

        private static void Free()
        {
            if (_downProgress != null) _downProgress.Reset(true);
            Abort = true;
            _folders.Clear();
            _files.Clear();
            AutoUploader.Start();
            Current = null;
        }

        /// <summary>
        /// Reached only with both stacks empty, so unlike Free it does not clear them.
        /// </summary>
        private static void Succ()
        {
            Abort = true;
            if (_downProgress != null) _downProgress.Reset(true);
            _callback(new NetResult(Lang.SuccFilesDown, true), true);
            AutoUploader.Start();
            ApplicationData.Current.LocalSettings.Values.Remove("DownloadFolderProcessing");
            Current = null;
            // After a save-to-phone run, the existing-file choice is set to AllToSave.
            if (_savePhone) PhoneSaver.ExistsOp = ExistsOperation.AllToSave;
        }

        /// <summary>
        /// Pops one file and starts its transfer if AlriRia.CheckFileSize accepts its size. With no
        /// file to pull, it reports through Exep after an abort, expands the next folder, or
        /// finishes through Succ.
        /// </summary>
        private static void Down()
        {
            if (_files.Count != 0 && !Abort)
            {
                NFwaiter n = _files.Pop();
                long ns = n.NetFile.Size;
                if (AlriRia.CheckFileSize(ns))
                {
                    Current = n;
                    // Free space must strictly exceed the size: a 100 MB file with exactly 100 MB
                    // free goes to ExepSpace.
                    if (FileStore.AvailableFreeSpace > ns) AlriRia.Download(n.NetFile, DownloadCallBack, n.Path, _downProgress);
                    else ExepSpace();
                }
                else Exep();
            }
            else if (Abort) Exep(); else if (_folders.Count != 0) AddToQueue(); else if (_files.Count == 0) Succ();
        }

        private static string _fpath = "";

        private static string _errResp = Lang.ErrSave;

        /// <summary>
        /// Does nothing unless WebDavData.CanWork. On success it optionally saves the file to the
        /// phone, then either finishes or pulls the next file. A Response of "0" on failure is
        /// reported as low battery.
        /// </summary>
        private static async void DownloadCallBack(NetResult nr, NetFile nf, LocalFile lf = null)
        {
            if (WebDavData.CanWork)
            {
                try
                {
                    if (nr.Succeeded)
                    {
                        bool s = false;
                        if (_savePhone)
                        {
                            s = await PhoneSaver.SaveItem(lf, false, false, false);
                            // A failed phone save stops the run unless the existing-file choice is
                            // Skip.
                            if (!s && PhoneSaver.ExistsOp != ExistsOperation.Skip) { Exep(); return; }
                        }
                        // Finishes only when nothing is queued and AlriRia reports at most this
                        // one operation. Otherwise Down continues, or ends in Exep if Abort was
                        // set.
                        if (!Abort && _files.Count == 0 && _folders.Count == 0 && AlriRia.CountOp <= 1) { Succ(); }
                        else Down();
                    }
                    else
                    {
                        if (nr.Response == "0") ExepBattery();
                        else Exep();
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        #endregion

        #region HelperMethods

        /// <summary>
        /// A reconnect restarts through Start, which checks pending work itself. A disconnect
        /// during a run only shows waiting; the transfer's own failure then reaches Exep, which
        /// moves to Wait while offline.
        /// </summary>
        public static void DeviceNetworkInformation_NetworkAvailabilityChanged(object sender, NetworkNotificationEventArgs e)
        {
            if (e.NotificationType == NetworkNotificationType.InterfaceConnected)
            {
                Start();
            }
            else if (e.NotificationType == NetworkNotificationType.InterfaceDisconnected)
            {
                if (!Abort) _downProgress.IsWaiting = true;
            }
        }

        #endregion
    }
}
