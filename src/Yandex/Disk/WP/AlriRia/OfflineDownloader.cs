/*
 * Queues cloud-disk files and folders for offline use and records each item's status and progress
 * in OfflineDB, raising FileUpdated as items change. Init must run first: it builds one
 * BackgroundDownloader for the "offline" group with an OAuth header, and reads the two settings
 * that SaveSettings writes. Single adds go through Add or StartAddFolder, which call
 * InitAddOffline and turn its result code into a toast. Batches go through StartAddGroup, which
 * gives each item a token source linked to the shared _cts, and then EndAddGroup, which runs
 * DownloadAll for every item. Flush cancels _cts and every per-item source in _downloadingFolders.
 * Cancel, CancelPending and CancelAllOperationsBySize also cancel the background transfers and
 * reset the stored items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Networking.BackgroundTransfer;
using Windows.Storage;
using Yandex.Disk.WP.Models;
using Yandex.Disk.WP.Models.Files;
using Yandex.Disk.WP.Portable.Lang;
using Yandex.Disk.WP.Portable.Types;
using Yandex.Disk.WP.Storage;
using Yandex.Disk.WP.Utils;
using System.Windows;

namespace Yandex.Disk.WP.AlriRia
{
    public static partial class OfflineDownloader
    {
        /// <summary>
        /// Built once by Init and dropped by Clear; the next Init then builds a new one, reading
        /// the OAuth token again.
        /// </summary>
        private static BackgroundDownloader _bd;
        /// <summary>
        /// Guards RestartOld against overlapping runs; it is true only while a run is in progress.
        /// </summary>
        private static bool _restarting;
        private static long _reservedSpace;
        
        public static event ErrorEventHandler Error;
        
        public static event ErrorEventHandler FolderSpaceError;
        public static event ErrorFlagEventHandler ItemSpaceError;
        /// <summary>
        /// Raised with the changed item whenever this class changes an item's status or progress,
        /// or reports a space problem for it.
        /// </summary>
        public static event FileUpdatedEventHandler FileUpdated;
        /// <summary>
        /// Raised once at the end of each RestartOld run that was not skipped by the _restarting
        /// guard.
        /// </summary>
        public static event RestartedOldEventHandler RestartedOld;

        /// <summary>
        /// True only when offline downloading is enabled and NetHelpers reports a connection;
        /// AnyNetwork is passed as the parameter of that check.
        /// </summary>
        public static bool CanWork
        {
            get { return IsEnabled && NetHelpers.IsConnected(AnyNetwork); }
        }

        /// <summary>
        /// Loaded by Init from the "OfflineAnyNetwork" setting, true when the setting is missing,
        /// and written back by SaveSettings.
        /// </summary>
        public static bool AnyNetwork { get; set; }

        /// <summary>
        /// Loaded by Init from "OfflineIsEnabled", true when missing; while false, InitAddOffline
        /// returns -3 and no add goes ahead.
        /// </summary>
        public static bool IsEnabled { get; set; }

        public static void Init()
        {
            // A second Init does nothing while _bd exists, so settings are read only on the first
            // call, or after Clear.
            if (_bd == null)
            {
                // OfflineStorage is initialised first when its Folder is still null.
                if (OfflineStorage.Folder == null)
                {
                    OfflineStorage.Init();
                }
                _bd = new BackgroundDownloader
                {
                    CostPolicy = BackgroundTransferCostPolicy.Always,
                    Method = "GET"
                };
                // The header holds the token read at this moment; a later token change reaches the
                // downloader only through Clear and then Init.
                _bd.SetRequestHeader("Authorization", "OAuth " + WebDav.WebDavData.OAuth);
                _bd.Group = "offline";

                // Settings are stored as boxed bools, so the cast relies on SaveSettings having
                // written a bool under this key.
                if (ApplicationData.Current.LocalSettings.Values.ContainsKey("OfflineAnyNetwork"))
                    AnyNetwork = (bool)ApplicationData.Current.LocalSettings.Values["OfflineAnyNetwork"];
                else
                    AnyNetwork = true;

                if (ApplicationData.Current.LocalSettings.Values.ContainsKey("OfflineIsEnabled"))
                    IsEnabled = (bool)ApplicationData.Current.LocalSettings.Values["OfflineIsEnabled"];
                else
                    IsEnabled = true;
            }
        }

        /// <summary>
        /// Declared async void, so callers cannot await it and do not see its exceptions. Turning
        /// offline on restarts stored items and reattaches their transfers; turning it off cancels
        /// pending work. Nothing is done when the flag is unchanged.
        /// </summary>
        public static async void SaveSettings(bool isEnabled, bool anyNetwork)
        {
            if (IsEnabled != isEnabled)
            {
                IsEnabled = isEnabled;
                if (isEnabled)
                {
                    await RestartOld(true);
                }
                else
                {
                    await CancelPending();
                }
            }
            // AnyNetwork changes whatever happened to the flag, and both values are written only
            // after the restart or cancel above has finished.
            AnyNetwork = anyNetwork;
            ApplicationData.Current.LocalSettings.Values["OfflineIsEnabled"] = IsEnabled;
            ApplicationData.Current.LocalSettings.Values["OfflineAnyNetwork"] = AnyNetwork;
        }

        public static async Task FinishDownloads()
        {
            // Finishes the downloads that completed while the app was not running.
            await RestoreFiles();
        }

        /// <summary>
        /// Walks the items OfflineDB.GetUpdaing returns. Folders are run through StartAddFolder
        /// again as roots, so their failure toasts can show. Files go to Update together with the
        /// current transfers. With attach true those transfers are fetched from the system; with
        /// attach false an empty list is passed.
        /// </summary>
        public static async Task RestartOld(bool attach)
        {
            // A call made while a run is in progress returns at once; it neither waits for that
            // run nor raises RestartedOld.
            if (_restarting) return;
            _restarting = true;
            // Current operations are fetched only when reattaching; with attach false an empty list
            // reaches Update.
            IReadOnlyList<DownloadOperation> operationsList = attach ? await BackgroundDownloader.GetCurrentDownloadsAsync() : new List<DownloadOperation>();
            var oldItems = await OfflineDB.GetUpdaing();
            foreach (var i in oldItems)
            {
                if (i.IsDirectory)
                {
                    await RestartAddFolder(i.FullPath);
                }
                else
                {
                    await Update(operationsList, i, attach);
                    // FileUpdated is raised for files only; folders report through StartAddFolder.
                    FileUpdated?.Invoke(i);
                }
            }
            _restarting = false;
            if (RestartedOld != null)
            {
                RestartedOld();
            }
        }

        public static async void Pause()
        {
            Flush();

            WaitPending();
        }

        /// <summary>
        /// Every current transfer is switched to UserInitiated, transfers paused on a costed
        /// network are resumed, and then each is cancelled. Pending items are reset to None with
        /// progress 0. Unlike Cancel, it does not wait for the transfers to end, does not cancel
        /// tokens, and raises no FileUpdated.
        /// </summary>
        public static async Task CancelPending()
        {
            var operations = await BackgroundDownloader.GetCurrentDownloadsAsync();
            foreach (var op in operations)
            {
                op.CostPolicy = BackgroundTransferCostPolicy.UserInitiated;
            }
            foreach (var context in operations)
            {
                if (context.Progress.Status == BackgroundTransferStatus.PausedCostedNetwork)
                {
                    context.Resume();
                }
                // Cancelling the operation that AttachAsync returns cancels the transfer itself.
                context.AttachAsync().Cancel();
            }

            foreach (var oldItem in await OfflineDB.GetPendingItems())
            {
                oldItem.Status = OfflineStatus.None;
                oldItem.OfflineProgress = 0.0;
                await OfflineDB.Update(oldItem);
            }
        }

        /// <summary>
        /// Besides cancelling tokens and dropping the downloader, this removes every RestartedOld
        /// handler, so subscribers must attach again after the next Init.
        /// </summary>
        public static void Clear()
        {
            Flush();
            _bd = null;
            RestartedOld = null;
        }

        /// <summary>
        /// Runs on the thread pool and cancels everything. Transfers are cancelled and awaited.
        /// Each updating item is then reset to None with progress -3, reported through FileUpdated,
        /// and has any folder token cancelled. Flush runs last.
        /// </summary>
        public static Task Cancel()
        {
            return Task.Run(async () =>
            {
                var operations = await BackgroundDownloader.GetCurrentDownloadsAsync();
                foreach (var op in operations)
                {
                    op.CostPolicy = BackgroundTransferCostPolicy.UserInitiated;
                }
                // The attach tasks are created before the cancel loop, so each operation is
                // attached twice: one attach is awaited until the transfer ends, the other is
                // cancelled.
                var list = operations.Select(context => Task.Run(async () => await context.AttachAsync().AsTask())).ToList();
                
                foreach (var context in operations)
                {
                    if (context.Progress.Status == BackgroundTransferStatus.PausedCostedNetwork)
                    {
                        context.Resume();
                    }
                    context.AttachAsync().Cancel();
                }

                // The cancelled transfers end their attach tasks with an exception, which is not
                // to keep the reset below from running.
                try { await Task.WhenAll(list); } catch (Exception) { }

                var pendingList = await OfflineDB.GetUpdaing();
                foreach (var i in pendingList)
                {
                    i.Status = OfflineStatus.None;
                    // The same -3 progress is written by ProcessWithFile and
                    // CancelAllOperationsBySize for items whose work was stopped.
                    i.OfflineProgress = -3.0;
                    FileUpdated?.Invoke(i);
                    // Only folders still present in _downloadingFolders have a token to cancel;
                    // files are reset in the database alone.
                    if (i.IsDirectory && _downloadingFolders.ContainsKey(i.FullPath))
                    {
                        _downloadingFolders[i.FullPath].Cancel();
                    }
                    await OfflineDB.Update(i);
                }

                Flush();
            });
        }

        /// <summary>
        /// With a null folder CanDownload returns true before checking anything, so this always
        /// goes on. It then flushes the tokens and resumes every current transfer.
        /// </summary>
        public static async void Resume()
        {
            if (await CanDownload(new IndexFolder(), null))
            {
                Flush();
                var operationsList = await BackgroundDownloader.GetCurrentDownloadsAsync();
                operationsList.ToList().ForEach(p => p.Resume());
            }
        }

        /// <summary>
        /// A new shared source is made only when none exists or the last one was cancelled, so the
        /// items of one batch share it until Flush or a finished folder cancels it.
        /// </summary>
        public static async Task AddItemInFirstTime(NetFile item)
        {
            if (_cts == null || _cts.IsCancellationRequested)
            {
                _cts = new CancellationTokenSource();
                // On cancellation the database is vacuumed; the callback is async void, so Cancel
                // does not wait for it.
                _cts.Token.Register(async () => await OfflineDB.Vacuum());
            }
            if (item.IsDirectory)
            {
                // For a folder, tokens of directories listed under its Path are dropped first, so
                // the folder's own scan is not tied to them.
                await ProcessWithFolder(item);
            }
            await ProcessWithFile(item, _cts.Token);
            // The download is started but not awaited, so this method returns once the item is
            // registered while the download carries on.
            DownloadAll(item.FullPath, _cts, item.IsDirectory, informingError: true);
        }

        /// <summary>
        /// Reads the stored items OfflineDB.GetItems returns for item.Path, the path InitAddOffline
        /// treats as the parent. Directories among them lose their entry in _downloadingFolders;
        /// the removed sources are neither cancelled nor disposed.
        /// </summary>
        private static async Task ProcessWithFolder(NetFile item)
        {
            var list = await OfflineDB.GetItems(item.Path);
            foreach (var lit in list)
            {
                if (lit.IsDirectory && _downloadingFolders.ContainsKey(lit.FullPath))
                    _downloadingFolders.Remove(lit.FullPath);
            }
        }

        /// <summary>
        /// Registers the item, then revisits tracked folders that still have pending children. The
        /// join keeps pending items whose Path equals a tracked key. The length test keeps those
        /// whose FullPath, less 5 characters (6 when the parent is "disk:"), is at least as long as
        /// item.FullPath. For item "disk:/a" (7) and child "disk:/a/b.txt" (13): 13 - 5 = 8 ≥ 7, so
        /// it is kept. The folder is loaded once for each such child.
        /// </summary>
        private static async Task ProcessWithFile(NetFile item, CancellationToken ct)
        {
            // An item tracked already, as a file StartAddGroup registered, gets a fresh token.
            _downloadingFolders[item.FullPath] = CancellationTokenSource.CreateLinkedTokenSource(ct);

            await Task.WhenAll(from i in await OfflineDB.GetPendingItems()
                               where i != null && i.Path != null && i.FullPath != null
                               join dow in _downloadingFolders on i.Path equals dow.Key
                               where i.FullPath.Length - (i.Path != "disk:" ? 5 : 6) >= item.FullPath.Length
                               select OfflineDB.GetItem(dow.Key).Do(async (f) =>
                               {
                                   if (_downloadingFolders.ContainsKey(f.FullPath))
                                   {
                                       // A cancelled folder is marked None with progress -3 and
                                       // reported, and its source is disposed. A live one is
                                       // written back unchanged.
                                       if (dow.Value.IsCancellationRequested)
                                       {
                                           f.Status = OfflineStatus.None;
                                           f.OfflineProgress = -3.0;
                                           await OfflineDB.Update(f);
                                           FileUpdated?.Invoke(f);
                                           dow.Value.Dispose();
                                       }
                                       else
                                       {
                                           await OfflineDB.Update(f);
                                       }
                                   }
                               }));
        }

        /// <summary>
        /// Begins a batch: each item gets a token source linked to the shared _cts, and folders
        /// first drop their siblings' tokens. The list is returned as given, to be passed on to
        /// EndAddGroup.
        /// </summary>
        public static async Task<List<NetFile>> StartAddGroup(List<NetFile> list)
        {
            if (_cts == null || _cts.IsCancellationRequested)
            {
                _cts = new CancellationTokenSource();
                _cts.Token.Register(async () => await OfflineDB.Vacuum());
            }

            foreach (var item in list)
            {
                // Files are registered here; folders are registered inside ProcessWithFile, which
                // registers files again.
                if (!item.IsDirectory)
                {
                    _downloadingFolders.Add(item.FullPath, CancellationTokenSource.CreateLinkedTokenSource(_cts.Token));
                }
                
                if (item.IsDirectory)
                {
                    await ProcessWithFolder(item);
                }

                await ProcessWithFile(item, _cts.Token);
            }

            return list;
        }

        public static async Task ResumeFolders(CancellationToken ct)
        {
            await RestartPendingDownloadFolders(ct);
        }

        /// <summary>
        /// Cancelling _cts runs its Vacuum callback and cancels the sources linked to it. The loop
        /// then cancels every tracked source not already cancelled, including any linked to an
        /// older _cts.
        /// </summary>
        public static void Flush()
        {
            if (_cts != null && !_cts.IsCancellationRequested)
            {
                _cts.Cancel(throwOnFirstException: false);
            }

            foreach (var downloadingFolder in _downloadingFolders.Keys)
            {
                if (!_downloadingFolders[downloadingFolder].IsCancellationRequested)
                {
                    _downloadingFolders[downloadingFolder].Cancel(true);
                }
            }
        }
        
        /// <summary>
        /// Runs on the thread pool under ects.Token, so a source already cancelled stops it before
        /// it starts. Directories are marked in pending one by one, then the distinct parent paths
        /// go to UpdateAndProceedIfNotExist, then every item downloads without error toasts.
        /// </summary>
        public static Task EndAddGroup(IEnumerable<NetFile> list, CancellationTokenSource ects)
        {
            return Task.Run(async () =>
            {
                foreach (var item in list)
                {
                    // Paths lose their "disk:" root first, so "disk:/Photos" is passed as
                    // "/Photos".
                    await OfflineDB.UpdateDirectoryInPending(item.Path.TrimDisk(), ects.Token);
                }
                
                await OfflineDB.UpdateAndProceedIfNotExist(list.Select(p => p.Path.TrimDisk()).Distinct());

                // The items download side by side, and the group ends when all have.
                var downloads = new List<Task>();
                foreach (var netFile in list)
                {
                    downloads.Add(DownloadAll(netFile.FullPath, ects, netFile.IsDirectory, informingError:false));
                }
                await Task.WhenAll(downloads);
            }, ects.Token);
        }

        /// <summary>
        /// Returns 0 to go ahead, -1 when there is no space for a folder, -2 when the item cannot
        /// be added, -3 when offline is off, -4 when there is no connection, and -5 when the item
        /// is already offline. The checks run in this order. StartAddFolder and Add turn each code
        /// into a toast.
        /// </summary>
        public static async Task<int> InitAddOffline(NetFile item, bool informing)
        {
            var parentFolder = await OfflineDB.GetItem(item.Path);

            if (!IsEnabled)
            {
                return -3;
            }

            // Connectivity is checked only while no shared source exists; once any batch has made
            // _cts, even a cancelled one, this check is skipped.
            if (_cts == null)
            {
                if (!NetHelpers.IsConnected(AnyNetwork))
                {
                    return -4;
                }
                try
                {
                    // An exception from WebDavData.CanWork counts as no connection.
                    if (!WebDav.WebDavData.CanWork)
                    {
                        return -4;
                    }
                }
                catch (Exception)
                {
                    return -4;
                }
            }

            if (parentFolder != null)
            {
                var insider = await OfflineDB.GetItem(item.FullPath);
                if (insider != null && insider.IsOffline)
                {
                    return -5;
                }

                // When the parent is not a synced offline folder, 0 comes back and neither the
                // index nor the space is checked.
                if (!parentFolder.IsOffline || parentFolder.Status != OfflineStatus.Synced)
                {
                    return 0;
                }

                // For a folder, a missing index gives 0, but a finished parent gives -2. On
                // success the item's path is queued under the parent in _syncFolders, once only.
                if (item.IsDirectory)
                {
                    var indexFolder = await IndexFolder.Create(parentFolder, CancellationToken.None);
                    if (indexFolder == null)
                    {
                        return 0;
                    }
                    if (!await CanDownload(indexFolder, item))
                    {
                        return -1;
                    }
                    if (await FolderIsFinished(parentFolder, indexFolder))
                    {
                        return -2;
                    }
                    if (!_syncFolders.ContainsKey(parentFolder))
                    {
                        _syncFolders.Add(parentFolder, new List<string>());
                    }
                    if (!_syncFolders[parentFolder].Contains(item.FullPath))
                    {
                        _syncFolders[parentFolder].Add(item.FullPath);
                    }
                }
                else
                {
                    // For a file, a missing index counts as no space and gives -2 after the item
                    // space toast.
                    var indexFolder = await IndexFolder.Create(parentFolder, CancellationToken.None);
                    if (indexFolder == null)
                    {
                        ShowItemSpaceError(item);
                        return -2;
                    }
                    // The file has to appear exactly once among the parent's indexed files; zero or
                    // duplicate matches count as not downloadable.
                    var ee = from IndexItem treeItem in indexFolder.Items
                             let name = treeItem.netFile.FullPath
                             where name.Equals(item.FullPath)
                             select name;
                    if (ee.Count() != 1)
                    {
                        ShowItemSpaceError(item);
                        return -2;
                    }
                }
            }
            else
            {
                // With no stored parent, the first folder space toast is tried, yet 0 is still
                // returned, so the caller adds the item.
                ShowFolderSpaceError(item, true);
            }
            return 0;
        }

        private static async Task<bool> FolderIsFinished(NetFile dbfolder, IndexFolder indexFolder)
        {
            // The folder is finished when every file of its index is stored synced with the same
            // etag.
            var stored = await OfflineDB.GetAllItems(dbfolder.FullPath);
            // An index with no items counts as finished, since All is true on an empty sequence.
            return indexFolder.Items.All(i => stored.Any(s => s.FullPath == i.netFile.FullPath && s.IsSynced && s.Etag == i.netFile.Etag));
        }

        /// <summary>
        /// Gives true when at least one item lies below the folder. With folder "disk:/a/", min is
        /// 7 + 1 = 8, so "disk:/a/b.txt" becomes "b.txt". "disk:/a" is not longer than 8 and drops
        /// out.
        /// </summary>
        private static async Task<bool> ExceptWithLongPathAndCheckContinuation(IEnumerable<NetFile> itemsToDownload, NetFile folder)
        {
            return await Task.Run(() =>
            {
                // The offset is the folder path length plus the separator, so Substring yields the
                // part below the folder; queuing goes on when some item lies below it.
                var min = folder.FullPath.TrimEnd('/').Length + "/".Length;
                var tsa = itemsToDownload.Where(item => item.FullPath.Length > min).Select(item => item.FullPath.Substring(min)).Distinct();
                return tsa.Any();
            });
        }

        /// <summary>
        /// False when the folder's files do not fit in the free space. A finished folder is also
        /// marked as Synced, and the shared batch token cancelled.
        /// </summary>
        private static async Task<bool> CanDownload(IndexFolder indexFolder, NetFile dbfolder)
        {
            // With either argument null nothing is checked and true comes back.
            if (indexFolder != null && dbfolder != null)
            {
                var list = await OfflineDB.GetPendingItems();
                
                if (list.Any(f => f.Path.Equals(dbfolder.Path)))
                {
                    await ExceptWithLongPathAndCheckContinuation(list, dbfolder);
                }

                var isFinished = await FolderIsFinished(dbfolder, indexFolder);

                if (isFinished)
                {
                    // A finished folder is marked Synced only when no other item is still syncing.
                    if (!list.Any(f => dbfolder.IsOffline && !f.FullPath.Equals(dbfolder.FullPath) && f.Status == OfflineStatus.Syncing))
                    {
                        dbfolder.Status = OfflineStatus.Synced;
                        await OfflineDB.Update(dbfolder);
                        await LocalStorage.CreateFolderIfNotExists(OfflineStorage.GetOfflineExtFullPath(dbfolder));
                        // Cancelling the shared source ends the whole batch: sources linked to it
                        // are cancelled and its Vacuum callback runs.
                        if (_cts != null && !_cts.IsCancellationRequested)
                        {
                            _cts.Cancel();
                        }
                        FileUpdated?.Invoke(dbfolder);
                        if (_syncFolders.ContainsKey(dbfolder))
                        {
                            _syncFolders.Remove(dbfolder);
                        }
                    }
                }
                // Space is checked even for a folder just marked finished, and that result is what
                // is returned.
                return await CheckFolderSpace(indexFolder, dbfolder);
            }
            return true;
        }

        /// <summary>
        /// The toast shows only for a first call while IsOfflineFolderErrorShown is false, and then
        /// it is set, so later calls stay silent. A shown toast returns true without raising
        /// FileUpdated. Otherwise the folder is reported through FileUpdated and false comes back.
        /// </summary>
        private static bool ShowFolderSpaceError(NetFile folder, bool isFirst)
        {
            if (!IsOfflineFolderErrorShown)
            {
                if (isFirst)
                {
                    IsOfflineFolderErrorShown = true;
                    // The folder's path travels as a toast parameter, as in
                    // "?ErrSpaceForFolder=disk:/a".
                    ToastHelper.ShowWithParam(Lang.ErrSpaceForFolderToast, "?ErrSpaceForFolder=" + folder.FullPath);
                    return true;
                }
            }

            if (FileUpdated != null)
            {
                FileUpdated(folder);
            }
            return false;
        }
        
        private static bool ShowItemSpaceError(NetFile item)
        {
            // The item toast shows only while neither error flag is set, so a shown folder error
            // hides any item error. The parameter carries the bool as "True" or "False".
            if (!IsOfflineItemErrorShown && !IsOfflineFolderErrorShown)
            {
                IsOfflineItemErrorShown = true;
                var msg = item.IsDirectory ? Lang.ErrSpaceSaveOffFolderToast : Lang.ErrSpaceSaveOffFileToast;
                ToastHelper.ShowWithParam(msg, "?ErrSpaceForItem=" + item.IsDirectory);
                return true;
            }
            return false;
        }

        /// <summary>
        /// An item already offline is written back as it stands. Any other item is marked Pending,
        /// stamped, set to progress 0, and added as a new row; a root folder also gets FolderIndex
        /// 1.
        /// </summary>
        public static Task UpdateInDbForDownload(NetFile item, bool isRoot = false)
        {
            if (item.IsOffline)
            {
                return OfflineDB.Update(item);
            }
            SetPendingInfo(item, isRoot);
            return OfflineDB.Add(item);
        }
        
        /// <summary>
        /// Reloads the folder by its full path and runs StartAddFolder on it as a root, so its
        /// failure toasts can show.
        /// </summary>
        private static async Task<bool> RestartAddFolder(string folderFullPath)
        {
            var parentPath = folderFullPath;
            var folder = await OfflineDB.GetItem(parentPath);

            var downloadInfo = await StartAddFolder(folder);
            
            return downloadInfo;
        }

        /// <summary>
        /// Toasts appear only for a root call, except -1, which passes isRoot to
        /// ShowFolderSpaceError. Any other code stores the folder as pending. A folder whose Path
        /// is not "disk:" is also queued under itself in _syncFolders.
        /// </summary>
        public static async Task<bool> StartAddFolder(NetFile folder, bool isRoot = true)
        {
            switch (await InitAddOffline(folder, isRoot))
            {
                case -1:
                    ShowFolderSpaceError(folder, isRoot);                        
                    return false;
                case -2:
                    if (isRoot)
                    {
                        ToastHelper.Show(Lang.PopupFinishingMessage);
                    }
                    return false;
                case -3:
                    if (isRoot)
                    {
                        ToastHelper.Show(Lang.ToastOffEnabled);
                    }
                    return false;
                case -4:
                    if (isRoot)
                    {
                        ToastHelper.Show(Lang.ToastNoInternetConnection);
                    }
                    return false;
                case -5:
                    if (isRoot)
                    {
                        ToastHelper.Show(Lang.ToastAlreadyExists);
                    }
                    return false;
                default:
                    await UpdateInDbForDownload(folder, true);
                    if (folder.Path != "disk:")
                    {
                        if (!_syncFolders.ContainsKey(folder))
                        {
                            _syncFolders.Add(folder, new List<string>());
                        }
                        _syncFolders[folder].Add(folder.FullPath);
                    }
                    return true;
            }
        }
        
        /// <summary>
        /// Appends the item's path to the first queued folder whose FullPath equals item.Path; with
        /// no such folder nothing happens.
        /// </summary>
        public static void AddItemToExistFoldeQueue(NetFile item)
        {
            var key = _syncFolders.Keys.FirstOrDefault(e => e.FullPath.Equals(item.Path));
            if (key != null)
            {
                _syncFolders[key].Add(item.FullPath);
            }
        }
        
        public static async Task AddItemToFoldeQueue(NetFile item, NetFile toFolder)
        {
            // The folder's entry is found by its path, and made when it has none.
            toFolder = _syncFolders.Keys.FirstOrDefault(e => e.FullPath.Equals(toFolder.FullPath)) ?? toFolder;
            if (!_syncFolders.ContainsKey(toFolder))
                _syncFolders.Add(toFolder, new List<string>());
            // An item already queued is not queued again and is not passed to Add. A new item that
            // is not yet offline goes through Add, which may show toasts.
            if (!_syncFolders[toFolder].Contains(item.FullPath))
            {
                _syncFolders[toFolder].Add(item.FullPath);
                if(!item.IsOffline)
                {
                    await Add(item);
                }
            }
        }
        
        /// <summary>
        /// Finds the parent record by item.Path and queues the item under it.
        /// </summary>
        public static async Task AddItemToFoldeQueue(NetFile item)
        {
            var toFolder = await OfflineDB.GetItem(item.Path);
            await AddItemToFoldeQueue(item, toFolder);
        }
        
        /// <summary>
        /// Returns true only when the item is now stored for download. An item already in the
        /// database gives the ToastOffExist toast, even with informing false. Codes -1 to -5 give
        /// false, and -1 passes isFirst false, so only FileUpdated follows. Code 0 stores the item
        /// as pending.
        /// </summary>
        public static async Task<bool> Add(NetFile item, bool isGroup = false, bool informing = true)
        {
            var dbfolder = await OfflineDB.GetItem(item.FullPath);

            if (dbfolder == null)
            {
                switch (await InitAddOffline(item, informing))
                {
                    case -1:
                        ShowFolderSpaceError(item, false);
                        return false;
                    case -2:
                        if (informing)
                        {
                            ToastHelper.Show(Lang.ToastNoAddedToOff);
                        }
                        return false;
                    case -3:
                        if (informing)
                            ToastHelper.Show(Lang.ToastNeedSync);
                        return false;
                    case -4:
                        if (informing)
                            ToastHelper.Show(Lang.ToastNoInternetConnection);
                        return false;
                    case -5:
                        if (informing)
                            ToastHelper.Show(Lang.ToastAlreadyExists);
                        return false;
                    case 0:
                        await UpdateInDbForDownload(item);
                        return true;
                    default:
                        return true;
                }
            }
            ToastHelper.Show(Lang.ToastOffExist);
            return false;
        }

        /// <summary>
        /// Stamps local time and resets progress to 0, the shared tail of the pending and syncing
        /// setters.
        /// </summary>
        private static void SetInfo(NetFile file)
        {
            file.LastUpdateTime = DateTime.Now;
            file.OfflineProgress = 0.0;
        }

        /// <summary>
        /// Only a root directory gets FolderIndex 1; other items keep theirs. DownloadAll passes
        /// FolderIndex != 0 on to AddAllFilesInFolder.
        /// </summary>
        private static void SetPendingInfo(NetFile item, bool isRoot = false)
        {
            item.Status = OfflineStatus.Pending;
            if (item.IsDirectory)
            {
                if (isRoot)
                    item.FolderIndex = 1;
            }
            SetInfo(item);
        }

        private static void SetSyncingInfo(NetFile file)
        {
            file.Status = OfflineStatus.Syncing;
            SetInfo(file);
        }

        /// <summary>
        /// Marks the file as syncing and clears its message. The transfer's Guid is stored as text
        /// when an operation is given; with a null op the previous DownloadGuid stays.
        /// </summary>
        private static void UpdateStatus(NetFile file, DownloadOperation op)
        {
            SetSyncingInfo(file);
            if (op != null)
                file.DownloadGuid = op.Guid.ToString();
            file.StatusMessage = string.Empty;
        }

        /// <summary>
        /// Does nothing while LocalStorage.HasSpace holds. Otherwise it cancels and awaits every
        /// transfer, like Cancel. Unlike Cancel, it neither cancels folder tokens nor flushes.
        /// </summary>
        public static async Task CancelAllOperationsBySize()
        {
            if (LocalStorage.HasSpace)
            {
                return;
            }
            var operations = await BackgroundDownloader.GetCurrentDownloadsAsync();

            foreach (var op in operations)
            {
                op.CostPolicy = BackgroundTransferCostPolicy.UserInitiated;
            }
            var list = operations.Select(context => Task.Run(async () => await context.AttachAsync().AsTask())).ToList();
            
            foreach (var context in operations)
            {
                if (context.Progress.Status == BackgroundTransferStatus.PausedCostedNetwork)
                {
                    context.Resume();
                }
                context.AttachAsync().Cancel();
            }

            try { await Task.WhenAll(list); } catch (Exception) { }

            var pendingList = await OfflineDB.GetUpdaing();
            // FileUpdated is raised for each item as Task.WhenAll enumerates the Select, and the
            // database writes run side by side.
            await Task.WhenAll(pendingList.Select(i =>
            {
                i.Status = OfflineStatus.None;
                i.OfflineProgress = -3.0;
                FileUpdated?.Invoke(i);
                return OfflineDB.Update(i);
            }));
        }

        /// <summary>
        /// Starts what the item at fullPath needs: an item not stored yet is read from the server
        /// and added, a folder is indexed and its files queued, a file is downloaded.
        /// </summary>
        private static async Task DownloadAll(string fullPath, CancellationTokenSource cts, bool isDir, bool informingError)
        {
            // A cancelled source stops the item before any database or server read.
            if (cts.IsCancellationRequested) return;
            var stored = await OfflineDB.GetItem(fullPath);
            var item = stored ?? await WebDavUtils.GetNetFile(fullPath, null);
            // && binds tighter than ||, so StartAddFolder runs only for a directory not yet
            // stored, and its failure stops the download. A stored directory, or any file, goes
            // on.
            if (item == null || isDir && stored == null && !await StartAddFolder(item, informingError)) return;
            if (isDir)
            {
                // The group's token for the folder gives way to the folder's own scan.
                _downloadingFolders.Remove(fullPath);
                await AddAllFilesInFolder(item, item.FolderIndex != 0);
            }
            else
                await StartAddItem(item, stored != null, informingError);
        }

        /// <summary>
        /// Awaits the item task, then awaits the action on its result; exceptions from either reach
        /// the returned task.
        /// </summary>
        private static async Task Do(this Task<NetFile> item, Func<NetFile, Task> action)
        {
            await action(await item);
        }

        /// <summary>
        /// A disk path without the "disk:" root some paths carry.
        /// </summary>
        private static string TrimDisk(this string path)
        {
            // "disk:/Docs/a.txt" becomes "/Docs/a.txt", "disk:" becomes an empty string, and other
            // paths come back unchanged.
            return path.StartsWith("disk:") ? path.Substring(5) : path;
        }
    }
}
