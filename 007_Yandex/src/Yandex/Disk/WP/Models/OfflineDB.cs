using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Yandex.Disk.Client;
using Yandex.Disk.WP.Models.Files;
using System.IO;

namespace Yandex.Disk.WP.Models
{
    public static class OfflineDB
    {
        private static SQLite.SQLiteAsyncConnection _dbAsync;
        private static SQLite.SQLiteConnection _db;
        private static int _count = 0;

        public static int Count
        {
            get
            {
                try
                {
                    if (_dbAsync != null)
                    {
                        // Wait blocks the calling thread until SQLite answers; calling this from a
                        // thread the async connection needs can deadlock.
                        var countOperation = _dbAsync.Table<NetFile>().CountAsync();
                        countOperation.Wait();
                        _count = countOperation.Result;
                    }
                }
                catch
                {
                    return _count;
                }

                return _count;
            }

        }

        public static bool IsEmpty
        {
            get { return Count == 0; }
        }

        public static async Task<ObservableCollection<NetFile>> GetItems()
        {
            var items = await _dbAsync.Table<NetFile>().Where(x => x.IsOffline == true).ToArrayAsync();
            return new ObservableCollection<NetFile>(items);
        }

        public static async Task<ObservableCollection<NetFile>> GetPendingItems()
        {
            // Offline items sort ahead of others.
            var items = await _dbAsync.Table<NetFile>().Where(x => x.IsPending == true).OrderByDescending(e => e.IsOffline).ToArrayAsync();
            return new ObservableCollection<NetFile>(items);
        }

        public static async Task<ObservableCollection<NetFile>> GetPendingFiles(int count)
        {
            var items = await _dbAsync.Table<NetFile>().Where(x => x.IsPending == true && x.IsDir == false)
                                      .OrderByDescending(e => e.IsOffline).ToArrayAsync();

            // All pending files are loaded and ordered before Take, so a count of 0 yields an
            // empty collection and a large count returns everything.
            return new ObservableCollection<NetFile>(items.Take(count));
        }


        public static async Task<IEnumerable<NetFile>> GetFailBySizeFolders()
        {
            var failedFiles = await _dbAsync.Table<NetFile>()
                                            .Where(x => x.IsDir == false &&
                                                (x.DownloadStatus == (int)DownloadError.OutOfDriveSpace ||
                                                 x.DownloadStatus == (int)DownloadError.StorageFileSizeIsNotEnough ||
                                                 x.DownloadStatus == (int)DownloadError.StorageFileIsNotCreated))
                                            .ToListAsync();

            // Each distinct parent folder of a failed file becomes one entry; Result blocks until
            // that folder's query finishes, one folder at a time.
            var failedFolders = failedFiles.Select(netFile => netFile.Parent)
                                           .Distinct()
                                           .Select(x => OfflineDB.GetSyncFolders(x))
                                           .Select(x => x.Result.Pick(r => !r.IsRoot))
                                           .ToArray();
            return failedFolders;
        }

        public static async Task<bool> HasViewPendingItems()
        {
            var items = await _dbAsync
                                .Table<NetFile>()
                                .Where(x => (x.IsPending == true && x.IsDir == false)
                                         || (x.IsPending == true && x.IsDir == true &&
                                            (x.SyncStatus == (int)SyncStatus.Syncing ||
                                             x.SyncStatus == (int)SyncStatus.SynchronizedFotSome ||
                                             x.SyncStatus == (int)SyncStatus.SynchronizedForSomeWithErrors
                                            )))
                                .ToArrayAsync();

            return items.Any();
        }


