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

namespace Yandex.Disk.WP.AlriRia
{
    public static partial class OfflineDownloader
    {
        private static BackgroundDownloader _bd;
        private static bool _restarting;
        private static long _reservedSpace;
        
        public static event ErrorEventHandler Error;
        
        public static event ErrorEventHandler FolderSpaceError;
        public static event ErrorFlagEventHandler ItemSpaceError;
        public static event FileUpdatedEventHandler FileUpdated;
        public static event RestartedOldEventHandler RestartedOld;

        public static bool CanWork
        {
            get { return IsEnabled && NetHelpers.IsConnected(AnyNetwork); }
        }

        public static bool AnyNetwork { get; set; }

        public static bool IsEnabled { get; set; }

        public static void Init()
        {
            if (_bd == null)
            {
                if (OfflineStorage.Folder == null)
                {
                    OfflineStorage.Init();
                }
                _bd = new BackgroundDownloader
                {
                    CostPolicy = BackgroundTransferCostPolicy.Always,
                    Method = "GET"
                };
                _bd.SetRequestHeader("Authorization", "OAuth " + WebDav.WebDavData.OAuth);
                _bd.Group = "offline";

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
            AnyNetwork = anyNetwork;
            ApplicationData.Current.LocalSettings.Values["OfflineIsEnabled"] = IsEnabled;
            ApplicationData.Current.LocalSettings.Values["OfflineAnyNetwork"] = AnyNetwork;
        }

        public static async Task FinishDownloads()
        {
            foreach (var f in await OfflineDB.GetLoading())
            {
                if (f.CompletedTime == null)
                {
                    f.CompletedTime = DateTime.Now;
                }

                if (await OfflineStorage.Folder.ContainsItemAsync(f.InnerFile) &&
                    await OfflineStorage.Folder.ContainsItemAsync(f.MetaName))
                {
                    await Finish(f, await OfflineStorage.Folder.GetFileAsync(f.InnerFile));
                }
            }
        }

        public static async Task RestartOld(bool attach)
        {
            // A simple flag, not a lock, keeps a second restart from running while one is in
            // progress.
            if (_restarting) return;
            _restarting = true;
            // Current operations are fetched only when reattaching; with attach false a null list
            // reaches Update, and the lookup there fails into its catch branch.
            IReadOnlyList<DownloadOperation> operationsList = attach ? await BackgroundDownloader.GetCurrentDownloadsAsync() : null;
            var oldItems = await OfflineDB.GetUpdaing();
            foreach (var i in oldItems)
            {
                if (i.IsDirectory)
                {
                    // Folders go through the full add checks again, while single files are
                    // reattached to their transfer.
                    await RestartAddFolder(i.FullPath);
                }
                else
                {
                    await Update(operationsList, i, attach);
                    OfflineDB.UpdateInUi(i);
                }
            }
            // The flag is reset only on normal completion; an exception in the loop leaves it set
            // and blocks later restarts.
            _restarting = false;
            if (RestartedOld != null)
            {
                RestartedOld();
            }
        }

        public static async void Pause()
        {
            Flush();

            await OfflineDB.UpdateDownloadedBytes();
        }

        public static async Task CancelPending()
        {
            var operations = await BackgroundDownloader.GetCurrentDownloadsAsync();
            foreach (var op in operations)
            {
                op.CostPolicy = BackgroundTransferCostPolicy.UserInitiated;
            }
            foreach (var context in operations)
            {
                // A transfer paused for a costed network is resumed first so the cancel below
                // reaches an active operation.
                if (context.Progress.Status == BackgroundTransferStatus.PausedCostedNetwork)
                {
                    context.Resume();
                }
                // Cancelling the attach task is what stops the background transfer here.
                context.AttachAsync().Cancel();
            }

            foreach (var oldItem in await OfflineDB.GetPending())
            {
                oldItem.Status = OfflineStatus.None;
                oldItem.OfflineProgress = 0.0;
                await OfflineDB.Update(oldItem);
            }
        }

        public static async Task Update(IEnumerable<DownloadOperation> operationsList, NetFile item, bool attach)
        {
            var success = false;
            try
            {
                // Operations are matched by substring of the requested address, so the first
                // operation whose address contains the item's media path is taken, even when
                // several match.
                var op = operationsList.FirstOrDefault(o => o.RequestedUri.AbsoluteUri.Contains(item.MediaPath));
                // With no matching operation nothing is written back, and the pending fallback
                // further down is skipped because the method returns first.
                if (op == null) return;

                item.LastUpdateTime = DateTime.Now;
                // A transfer whose total size is still unknown reports zero total bytes, so this
                // ratio can come out as NaN or infinity until the server sends a length.
                item.OfflineProgress = op.Progress.BytesReceived / (double)op.Progress.TotalBytesToReceive;
                item.TotalDownloadBytes = (long)op.Progress.TotalBytesToReceive;

                var res = await AttachAsyncWithCheck(op);
                ProgressChanged(item, res);
            }
            catch (Exception)
            {
                // Any failure while reattaching lands here, and the download is recreated from the
                // stored byte offset instead of from zero.
                _bd.Method = "GET";
                // The Range header asks the server to continue after the bytes already saved; with
                // 1000 bytes downloaded the header is "bytes=1000-". It is set on the shared
                // downloader, so later downloads created from it carry the same header.
                _bd.SetRequestHeader("Range", "bytes=" + item.DownloadedBytes + "-");
                Guid downGuid;
                // A new download is only created when a stored transfer id parses; otherwise the
                // item drops to the pending state below.
                if (Guid.TryParse(item.DownloadGuid, out downGuid))
                {
                    var download = _bd.CreateDownload(new Uri(WebDav.WebDavData.DiskPath + item.ServerPath, UriKind.RelativeOrAbsolute),
                        item.MetaFile);
                    download.StartAsync().AsTask()
                        .ContinueWith(async t => await CheckAndFinish(t));
                    success = true;
                }
            }

            // Reached when no replacement download was started, so the item is queued as pending
            // and the remaining transfers are checked against free space.
            if (!success)
            {
                SetPendingInfo(item);
                await OfflineDB.Update(item);

                await CancelAllOperationsBySize();
            }
        }

        public static void Clear()
        {
            Flush();
            _bd = null;
            RestartedOld = null;
        }

        public static Task Cancel()
        {
            return Task.Run(async () =>
            {
                var operations = await BackgroundDownloader.GetCurrentDownloadsAsync();
                foreach (var op in operations)
                {
                    op.CostPolicy = BackgroundTransferCostPolicy.UserInitiated;
                }
                // Attach tasks are collected before cancelling so the loop below can wait until
                // every transfer has actually ended before the database is changed.
                var list = operations.Select(context => Task.Run(async () => await context.AttachAsync().AsTask())).ToList();
                
                foreach (var context in operations)
                {
                    if (context.Progress.Status == BackgroundTransferStatus.PausedCostedNetwork)
                    {
                        context.Resume();
                    }
                    context.AttachAsync().Cancel();
                }

                await Task.WhenAll(list);

                var pendingList = await OfflineDB.GetUpdaing();
                foreach (var i in pendingList)
                {
                    i.Status = OfflineStatus.None;
                    // A progress of -3 is the value written for an item taken out of offline
                    // download; the same value is used in ProcessWithFile and
                    // CancelAllOperationsBySize.
                    i.OfflineProgress = -3.0;
                    OfflineDB.UpdateInUi(i);
                    // Folders also have their own cancellation source, which has to be cancelled
                    // separately from the background transfers.
                    if (i.IsDirectory && _downloadingFolders.ContainsKey(i.FullPath))
                    {
                        _downloadingFolders[i.FullPath].Cancel();
                    }
                    await OfflineDB.Update(i);
                }

                // Flushing last cancels the shared token, whose callback reopens and vacuums the
                // offline database.
                Flush();
            });
        }

        public static async void Resume()
        {
            if (await CanDownload(new IndexFolder(), null))
            {
                Flush();
                var operationsList = await BackgroundDownloader.GetCurrentDownloadsAsync();
                operationsList.ToList().ForEach(p => p.Resume());
            }
        }

        public static async Task AddItemInFirstTime(NetFile item)
        {
            // A fresh token source is made when none exists or the last one was cancelled, so each
            // batch of adds gets its own shared token.
            if (_cts == null || _cts.IsCancellationRequested)
            {
                _cts = new CancellationTokenSource();
                // On cancellation the database connection is closed, reopened and vacuumed; the
                // callback is async void, so Cancel does not wait for it.
                _cts.Token.Register(async () =>
                {
                    if (OfflineDB.Offline != null)
                    {
                        OfflineDB.Offline.Close();
                        OfflineDB.Offline = null;
                    }
                    await OfflineDB.Get();
                    OfflineDB.Vacuum();
                });
            }
            if (item.IsDirectory)
            {
                await ProcessWithFolder(item);
            }
            await ProcessWithFile(item, _cts.Token);
            DownloadAll(item.FullPath, _cts, item.IsDirectory, informingError: true);
        }

        private static async Task ProcessWithFolder(NetFile item)
        {
            var list = await OfflineDB.Get(item.Path);
            foreach (var lit in list)
            {
                if (lit.IsDirectory && DownloadAllQueue.IsInParallelQueue(lit.FullPath))
                    DownloadAllQueue.RemoveFromParallelQueue(lit.FullPath);
            }
        }

        private static async Task ProcessWithFile(NetFile item, CancellationToken ct)
        {
            // Dictionary.Add throws when the same full path is already being tracked, so adding
            // one item twice while it is still in the map fails here.
            _downloadingFolders.Add(item.FullPath, CancellationTokenSource.CreateLinkedTokenSource(ct));

            await Task.WhenAll(from i in await OfflineDB.GetPending()
                               where i != null && i.Path != null && i.FullPath != null
                               join dow in _downloadingFolders on i.Path equals dow.Key
                               where i.FullPath.Length - (i.Path != "disk:" ? 5 : 6) >= item.FullPath.Length
                               select OfflineDB.GetByPath(dow.Key).Do(async (f) =>
                               {
                                   // Only entries still tracked in the folder map are touched; a
                                   // cancelled one is reset to none with progress -3 and its token
                                   // source is disposed.
                                   if (_downloadingFolders.ContainsKey(f.Id))
                                   {
                                       if (dow.Value.IsCancellationRequested)
                                       {
                                           f.Status = OfflineStatus.None;
                                           f.OfflineProgress = -3.0;
                                           await OfflineDB.Update(f);
                                           OfflineDB.UpdateInUi(f);
                                           dow.Value.Dispose();
                                       }
                                       else
                                       {
                                           await OfflineDB.Update(f);
                                       }
                                   }
                               }));
        }

        public static async Task<List<NetFile>> StartAddGroup(List<NetFile> list)
        {
            if (_cts == null || _cts.IsCancellationRequested)
            {
                _cts = new CancellationTokenSource();
                _cts.Token.Register(async () =>
                {
                    if (OfflineDB.Offline != null)
                    {
                        OfflineDB.Offline.Close();
                        OfflineDB.Offline = null;
                    }
                    await OfflineDB.Get();
                    OfflineDB.Vacuum();
                });
            }

            foreach (var item in list)
            {
                // Files are registered here; folders are registered inside ProcessWithFile, which
                // also registers files, so a file reaches Add twice for the same path.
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
            while (DownloadAllQueue.StartedFoldersCount > 0 || DownloadAllQueue.HasParallelStartedFolders)
            {
                if (ct.IsCancellationRequested) return;
                
                // Five is the cap on folders started at once; when no slot is free a parallel
                // folder is moved into the main queue, otherwise the loop polls every 10 ms.
                if (0 == Math.Min(DownloadAllQueue.MaxActionsCount, 5 - DownloadAllQueue.StartedFoldersCount))
                {
                    if (DownloadAllQueue.HasParallelStartedFolders)
                    {
                        var folder = DownloadAllQueue.GetParallelStartedFolder(0);

                        DownloadAllQueue.AddFolder(new DownloadAllItem(folder, ct, true));
                    }
                }
                else
                {
                    // The empty continuation swallows the cancellation of the delay so the loop
                    // ends through the token check instead of an exception.
                    await Task.Delay(10, ct).ContinueWith(t => { });
                }
            }
        }

        public static void Flush()
        {
            if (_cts != null && !_cts.IsCancellationRequested)
            {
                // throwOnFirstException false lets every registered callback run even if one
                // throws.
                _cts.Cancel(throwOnFirstException: false);
            }

            foreach (var downloadingFolder in _downloadingFolders.Keys)
            {
                if (!_downloadingFolders[downloadingFolder].IsCancellationRequested)
                {
                    // Cancel(true) stops at the first callback that throws.
                    _downloadingFolders[downloadingFolder].Cancel(true);
                }
            }
        }
        
        public static Task EndAddGroup(IEnumerable<NetFile> list, CancellationTokenSource ects)
        {
            return Task.Run(async () =>
            {
                foreach (var item in list)
                {
                    // The passed token stops the database updates if the group is cancelled
                    // midway.
                    await OfflineDB.UpdateDirectoryInPending(item.Path.TrimDisk(), ects.Token);
                }
                
                // The folder count goes up by one for the whole group, not once per item.
                await FolderCountIncrement(1);
                await OfflineDB.UpdateAndProceedIfNotExist(list.Select(p => p.Path.TrimDisk()).Distinct());

                foreach (var netFile in list)
                {
                    DownloadAll(netFile.FullPath, ects, netFile.IsDirectory, informingError:false);
                }
            }, ects.Token);
        }

        /// <summary>
        /// Returns 0 to proceed, -1 when there is no space, -2 when the item is already finished or
        /// not found in the index, -3 when offline use is off or the index has listing errors, -4
        /// when there is no connection or authorization fails, and -5 when the item is already
        /// offline.
        /// </summary>
        public static async Task<int> InitAddOffline(NetFile item, bool informing)
        {
            var parentFolder = await NetFile.GetByServerPath(item.Path);

            if (!IsEnabled)
            {
                return -3;
            }

            // Connection and authorization are only checked when no batch is running; while a
            // token source exists, the checks are skipped.
            if (_cts == null)
            {
                if (!NetHelpers.IsConnected(AnyNetwork))
                {
                    return -4;
                }
                try
                {
                    // Only the exception from reading the property matters here; a throw counts as
                    // no connection.
                    if (ManagerFactory.ConnectionManager.IsAuthorized)
                    {
                    }
                }
                catch (Exception)
                {
                    return -4;
                }
            }

            if (parentFolder != null)
            {
                var insider = await NetFile.GetByServerPath(item.ServerPath);
                if (insider != null && insider.IsOffline)
                {
                    return -5;
                }

                // A parent that is not fully downloaded offline gives 0, so the item is added
                // without the index checks.
                if (!parentFolder.IsOffline || parentFolder.Status != OfflineStatus.Got)
                {
                    return 0;
                }

                if (item.IsDirectory)
                {
                    var indexFolder = await OfflineDB.GetIndexFolder(parentFolder);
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
                    indexFolder.State = FolderState.None;
                    // The index folder state is reset so the folder is evaluated again before the
                    // item is queued under its parent.
                    OfflineDB.Offline.Update(indexFolder);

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
                    var indexFolder = await OfflineDB.GetIndexFolder(parentFolder);
                    if (indexFolder == null)
                    {
                        ShowItemSpaceError(item);
                        return -2;
                    }
                    if (indexFolder.ErrorLogJson != null && (indexFolder.ErrorLogJson.CannotList.Count > 0 ||
                                                             indexFolder.ErrorLogJson.CannotGetItems.Count > 0))
                    {
                        ShowItemSpaceError(item);
                        return -3;
                    }
                    // The file has to appear exactly once among the parent's indexed items, empty
                    // folders left out; zero or duplicate matches count as not downloadable.
                    var ee = from DTreeItem treeItem in indexFolder.GetTreeList
                             where !(treeItem is DTreeEmptyFolder)
                             let name = treeItem.Path + treeItem.DisplayName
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
                ShowFolderSpaceError(item, true);
            }
            return 0;
        }

        private static async Task<bool> FolderIsFinished(NetFile dbfolder, IndexFolder indexFolder)
        {
            var folderSize = await OfflineDB.GetCountLoadedChildren(dbfolder);
            // The folder is finished when the stored descendants equal the loaded children plus
            // the folder itself, the non-file index entries equal that count, and the index logged
            // no errors. For example, with 4 loaded children, 5 descendant rows and 4 non-file
            // entries, the check passes.
            return await OfflineDB.CountDescendant(dbfolder.ServerPath) == folderSize + 1 &&
                   indexFolder.GetTreeList.Count(t => !(t is DTreeFile)) == folderSize &&
                   indexFolder.ErrorLogJson.CannotList.Count == 0 && indexFolder.ErrorLogJson.CannotGetItems.Count == 0;
        }

        private static async Task<bool> ExceptWithLongPathAndCheckContinuation(IEnumerable<NetFile> itemsToDownload, NetFile folder)
        {
            return await Task.Run(() =>
            {
                // The offset is the folder path length without its root prefix (5, or 6 at the
                // disk root) plus the separator, so Substring yields the part below the folder.
                var min = (!folder.Path.Equals("disk:")?folder.FullPath.Length-5 : folder.FullPath.Length-6) + IoHelper.GetPathSeparator().Length;
                var tsa = itemsToDownload.Select(item => item.ServerPath.Substring(min)).Distinct();
                return tsa.Count() == 1 && tsa.First() != folder.FullPath.Substring(min);
            });
        }

        /// <summary>
        /// The result is always false; the useful effect is marking a finished folder as Got and
        /// cancelling the shared batch token.
        /// </summary>
        private static async Task<bool> CanDownload(IndexFolder indexFolder, NetFile dbfolder)
        {
            if (indexFolder != null && dbfolder != null)
            {
                var list = await OfflineDB.GetPending();
                
                if (list.Any(f => f.Path.Equals(dbfolder.Path)))
                {
                    await ExceptWithLongPathAndCheckContinuation(list, dbfolder);
                }

                var isFinished = await FolderIsFinished(dbfolder, indexFolder);

                if (isFinished)
                {
                    // A finished folder is marked Got only when no other item is still syncing.
                    if (!list.Any(f => dbfolder.IsOffline && !f.Id.Equals(dbfolder.Id) && f.Status == OfflineStatus.Syncing))
                    {
                        dbfolder.Status = OfflineStatus.Got;
                        await OfflineDB.Update(dbfolder);
                        IoHelper.ExistsOrCreateFolder(dbfolder.InnerFolder);
                        if (_cts != null && !_cts.IsCancellationRequested)
                        {
                            _cts.Cancel();
                        }
                        OfflineDB.UpdateInUi(dbfolder);
                        if (_syncFolders.ContainsKey(dbfolder))
                        {
                            _syncFolders.Remove(dbfolder);
                        }
                    }
                }
            }
            return false;
        }

        private static bool ShowFolderSpaceError(NetFile folder, bool isFirst)
        {
            // The folder toast appears only once, and only for a root request; later calls just
            // raise FileUpdated.
            if (!IsOfflineFolderErrorShown)
            {
                if (isFirst)
                {
                    IsOfflineFolderErrorShown = true;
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
            // An item toast is suppressed once either toast has been shown.
            if (!IsOfflineItemErrorShown && !IsOfflineFolderErrorShown)
            {
                IsOfflineItemErrorShown = true;
                var msg = item.IsDirectory ? Lang.ErrSpaceSaveOffFolderToast : Lang.ErrSpaceSaveOffFileToast;
                ToastHelper.ShowWithParam(msg, "?ErrSpaceForItem=" + item.IsDirectory);
                return true;
            }
            return false;
        }

        public static Task UpdateInDbForDownload(NetFile item, bool isRoot = false)
        {
            // Items already offline are only updated, while new ones are marked pending and
            // inserted.
            if (item.IsOffline)
            {
                return OfflineDB.Update(item);
            }
            SetPendingInfo(item, isRoot);
            return OfflineDB.Add(item);
        }
        
        private static async Task<bool> RestartAddFolder(string folderFullPath)
        {
            var parentPath = folderFullPath.ToPath();
            var folder = await OfflineDB.GetByPath(parentPath);

            var downloadInfo = await StartAddFolder(folder);
            
            return downloadInfo;
        }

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
                        PopupHelper.ShowAsync(null, Lang.PopupFinishingMessage, "", "");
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
                    // Items directly in the disk root are not tracked as sync folders.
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
            // The indexer throws when the target folder is not a key in the map.
            if (!_syncFolders[toFolder].Contains(item.FullPath))
            {
                _syncFolders[toFolder].Add(item.FullPath);
                if(!item.IsOffline)
                {
                    await Add(item);
                }
            }
        }
        
        public static async Task AddItemToFoldeQueue(NetFile item)
        {
            var toFolder = await OfflineDB.GetByPath(item.Parent);
            await AddItemToFoldeQueue(item, toFolder);
        }
        
        public static async Task<bool> Add(NetFile item, bool isGroup = false, bool informing = true)
        {
            // An existing database row for this path means the item is already offline, and only
            // the toast is shown.
            var dbfolder = await OfflineDB.Get(item.ServerPath);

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
                    // Codes other than those listed, including positive ones, count as success
                    // without writing to the database.
                    default:
                        return true;
                }
            }
            ToastHelper.Show(Lang.ToastOffExist);
            return false;
        }

        public static async Task<DownloadOperation> GetOperation(NetFile file)
        {
            try
            {
                // Any failure, such as an unparsable id or no matching transfer, gives null.
                return (await BackgroundDownloader.GetCurrentDownloadsAsync()).First(d => d.Guid == Guid.Parse(file.DownloadGuid));
            }
            catch (Exception)
            {

            }
            return null;
        }

        private static void SetInfo(NetFile file)
        {
            file.LastUpdateTime = DateTime.Now;
            file.OfflineProgress = 0.0;
        }

        private static void SetPendingInfo(NetFile item, bool isRoot = false)
        {
            item.Status = OfflineStatus.Pending;
            if (item.IsDirectory)
            {
                // Only a root folder gets index 1; other folders keep their value.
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

        private static void UpdateStatus(NetFile file, DownloadOperation op)
        {
            SetSyncingInfo(file);
            if (op != null)
                file.DownloadGuid = op.Guid.ToString();
            file.StatusMessage = string.Empty;
        }

        public static async void ProgressChanged(object sender, DownloadOperation downloadOperation)
        {
            var offlineItem = await OfflineDB.GetByServerPath((string)sender);
            if (offlineItem == null)
            {
                var rrdpFolder = OfflineDB.GetNonRrdpFolder();
                if (rrdpFolder != null)
                {
                    var op = await OfflineDB.GetAllByPath(rrdpFolder.Path);
                    // When no row in the fallback folder matches, the second lookup also returns
                    // null and the method returns; when one does match, the lookup is skipped and
                    // a null item is passed on.
                    if (op.FirstOrDefault(o => o.ServerPath == (string) sender) == null)
                    {
                        offlineItem = op.FirstOrDefault(o => o.ServerPath == (string) sender);
                        if (offlineItem == null)
                        {
                            return;
                        }
                    }
                }
            }
            ProgressChanged(offlineItem, downloadOperation);
        }
        
        private static void ProgressChanged(NetFile item, DownloadOperation op)
        {
            // The interface is only refreshed while no item space error has been shown, but the
            // database row and the FileUpdated event are always updated.
            if (!IsOfflineItemErrorShown)
            {
                Execute.Action(() => OfflineDB.UpdateInUi(item, op));
            }
            OfflineDB.Offline.Update(item);
            if (FileUpdated != null)
            {
                FileUpdated(item);
            }
        }
        
        private static async Task CheckAndFinish(Task<DownloadOperation> op)
        {
            // Result rethrows if the download task failed or was cancelled.
            var opResult = op.Result;
            var file = await OfflineDB.GetByServerPath(opResult.RequestedUri.AbsolutePath.ToPath());

            if (file == null)
            {
                var rrdpFolder = OfflineDB.GetNonRrdpFolder();
                if (rrdpFolder != null)
                {
                    var f = await OfflineDB.GetAllByPath(rrdpFolder.Path);
                    if (f.FirstOrDefault(i => i.ServerPath == op.Result.RequestedUri.AbsolutePath) == null)
                    {
                        file = f.FirstOrDefault(i => i.ServerPath == op.Result.RequestedUri.AbsolutePath);
                        if (file == null)
                        {
                            return;
                        }
                    }
                }
            }

            var resultFile = opResult.ResultFile as StorageFile;
            if (resultFile != null)
            {
                await Finish(file, resultFile);

                if (DownloadAllQueue.ContainsParallelFolder(file.FullPath))
                {
                    DownloadAllQueue.RemoveFolder(file.FullPath);
                    DownloadAllQueue.RemoveFromParallelQueue(file.FullPath);
                }
            }
        }

        private static Task Finish(NetFile offlineItem, StorageFile resultFile)
        {
            return Task.Run(async () =>
            {
                // Temporary files are removed before the item is marked as received.
                OfflineStorage.DeleteTemp();

                offlineItem.Status = OfflineStatus.Got;
                offlineItem.InnerFile = resultFile.Name;
                ulong size = (await resultFile.GetBasicPropertiesAsync()).Size;
                offlineItem.TotalDownloadBytes = (long)size;

                // Files and root folders use their downloaded file as the folder; nested folders
                // are copied under the parent's folder at their path relative to the root.
                if (!offlineItem.IsDirectory || await OfflineDB.IsRoot(offlineItem))
                {
                    offlineItem.InnerFolder = offlineItem.InnerFile;
                }
                else
                {
                    var parentFolder = await NetFile.GetByServerPath(offlineItem.Path);
                    var availableFolder = OfflineStorage.OfflinePath + parentFolder.InnerFolder + "\\" + offlineItem.FullPath.Substring(offlineItem.GetRootFolder().Path.Length);
                    IoHelper.ExistsOrCreateFolder(availableFolder.ToPath());
                    IoHelper.CopyFolder(offlineItem.InnerFolder, availableFolder, true);
                }
                await OfflineDB.Update(offlineItem);
            });
        }

        private static async Task ReinitSyncList()
        {
            _syncFolders.Clear();
            var sourceList = await OfflineDB.GetSyncing();
            var folders = new List<NetFile>();
            foreach (var i in sourceList.Where(i => i.IsDirectory))
            {
                folders.Add(i);
            }

            foreach (var i in folders)
            {
                _syncFolders.Add(i, await getCollectionOfOneChildLevel(sourceList, i));
            }
        }
        
        public static async Task CheckFoldersForFinish(NetFile lastDownloadedItem)
        {
            // The sync map is rebuilt only when connected and the database is open or can be
            // opened.
            if (NetHelpers.IsConnected(AnyNetwork) && (OfflineDB.Offline != null || await OfflineDB.Get()))
            {
                await ReinitSyncList();
            }
        }

        private static async Task<IList<string>> getCollectionOfOneChildLevel(List<NetFile> sourceList, NetFile parent)
        {
            var downloadFolders = new List<string>();
            foreach (var i in sourceList.Where(i => i.Path.Equals(parent.FullPath)))
            {
                downloadFolders.Add(i.FullPath);
            }

            if (DownloadAllQueue.IsInParallelQueue(parent.FullPath))
            {
                DownloadAllQueue.RemoveFromParallelQueue(parent.FullPath);
            }

            return downloadFolders;
        }
        
        public static async Task CancelAllOperationsBySize()
        {
            // Transfers are stopped only when storage is out of free space.
            if (await OfflineStorage.ContainsFreeSpace())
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

            await Task.WhenAll(list);

            var pendingList = await OfflineDB.GetUpdaing();
            // Every pending item is reset to none with progress -3 together, and the database
            // writes run in parallel.
            await Task.WhenAll(pendingList.Select(i =>
            {
                i.Status = OfflineStatus.None;
                i.OfflineProgress = -3.0;
                OfflineDB.UpdateInUi(i);
                return OfflineDB.Update(i);
            }));
        }
    }
}
