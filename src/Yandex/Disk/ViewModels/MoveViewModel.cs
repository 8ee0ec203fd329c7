/*
 * Lets the user pick a remote folder to move the checked items (NetCollection.CheckedItems) into,
 * showing only directories and optionally creating a new one. LoadNetFolders switches the current
 * folder; it either reuses a cached listing or starts the background worker, which fetches one
 * page, then adds the directories to Folders and caches them on the UI thread. FolderStack records
 * the list's scroll index on each step down, and OnFolderUp pops it to restore the position. Move
 * sends a single request for all checked items, updates offline storage and caches, then returns
 * to the previous page.
 */
using System;
using System.Windows;
using Microsoft.Phone.Shell;
using System.ComponentModel;
using WebDav;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Yandex.Disk.Elements;
using Yandex.Disk.Utils;
using System.Threading.Tasks;
using Yandex.Disk.WP.Utils;
using Microsoft.Phone.Tasks;
using Yandex.Disk.Controls;
using Yandex.Disk.Elements.Offline;
using Yandex.Disk.WP;
using Yandex.Disk.WP.Elements;
using Yandex.Disk.WP.Models;
using Yandex.Disk.WP.Models.Files;
using Yandex.Disk.WP.Portable.Elements;
using Yandex.Disk.WP.Portable.Lang;
using Yandex.Disk.WP.Portable.Types;
using Yandex.Disk.WP.Storage;
using Yandex.Disk.WP.AlriRia;
using ActionCommand = Yandex.MVVM.RelayCommand;

namespace Yandex.Disk.ViewModels
{
    public class MoveViewModel : Notify
    {
        /// <summary>
        /// Hidden while a request runs or the new-folder dialog is open, and shown again when
        /// either ends.
        /// </summary>
        readonly IApplicationBar _appbar;
        /// <summary>
        /// List control whose ItemsSource is pointed at a new Folders collection each time the
        /// folder changes.
        /// </summary>
        readonly LongList _list;

        bool _isNewFolderDialogVis;

        /// <summary>
        /// _isLoading keeps a second fetch from starting while one is pending. _isUpdateBlocked
        /// stops paging once the last page arrives, until LoadNetFolders resets it.
        /// </summary>
        bool _isWaiting;
        bool _isLoading;
        bool _isUpdateBlocked;

        /// <summary>
        /// Because DoWork is async, a run of this worker ends at its first await, so _isLoading is
        /// what marks a fetch as still pending.
        /// </summary>
        public BackgroundWorker NetListWorker;
        /// <summary>
        /// Holds one scroll index per folder level entered through ItemTap; OnFolderUp pops one
        /// each time it goes up.
        /// </summary>
        public Stack<int> FolderStack = new Stack<int>();

        NetFile _folder = new NetFile("/");

        string _newFolderName = Lang.NewFolder;

        /// <summary>
        /// Makes the first focus of the name box clear the default text; ShowCreateFolder re-arms
        /// it.
        /// </summary>
        bool _newfolderFirstFocus = true;

        /// <summary>
        /// Folders and ItemsSource are set before the first load so the list is bound from the
        /// start; LoadNetFolders then replaces both for the root folder.
        /// </summary>
        public MoveViewModel(IApplicationBar appbar, LongList list)
        {
            _list = list;
            _appbar = appbar;
            StorageTitle = Lang.Disk;
            buttonMove = new ActionCommand(Move);
            buttonCancel = new ActionCommand(Cancel);
            buttonAddFolder = new ActionCommand(AddFolder);
            buttonCancelAddFolder = new ActionCommand(CancelAddFolder);

            Folders = new ObservableCollection<BaseFile>();

            NetListWorker = new BackgroundWorker();
            NetListWorker.WorkerSupportsCancellation = true;
            NetListWorker.WorkerReportsProgress = false;
            NetListWorker.DoWork += netListWorker_DoWork;

            // Scrolling to the bottom of the list fetches the next page.
            list.Compression += list_Compression;
            _list.ItemsSource = Folders;

            LoadNetFolders(_folder);
            NotifyPropertyChanged("IsEmpty");
        }