        public static async Task<ObservableCollection<NetFile>> GetViewItems()
        {
            var pendingItems = await _dbAsync
                                .Table<NetFile>()
                                .Where(x => (x.IsPending == true && x.IsDir == false)
                                         || (x.IsPending == true && x.IsDir == true &&
                                            (x.SyncStatus == (int)SyncStatus.Syncing ||
                                             x.SyncStatus == (int)SyncStatus.SynchronizedFotSome || 
                                             x.SyncStatus == (int)SyncStatus.SynchronizedForSomeWithErrors
                                            )))
                                .ToArrayAsync();

            var problemItems = await _dbAsync.Table<NetFile>()
                                .Where(x => x.IsDir == false &&
                                                 (x.DownloadStatus == (int) DownloadError.FileDownloadIsNotStarted ||
                                                  x.DownloadStatus == (int)DownloadError.FileUpdateIsNotStarted ||
                                                  x.DownloadStatus == (int)DownloadError.StorageFileIsNotCreated ||
                                                  x.DownloadStatus == (int)DownloadError.StorageFileSizeIsNotEnough ||
                                                  x.DownloadStatus == (int)DownloadError.RevisionMismatch))
                                .ToListAsync();

            var unknownFolders = await GetUnknownFolders();

            return new ObservableCollection<NetFile>(pendingItems
                                     .Concat(problemItems)
                                     .Concat(unknownFolders));
        }

        public static Task<List<NetFile>> GetUnknownFolders()
        {
            return _dbAsync.Table<NetFile>()
                           .Where(e => e.IsDirectory && e.Status == 5)
                           .ToListAsync();
        }

        public static async Task<ObservableCollection<GroupedOC>> GetViewItems(NetFile folder)
        {
            // The operator precedence here differs from the parameterless overload: the SyncStatus
            // check binds only to the folder branch, so pending files in the folder are always
            // included.
            var pendingItems = await _dbAsync
                                .Table<NetFile>()
                                .Where(x => (x.IsPending == true && x.IsDir == false && x.Parent == folder.Path)
                                         || (x.IsPending == true && x.IsDir == true && x.Parent == folder.Path) &&
                                            (x.SyncStatus == (int)SyncStatus.Syncing ||
                                             x.SyncStatus == (int)SyncStatus.SynchronizedFotSome ||
                                             x.SyncStatus == (int)SyncStatus.SynchronizedForSomeWithErrors
                                            ))
                                .ToArrayAsync();

            // Any nonzero download status counts as a problem here, wider than the fixed list used
            // by the parameterless overload.
            var problemItems = await _dbAsync.Table<NetFile>()
                                .Where(x => x.IsDir == false && x.DownloadStatus != null && x.DownloadStatus != 0 && x.Parent == folder.Path)
                                .ToListAsync();

            var unknownFolders = (await GetUnknownFolders()).Pick(e => Equals(e.Parent, folder.Path));

            var viewItems = new ObservableCollection<NetFile>(pendingItems
                                     .Concat(problemItems)
                                     .Concat(unknownFolders));

            return GroupedOC.Create(viewItems);
        }

        public static async Task<ObservableCollection<NetFile>> GetRootSyncFolders()
        {
            var folders =
                await
                    _dbAsync.Table<NetFile>().Where(x => x.IsRoot == true).Where(x => x.IsDir == true).OrderBy(x => x.Name).ToListAsync();
            return new ObservableCollection<NetFile>(folders);
        }

        public static async Task<ObservableCollection<NetFile>> GetSyncFolders()
        {
            var items = await _dbAsync.Table<NetFile>()
                .Where(x => x.SyncStatus == 1)
                .OrderBy(x => x.IsDir == false)
                .ThenBy(x => x.Name).ToArrayAsync();
            // FullPath must be non-null for every synced row, or LastIndexOf throws; only items
            // whose last slash lies past index 7 are kept, which drops entries sitting directly
            // under a short root prefix.
            return new ObservableCollection<NetFile>(from item in items let lastSlash = item.FullPath.LastIndexOf('/') where item == null || lastSlash > 7 select item);
        }

