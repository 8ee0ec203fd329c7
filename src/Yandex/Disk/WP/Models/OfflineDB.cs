/*
 * Answers questions about offline storage from a SQLite table of NetFile rows. Each query filters
 * by Status, IsDirectory, Path, FullPath or FolderIndex, sometimes narrows further in memory, and
 * returns collections, lists, counts or booleans. All reads go through the shared async
 * connection; here the synchronous connection only inserts the root folder row when the database
 * file is new. InitOrCreate has to run before any query, because the query methods use _dbAsync
 * with no null check; only Count handles a missing connection, by returning its cached value. Rows
 * with a non-zero FolderIndex serve as offline root folders, and Path holds an item's parent while
 * FullPath holds its own location.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Yandex.Disk.WP.Models.Files;
using System.IO;
using Yandex.Disk.WP.Portable.Lang;
using Yandex.Disk.WP.Portable.Types;

namespace Yandex.Disk.WP.Models
{
    public static partial class OfflineDB
    {
        /// <summary>
        /// The async connection behind every query in this class; it is set during InitOrCreate.
        /// </summary>
        private static SQLite.SQLiteAsyncConnection _dbAsync;
        /// <summary>
        /// The synchronous connection; this class uses it only for the root folder insert in
        /// InitOrCreate.
        /// </summary>
        private static SQLite.SQLiteConnection _db;
        /// <summary>
        /// The last count that was read, returned again when the connection is null or the count
        /// query throws.
        /// </summary>
        private static int _count = 0;

        /// <summary>
        /// Counts every NetFile row, whatever its status, and blocks the caller until the count
        /// query finishes.
        /// </summary>
        public static int Count
        {
            get
            {
                try
                {
                    if (_dbAsync != null)
                    {
                        var countOperation = _dbAsync.Table<NetFile>().CountAsync();
                        // A synchronous getter cannot await, so it waits on the task; any
                        // exception, including one wrapped by Wait, goes to the catch and falls
                        // back to the cached count.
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

        /// <summary>
        /// Uses Count, so it also blocks, and it reports true before any count has been read (the
        /// cache starts at 0).
        /// </summary>
        public static bool IsEmpty
        {
            get { return Count == 0; }
        }

        public static async Task<ObservableCollection<NetFile>> GetItems()
        {
            // Every item marked for offline, both files and folders, in any state except None.
            var items = await _dbAsync.Table<NetFile>().Where(x => x.Status != OfflineStatus.None).ToArrayAsync();
            return new ObservableCollection<NetFile>(items);
        }

        /// <summary>
        /// Includes pending folders as well as pending files, unlike GetPendingFiles.
        /// </summary>
        public static async Task<ObservableCollection<NetFile>> GetPendingItems()
        {
            var items = await _dbAsync.Table<NetFile>().Where(x => x.Status == OfflineStatus.Pending).ToArrayAsync();
            return new ObservableCollection<NetFile>(items);
        }

        public static async Task<ObservableCollection<NetFile>> GetPendingFiles(int count)
        {
            var items = await _dbAsync.Table<NetFile>().Where(x => x.Status == OfflineStatus.Pending && x.IsDirectory == false)
                                      .ToArrayAsync();

            // All pending files are loaded before Take, in no set order, so a count of 0 yields an
            // empty collection and a large count returns everything.
            return new ObservableCollection<NetFile>(items.Take(count));
        }


        public static async Task<IEnumerable<NetFile>> GetFailBySizeFolders()
        {
            // A file that failed for lack of space carries the space error as its status message.
            var failedFiles = await _dbAsync.Table<NetFile>()
                                            .Where(x => x.IsDirectory == false && x.StatusMessage == Lang.ErrSpace)
                                            .ToListAsync();

            // Each distinct parent folder of a failed file becomes one entry, unless it is an
            // offline root; the folders' queries are awaited, never blocked on.
            var failedFolders = (await Task.WhenAll(failedFiles.Select(netFile => netFile.Path)
                                           .Distinct()
                                           .Select(x => OfflineDB.GetItem(x))))
                                           .Where(r => r != null && r.FolderIndex == 0)
                                           .ToArray();
            // A parent path with no row makes GetItem return null, and that entry is dropped, so
            // several files in one folder yield a single folder.
            return failedFolders;
        }

        /// <summary>
        /// True when a file is still pending or a folder is still syncing. For example, one Syncing
        /// folder and no pending files gives true. All matching rows are loaded just to test Any.
        /// </summary>
        public static async Task<bool> HasViewPendingItems()
        {
            var items = await _dbAsync
                                .Table<NetFile>()
                                .Where(x => (x.Status == OfflineStatus.Pending && x.IsDirectory == false)
                                         || (x.Status == OfflineStatus.Syncing && x.IsDirectory == true))
                                .ToArrayAsync();

            return items.Any();
        }


        /// <summary>
        /// The items made offline by the user: offline root folders, and offline files outside them.
        /// </summary>
        public static Task<ObservableCollection<NetFile>> GetViewItems()
        {
            return GetOfflineFolders();
        }

        /// <summary>
        /// Folders whose status is Cancel, from every location.
        /// </summary>
        public static Task<List<NetFile>> GetUnknownFolders()
        {
            return _dbAsync.Table<NetFile>()
                           .Where(e => e.IsDirectory && e.Status == OfflineStatus.Cancel)
                           .ToListAsync();
        }

        public static async Task<ObservableCollection<GroupedOC>> GetViewItems(NetFile folder)
        {
            // The same pending-file and syncing-folder test as HasViewPendingItems, limited to the
            // direct children of the given folder.
            var pendingItems = await _dbAsync
                                .Table<NetFile>()
                                .Where(x => (x.Status == OfflineStatus.Pending && x.IsDirectory == false && x.Path == folder.Path)
                                         || (x.Status == OfflineStatus.Syncing && x.IsDirectory == true && x.Path == folder.Path))
                                .ToArrayAsync();

            // A file with a status message had a problem.
            var problemItems = await _dbAsync.Table<NetFile>()
                                .Where(x => x.IsDirectory == false && x.StatusMessage != null && x.StatusMessage != "" && x.Path == folder.Path)
                                .ToListAsync();

            // All Cancel folders are loaded and then filtered in memory to those directly inside
            // the folder; static Equals also matches when both paths are null.
            var unknownFolders = (await GetUnknownFolders()).Where(e => Equals(e.Path, folder.Path));

            // The lists are joined in this order: pending items, problem items, then unknown
            // folders.
            var viewItems = new ObservableCollection<NetFile>(pendingItems
                                     .Concat(problemItems)
                                     .Concat(unknownFolders));

            return GroupedOC.Create(viewItems);
        }

        public static async Task<ObservableCollection<NetFile>> GetRootSyncFolders()
        {
            // Offline root folders sorted by name, in any status.
            var folders =
                await
                    _dbAsync.Table<NetFile>().Where(x => x.FolderIndex != 0).Where(x => x.IsDirectory == true).OrderBy(x => x.Name).ToListAsync();
            return new ObservableCollection<NetFile>(folders);
        }

        public static async Task<ObservableCollection<NetFile>> GetSyncFolders()
        {
            // The offline folders whose items are still being downloaded.
            var items = await _dbAsync.Table<NetFile>()
                .Where(x => x.IsDirectory && x.Status != OfflineStatus.None && x.Status != OfflineStatus.Synced)
                .OrderByDescending(x => x.IsDirectory)
                .ThenBy(x => x.Name).ToArrayAsync();
            // A FullPath whose last '/' is at index 7 or lower is dropped. For example,
            // "/abcdef/x" has its last slash at 7 and is dropped, while "/abcdefg/x" has it at 8
            // and is kept.
            return new ObservableCollection<NetFile>(from item in items let lastSlash = item.FullPath.LastIndexOf('/') where item == null || lastSlash > 7 select item);
        }

        /// <summary>
        /// Offline items directly inside folderPath, plus every offline root, in any non-None
        /// status.
        /// </summary>
        public static async Task<ObservableCollection<NetFile>> GetSyncFolders(string folderPath)
        {
            var items = await _dbAsync.Table<NetFile>()
                                      .Where(x => x.Status != OfflineStatus.None)
                                      .Where(x => x.Path.Equals(folderPath) || x.FolderIndex != 0).ToArrayAsync();
            // Repeats the query condition in memory with the static Equals, so a null Path
            // compares without throwing.
            return new ObservableCollection<NetFile>(items.Where(e => Equals(e.Path, folderPath) || e.FolderIndex != 0));
        }

        public static async Task<string> GetItemsMpfsIds()
        {
            var items =
                await
                    _dbAsync.Table<NetFile>()
                        .Where(x => x.Status != OfflineStatus.None)
                        .ToListAsync();
            // The ids of all offline items, comma separated; items without an id are left out.
            return string.Join(",", items.Where(e => !string.IsNullOrEmpty(e.MpfsId)).Select(e => e.MpfsId));
        }

        /// <summary>
        /// Counts rows of any status whose FullPath begins with folderPath, the folder's own row
        /// included.
        /// </summary>
        public static Task<int> CountOfItemsInFolder(string folderPath)
        {
            return _dbAsync.Table<NetFile>().Where(e => e.FullPath.StartsWith(folderPath)).CountAsync();
        }

        public static async Task<ObservableCollection<NetFile>> GetItems(string folderPath)
        {
            // The items directly in the folder.
            var items = await _dbAsync.Table<NetFile>().Where(x => x.Path == folderPath).ToArrayAsync();

            return new ObservableCollection<NetFile>(items);
        }

        /// <summary>
        /// Loads every synced row and keeps, in memory, the files directly inside folderPath.
        /// </summary>
        public static async Task<ObservableCollection<NetFile>> GetSyncFiles(string folderPath)
        {
            var items = await _dbAsync.Table<NetFile>().Where(x => x.Status == OfflineStatus.Synced).ToArrayAsync();
            return new ObservableCollection<NetFile>(items.Where(e => e.IsFile).Where(e => e.Path.Equals(folderPath)));
        }

        /// <summary>
        /// Every synced file anywhere; synced folders are filtered out after loading.
        /// </summary>
        public async static Task<IList<NetFile>> GetSyncedFiles()
        {
            var items = await _dbAsync.Table<NetFile>().Where(x => x.Status == OfflineStatus.Synced).ToArrayAsync();
            return items.Where(e => e.IsFile).ToArray();
        }

        public static async Task<List<string>> GetSyncItemsPathList(string folderPath)
        {
            var itemsPath = await _dbAsync.Table<NetFile>()
                                      .Where(x => x.Status == OfflineStatus.Synced).ToListAsync();
            // Roots and direct children of folderPath are left out.
            var nextItemsPath = itemsPath.Where(e => !Equals(e.Path, folderPath) && e.FolderIndex == 0);
            // OrderByDescending on a bool puts true first, so files come before folders, and each
            // group is sorted by name.
            return nextItemsPath
                    .OrderByDescending(e => e.IsDirectory == false)
                    .ThenBy(e => e.Name)
                    .Select(e => e.FullPath)
                .ToList();
        }

        public static async Task<List<string>> GetSyncFoldersPathList(string folderPath)
        {
            // The items directly in the folder that are still to be downloaded.
            var itemsPath = await _dbAsync.Table<NetFile>()
                                      .Where(x => x.Path == folderPath && x.Status != OfflineStatus.None && x.Status != OfflineStatus.Synced).ToListAsync();
            // The query result is used as it is, with no further filtering.
            var nextitemsPath = itemsPath;

            // As in GetSyncItemsPathList, files come first and then folders, each group sorted by
            // name.
            return nextitemsPath
                    .OrderByDescending(e => e.IsDirectory == false)
                    .ThenBy(e => e.Name)
                    .Select(e => e.FullPath)
                .ToList();
        }

        public static async Task<bool> IsHasSyncItems(string folderPath)
        {
            // True when at least one synced item sits directly inside folderPath.
            return await _dbAsync.Table<NetFile>().Where(x => x.Status == OfflineStatus.Synced).CountAsync(e => e.Path.Equals(folderPath)) > 0;
        }


        /// <summary>
        /// Waiting counts as unfinished here along with Syncing and Pending; the path and file
        /// filters run in memory.
        /// </summary>
        public static async Task<bool> IsHasSyncOrPendingFiles(string folderPath)
        {
            // Files still queued or downloading.
            var items = await _dbAsync.Table<NetFile>().Where(x => x.Status == OfflineStatus.Syncing || x.Status == OfflineStatus.Pending || x.Status == OfflineStatus.Waiting).ToArrayAsync();

            return (from item in items
                    where Equals(item.Path, folderPath)
                    where item.IsFile
                    select item).Any();
        }

        /// <summary>
        /// True when any offline item of any non-None status sits directly inside folderPath.
        /// </summary>
        public static async Task<bool> IsHasItemsInFolder(string folderPath)
        {
            return await _dbAsync.Table<NetFile>().Where(x => x.Status != OfflineStatus.None).CountAsync(e => e.Path.Equals(folderPath)) > 0;
        }

        /// <summary>
        /// True when any offline file exists anywhere. Every non-None row is loaded to test this.
        /// </summary>
        public static async Task<bool> IsHasViewFiles()
        {
            var items = await _dbAsync.Table<NetFile>().Where(x => x.Status != OfflineStatus.None).ToArrayAsync();
            return (from item in items
                    where item.IsFile
                    select item).Any();
        }

        public static async Task<ObservableCollection<NetFile>> GetAllItems(string folderPath)
        {
            // The folder and everything in it.
            var prefix = folderPath + "/";
            // The trailing slash keeps sibling names from matching. For "/a/b" the prefix is
            // "/a/b/", so "/a/b/c" and "/a/b" itself match but "/a/bc" does not.
            var items = await _dbAsync.Table<NetFile>().Where(x => x.FullPath == folderPath || x.FullPath.StartsWith(prefix)).ToArrayAsync();
            return new ObservableCollection<NetFile>(items);
        }

        /// <summary>
        /// Rows that are neither Cancel nor roots, whose FullPath begins with folderPath; that
        /// prefix test runs in memory without an added slash.
        /// </summary>
        public static async Task<List<NetFile>> GetAllNotUnknownItems(string folderPath)
        {
            var items =
                await
                    _dbAsync.Table<NetFile>().Where(x => x.Status != OfflineStatus.Cancel).Where(x => x.FolderIndex == 0).ToArrayAsync();
            return items.Where(e => e.FullPath.StartsWith(folderPath)).ToList();
        }

        /// <summary>
        /// Every synced item, folders first and then by name.
        /// </summary>
        public static async Task<ObservableCollection<NetFile>> GetAllItems()
        {
            var items = await _dbAsync.Table<NetFile>().Where(x => x.Status == OfflineStatus.Synced).OrderByDescending(x => x.IsDirectory).ThenBy(x => x.Name).ToArrayAsync();
            return new ObservableCollection<NetFile>(items);
        }

        /// <summary>
        /// Sums Size over synced rows, folders included, in a long. An empty table gives 0.
        /// </summary>
        public static async Task<long> GetOfflineItemsSize()
        {
            var items = await _dbAsync.Table<NetFile>().Where(x => x.Status == OfflineStatus.Synced).ToArrayAsync();
            return items.Aggregate<NetFile, long>(0, (current, item) => current + item.Size);
        }

        public static async Task<ObservableCollection<NetFile>> GetItemsForUpdate()
        {
            // The offline root folders, and the offline files outside them.
            var itemsToFolders = await _dbAsync.Table<NetFile>().Where(x => x.Status != OfflineStatus.None && x.Status != OfflineStatus.Cancel && x.IsDirectory == true && x.FolderIndex != 0).OrderBy(e => e.Path).ToArrayAsync();
            var items = await _dbAsync.Table<NetFile>().Where(x => x.Status != OfflineStatus.None && x.Status != OfflineStatus.Cancel && x.IsDirectory == false).ToArrayAsync();
            // A file is left out when it lies anywhere under a root. For root "/a", files with
            // Path "/a" or "/a/b" are dropped, but a file with Path "/ab" is kept.
            var result = items
                .Where(item => !itemsToFolders.Any(itemFolder => item.Path == itemFolder.FullPath || item.Path.StartsWith(itemFolder.FullPath + "/")))
                .ToArray();
            // Roots come first, ordered by Path, followed by the files outside them in query
            // order.
            return new ObservableCollection<NetFile>(itemsToFolders.Concat(result));
        }

        public static async Task<IEnumerable<NetFile>> GetItemsForDownload()
        {
            // Files queued, downloading or waiting for a download again.
            return await _dbAsync.Table<NetFile>().Where(x => x.IsDirectory == false && (x.Status == OfflineStatus.Pending || x.Status == OfflineStatus.Syncing || x.Status == OfflineStatus.Waiting || x.Status == OfflineStatus.ForceDownload)).ToArrayAsync();
        }

        public static Task<NetFile> GetItem(Guid guid)
        {
            // The query compares text, so the guid is turned into text before it.
            var id = guid.ToString();
            // Returns null when no row carries this download guid.
            return
                _dbAsync.Table<NetFile>().Where(e =>
                    e.DownloadGuid != null &&
                    e.DownloadGuid.Equals(id))
                    .FirstOrDefaultAsync();
        }

        /// <summary>
        /// Exact FullPath match; returns null when there is none.
        /// </summary>
        public static Task<NetFile> GetItem(string fullPath)
        {
            return
                _dbAsync.Table<NetFile>().Where(e => e.FullPath.Equals(fullPath)).FirstOrDefaultAsync();
        }

        public static Task<bool> Exists(NetFile item)
        {
            return Exists(item.FullPath);
        }

        /// <summary>
        /// Checks whether a row exists for the item's parent path, not for the item itself.
        /// </summary>
        public static Task<bool> IsInFolder(NetFile item)
        {
            return Exists(item.Path);
        }

        /// <summary>
        /// Both connections depend on this, and every query here needs it to have run first.
        /// </summary>
        public static async Task InitOrCreate()
        {
            bool fileExists;
            // Any failure to open the file, whatever its cause, counts as the file not existing.
            // ConfigureAwait(false) lets the rest of the method continue off the caller's context.
            try
            {
                await
                    Windows.Storage.StorageFile.GetFileFromPathAsync(DB_PATH).AsTask().ConfigureAwait(false);
                fileExists = true;
            }
            catch (Exception)
            {
                fileExists = false;
            }
            // CheckDB opens both connections and creates the table if needed, so a database file
            // from an older schema gains any new NetFile columns before use.
            await CheckDB();
            // Existence is checked before CheckDB runs, so this reflects the state before the
            // database was opened; the root folder row is added only when the file was new.
            if (!fileExists)
            {
                NetFile rootNetFolder = NetFile.CreateRootNetFolder();

                // Uses the synchronous connection and commits straight after the insert.
                _db.Insert(rootNetFolder);
                _db.Commit();
            }

        }


    }
}
