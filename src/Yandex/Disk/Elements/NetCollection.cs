/*
 * Holds the shared static state of the remote file list: the grouped items bound to the long list,
 * a flattened copy, navigation stacks, per-folder caches and the checked selection. Init hooks the
 * list's bottom-compression event to LoadNextItems, which asks WebDav.AlriRia for the next page.
 * ListCallback then merges that page into Files on the UI dispatcher and blocks further paging
 * after a short page. RefreshListData swaps in a whole folder listing, rebinds the list, restores
 * the scroll position, caches the listing and starts preview loading. Other methods act on the
 * checked items (offline, delete, move), upload files returned by the file picker, persist caches
 * to isolated storage and relay auto-upload progress to the UI.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using BRITEVEX.Media.Utility;
using Windows.ApplicationModel.Activation;
using Windows.Storage;
using Yandex.Disk.Controls;
using Yandex.Disk.Utils;
using Yandex.Disk.WP.Elements;
using Yandex.Disk.WP.Models;
using Yandex.Disk.WP.Models.Files;
using Yandex.Disk.WP.Portable.Elements;
using Yandex.Disk.WP.Portable.Lang;
using Yandex.Disk.WP.Portable.Types;
using Yandex.Disk.WP.Storage;
using Yandex.Disk.WP.Utils;
using Yandex.Disk.WP.AlriRia;
using Yandex.Metrica;

namespace Yandex.Disk.Elements
{
	public static class NetCollection
	{
		/// <summary>
		/// Items the user has checked; ToOfflineChecked, Checked, DeleteCheckedFromOffline,
		/// PhotoCameraIsMoving and FinishMove all read it.
		/// </summary>
		public static ObservableCollection<NetFile> CheckedItems = new ObservableCollection<NetFile>();
		public static Stack<int> FolderStackPos = new Stack<int>();
		/// <summary>
		/// ClearOfflineInfoAbout walks this stack from the top and stops at the first folder whose
		/// path does not contain the affected folder's path.
		/// </summary>
		public static Stack<NetFile> FoldersStack = new Stack<NetFile>();
		/// <summary>
		/// Save persists this under the key FoldersCache15, and Load reads it back only when the
		/// in-memory dictionary is null or empty.
		/// </summary>
		public static Dictionary<string, FolderCacheItem> FoldersCache = new Dictionary<string, FolderCacheItem>();
		public static bool NeedUpdate = false;
		public static NetFile RenamingFile = null;
		public static string RenamingFileNewName = string.Empty;
		private static ObservableCollection<GroupedOC> _files;
		private static List<NetFile> _listOfFiles;
		public static NetFile Folder;
		/// <summary>
		/// Keyed by folder full path; AddCache fills it and Save/Load persist it under ListCache15.
		/// </summary>
		public static Dictionary<string, CacheItem> Cache;
		private static LongList _contentList;
		/// <summary>
		/// Set when a page request is sent and cleared in ListCallback or on failure, which keeps
		/// LoadNextItems from sending a second request while one is pending.
		/// </summary>
		private static bool _IsLoading;
		public static BackgroundWorker ImageWorker;
		public static int ScrollOffset = -1;
		/// <summary>
		/// AutoScroll looks for an element with this name in the new list, scrolls to it and then
		/// resets this to null.
		/// </summary>
		public static NetFile PrevTopElem = null;
		public static AutouploadProgressInfo AutoUploadProgress;
		public static bool DownFileForOpen = false;
		public static bool OpenFileFromDisk = false;
		/// <summary>
		/// ListCallback sets this when a page comes back shorter than App.CountOfLoadingItems,
		/// which stops LoadNextItems from requesting more.
		/// </summary>
		public static bool IsUpdateBlocked = false;

		/// <summary>
		/// Each ToOffline call replaces this source, and Save cancels it so a pending offline group
		/// stops when the app state is saved.
		/// </summary>
		private static CancellationTokenSource _cts = new CancellationTokenSource();

		public static List<NetFile> ListOfFiles
		{
			get
			{
				// The cached flat list is reused only when it holds items; an empty cache is
				// flattened again on every read.
				if (_listOfFiles != null && _listOfFiles.Count > 0) return _listOfFiles;
				// Flattens the groups in order: groups [a,b] and [c] give [a,b,c]. Its Count is
				// the offset for the next page request.
				_listOfFiles = Files.SelectMany(x => x).ToList();
				return _listOfFiles;
			}
			set { _listOfFiles = value; }
		}

		public static ObservableCollection<GroupedOC> Files
		{
			get { return _files; }
			set
			{
				// A new grouped list invalidates the flat list and the shared image list, so both
				// are rebuilt from the new groups on next use.
				_listOfFiles = null;
				SharedData.NetListOfImages = null;
				_files = value;
			}
		}

		public static bool IsEmpty
		{
			get
			{
				// A null Files counts as not empty; the list is empty only when it exists and
				// every group has zero items, which includes having no groups at all.
				if (Files == null) return false;
				foreach (GroupedOC groupedOc in Files)
				{
					if (groupedOc.Count != 0) return false;
				}
				return true;
			}
		}

		/// <summary>
		/// Resets checkbox visibility and creates the caches only when they are missing, so cached
		/// listings survive. It starts a fresh empty Files, hooks paging and creates the preview
		/// worker before setting up the offline database, push update, transfers folder and offline
		/// downloader in that order.
		/// </summary>
		public static async void Init(LongList contentList)
		{
			NetFile.vv = false;

			if (Cache == null) Cache = new Dictionary<string, CacheItem>();
			if (FoldersCache == null) FoldersCache = new Dictionary<string, FolderCacheItem>();
			Files = new ObservableCollection<GroupedOC>();
			_contentList = contentList;
			// Scrolling to the bottom raises Compression with type Bottom, and that is what drives
			// paging.
			_contentList.Compression += _contentList_Compression;

			// The worker supports cancellation because LocadPreviews and Save cancel it; it runs
			// imageWorker_DoWork with a start index as its argument.
			var wk = new BackgroundWorker();
			wk.WorkerSupportsCancellation = true;
			wk.WorkerReportsProgress = false;
			ImageWorker = wk;
			ImageWorker.DoWork += imageWorker_DoWork;

			DownFileForOpen = false;
			OpenFileFromDisk = false;

			await OfflineDB.InitOrCreate();
			// The push channel opens once the offline database is open.
			await App.Push.Update();
			// Creates Shared\Transfers under the app's local folder if it is not there yet.
			await LocalStorage.CreateFolderIfNotExists(Path.Combine(ApplicationData.Current.LocalFolder.Path, "Shared\\Transfers"));

			// Offline storage and the downloader are initialised before background agents are
			// registered and the pending downloads are resumed.
			OfflineStorage.Init();
			OfflineDownloader.Init();
			BGAgent.RegisterAll();
			// The downloads left when the app ended are finished or started again.
			await OfflineDownloader.FinishDownloads();
			await OfflineDownloader.RestartOld(true);
		}

		private static void _contentList_Compression(object sender, CompressionEventArgs e)
		{
			if (e.Type == CompressionType.Bottom)
			{
				LoadNextItems();
			}
		}

		/// <summary>
		/// Requests a page only when no list update, page load or block is active, the list is
		/// bound, at least one full page is already shown, the device is online and the preview
		/// worker is not being cancelled. The page starts at ListOfFiles.Count: with a page size of
		/// 40 and 80 items shown, items from 80 onward are requested.
		/// </summary>
		public static async void LoadNextItems()
		{
			try
			{
				if (!WebDav.AlriRia.isUpdating && !_IsLoading && !IsUpdateBlocked)
				{
					if (_contentList.ItemsSource != null && (ListOfFiles.Count >= App.CountOfLoadingItems) && NetHelpers.IsConnected())
					{
						if (!ImageWorker.CancellationPending)
						{
							// The flag is set before the await so that another Compression event
							// cannot start an overlapping request.
							_IsLoading = true;
							Progress.StartProgress();
							await Task.Run(
								() =>
									WebDav.AlriRia.GetList(Folder, ListCallback, App.CountOfLoadingItems, ListOfFiles.Count,
										Folder.IsPhotoCamera));
						}
					}
				}
			}
			catch (Exception ex)
			{
				// On failure the progress indicator is stopped on the UI thread and the flag is
				// cleared, so a later scroll can retry.
				YandexMetrica.ReportError("_contentList_Compression ", ex);
				Deployment.Current.Dispatcher.BeginInvoke(() => Progress.StopProgress(true));
				_IsLoading = false;
			}
		}

		public static void FixCurrentTopElem()
		{
			if (_contentList != null)
			{
				// Remembers the element at the top of the view, or null if it is not a NetFile, so
				// AutoScroll can return to it after the list is replaced.
				PrevTopElem = _contentList.current as NetFile;
			}
		}

		public static void AutoScroll()
		{
			try
			{
				if (_contentList != null && _contentList.ItemsSource != null)
				{
					if (PrevTopElem != null)
					{
						List<NetFile> listOfFiles = ListOfFiles;
						// Matches by name rather than by reference, so an equal entry in a freshly
						// loaded list is found. With no remembered element, the view scrolls to
						// the first item instead; any exception while scrolling is swallowed.
						NetFile el = listOfFiles.FirstOrDefault(e => e.Name.Equals(PrevTopElem.Name));
						if (el != null)
						{
							_contentList.ScrollTo(el);
						}
						// Cleared even when no match is found, so a remembered position is used at
						// most once.
						PrevTopElem = null;
					}
					else if(_contentList.ItemsSource.Count>0) _contentList.ScrollTo(_contentList.ItemsSource[0]);
				}
			}
			catch (Exception)
			{
			}
		}

		public static void ListCallback(NetListResult nr, ObservableCollection<GroupedOC> list, int hash)
		{
			// nr.Response carries the folder path the page belongs to. A null page, or a page for
			// a folder the user has already left, only ends the loading state.
			bool isEqual = Folder.FullPath.Equals(nr.Response);
			if (list == null || !isEqual)
			{
				Deployment.Current.Dispatcher.BeginInvoke(() => Progress.StopProgress(true));
				_IsLoading = false;
				return;
			}

			// While auto-upload runs in the root camera folder, the next page can repeat items
			// already shown, so names that are already present in a group with the same key are
			// dropped from the incoming page. They still count towards the page size below.
			int removedCount = 0;
			if (WebDav.AutoUploader.IsStarted && Folder.IsRootPhotoCamera && Files.Count > 0)
			{
				for (int i = 0; i < Files.Count; i++)
				{
					for (int j = 0; j < list.Count; j++)
						if (Files[i].Key == list[j].Key)
						{
							for (int l = 0; l < Files[i].Count; l++)
							{
								// Each name already shown in a group with the same key is searched
								// for in the incoming group. If the shown group has a,b and the
								// page has b,c, then b is dropped and removedCount becomes 1.
								NetFile el = list[j].FirstOrDefault(e => e.Name == Files[i][l].Name);
								if (el != null)
								{
									list[j].Remove(el);
									removedCount++;
								}
							}
						}
				}
			}

			// addedCount is updated and checked inside the dispatcher callback, so the page-size
			// test runs after the merge on the UI thread.
			int addedCount = 0;
			Deployment.Current.Dispatcher.BeginInvoke(() =>
			{
				if (list.Count > 0)
				{
					// Camera folders are grouped. An empty key on the first incoming group skips
					// adding anything from the page.
					if (Folder.IsPhotoCamera)
					{
						if (list[0].Key != String.Empty)
						{
							bool firstIsAdded = false;
							// When the first incoming group has the same key as the last shown
							// group, its items are appended there. With shown keys A,B and a page
							// with B,C, B's items go into the shown B group and C is added as a
							// new group.
							if (Files[Files.Count - 1].Key == list[0].Key)
							{
								foreach (NetFile file in list[0])
								{
									Files[Files.Count - 1].Add(file);
									addedCount++;
								}
								firstIsAdded = true;
							}

							for (int i = (firstIsAdded ? 1 : 0); i < list.Count; i++)
							{
								Files.Add(list[i]);
								addedCount += list[i].Count;
							}
						}
					}
					else
					{
						// Other folders are shown as a single group, so only the first incoming
						// group is appended to Files[0].
						foreach (NetFile file in list[0])
						{
						    addedCount++;
							Files[0].Add(file);
						}
					}

					// Dropping the flat list and image list makes the next page offset and the
					// image set include the new items.
					_listOfFiles = null;
					SharedData.NetListOfImages = null;
					_contentList.UpdateLayout();
					OfflineUpdater.Update(Files, Folder);
				}
				// A page shorter than the page size marks the end of the folder, and counting
				// removed repeats keeps a page of duplicates from blocking paging. With a page
				// size of 40, 35 added plus 5 removed does not block, but 30 plus 0 does.
				if (addedCount + removedCount < App.CountOfLoadingItems) IsUpdateBlocked = true;
				Progress.StopProgress(true);
				_IsLoading = false;
			});
		}

		/// <summary>
		/// Drops the caches, worker and list reference, empties both navigation stacks and
		/// unsubscribes the auto-upload handlers; Init recreates the caches and the worker.
		/// </summary>
		public static void Clear()
		{
			ImageWorker = null;
			Cache = null;
			FoldersCache = null;
			_contentList = null;
			FolderStackPos.Clear();
			FoldersStack.Clear();
			ClearAutoupload();
		}

		public static void ClearOfflineInfoAbout(NetFile item)
		{
			if (item == null) return;
			// Acts only when the item is a folder whose path is contained in the current folder's
			// path, that is, when the current folder is that folder or lies inside it.
			if (item.IsDirectory && Folder.FullPath.Contains(item.FullPath))
			{
				Folder.ClearOfflineInfo();
				foreach (NetFile stackElem in FoldersStack)
				{
					if (stackElem.FullPath.Contains(item.FullPath))
						stackElem.ClearOfflineInfo();
					else
					{
						break;
					}
				}
			}
		}


		public static void ToOfflineChecked()
		{
			ToOffline(CheckedItems);
		}

		public static void ToOffline(IList<NetFile> list)
		{
			try
			{
				// Checkboxes are hidden up front only when none of the checked items is already
				// offline.
				if (Checking.CountOfCheckedAlreadyOffline == 0) HideCheckBoxes();

				Progress.StartProgress();
				// A new token source per call lets Save cancel this group. The continuation stops
				// the progress indicator whether the task completes, fails or is cancelled.
				_cts = new CancellationTokenSource();
				Task.Run(async () =>
				{
					try
					{
						// Only items with no offline status are sent, with files placed before
						// folders in the group given to StartAddGroup.
						var checkedFiles = list.Where(e => e.Status == OfflineStatus.None && e.IsFile).ToList();
						var checkedFolders = list.Where(e => e.Status == OfflineStatus.None && e.IsDirectory).ToList();
						var checkedNetItems = checkedFiles.Concat(checkedFolders).ToList();
						var addedItems = await OfflineDownloader.StartAddGroup(checkedNetItems)
							.WithCancellation(_cts.Token);
						if (App.ovm != null)
						{
							if (addedItems != null)
							{
								// Rebuilds the offline list held by App.ovm. Existing offline
								// entries whose path contains a newly added folder's path are left
								// out, each kind is sorted by ordinal name, and folders come
								// before files.
								checkedFolders.AddRange(App.ovm.Items.Where(e => e.IsDirectory && !checkedFolders.Any(r => e.Path.Contains(r.FullPath))));
								checkedFolders.Sort((a, b) => string.CompareOrdinal(a.Name, b.Name));
								checkedFiles.AddRange(App.ovm.Items.Where(e => e.IsFile && !checkedFolders.Any(r => e.Path.Contains(r.FullPath))));
								checkedFiles.Sort((a, b) => string.CompareOrdinal(a.Name, b.Name));
								checkedFolders.AddRange(checkedFiles);
								// Existing offline folders whose path contains a newly added
								// folder's path get their folder index updated in the database.
								var foldersWithoutOffline = App.ovm.Items.Where(e => e.IsDirectory && checkedFolders.Any(r => e.Path.Contains(r.FullPath)));

								foreach (var folder in foldersWithoutOffline)
									await OfflineDB.UpdateFolderIndex(folder);

								Deployment.Current.Dispatcher.BeginInvoke(() =>
								{
									// The submitted items are unchecked and the offline list is
									// replaced on the UI thread.
									for (int i = 0; i < checkedNetItems.Count; i++)
									{
										Checking.UnCheckNetL(checkedNetItems[i]);
										checkedNetItems[i].IsChecked = false;
									}
									App.ovm.Items = new ObservableCollection<NetFile>(checkedFolders);
								});
								// EndAddGroup receives the same token source, so Save can also
								// cancel the rest of the group.
								await OfflineDownloader.EndAddGroup(addedItems, _cts);
								await App.Push.Update();
								if (checkedFolders.Count > 0)
								{
									// checkedFolders now also holds the merged files, so the event
									// depends on the size of the whole rebuilt offline list: one
									// entry sends the single-folder event, and more entries send
									// the other.
									Statistic.SendEvent(checkedFolders.Count == 1 ? "offline_folder_set" : "offline_many_folders_set");
								}
							}
							else
							{
								// When nothing was added, the offline view is only refreshed.
								Deployment.Current.Dispatcher.BeginInvoke(() => App.ovm.Update(false));
							}
						}
					}
					catch (Exception)
					{
					}
				}, _cts.Token).ContinueWith(o => Deployment.Current.Dispatcher.BeginInvoke(() => Progress.StopProgress(false)));
			}
			catch (Exception)
			{
			}
		}

		public static void DeleteChecked()
		{
			// Checked copies the selection and resets the checked count before the confirmation
			// dialog appears.
			var list = Checked();
			Delete(list);
		}

		public static void Delete(Stack<NetFile> checkedFiles)
		{
			if (!Nets.CheckConnection()) return;
			CustomMessageBox mb;
			// A single item gets a message that depends on whether it is a folder and whether it
			// is the root camera folder; several items get a generic yes/no. Only the left button
			// goes ahead.
			if (checkedFiles.Count == 1)
			{
				NetFile item = checkedFiles.Peek();
				mb = FileHelpers.GetDelConfirmMB(item.IsDirectory, item.IsRootPhotoCamera);
			}
			else mb = Info.MessageBoxYesNo(Lang.DelItemsConfirm);
			mb.Dismissed += delegate(object s1, DismissedEventArgs e1)
			{
				switch (e1.Result)
				{
					case CustomMessageBoxResult.LeftButton:
						Progress.StartProgress();
						// The top item of the stack decides for all items whether they are removed
						// from the current view.
						bool isCurrFolder = Folder.FullPath.Equals(checkedFiles.Peek().Path);
						foreach (NetFile item in checkedFiles)
						{
							if (isCurrFolder) NetCollection.Hide(item);
							if (item.IsOffline && App.ovm != null) App.ovm.Hide(item);
						}
						// Sets the folder's hash to -1, so the next listing hash will not match
						// it.
						Folder.FolderHash = -1;
						// The recursive delete runs on a thread-pool thread after the items are
						// already gone from the view.
						ThreadPool.QueueUserWorkItem((o) => WebDav.RecursiveDeleteNF.StartDelete(checkedFiles));
						break;
				}
				Info.CurrentMessageBox = null;
			};
			mb.Show();
		}

		public static async Task DeleteCheckedFromOffline()
		{
			try
			{
				// Pending downloads of the checked items are cancelled before their offline copies
				// are deleted one by one. Afterwards, offline markers in the current list and the
				// offline view are refreshed, and invalid-operation or null-reference exceptions
				// end the method silently.
				await OfflineDownloader.CancelIfExists(NetCollection.CheckedItems);

				foreach(var item in NetCollection.CheckedItems)
					await OfflineStorage.Delete(item);

				// The unset event is chosen by the number of checked folders: more than one sends
				// the many-folders event.
				YandexMetrica.ReportEvent(Checking.CountOfCheckedFolders > 1 ?
                    "offline_many_folders_unset" : "offline_folder_unset");
				await OfflineUpdater.Update(NetCollection.Files, NetCollection.Folder);
				App.ovm.Update(false);
			}
			catch(InvalidOperationException)
			{ }
			catch(NullReferenceException)
			{ }
		}

		public static void Hide(NetFile item)
		{
			foreach (GroupedOC list in Files)
			{
				// Matches by full path rather than by reference, removing the entry from every
				// group that holds it.
				NetFile netFile = list.FirstOrDefault(e => e.FullPath.Equals(item.FullPath));
				if (netFile != null)
					list.Remove(netFile);
			}
			// The flat list gives the paging offset, so it and the image list are built again
			// without the item.
			_listOfFiles = null;
			SharedData.NetListOfImages = null;
		}

		public static async void Delete(NetFile item, WebDav.Callback delCallback)
		{
			// Without a connection, only an error text is shown. Otherwise the item is removed
			// from the view and the offline store first, then deleted on the server on a
			// thread-pool thread, with delCallback receiving the result.
			if (!NetHelpers.IsConnected())
			{
				Progress.SetOpResultText(Lang.ErrConnection);
				return;
			}
			if (item != null)
			{
				Progress.StartProgress();
				foreach (GroupedOC list in Files)
				{
					// Unlike Hide, removal here is by reference.
					list.Remove(item);
				}
				_listOfFiles = null;
				SharedData.NetListOfImages = null;
				Folder.FolderHash = -1;
				if (item.IsOffline)
				{
					var offlineItem = await OfflineDB.GetItem(item.FullPath);
					await OfflineStorage.Delete(offlineItem);
				}
				ThreadPool.QueueUserWorkItem((o) => WebDav.AlriRia.Delete(item, delCallback));
			}
		}

		/// <summary>
		/// On a thread-pool thread, stores the current listing under the folder's full path. An
		/// existing entry is replaced only when its folder hash differs from hash: cached 5 with
		/// new 5 keeps the entry, while new 7 replaces it. hash is then recorded on the folder.
		/// </summary>
		public static void AddCache(int hash)
		{
			if (Folder != null && Cache != null)
				ThreadPool.QueueUserWorkItem((o) =>
				{
					string path = Folder.FullPath;
					if (!Cache.ContainsKey(path)) Cache.Add(path, new CacheItem(Folder, Files, ListOfFiles.Count));
					else if (!(Cache[path].Folder.FolderHash == hash))
					{
						Cache[path] = new CacheItem(Folder, Files, ListOfFiles.Count);
					}
					Folder.FolderHash = hash;
				});
		}

		public static void Current_ContractActivated(object sender, IActivatedEventArgs e)
		{
			try
			{
				AppData.IsFilePickerWorking = false;
				// Only a picker return that carries files leads to an upload; any other
				// activation, or a picker return with no files, restarts auto-upload.
				if (e != null && e.Kind == ActivationKind.PickFileContinuation)
				{
					NeedUpdate = false;
					var filePickerContinuationArgs = e as FileOpenPickerContinuationEventArgs;
					if (filePickerContinuationArgs != null && filePickerContinuationArgs.Files.Count > 0)
					{
						Task.Run(async () =>
						{
							var items = new List<IStorageItem>();
							var exists = new System.Text.StringBuilder();
							long bytesTotalForFiles = 0;
							foreach (StorageFile file in filePickerContinuationArgs.Files)
							{
								// Picked files whose names already appear in the current list are
								// skipped and collected, one per line, for the message.
								if (Exists(file.Name))
								{
									exists.Append(Environment.NewLine + file.Name);
									continue;
								}
								items.Add(file);
								var prop = await file.GetBasicPropertiesAsync();
								bytesTotalForFiles += (long)prop.Size;
							}

							// A value of -1 skips the free-space check. With 300 bytes free and
							// 500 bytes picked, an error is shown and nothing is uploaded.
							if(NetStorage.Available != -1 && NetStorage.Available < bytesTotalForFiles)
							{
								Info.MessageBoxOk(Lang.ErrDiskFreeSpace);
								return;
							}

							WebDav.StorageItemsUploader.Upload(items, Folder);

							// Skipped count is the number picked minus the number uploaded: 5
							// picked and 3 uploaded gives 2 and the plural message.
							int existsCount = filePickerContinuationArgs.Files.Count - items.Count;
							if (existsCount > 0)
							{
								Deployment.Current.Dispatcher.BeginInvoke(() =>
								{
									CustomMessageBox mb =
										Info.MessageBox(existsCount == 1
											? Lang.AlreadyExistsSingle + exists.ToString()
											: Lang.AlreadyExists + exists.ToString(), Lang.Ok);
									mb.Show();
								});
							}
						});
					}
					else
					{
						WebDav.AutoUploader.Restart();
					}
				}
				else
				{
					WebDav.AutoUploader.Restart();
				}
			}
			catch (Exception)
			{
			}
		}

		public static bool Exists(LocalFile lf)
		{
			return Exists(lf.Name);
		}

		public static bool Exists(string name)
		{
			// Compares names exactly and case-sensitively across all groups; returns false when
			// Files is null.
			if (Files == null) return false;
			foreach (var groupedOc in Files)
			{
				foreach (NetFile netFile in groupedOc)
				{
					if (netFile.Name.Equals(name))
					{
						return true;
					}
				}
			}
			return false;
		}

		public static void UnCheck()
		{
			// Clears IsChecked on the dispatcher; CheckedItems itself is not emptied here.
			Deployment.Current.Dispatcher.BeginInvoke(
				() =>
				{
					foreach (NetFile f in CheckedItems)
					{
						f.IsChecked = false;
					}
				}
				);
		}

		public static Stack<NetFile> Checked()
		{
			// The snapshot stack is unaffected by later changes to CheckedItems; Peek returns the
			// last item of CheckedItems.
			var stack = new Stack<NetFile>(CheckedItems);
			Checking.FreeCountOfCheckedNet();
			return stack;
		}

		public static void CheckBoxVisUpdate()
		{
			// Unchecks every item and raises change notices for vv and HasMenu so bindings re-read
			// NetFile.vv; the callers set vv first.
			foreach (var g in Files)
			{
				foreach (var f in g)
				{
					if (f.IsChecked)
					{
						f.IsChecked = false;
					}
					f.NotifyPropertyChanged("vv");
					f.NotifyPropertyChanged("HasMenu");
				}
			}
		}

		public static void CheckBoxesIsVisible(bool vis)
		{
			// Unlike ShowCheckBoxes and HideCheckBoxes, this leaves the checked state of items as
			// it is.
			NetFile.vv = vis;
			foreach (var g in Files)
			{
				foreach (var f in g)
				{
					f.NotifyPropertyChanged("vv");
					f.NotifyPropertyChanged("HasMenu");
				}
			}
		}

		public static void HideCheckBoxes()
		{
			NetFile.vv = false;
			CheckBoxVisUpdate();
		}

		public static void ShowCheckBoxes()
		{
			NetFile.vv = true;
			CheckBoxVisUpdate();
		}

		public static void imageWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			try
			{
				BackgroundWorker worker = sender as BackgroundWorker;

				int start = (int) e.Argument;

				var files = ListOfFiles;
				// Loads previews for a window of up to 24 flat-list items, aligned to rows of four
				// around the start. For start 10 the offset is (10-1)%4 = 1, so items 9 to 32 are
				// loaded, cut at the last index when the list is shorter; start 0 begins at 0.
				int offsetFromCenter = start == 0 ? 0 : (start - 1)%4;
				int imageStart = start - offsetFromCenter < 0 ? 0 : start - offsetFromCenter;
				int imageEnd = files.Count - 1 < (imageStart + 23) ? files.Count - 1 : imageStart + 23;
				for (int i = imageStart; i <= imageEnd; i++)
				{
					// Cancellation is checked before each item, so CancelAsync stops the window
					// between refreshes.
					if (worker.CancellationPending)
					{
						e.Cancel = true;
						break;
					}
					NetFile netFile = files[i];
					if (netFile != null && netFile.IsImage)
					{
						netFile.RefreshImageFile();
					}
				}
			}
			catch (Exception ex)
			{
				YandexMetrica.ReportError("imageWorker_DoWork", ex);
				Info.MessageBoxOk(ex.Message);
			}
		}

		public static void LocadPreviews(NetFile ci = null)
		{
			// A busy worker is only cancelled, and no new window starts on this call. Otherwise
			// loading starts at ci's index, or at 0 when ci is null or not in the list.
			if (ImageWorker.IsBusy)
			{
				ImageWorker.CancelAsync();
			}
			else
			{
				if (ListOfFiles.Count() > 0)
				{
					int ind = ListOfFiles.IndexOf(ci);
					if (ind == -1) ind = 0;
					ImageWorker.RunWorkerAsync(ind);
				}
			}
		}

		public static void Save()
		{
			// Cache is written only when present, while FoldersCache and PrevTopElem are written
			// even when null. Preview loading and any pending offline group are then cancelled.
			if (Cache != null) IsolatedStorageSettings.ApplicationSettings["ListCache15"] = Cache;
			IsolatedStorageSettings.ApplicationSettings["FoldersCache15"] = FoldersCache;
			IsolatedStorageSettings.ApplicationSettings["prevTopElem"] = PrevTopElem;
			if (ImageWorker != null) ImageWorker.CancelAsync();
			if (_cts != null && !_cts.IsCancellationRequested) _cts.Cancel(false);
		}

		public static void Load()
		{
			if (_contentList != null && _contentList.ItemsSource != null && _contentList.ItemsSource.Count > 0)
			{
				int ind = _contentList.currentIndex;
				// Previews restart one item above the current index, clamped at 0: index 5 gives
				// 4, and 0 or -1 gives 0.
				ind = ind <= 0 ? 0 : ind - 1;
				LocadPreviews(_contentList.ItemsSource[ind] as NetFile);
			}
			if (IsolatedStorageSettings.ApplicationSettings.Contains("prevTopElem")) PrevTopElem = (NetFile) IsolatedStorageSettings.ApplicationSettings["prevTopElem"];
			// A cache is read back only when the in-memory one is null or empty, so data already
			// in memory is kept.
			if ((Cache == null || Cache.Count == 0) &&
				IsolatedStorageSettings.ApplicationSettings.Contains("ListCache15")) Cache = (Dictionary<string, CacheItem>) IsolatedStorageSettings.ApplicationSettings["ListCache15"];
			if ((FoldersCache == null || FoldersCache.Count == 0) && IsolatedStorageSettings.ApplicationSettings.Contains("FoldersCache15"))
				FoldersCache = (Dictionary<string, FolderCacheItem>) IsolatedStorageSettings.ApplicationSettings["FoldersCache15"];
		}
		
		public static bool PhotoCameraIsMoving()
		{
			foreach(NetFile item in CheckedItems)
			{
				// True as soon as any checked item is the root camera folder.
				if (item.IsRootPhotoCamera) return true;
			}
			return false;
		}

		public static async void FinishMove()
		{
			// Moving the root camera folder asks its own confirmation. Moves involving offline
			// items get the offline warning and flag offline items for update, and anything else
			// navigates straight to the move page. Push updates are locked before navigating in
			// the confirmed cases.
			if (PhotoCameraIsMoving())
			{
				CustomMessageBox mb = Info.MessageBoxYesNo(Lang.MovePhotoFolderConfirm);
				mb.Dismissed += delegate(object s1, DismissedEventArgs e1)
				{
					switch (e1.Result)
					{
						case CustomMessageBoxResult.LeftButton:
							App.Push.IsLocked = true;
							Deployment.Current.Dispatcher.BeginInvoke(
								() =>
									((System.Windows.Controls.Page)App.CurrentPage).NavigationService.Navigate(new Uri("/Views/MovePage.xaml?fromDsk", UriKind.Relative))
								);
							break;
					}
					Info.CurrentMessageBox = null;
				};
				mb.Show();
				return;
			}

			// Because of short-circuit evaluation, the offline-folder lookup is awaited only when
			// no checked item is already offline and at least one folder is checked.
			bool needWarning = Checking.CountOfCheckedAlreadyOffline > 0 ||
			                   (Checking.CountOfCheckedFolders > 0 && await CollectionHelpers.HasFoldersWithOffline(CheckedItems));

			if (needWarning)
			{
				CustomMessageBox mb = Info.MessageBoxTwoButtons(Lang.MoveOfflineInfo, Lang.MoveButton,
					Lang.No, "");
				mb.Dismissed += delegate(object s1, DismissedEventArgs e1)
				{
					switch (e1.Result)
					{
						case CustomMessageBoxResult.LeftButton:
							App.NeedUpdateOfflineItems = true;
							App.Push.IsLocked = true;
							Deployment.Current.Dispatcher.BeginInvoke(
								() =>
									((System.Windows.Controls.Page) App.CurrentPage).NavigationService.Navigate(
										new Uri("/Views/MovePage.xaml?fromDsk", UriKind.Relative))
								);
							break;
					}
					Info.CurrentMessageBox = null;
				};
				mb.Show();
			}
			else
			{
				((System.Windows.Controls.Page) App.CurrentPage).NavigationService.Navigate(new Uri("/Views/MovePage.xaml?fromDsk", UriKind.Relative));
			}
		}

		public static void RefreshContentListState()
		{
			ShowAutouploadProgress();
			if (_contentList != null)
			{
				// Camera folders bind all groups as a grouped grid. Other folders bind only the
				// first group as a flat list, adding an empty group first when there is none.
				if (Folder.IsPhotoCamera)
				{
					_contentList.IsGroupingEnabled = true;
					_contentList.LayoutMode = LongListSelectorLayoutMode.Grid;
					_contentList.ItemsSource = Files;
				}
				else
				{
					_contentList.IsGroupingEnabled = false;
					_contentList.LayoutMode = LongListSelectorLayoutMode.List;
					if (Files.Count == 0) Files.Add(new GroupedOC());
					_contentList.ItemsSource = Files[0];
				}
			}
		}

		public static void RefreshListData(ObservableCollection<GroupedOC> list, int hash)
		{
			// The top element is remembered before Files is replaced. Scrolling stays off while
			// the list is rebound and scrolled back; then the listing is cached under hash,
			// previews start from the first item and offline markers are updated.
			FixCurrentTopElem();
			_contentList.IsScrollable = false;
			Files = list;
			RefreshContentListState();
			AutoScroll();
			_contentList.IsScrollable = true;
			AddCache(hash);
			LocadPreviews(null);
			OfflineUpdater.Update(Files, Folder);
		}

		public static void RefreshListData(ObservableCollection<GroupedOC> list)
		{
			// Rebinds the new list without restoring the scroll position, caching, loading
			// previews or updating offline markers.
			FixCurrentTopElem();
			_contentList.IsScrollable = false;
			Files = list;
			RefreshContentListState();
			_contentList.IsScrollable = true;
		}



		public static void InitAutoupload()
		{
			// The progress model is created once, and ClearAutoupload removes the same three
			// handlers.
			if (AutoUploadProgress == null) AutoUploadProgress = new AutouploadProgressInfo();
			WebDav.AutoUploader.Progress += AutoUploader_Progress;
			WebDav.AutoUploader.Started += AutoUploader_Started;
			WebDav.AutoUploader.Stopped += AutoUploader_Stopped;
		}

		public static void ClearAutoupload()
		{
			WebDav.AutoUploader.Progress -= AutoUploader_Progress;
			WebDav.AutoUploader.Started -= AutoUploader_Started;
			WebDav.AutoUploader.Stopped -= AutoUploader_Stopped;
		}

		public static void HideAutouploadProgress(bool flag = true)
		{
			Deployment.Current.Dispatcher.BeginInvoke(() =>
			{
				// IsHidden is assigned on the UI thread, and only when its value changes.
				if (AutoUploadProgress != null && AutoUploadProgress.IsHidden != flag) AutoUploadProgress.IsHidden = flag;
			});
		}
		public static void ShowAutouploadProgress()
		{
			// The progress is shown only in camera folders while auto-upload is enabled.
			if (WebDav.AutoUploader.IsEnabled)
				HideAutouploadProgress((NetCollection.Folder.IsPhotoCamera ? false : true));
			else HideAutouploadProgress(true);
		}

		private static void AutoUploader_Started(int count)
		{
			Deployment.Current.Dispatcher.BeginInvoke(() =>
			{
				if (AutoUploadProgress != null && Folder != null)
				{
					AutoUploadProgress.InitProgress(count, (NetCollection.Folder.IsPhotoCamera ? false : true));
					// Marks the progress as waiting when no network allowed for auto-upload is
					// connected.
					if (!AutoUploadProgress.IsWaiting && !NetHelpers.IsConnected(WebDav.AutoUploader.AnyNetwork)) AutoUploadProgress.IsWaiting = true;
				}
			});
		}

		private static void AutoUploader_Progress(StorageFile file, bool prevSucc)
		{
			Deployment.Current.Dispatcher.BeginInvoke(() =>
			{
				AutoUploadProgress.StartItem(file, prevSucc);
				// Waiting follows the connectivity at the moment each file starts.
				AutoUploadProgress.IsWaiting = !NetHelpers.IsConnected(WebDav.AutoUploader.AnyNetwork);
			});
		}

		private static void AutoUploader_Stopped(string msg = "")
		{
			Deployment.Current.Dispatcher.BeginInvoke(() =>
			{
				// "wait" marks waiting and keeps the progress shown, and "pause" leaves it
				// untouched. "507" stops the progress with the free-space error, and any other
				// message stops it unless it is waiting.
				switch (msg)
				{
					case "wait":
						AutoUploadProgress.IsWaiting = true;
						return;
					case "pause":
						return;
					case "507":
						Deployment.Current.Dispatcher.BeginInvoke(() =>
						{
							Progress.StopProgress(true);
							Info.MessageBoxOk(Lang.ErrDiskFreeSpace);
							AutoUploadProgress.Stop();
						});
						return;
				}
				if (!AutoUploadProgress.IsWaiting) AutoUploadProgress.Stop();
			});
		}
	}
}