        public static async Task<ObservableCollection<NetFile>> GetSyncFolders(string folderPath)
        {
            var items = await _dbAsync.Table<NetFile>()
                                      .Where(x => x.SyncStatus == (int)SyncStatus.Synced)
                                      .Where(x => x.Parent.Equals(folderPath) || x.IsRoot == true).ToArrayAsync();
            return new ObservableCollection<NetFile>(items.Where(e => Equals(e.Parent, folderPath) || e.IsRoot));
        }

        public static async Task<string> GetItemsMpfsIds()
        {
            var items =
                await
                    _dbAsync.Table<NetFile>()
                        .Where(x => x.IsOffline == true || x.IsRoot == true && x.SyncStatus == (int)SyncStatus.Synced)
                        .ToListAsync();
            // Only the first matching row's id is returned, so with several offline items the
            // result depends on table order.
            var first = items.FirstOrDefault();
            if (first == null)
                return string.Empty;
            return first.MpfsId;
        }

        public static Task<int> CountOfItemsInFolder(string folderPath)
        {
            // StartsWith is a plain prefix test, so "/a/b" also counts "/a/bc" and includes the
            // folder row itself.
            return _dbAsync.Table<NetFile>().Where(e => e.FullPath.StartsWith(folderPath)).CountAsync();
        }

        public static async Task<ObservableCollection<NetFile>> GetItems(string folderPath)
        {
            var items = await _dbAsync.Table<NetFile>().Where(x => x.SyncStatus == (int)SyncStatus.Synced).ToArrayAsync();

            // Paths are compared case-insensitively; a row is kept if it equals the folder or
            // continues it with "/", so "/a/b" keeps "/a/b/c" but not "/a/bc".
            var items2 = items.Where(e => e.FullPath.ToLower().StartsWith(folderPath.ToLower()))
                              .Where(e => e.FullPath.ToLower() == folderPath.ToLower() || e.FullPath.ToLower().Remove(0, folderPath.Length).StartsWith("/"))
                .OrderByDescending(e => Equals(e.Name, e.ContentType));

            return new ObservableCollection<NetFile>(items2);
        }

        public static async Task<ObservableCollection<NetFile>> GetSyncFiles(string folderPath)
        {
            var items = await _dbAsync.Table<NetFile>().Where(x => x.SyncStatus == (int)SyncStatus.Synced).ToArrayAsync();
            return new ObservableCollection<NetFile>(items.Where(e => Equals(e.ContentType, ApiMediaType.File.ToString())).Where(e => e.Parent.Equals(folderPath)));
        }

        public async static Task<IList<NetFile>> GetSyncedFiles()
        {
            var items = await _dbAsync.Table<NetFile>().Where(x => x.SyncStatus == (int)SyncStatus.Synced).ToArrayAsync();
            // Only files whose downloaded size has reached the full size count as synced.
            return items.Where(e => Equals(e.Size, e.AvailableOffline)).ToArray();
        }

        public static async Task<List<string>> GetSyncItemsPathList(string folderPath)
        {
            var itemsPath = await _dbAsync.Table<NetFile>()
                                      .Where(x => x.SyncStatus == (int)SyncStatus.Synced || x.FullPath.Contains("Android/data/com.rovernet")).ToListAsync();
            // Rows matching the excluded Android path are fetched by the query and then removed
            // again here, along with roots and direct children of folderPath.
            var nextItemsPath = itemsPath.Pick(e => !Equals(e.Parent, folderPath) && !e.IsRoot && !e.FullPath.Contains("Android/data/com.rovernet"));
            return nextItemsPath
                    .OrderByDescending(e => Equals(e.Name, e.ContentType))
                    .ThenByDescending(e => e.IsDir == false)
                    .ThenBy(e => e.Name)
                    .Select(e => e.FullPath)
                .ToList();
        }