        public string StorageTitle { get; set; }

        public string newFolderName
        {
            get { return _newFolderName; }
            set
            {
                _newFolderName = value;
                NotifyPropertyChanged("newFolderName");
            }
        }

        /// <summary>
        /// True when the shown folder is not the one the checked items came from;
        /// UpdateMovingItemsState marks items only when this is false.
        /// </summary>
        public bool InSubOfItem
        {
            get
            {
                return _folder.FullPath != NetCollection.Folder.FullPath;
            }
        }

        /// <summary>
        /// At the root (empty FolderStack) this stays false even with no folders. In a subfolder it
        /// turns true only after loading has finished with nothing added.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                if (FolderStack.Count == 0 || Folders.Count > 0 || _isLoading)
                    return false; else return true;
            }
        }

        public bool IsAppBarVisible
        {
            get
            {
                return _appbar.IsVisible;
            }
        }

        /// <summary>
        /// Raises IsNewFolderDialogVis without changing it, so bindings on the dialog re-read it
        /// together with the app bar state.
        /// </summary>
        public bool IsWaiting
        {
            get { return _isWaiting; }
            set
            {
                _appbar.IsVisible = !value;
                NotifyPropertyChanged("IsAppBarVisible");
                NotifyPropertyChanged("IsNewFolderDialogVis");
                _isWaiting = value;
                NotifyPropertyChanged("IsWaiting");
                NotifyPropertyChanged("IsEnabled");
            }
        }

        public bool IsEnabled
        {
            get
            {
                return !IsWaiting;
            }
        }

        /// <summary>
        /// Opening the dialog resets the name to the default; either state sets the app bar to the
        /// opposite visibility.
        /// </summary>
        public bool IsNewFolderDialogVis
        {
            get { return _isNewFolderDialogVis; }
            set
            {
                if (value)
                    newFolderName = Lang.NewFolder;
                _isNewFolderDialogVis = value;
                _appbar.IsVisible = !_isNewFolderDialogVis;
                NotifyPropertyChanged("IsAppBarVisible");
                NotifyPropertyChanged("IsNewFolderDialogVis");
            }
        }

        /// <summary>
        /// An empty DisplayName yields an empty title; otherwise the display path is shortened by
        /// CropPath.
        /// </summary>
        public string MoveTitle
        {
            get
            {
                if (_folder != null)
                    return _folder.DisplayName != string.Empty ? FileHelpers.CropPath(_folder.DisplayFullPath) : "";
                else
                    return string.Empty;
            }
        }

        public ICommand buttonMove { get; private set; }
        public ICommand buttonCancel { get; private set; }
        public ICommand buttonAddFolder { get; private set; }
        public ICommand buttonCancelAddFolder { get; private set; }

        public ObservableCollection<BaseFile> Folders { get; set; }

        /// <summary>
        /// Skipped while the list is empty, so it cannot duplicate the first load.
        /// </summary>
        void list_Compression(object sender, CompressionEventArgs e)
        {
            if(e.Type == CompressionType.Bottom && Folders.Count>0)
            {
                LoadNextNetItems(false, false);
            }
        }

        /// <summary>
        /// Returns true when it handled the back step. At the root it returns IsWaiting, so a back
        /// press is swallowed while a move or a folder creation is running.
        /// </summary>
        public bool OnFolderUp()
        {
            if (_folder.ParentDirectory != null)
            {
                LoadNetFolders(_folder.ParentDirectory, FolderStack.Pop());
                return true;
            }
            else
                return IsWaiting;
        }

        /// <summary>
        /// Fetches one page of the current folder. isUpdate (the worker argument) reloads from the
        /// start, otherwise it appends after the items shown.
        /// </summary>
        private async void netListWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                if (_isLoading)
                    return;
                if (!NetHelpers.IsConnected())
                    return;

                _isLoading = true;
                // The folder hash is read before the request and compared after it. When a known
                // hash (not -1) is unchanged on an update, the shown list is kept as it is.
                var hash = _folder.FolderHash;
                var isUpdate = (bool)e.Argument;
                // Example: if App.CountOfLoadingItems is 40, the page size is 20. An update with
                // 35 items shown asks for 35 from offset 0, so the whole visible list is
                // refreshed. A load-more with 35 shown skips 35 and asks for 20.
                int skip = isUpdate ? 0 : Folders.Count;

                var limit = App.CountOfLoadingItems / 2;
                var temp = (isUpdate && Folders.Count > limit )? Folders.Count : limit;

                var list = await AlriRia.GetSimpleList(_folder, skip, temp);
                // A failed or cancelled fetch only stops the spinner, on the UI thread, and frees
                // the loading flag.
                if (list == null || NetListWorker.CancellationPending)
                {
                    Deployment.Current.Dispatcher.BeginInvoke( () =>
                    {
                        Progress.StopProgress(anyway: true);
                    });
                    
                    _isLoading = false;
                    return;
                }

                if (hash != -1 && isUpdate)
                {
                    if(hash == _folder.FolderHash)
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                        {
                            Progress.StopProgress(anyway: true);
                        });
                        _isLoading = false;
                        return;
                    }
                }


                int addedCount = 0;

                // Folders is bound to the list, so every change to it and the final flags happen
                // on the dispatcher.
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    _list.UpdateLayout();
                    // An update replaces the shown items only with a listing of the current folder.
                    if (isUpdate && (list.Count == 0 || _folder.FullPath.Equals(list[0].Path)))
                        Folders.Clear();

                    bool IsmatchingFolder = true;

                    if (list.Count > 0)
                    {
                        // A listing whose first entry's Path is not the current folder belongs to
                        // a folder the user has already left. It is dropped and not cached.
                        IsmatchingFolder = _folder.FullPath.Equals(list[0].Path);

                        if (IsmatchingFolder)
                        {

                            foreach (var item in list)
                            {
                                if (NetListWorker.CancellationPending)
                                {
                                    e.Cancel = true;
                                    break;
                                }

                                if (item.IsDirectory) //move only for folders
                                {
                                    addedCount++;
                                    checkAndSetStatus(item);
                                    
                                    Folders.Add(item);
                                }
                            }
                        }

                    }
                    if(addedCount > 0)
                        _list.UpdateLayout();

                    // Paging stops when a page is shorter than the page size or when any entry in
                    // it was not added, such as a file or a listing for another folder.
                    if (!NetListWorker.CancellationPending && (list.Count < App.CountOfLoadingItems / 2 || addedCount != list.Count))
                        _isUpdateBlocked = true;

                    Progress.StopProgress(true);
                    _isLoading = false;
                    UpdateData();

                    if (!NetListWorker.CancellationPending && IsmatchingFolder)
                    {

                        // Stores the folder together with the Folders collection, so returning to
                        // this path can show it without a request.
                        NetCollection.FoldersCache[_folder.FullPath] = new FolderCacheItem(_folder, Folders);
                    }
                });
            }
            catch (Exception)
            {
                // Frees the loading flag so later loads are not blocked by a failed fetch.
                _isLoading = false;
            }
        }

        /// <summary>
        /// cached means items from the cache are already on screen, so no spinner is shown. A busy
        /// worker is asked to cancel before the new run starts.
        /// </summary>
        void LoadNextNetItems(bool isUpdate, bool cached)
        {
            if (!Yandex.Disk.Utils.Nets.CheckConnection())
                return;

            if (!_isUpdateBlocked)
            {
                if ((NetListWorker.IsBusy))
                    NetListWorker.CancelAsync();
                if (!cached) Progress.StartProgress();
                NetListWorker.RunWorkerAsync(isUpdate);
            }
        }

        /// <summary>
        /// Checked items live in their source folder, so only there can a listed folder be one of
        /// them.
        /// </summary>
        void UpdateMovingItemsState()
        {
            if (!InSubOfItem)
            {
                foreach (var item in Folders)
                {
                    checkAndSetStatus(item);
                }
            }
        }

        void checkAndSetStatus(BaseFile item)
        {
            // Matched by FullPath. ItemTap refuses marked items, so a folder cannot be entered,
            // and thus cannot be chosen as a destination inside itself.
            item.InMovingState = NetCollection.CheckedItems.Any(e => e.FullPath == item.FullPath);
        }

        /// <summary>
        /// Cancels any pending request and clears both flags first, so results for the previous
        /// folder are ignored and paging is allowed again.
        /// </summary>
        void LoadNetFolders(NetFile item, int scrollTo = -1)
        {
            AlriRia.CancelSimpleGetList();
            NetListWorker.CancelAsync();
            _isLoading = false;
            _isUpdateBlocked = false;

            _folder = item;
            string path = _folder.FullPath;

            if (NetCollection.FoldersCache.ContainsKey(path))
            {
                // On a cache hit both the list and the folder object come from the cache. A
                // positive scrollTo (returning up) only restores the position. Otherwise the
                // cached list is refreshed from offset 0 without a spinner.
                Folders = NetCollection.FoldersCache[path].Files;
                UpdateMovingItemsState();
                _folder = NetCollection.FoldersCache[path].Folder;
                _list.ItemsSource = Folders;
                UpdateData();
                if (scrollTo > 0) _list.ScrollTo(scrollTo);
                else LoadNextNetItems(true, true);
            }
            else
            {
                Folders = new ObservableCollection<BaseFile>();
                _list.ItemsSource = Folders;
                LoadNextNetItems(false, false);
            }

        }

        /// <summary>
        /// Dispatched because it is called both from the worker's callback and from the UI thread.
        /// </summary>
        void UpdateData()
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
                  {
                      UpdateMovingItemsState();
                      NotifyPropertyChanged("IsEmpty");
                      NotifyPropertyChanged("InSubOfItem");
                      NotifyPropertyChanged("MoveTitle");
                  });
        }

        /// <summary>
        /// The current scroll index is pushed before leaving, so OnFolderUp can return to it.
        /// Marked and read-only folders cannot be entered.
        /// </summary>
        public void ItemTap(BaseFile item)
        {
            if (item != null && !item.InMovingState && !item.IsReadOnly)
            {
                FolderStack.Push(_list.currentIndex);

                if (item.GetType() == typeof(NetFile))
                    LoadNetFolders(item as NetFile);
            }
        }

        /// <summary>
        /// Unlocks push handling and flags the source list for a refresh before leaving the page.
        /// </summary>
        void BackAfterNetMove()
        {
            App.Push.IsLocked = false;
            NetCollection.NeedUpdate = true;
            Cancel();
        }





        /// <summary>
        /// Clears each item's cache in turn, awaiting one before starting the next.
        /// </summary>
        async Task DeleteCache(IEnumerable<NetFile> list)
        {
            foreach (var item in list)
            {
                await item.DeleteCache();
            }
        }

        /// <summary>
        /// One request covers all checked items: the first item, the destination path and the group
        /// data built from the whole selection. res.ExistsItems lists paths that were not moved
        /// because they already exist at the destination.
        /// </summary>
        async void Move()
        {
            try
            {
                if (!Utils.Nets.CheckConnection())
                    return;

                try
                {
                    NetResultMove res;
                    IsWaiting = true;
                    var groupItems = AlriRia.GetGroupDavData(NetCollection.CheckedItems);
                    res = await AlriRia.Move(NetCollection.CheckedItems[0], _folder.FullPath, groupItems.ToString());


                    if (res.Succeeded)
                    {

                        // Lazy query, evaluated again at each use, with the items that were moved.
                        var movedItems = NetCollection.CheckedItems.Where(e => !res.ExistsItems.Contains(e.FullPath));


                        // A destination kept offline gets the moved items in its offline storage
                        // as well.
                        if (await OfflineDB.IsOffline(_folder.FullPath))
                        {
                            await OfflineStorage.Move(movedItems, _folder);
                        }

                        var existStr = res.GetExistsString();

                        // When some items existed, the user must dismiss the message before the
                        // page is left; only the moved items lose their cache.
                        if (existStr != string.Empty)
                        {
                            await DeleteCache(movedItems);

                            IsWaiting = false;

                            string str = res.ExistsItems.Count == 1 ? Lang.AlreadyExistsSingle : Lang.AlreadyExists;
                            str += existStr;
                            var msb = Info.MessageBox(str, Lang.Ok);
                            msb.Dismissed += (s, e) => BackAfterNetMove();
                            msb.Show();


                        }
                        else
                        {
                            // Nothing existed at the destination, so every checked item was moved.
                            await DeleteCache(NetCollection.CheckedItems);
                            BackAfterNetMove();
                        }

                        Statistic.SendEvent("move_completed");
                    }
                    else
                    {

                        // A failed move still leaves the page, with the error shown as the result
                        // text.
                        Progress.SetOpResultText(Lang.ErrRequest);
                        BackAfterNetMove();

                        Statistic.SendEvent("move_failed");
                    }

                }
                catch (TaskCanceledException)
                {
                    
                    // A cancelled request is treated as the move continuing on the server. The
                    // message stays visible for 2.5 seconds before leaving the page; the UI thread
                    // is not held meanwhile.
                    Progress.SetOpResultText(Lang.MoveBackgroundInfo);
                    Statistic.SendEvent("move_completed");
                    Task.Delay(2500).ContinueWith(t => Deployment.Current.Dispatcher.BeginInvoke(BackAfterNetMove));
                }
                                
            }
            catch (Exception)
            {
                // Any other error keeps the user on the page, with the controls enabled again.
                IsWaiting = false;
                Progress.QuickInform(Lang.ErrRequest);
                Statistic.SendEvent("move_failed");
            }
        }

        /// <summary>
        /// Releases the checked-item count and navigates back from the page currently shown in the
        /// root frame.
        /// </summary>
        void Cancel()
        {
            Checking.FreeCountOfChecked();
            var page = ((App)Application.Current).RootFrame.Content as PhoneApplicationPage;
            page.NavigationService.GoBack();
        }

        /// <summary>
        /// Clears the default name only on the first focus after the dialog opens, so text typed
        /// later is kept.
        /// </summary>
        public void NewFolderFocus()
        {

            if (_newfolderFirstFocus)
            {
                newFolderName = "";
                _newfolderFirstFocus = false;
            }
        }

        /// <summary>
        /// A blank name falls back to the default. A name rejected by the check against the listed
        /// folders is cleared and the dialog stays open.
        /// </summary>
        async void AddFolder()
        {
            newFolderName = newFolderName.Trim();
            if (newFolderName == "")
                newFolderName = Lang.NewFolder;


            if (Utils.Nets.CheckConnection())
            {
                bool fileNotExists = FileHelpers.FileNotExistsAndCorrectDisk(newFolderName, true, Folders.Select(e=> e as NetFile));
                if (fileNotExists)
                {
                    IsWaiting = true;
                    // The new directory's name is sent with a trailing slash, under the current
                    // folder.
                    var isOk = await AlriRia.CreateDirectory(newFolderName +"/", _folder.FullPath);

                    if (isOk)
                    {
                        var isOffline = await OfflineDB.IsOffline(_folder.FullPath);

                        // In an offline folder, its offline root is synced again so the new folder
                        // is included.
                        if (isOffline)
                        {
                            var root = await OfflineDB.GetRootForItem(_folder);
                       await    OfflineDownloader.StartAddFolder(root, true);
                        }
    
                        // The folder is cached at this point, so reloading it refreshes the list
                        // from offset 0 and shows the new entry.
                        LoadNetFolders(_folder);
                    }                        
                    IsNewFolderDialogVis = false;
                    IsWaiting = false;

                    // Flags the source list for a refresh when the folder was created in the
                    // folder the items came from.
                    NetCollection.NeedUpdate = NetCollection.Folder.FullPath == _folder.FullPath;
                }
                else
                {
                    newFolderName = "";
                }
            }
        }

        void CancelAddFolder()
        {
            IsNewFolderDialogVis = false;
        }
        public void ShowCreateFolder()
        {
            _newfolderFirstFocus = true;
            IsNewFolderDialogVis = true;
        }

        /// <summary>
        /// Reloads the current folder on the UI thread after a successful operation.
        /// </summary>
        public void Callback(NetResult nr)
        {

            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (nr.Succeeded)
                    LoadNetFolders(_folder);
            });
        }
    }
}
