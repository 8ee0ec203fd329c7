/*
 * Keeps the local SQLite table of NetFile rows in step with the cloud listing. It opens the
 * connections, inserts or updates rows, rewrites paths on move and rename, and queries files whose
 * sync stalled. CheckDB must run first, because every other method works through _dbAsync. Save,
 * UpdateThumbnailPath, UpdatePublicUrl, MoveItem and RenameItem quietly do nothing when it is
 * null. Exists and GetSizeFailedFiles use it directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SQLite;
using Yandex.Disk.WP.Models.Files;
using Windows.Storage;
using System.IO;
using Yandex.Disk.WP.Storage;
using Yandex.Disk.WP.Portable.Types;

namespace Yandex.Disk.WP.Models
{
    public static partial class OfflineDB
    {
        /// <summary>
        /// Runs only while _dbAsync is null, so repeated calls are cheap. It opens both a
        /// synchronous connection and an asynchronous one on DB_PATH, then makes sure the NetFile
        /// table exists.
        /// </summary>
        public static async Task CheckDB()
        {
            if (_dbAsync == null)
            {
                // Dates are stored as text, as the statements here write them.
                _db = new SQLite.SQLiteConnection(DB_PATH, false);
                _dbAsync = new SQLite.SQLiteAsyncConnection(DB_PATH, false);
                await _dbAsync.CreateTableAsync<NetFile>();
            }
        }

        /// <summary>
        /// Looks for a row whose FullPath matches exactly, so paths that differ only in case or
        /// slashes count as different.
        /// </summary>
        public static async Task<bool> Exists(string fullPath)
        {
            var item = await _dbAsync.Table<NetFile>().Where(e => e.FullPath == fullPath).FirstOrDefaultAsync();
            return item != null;
        }

        public static async Task<bool> HasItem(string fullPath)
        {
            var item = await GetItem(fullPath);
            return item != null;
        }

        /// <summary>
        /// Returns the affected row count from whichever of update or insert runs.
        /// </summary>
        public static async Task<int> Add(NetFile item)
        {
            // быстрая проверка, что файл есть. т.к. сорка уже одна из первых запросов, то это приемлемо
            if (await Exists(item))
            {
                return await _dbAsync.UpdateAsync(item);
            }
            else
            {
                return await _dbAsync.InsertAsync(item);
            }
        }

        public static async Task<int> Save(NetFile item)
        {
            // Returns -1 when CheckDB has not yet opened the database, so -1 is a different result
            // from 0 rows updated.
            if (_dbAsync != null)
                return await _dbAsync.UpdateAsync(item);
            else return -1;
        }

        public static async Task UpdateThumbnailPath(string fullpath, string thumbpath)
        {
            // The arguments bind to the placeholders in the order they appear in the SQL, so
            // thumbpath must come before fullpath.
            if (_dbAsync != null)
                await _dbAsync.ExecuteAsync("UPDATE NetFile SET ThumbPath = @thbpath where FullPath = @fullpath", thumbpath, fullpath);
        }

        public static async Task UpdatePublicUrl(NetFile item)
        {
            // The check time is written as text, which matches the text date storage chosen in
            // CheckDB.
            if (_dbAsync != null)
                await _dbAsync.ExecuteAsync("UPDATE NetFile SET LastCheckTime = @checktime, PublicUrl = @url where FullPath = @fullpath", item.LastCheckTime.ToString("yyyy-MM-dd HH:mm:ss"), item.PublicUrl, item.FullPath);
        }

        public static async Task<string> MoveItem(NetFile item, string toFolderFullPath)
        {
            string newFullPath = NetFile.GetFullPath(toFolderFullPath, item.Name);
            // Only directories and files that can open offline get an offline path; other items
            // get an empty one.
            string newOfflineFullPath = item.IsDirectory || item.IsCanOpenOffline ? OfflineStorage.GetOfflineFullPath(newFullPath) : String.Empty;
            if (_dbAsync != null)
            {
                // Only the row with the old FullPath changes, and FolderIndex is reset to 0. The
                // five arguments must follow the order of the placeholders.
                await _dbAsync.ExecuteAsync("UPDATE NetFile SET FolderIndex=0, Path=@newpath, FullPath = @newfullpath,  OfflinePath=@newoffpath, OfflineFullPath=@newofffullpath where FullPath = @fullpath", 
                    toFolderFullPath, newFullPath, OfflineStorage.GetOfflinePath(toFolderFullPath), newOfflineFullPath, item.FullPath);
                // When newOfflineFullPath is empty, Path.Combine returns the bare LocalFolder
                // path.
                return Path.Combine(Windows.Storage.ApplicationData.Current.LocalFolder.Path, newOfflineFullPath);
            }
            return String.Empty;
        }
        public static async Task<string> RenameItem(NetFile item, string newName)
        {
            string newFullPath = NetFile.GetFullPath(item.Path, newName);
            string newOfflineFullPath = item.IsDirectory || item.IsCanOpenOffline ? OfflineStorage.GetOfflineFullPath(newFullPath) : String.Empty;
            if (_dbAsync != null)
            {
                // This must run before the name update, because that statement looks up the row by
                // newFullPath.
                await _dbAsync.ExecuteAsync("UPDATE NetFile SET FullPath = @newfullpath, OfflineFullPath=@newofffullpath where FullPath = @fullpath", 
                    newFullPath, newOfflineFullPath, item.FullPath);
                // The names follow, as the Name setter keeps them.
                await _dbAsync.ExecuteAsync("UPDATE NetFile SET Name = ?, DisplayName = ?, NameLocal = ? where FullPath = ?", newName, newName.Replace('\n', ' '), Yandex.Disk.WP.Portable.Utils.PathHelpers.Correct(newName), newFullPath);
                return Path.Combine(Windows.Storage.ApplicationData.Current.LocalFolder.Path, newOfflineFullPath);
            }
            return String.Empty;
        }

        public static async Task<IEnumerable<NetFile>> GetSizeFailedFiles()
        {
            var failFolders = await GetFailBySizeFolders();
            // Loads every non-directory row that is Syncing, Pending, or has Size 0 into memory.
            IEnumerable<NetFile> zeroSizeObject = await(from e in _dbAsync.Table<NetFile>()
                                                 where ((e.Status == OfflineStatus.Syncing || e.Status == OfflineStatus.Pending || e.Size == 0) && e.IsDirectory == false)
                                                 select e).ToListAsync();
            // The filter is deferred, so failFolders.Contains runs each time the result is
            // enumerated.
            return zeroSizeObject.Where((e) => !failFolders.Contains(e));
        }
    }
}