        public static async Task<List<string>> GetSyncFoldersPathList(string folderPath)
        {
            var itemsPath = await _dbAsync.Table<NetFile>()
                                      .Where(x => x.SyncStatus == 1 && x.IsDir == true || x.FullPath.Contains("Android/data/com.rovernet")).ToListAsync();
            var nextitemsPath = itemsPath.Pick(e => !Equals(e.Parent, folderPath) && !e.IsRoot && !e.FullPath.Contains("Android/data/com.rovernet"));

            return nextitemsPath
                    .OrderByDescending(e => Equals(e.Name, e.ContentType))
                    .ThenByDescending(e => e.IsDir == false)
                    .ThenBy(e => e.Name)
                    .Select(e => e.FullPath)
                .ToList();
        }

        public static async Task<bool> IsHasSyncItems(string folderPath)
        {
            return await _dbAsync.Table<NetFile>().Where(x => x.SyncStatus == (int)SyncStatus.Synced).AnyAsync(e => e.Parent.Equals(folderPath));
        }


        public static async Task<bool> IsHasSyncOrPendingFiles(string folderPath)
        {
            // IsPending with DownloadStatus null means a pending file that has not yet hit any
            // download error.
            var items = await _dbAsync.Table<NetFile>().Where(x => x.SyncStatus == (int)SyncStatus.Synced || x.IsPending == true && x.DownloadStatus == null).ToArrayAsync();

            return (from item in items
                    where Equals(item.Parent, folderPath)
                    where Equals(item.ContentType, ApiMediaType.File.ToString())
                    select item).Any();
        }

        public static async Task<bool> IsHasItemsInFolder(string folderPath)
        {
            return await _dbAsync.Table<NetFile>().Where(x => x.SyncStatus == (int)SyncStatus.Synced).AnyAsync(e => e.Parent.Equals(folderPath));
        }

        public static async Task<bool> IsHasViewFiles()
        {
            var items = await _dbAsync.Table<NetFile>().Where(x => x.SyncStatus == (int)SyncStatus.Synced || x.IsPending == true && x.DownloadStatus == null).ToArrayAsync();
            return (from item in items
                    where Equals(item.ContentType, ApiMediaType.File.ToString())
                    select item).Any();
        }

        public static async Task<ObservableCollection<NetFile>> GetAllItems(string folderPath)
        {
            var items = await _dbAsync.Table<NetFile>().Where(x => x.SyncStatus == (int)SyncStatus.Synced).ToArrayAsync();
            var items2 = items;
            return new ObservableCollection<NetFile>(items2.Where(e => e.FullPath.StartsWith(folderPath)));
        }

        public static async Task<List<NetFile>> GetAllNotUnknownItems(string folderPath)
        {
            var items =
                await
                    _dbAsync.Table<NetFile>().Where(x => x.SyncStatus == (int)SyncStatus.Synced).Where(x => x.IsRoot == false).ToArrayAsync();
            return items.Where(e => e.FullPath.StartsWith(folderPath)).ToList();
        }

        public static async Task<ObservableCollection<NetFile>> GetAllItems()
        {
            var items = await _dbAsync.Table<NetFile>().Where(x => x.SyncStatus == (int)SyncStatus.Synced).OrderBy(x => x.IsDir == false).ThenBy(x => x.Name).ToArrayAsync();
            return new ObservableCollection<NetFile>(items);
        }

        public static async Task<long> GetOfflineItemsSize()
        {
            var items = await _dbAsync.Table<NetFile>().Where(x => x.IsOffline == true && x.IsPending == false).ToArrayAsync();
            // Sizes add up in a long, so the total does not overflow at 2 GB; pending items are
            // excluded so only completed offline content is counted.
            return items.Aggregate<NetFile, long>(0, (current, item) => current + item.Size);
        }

