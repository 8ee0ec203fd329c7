/*
 * Keeps the app's saved-for-offline records in step with the server listing. Update walks a
 * grouped listing, either for one open folder or for every saved item, and compares each entry
 * with its stored offline record: it starts downloads for changed files, refreshes access data,
 * reattaches running background downloads, and deletes records for items gone online.
 * UpdateListInfo only copies stored offline state onto a listing. Sync runs the full pass behind
 * two guards, an in-memory token and a timestamp in local settings, and raises Updated at the end.
 * Each Update registers its cancellation source in one of two lists, so Flush and
 * StopListUpdatings can cancel it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Networking.BackgroundTransfer;
using Windows.Storage;
using Yandex.Disk.WP.Models;
using Yandex.Disk.WP.Models.Files;
using Yandex.Disk.WP.Portable.Types;
using Yandex.Disk.WP.Storage;

namespace Yandex.Disk.WP.AlriRia
{
    public static class OfflineUpdater
    {
        /// <summary>
        /// Full paths of folders that have a folder-view Update running; each run checks this list
        /// before it starts.
        /// </summary>
        private static readonly List<string> Updating = new List<string>();

        /// <summary>
        /// Cancellation sources of running full passes (Update called with a null folder). Each one
        /// is removed by the continuation of its own Update task, and only Flush cancels them.
        /// </summary>
        private static List<CancellationTokenSource> _updatingOperartions = new List<CancellationTokenSource>();
        /// <summary>
        /// Cancellation sources of running folder-view passes; both Flush and StopListUpdatings
        /// cancel these.
        /// </summary>
        private static List<CancellationTokenSource> _updatingListOperartions = new List<CancellationTokenSource>();


        #region events
        public delegate void UpdateOfflineInfoEventHandler(NetFile item, NetFile offline);
        public delegate void ClearOfflineInfoEventHandler(NetFile item);
        /// <summary>
        /// Backing delegates for the events below. The custom accessors replace them atomically,
        /// and Clear resets them.
        /// </summary>
        private static UpdateOfflineInfoEventHandler UpdateOfflineInfoEvent = null;

        private static ClearOfflineInfoEventHandler ClearOfflineInfoEvent = null;

        /// <summary>
        /// Drops every subscriber of all three events at once; code that raises them then finds
        /// null and skips the call.
        /// </summary>
        public static void Clear()
        {
            UpdateOfflineInfoEvent = null;
            ClearOfflineInfoEvent = null;
            UpdatedEvent = null;
        }


        /// <summary>
        /// A persisted flag with expiry: it reads true only for 60 seconds after it was set, so a
        /// timestamp that is never removed stops blocking Sync after a minute.
        /// </summary>
        public static bool IsUpdating
        {
            get
            {
                if (ApplicationData.Current.LocalSettings.Values.ContainsKey("StartUpdatingDate"))
                {
                    DateTime date;
                    // The value is written and parsed with the current culture's default format; a
                    // value that fails to parse counts as not updating.
                    var success = DateTime.TryParse((string) ApplicationData.Current.LocalSettings.Values["StartUpdatingDate"], out date);
                    if (success)
                    {
                        // Example: set 45 seconds ago gives 45 < 60, so true; set 70 seconds ago
                        // gives false.
                        return DateTime.Now - date < TimeSpan.FromSeconds(60);
                    }
                }
                return false;
            }
            set
            {
                if (value)
                {
                    // Setting true stores the start time, not a boolean, which the getter uses to
                    // expire the flag.
                    ApplicationData.Current.LocalSettings.Values["StartUpdatingDate"] = DateTime.Now.ToString();
                }
                else
                {
                    ApplicationData.Current.LocalSettings.Values.Remove("StartUpdatingDate");
                }
            }
        }

        public static event UpdateOfflineInfoEventHandler UpdateOfflineInfo
        {
            add
            {
                // Lock-free subscribe. It builds the combined delegate from a snapshot and
                // installs it only if the field still holds that snapshot; otherwise it retries
                // with the newer value, so concurrent add and remove calls never drop each other's
                // handlers.
                UpdateOfflineInfoEventHandler handler = UpdateOfflineInfoEvent;
                UpdateOfflineInfoEventHandler newHandler;

                do
                {
                    newHandler = (UpdateOfflineInfoEventHandler)Delegate.Combine(handler, value);

                    var result = Interlocked.CompareExchange(ref UpdateOfflineInfoEvent, newHandler, handler);
                    // The check is by reference: success means no other thread replaced the
                    // delegate between the read and the exchange.
                    if ((object)result == (object)handler)
                    {
                        break;
                    }
                    handler = result;
                } while (true);
            }
            remove
            {
                // Same retry loop as add, using Delegate.Remove; removing a handler that is not
                // subscribed leaves the list unchanged.
                UpdateOfflineInfoEventHandler handler = UpdateOfflineInfoEvent;
                UpdateOfflineInfoEventHandler newHandler;

                do
                {
                    newHandler = (UpdateOfflineInfoEventHandler)Delegate.Remove(handler, value);

                    var result = Interlocked.CompareExchange(ref UpdateOfflineInfoEvent, newHandler, handler);
                    if ((object)result == (object)handler)
                    {
                        break;
                    }
                    handler = result;
                } while (true);
            }
        }
        public static event ClearOfflineInfoEventHandler ClearOfflineInfo
        {
             add
            {
                // Same compare-and-swap subscription scheme as UpdateOfflineInfo.
                ClearOfflineInfoEventHandler handler = ClearOfflineInfoEvent;
                ClearOfflineInfoEventHandler newHandler;

                do
                {
                    newHandler = (ClearOfflineInfoEventHandler)Delegate.Combine(handler, value);

                    var result = Interlocked.CompareExchange(ref ClearOfflineInfoEvent, newHandler, handler);
                    if ((object)result == (object)handler)
                    {
                        break;
                    }
                    handler = result;
                } while (true);
            }
            remove
            {
                ClearOfflineInfoEventHandler handler = ClearOfflineInfoEvent;
                ClearOfflineInfoEventHandler newHandler;

                do
                {
                    newHandler = (ClearOfflineInfoEventHandler)Delegate.Remove(handler, value);

                    var result = Interlocked.CompareExchange(ref ClearOfflineInfoEvent, newHandler, handler);
                    if ((object)result == (object)handler)
                    {
                        break;
                    }
                    handler = result;
                } while (true);
            }
        }

        /// <summary>
        /// Raised by Sync when its pass finishes, whether it succeeded or not.
        /// </summary>
        public delegate void UpdatedEventHandler();

        private static UpdatedEventHandler UpdatedEvent;

        public static event UpdatedEventHandler Updated
        {
            add
            {
                // Same compare-and-swap subscription scheme as the other events.
                UpdatedEventHandler handler = UpdatedEvent;
                UpdatedEventHandler newHandler;

                do
                {
                    newHandler = (UpdatedEventHandler)Delegate.Combine(handler, value);

                    var result = Interlocked.CompareExchange(ref UpdatedEvent, newHandler, handler);
                    if ((object)result == (object)handler)
                    {
                        break;
                    }
                    handler = result;
                } while (true);
            }
            remove
            {
                UpdatedEventHandler handler = UpdatedEvent;
                UpdatedEventHandler newHandler;

                do
                {
                    newHandler = (UpdatedEventHandler)Delegate.Remove(handler, value);

                    var result = Interlocked.CompareExchange(ref UpdatedEvent, newHandler, handler);
                    if ((object)result == (object)handler)
                    {
                        break;
                    }
                    handler = result;
                } while (true);
            }
        }
        #endregion

        /// <summary>
        /// Compares a grouped listing with stored offline records and acts on each difference. With
        /// a folder, it serves that folder's view; with null, it serves the full sync pass. It
        /// returns the continuation task, so awaiting it also waits for the cancellation source to
        /// be unregistered. All exceptions, including cancellation, are swallowed inside.
        /// </summary>
        public static Task Update(ObservableCollection<GroupedOC> list, NetFile folder)
        {
            // A non-null folder selects the folder-view behaviour throughout: per-path locking,
            // download reattachment, access-info updates and queueing of new items.
            bool byPath = folder != null;
            // Set once this run holds the folder's path, which only the holder releases.
            bool holdsPath = false;

            var _cts = new CancellationTokenSource();

            // The source is registered before the task starts, so Flush can cancel the run even
            // while it is still queued.
            if (byPath)
            {
                _updatingListOperartions.Add(_cts);
            }
            else
            {
                _updatingOperartions.Add(_cts);
            }

            // When the token is already cancelled before the body starts, the body never runs; the
            // continuation below still runs and unregisters the source.
            return Task.Run(async () =>
            {
                try
                {
                    if (list != null && list.Count > 0)
                    {
                        IList<NetFile> itemsForUpdate = null;
                        IReadOnlyList<DownloadOperation> dowloads = null;
                        if (byPath)
                        {
                            // Only one folder-view update runs per path. A second call for the
                            // same path returns at once, and the run holding the path takes it off
                            // the list in finally.
                            if (Updating.Contains(folder.FullPath))
                            {
                                return;
                            }

                            Updating.Add(folder.FullPath);
                            holdsPath = true;
                            // When the folder is being removed from offline storage, its status is
                            // reset and it gets an empty record list, so no item in it matches a
                            // record.
                            bool isDeleting = await OfflineDB.IsDeleting(folder.FullPath);
                            if (isDeleting)
                            {
                                folder.Status = OfflineStatus.None;
                            }
                            // While offline storage is being cleaned, the list is also empty.
                            // Items then fall through to the no-record branches.
                            itemsForUpdate = !isDeleting && !OfflineStorage.IsCleaning ? await OfflineDB.GetItems(folder.FullPath) : new ObservableCollection<NetFile>();
                            if (itemsForUpdate != null && itemsForUpdate.Any())
                            {
                                // Running background downloads in the "offline" group are fetched
                                // only when there are records that could match them.
                                dowloads = await BackgroundDownloader.GetCurrentDownloadsAsync("offline");
                            }
                            else
                            {
                                dowloads = Enumerable.Empty<DownloadOperation>().ToList();
                            }
                        }
                        else
                        {
                            // The full pass reads every record due for update. It has no download
                            // list, because reattachment happens only in folder view.
                            itemsForUpdate = await OfflineDB.GetItemsForUpdate();
                        }

                        // Null means the records could not be read, so nothing is compared or
                        // deleted.
                        if (itemsForUpdate == null)
                        {
                            if (byPath)
                            {
                                Updating.Remove(folder.FullPath);
                            }
                            return;
                        }

                        int cnt = 0;
                        foreach (GroupedOC group in list)
                        {

                            foreach (NetFile item in group)
                            {
                                Func<NetFile, bool> selector = null;
                                Func<DownloadOperation, bool> byDownloadGuid = null;
                                Func<NetFile, bool> byFullPath = null;
                                // Checked once per item, so Flush or StopListUpdatings stops the
                                // walk between items; the exception lands in the empty catch.
                                _cts.Token.ThrowIfCancellationRequested();
                                if (item.IsExistsOnline)
                                {
                                    if (selector == null)
                                    {
                                        selector = e => e.FullPath.Equals(item.FullPath);
                                    }
                                    // Records are matched by exact FullPath.
                                    NetFile offitem = itemsForUpdate.FirstOrDefault(selector);
                                    if (offitem != null)
                                    {
                                        // The matched record is taken out of the working list, so
                                        // each record serves at most one listed item. A later
                                        // lookup for the same path, including the delete lookup
                                        // below, no longer finds it.
                                        itemsForUpdate.Remove(offitem);
                                        if (byPath)
                                        {
                                            if (item.IsFile)
                                            {
                                                // A changed Etag means the server copy changed.
                                                // Example: record Etag "a", listed Etag "b", status
                                                // not Waiting, so the file is queued again. A record
                                                // already Waiting is left alone to avoid queueing it
                                                // twice.
                                                if (!item.Etag.Equals(offitem.Etag) && offitem.Status != OfflineStatus.Waiting)
                                                {
                                                    cnt++;
                                                    // Inside a folder saved as a whole, the file is also
                                                    // tied to that folder's queue before its download is
                                                    // started.
                                                    if (folder.IsOffline)
                                                    {
                                                        await OfflineDownloader.AddItemToFoldeQueue(item, folder);
                                                    }
                                                    item.Status = OfflineStatus.Waiting;
                                                    await OfflineDownloader.StartAddItem(item, true);
                                                }
                                                else
                                                {
                                                    // The file is unchanged, so the item takes the
                                                    // stored state, and any running download whose Guid
                                                    // string equals the record's DownloadGuid is
                                                    // reattached to report progress to this item.
                                                    if (byDownloadGuid == null)
                                                    {
                                                        byDownloadGuid = e => e.Guid.ToString().Equals(offitem.DownloadGuid);
                                                    }
                                                    DownloadOperation download = dowloads.FirstOrDefault(byDownloadGuid);
                                                    item.SetOfflineInfo(offitem);
                                                    if (download != null)
                                                    {
                                                        item.Progress = new Progress<DownloadOperation>();
                                                        download.AttachAsync().AsTask(item.Progress);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                item.SetOfflineInfo(offitem);
                                            }
                                            // Sharing, public link or read-only flags that differ
                                            // from the record are written back, whatever branch
                                            // ran above.
                                            if (((item.Shared != offitem.Shared) || (item.PublicUrl != offitem.PublicUrl)) || (item.IsReadOnly != offitem.IsReadOnly))
                                            {
                                                await OfflineDB.UpdateAccessInfo(item);
                                                cnt++;
                                            }
                                        }
                                        else
                                        {
                                            if (item.IsFile)
                                            {
                                                // Full pass rule: skip only when the file is
                                                // unchanged or already Waiting, and the record has
                                                // no status. Example: same Etag, HasStatus false
                                                // gives a skip; same Etag, HasStatus true, or a new
                                                // Etag while not Waiting, gives a re-download.
                                                if (!((item.Etag.Equals(offitem.Etag) || offitem.Status == OfflineStatus.Waiting) && !offitem.HasStatus))
                                                {
                                                    cnt++;
                                                    item.Status = OfflineStatus.Waiting;
                                                    await OfflineDownloader.StartAddItem(item, true);
                                                }
                                            }
                                            else
                                            {
                                                // A saved folder is indexed again, so its contents
                                                // are compared as well.
                                                await OfflineDownloader.AddAllFilesInFolder(offitem, true);
                                            }
                                            // Every matched record gets a fresh check time and the
                                            // listed public link, which are persisted together.
                                            offitem.LastCheckTime = DateTime.Now;
                                            offitem.PublicUrl = item.PublicUrl;
                                            await OfflineDB.UpdatePublicUrl(offitem);
                                        }
                                        continue;
                                    }
                                    // The item shows offline state but has no record, so listeners
                                    // are told to clear it.
                                    if (item.IsOffline)
                                    {
                                        if (ClearOfflineInfoEvent != null)
                                        {
                                            ClearOfflineInfoEvent(item);
                                        }
                                        continue;
                                    }
                                    // New items in a folder saved as a whole are added to it.
                                    // Subfolders are first written to the database, then started
                                    // as folders; files are started directly.
                                    if (byPath && folder.IsOffline)
                                    {
                                        await OfflineDownloader.AddItemToFoldeQueue(item, folder);
                                        if (item.IsDirectory)
                                        {
                                            await OfflineDownloader.UpdateInDbForDownload(item, false);
                                            await OfflineDownloader.StartAddFolder(item, false);
                                        }
                                        else
                                        {
                                            await OfflineDownloader.StartAddItem(item, true);
                                        }
                                        cnt++;
                                    }
                                    continue;
                                }  // if not exists online
                                // The item no longer exists online, so its stored record, if any
                                // is left in the working list, is deleted from offline storage.
                                cnt++;
                                if (byFullPath == null)
                                {
                                    byFullPath = e => e.FullPath.Equals(item.FullPath);
                                }
                                NetFile itemForDelete = itemsForUpdate.FirstOrDefault(byFullPath);
                                if (itemForDelete != null)
                                {
                                    await OfflineStorage.Delete(itemForDelete);
                                }
                            } // foreach new items
                        }

                        if (byPath)
                        {
                            Updating.Remove(folder.FullPath);
                        }
                    }
                }
                catch (Exception)
                {                        
                }
                finally
                {
                    // Releases the per-path entry on every exit path, including cancellation and
                    // exceptions, but only for the run that added it.
                    if (holdsPath)
                    {
                        Updating.Remove(folder.FullPath);
                    }
                }
            }, _cts.Token).ContinueWith((o) =>
            {                
                // Runs after the body however it ended, and unregisters the source from the list
                // it was added to.
                if (byPath)
                {
                    _updatingListOperartions.Remove(_cts);
                }
                else
                {
                    _updatingOperartions.Remove(_cts);
                }
            });
        }

        /// <summary>
        /// Cancels everything that is running: the current Sync, then every full and folder-view
        /// Update.
        /// </summary>
        public static void Flush()
        {
            if (_curUpdateListToken != null && !_curUpdateListToken.IsCancellationRequested)
            {
                _curUpdateListToken.Cancel();
            }
            foreach (var _cts in _updatingOperartions)
            {
                if (!_cts.IsCancellationRequested)
                {
                    _cts.Cancel();
                }
            }

            foreach (var _cts in _updatingListOperartions)
            {
                if (!_cts.IsCancellationRequested)
                {
                    // Cancel(true) rethrows the first exception from a registered callback at
                    // once, instead of collecting them all.
                    _cts.Cancel(true);
                }
            }
        }

        /// <summary>
        /// Cancels only the folder-view Updates. Full passes and Sync keep running.
        /// </summary>
        public static void StopListUpdatings()
        {
            foreach (var _cts in _updatingListOperartions)
            {
                if (!_cts.IsCancellationRequested)
                {
                    _cts.Cancel();
                }
            }
        }

        /// <summary>
        /// Copies stored offline state and download progress onto a listing, without comparing
        /// Etags or starting, queueing or deleting anything. It takes no cancellation token.
        /// </summary>
        public static Task UpdateListInfo(ObservableCollection<GroupedOC> list, NetFile folder)
        {
            return Task.Run(async () =>
            {
                if (list != null && list.Count > 0 && list[0].Count > 0)
                {
                    // The records are read for the parent path of the first item, so every item in
                    // the listing is assumed to share that folder.
                    IList<NetFile> itemsForUpdate = await OfflineDB.GetItems(list[0][0].Path);
                    // As in Update, background downloads are queried only when at least one record
                    // exists.
                    IReadOnlyList<DownloadOperation> dowloads = itemsForUpdate.Any() ? await BackgroundDownloader.GetCurrentDownloadsAsync("offline") : Enumerable.Empty<DownloadOperation>().ToList();

                    foreach (GroupedOC group in list)
                    {
                        foreach (NetFile item in group)
                        {
                            Func<NetFile, bool> selector = null;
                            Func<DownloadOperation, bool> byDownloadGuid = null;
                            if (selector == null)
                            {
                                selector = e => e.FullPath.Equals(item.FullPath);
                            }
                            NetFile offitem = itemsForUpdate.FirstOrDefault(selector);
                            if (offitem != null)
                            {
                                // Stored state is applied to folders too, but only files can have
                                // a download to reattach.
                                item.SetOfflineInfo(offitem);
                                if (item.IsFile)
                                {
                                    if (byDownloadGuid == null)
                                    {
                                        byDownloadGuid = e => e.Guid.ToString().Equals(offitem.DownloadGuid);
                                    }
                                    DownloadOperation download = dowloads.FirstOrDefault(byDownloadGuid);
                                    if (download != null)
                                    {
                                        item.Progress = new Progress<DownloadOperation>();
                                        download.AttachAsync().AsTask(item.Progress);
                                    }
                                }
                            }
                            else if ((item.IsOffline && (ClearOfflineInfoEvent != null)))
                            {
                                // The item shows offline state with no stored record, so listeners
                                // clear it.
                                ClearOfflineInfoEvent(item);
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Non-null and not cancelled while a Sync is running. Sync sets it to null in its finally,
        /// and Flush cancels it.
        /// </summary>
        private static CancellationTokenSource _curUpdateListToken;

        /// <summary>
        /// Reports whether the root index ETag changed since the last call, and stores the new
        /// value each time it gets one.
        /// </summary>
        public static async Task<bool> NeedUpdate()
        {
            string ind;
            var parser = new IndexParser();
            var index = await parser.GetIndexETag("");
            if (!string.IsNullOrEmpty(index))
            {
                if (ApplicationData.Current.LocalSettings.Values.ContainsKey("RootIndex"))
                {
                    ind = (string)ApplicationData.Current.LocalSettings.Values["RootIndex"];
                    ApplicationData.Current.LocalSettings.Values["RootIndex"] = index;
                    // Example: stored "a", fetched "a" gives false; fetched "b" stores "b" and
                    // gives true.
                    return !ind.Equals(index);
                }
                ApplicationData.Current.LocalSettings.Values["RootIndex"] = index;
            }
            // True also when no ETag could be read or on the first call with no stored value, so
            // callers sync whenever they cannot tell.
            return true;

        }

        /// <summary>
        /// Full offline refresh. It runs Update over every record due for update and raises
        /// Updated. Errors and cancellation are swallowed, and both guards are cleared at the end.
        /// </summary>
        public static async Task Sync()
        {            
            // A second call while one is active returns at once, without waiting for the first to
            // finish.
            if (_curUpdateListToken != null && !_curUpdateListToken.IsCancellationRequested)
            {
                return;
            }
            _curUpdateListToken = new CancellationTokenSource();
            try
            {
                var result = await Task.Run(async () =>
                {
                    try
                    {
                        // The persisted flag also stops a pass when another run set it within the
                        // last 60 seconds.
                        if (IsUpdating)
                        {
                            return;
                        }
                        IsUpdating = true;
                        var itemsForUpd = await OfflineDB.GetItemsForUpdate();
                        if ((itemsForUpd != null) && (itemsForUpd.Count > 0))
                        {
                            // Records are turned into a grouped online listing, and the Sync token
                            // lets Flush cancel this step.
                            var groups = await WebDavUtils.GetGroupListOfItems(itemsForUpd, _curUpdateListToken);

                            // Awaited, so Updated below fires only after the whole pass and its
                            // unregistering continuation have finished.
                            await OfflineUpdater.Update(groups, null);
                        }
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        // Because it sits in finally, Updated is raised even when the body
                        // returned early or failed.
                        if (UpdatedEvent != null)
                        {
                            UpdatedEvent();
                        }
                    }
                }, _curUpdateListToken.Token).ContinueWith((o) =>
                {
                    // Clears the flag as soon as the body ends, whatever the outcome; the false
                    // result is not used.
                    IsUpdating = false;
                    return false;
                });
            }
            catch
            {
            }
            finally
            {
                // Clears both guards even when the task was cancelled before it started, so the
                // next Sync can start.
                IsUpdating = false;
                _curUpdateListToken = null;
            }
        }
    }
}