        public static async Task<ObservableCollection<NetFile>> GetItemsForUpdate()
        {
            // With no offline folders there can be nothing to update, so the file query is skipped
            // and an empty set returned.
            var itemsToFolders = await _dbAsync.Table<NetFile>().Where(x => x.IsOffline == true && x.IsDir == true).OrderBy(e => e.Path).ToArrayAsync();
            if (itemsToFolders.Any())
            {
                var items = await _dbAsync.Table<NetFile>().Where(x => x.IsOffline == true && x.IsDir == false).ToArrayAsync();
                var offlineFolderPath = ApiSettings.OfflineFilesPath;
                var result = items
                    .Where(item => item.IsForUpdate)
                    .Where(item => !item.Path.StartsWith(offlineFolderPath))
                    .Where(item => !itemsToFolders.Any(itemFolder => item.Path.StartsWith(itemFolder.Path + "/")))
                    .ToArray();
                return new ObservableCollection<NetFile>(result);

            }
            return new ObservableCollection<NetFile>();
        }

        public static async Task<IEnumerable<NetFile>> GetItemsForDownload()
        {
            var itemsToFolders = await _dbAsync.Table<NetFile>().Where(x => x.IsOffline == true && x.IsDir == true).OrderBy(e => e.Path).ToArrayAsync();
            if (itemsToFolders.Any())
            {
                var items = await _dbAsync.Table<NetFile>().Where(x => x.IsOffline == true && x.IsDir == false).ToArrayAsync();
                var offlineFolderPath = ApiSettings.OfflineFilesPath;
                // Same filtering as GetItemsForUpdate, selecting by IsForDownload instead of
                // IsForUpdate.
                var result = items
                    .Where(item => item.IsForDownload)
                    .Where(item => !item.Path.StartsWith(offlineFolderPath))
                    .Where(item => !itemsToFolders.Any(itemFolder => item.Path.StartsWith(itemFolder.Path + "/")))
                    .ToArray();

                return result;
            }
            return Enumerable.Empty<NetFile>();
        }

        public static Task<NetFile> GetItem(Guid guid)
        {
            return
                _dbAsync.Table<NetFile>().Where(e =>
                    e.DownloadGuid != null &&
                    e.DownloadGuid.Equals(guid.ToString()))
                    .FirstOrDefaultAsync();
        }

        public static Task<NetFile> GetItem(string fullPath)
        {
            return
                _dbAsync.Table<NetFile>().Where(e => e.FullPath.Equals(fullPath)).FirstOrDefaultAsync();
        }

        public static Task<bool> Exists(NetFile item)
        {
            return Exists(item.FullPath);
        }

        public static async Task<bool> Exists(string fullPath)
        {
            var items = await _dbAsync.Table<NetFile>().Where(x => x.FullPath.Equals(fullPath)).ToArrayAsync();
            return items.Any();
        }

        public static Task<bool> IsInFolder(NetFile item)
        {
            // Checks whether the item's parent path has its own row.
            return Exists(item.Path);
        }

        public static async Task InitOrCreate()
        {
            // The connection opens this full path, while the existence probe below builds the same
            // location by string concatenation; both must keep naming the same file.
            string path = Path.Combine(Windows.Storage.ApplicationData.Current.LocalFolder.Path, "offline.db");

            bool fileExists;
            // Any failure to resolve the file, not only its absence, is treated as a first run, so
            // the root folder is inserted again into an existing database in that case.
            try
            {
                await
                    Windows.Storage.StorageFile.GetFileFromPathAsync(
                        Windows.Storage.ApplicationData.Current.LocalFolder.Path + "\\offline.db").AsTask().ConfigureAwait(false);
                fileExists = true;
            }
            catch (Exception)
            {
                fileExists = false;
            }
            // CreateTable is called on both branches so a database file from an older schema gains
            // any new NetFile columns before use.
            if (fileExists)
            {
                _db = new SQLite.SQLiteConnection(path);
                _db.CreateTable<NetFile>();
            }
            else
            {
                _db = new SQLite.SQLiteConnection(path);
                _db.CreateTable<NetFile>();

                // Only a freshly created database receives the root folder, so the root row is
                // inserted exactly once per database file.
                NetFile rootNetFolder = NetFile.CreateRootNetFolder();

                _db.Insert(rootNetFolder);
                _db.Commit();
            }

        }


    }
}
