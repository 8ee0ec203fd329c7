using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Yandex.Disk.WP.Models;
using Yandex.Disk.WP.Storage;
using System.Runtime.Serialization.Json;
using Windows.Storage.Streams;
using Yandex.Disk.WP.Models.Files;
using SQLite;
using Yandex.Disk.WP;
using Yandex.Disk.WP.Portable.Types;

namespace Yandex.Disk.WP.Models
{
    public static partial class OfflineDB
    {

        
        
        /// <summary>
        /// Writes sharing fields only, matched by FullPath; the path itself is never changed here.
        /// Does nothing while the store is closed (_dbAsync null).
        /// </summary>
        public async static Task MoveItemAsync(NetFile item)
        {
            // Shared is sent as the text "1" or "0".
            string shared = item.Shared ? "1" : "0";
            if (_dbAsync != null)
                await _dbAsync.ExecuteAsync("UPDATE NetFile SET Shared = @shared, PublicUrl = @url, IsReadOnly=@readonly where FullPath = @path", shared, item.PublicUrl, item.IsReadOnly, item.FullPath);
        }

        /// <summary>
        /// Clears the folder index of this one row; child rows keep theirs.
        /// </summary>
        public async static Task UpdateFolderIndex(NetFile item)
        {
            if (_dbAsync != null)
                await _dbAsync.ExecuteAsync("UPDATE NetFile SET FolderIndex=0 where FullPath = @path", item.FullPath);
        }


        /// <summary>
        /// The items not yet downloaded: queued, downloading or waiting.
        /// </summary>
        public static Task<List<NetFile>> GetUpdaing()
        {
            return _dbAsync.Table<NetFile>().Where(e => e.Status == OfflineStatus.Pending || e.Status == OfflineStatus.Syncing
                || e.Status == OfflineStatus.Waiting || e.Status == OfflineStatus.Queued).ToListAsync();
        }

        /// <summary>
        /// Frees the space of deleted rows. While other statements run it can't, and a later call
        /// does it.
        /// </summary>
        public async static Task Vacuum()
        {
            try
            {
                if (_dbAsync != null)
                    await _dbAsync.ExecuteAsync("VACUUM");
            }
            catch (SQLiteException)
            {
            }
        }

        /// <summary>
        /// The folder at path, if stored, is queued again for its items.
        /// </summary>
        public async static Task UpdateDirectoryInPending(string path, System.Threading.CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            if (_dbAsync != null)
                await _dbAsync.ExecuteAsync("UPDATE NetFile SET Status = ? where FullPath = ? and IsDirectory = 1", (int)OfflineStatus.Pending, path);
        }

        /// <summary>
        /// Stores a row for each folder path that has none, so the items queued in it are known to
        /// lie in a stored folder.
        /// </summary>
        public async static Task UpdateAndProceedIfNotExist(IEnumerable<string> paths)
        {
            foreach (var path in paths)
            {
                if (!await Exists(path))
                {
                    var folder = new NetFile(path);
                    folder.Path = Yandex.Disk.WP.Portable.Utils.PathHelpers.GetParentPath(path);
                    await _dbAsync.InsertAsync(folder);
                }
            }
        }

        /// <summary>
        /// Forgets the download of the item at fullPath, or of every item when fullPath is null.
        /// </summary>
        public async static Task ResetDownloadGuid(string fullPath)
        {
            if (_dbAsync != null)
                await _dbAsync.ExecuteAsync("UPDATE NetFile SET DownloadGuid = NULL where ? IS NULL OR FullPath = ?", fullPath, fullPath);
        }

        // Status
        public async static Task UpdateStatus(NetFile item, OfflineStatus status)
        {
            if (_dbAsync != null)
                await _dbAsync.ExecuteAsync("UPDATE NetFile SET Status = @val where FullPath = @path", ((int)status).ToString(), item.FullPath);
        }





        public async static Task<bool> DoesOfflineCacheContainPath(string fullPath)
        {
            // Substring match on FullPath, so any cached row whose path contains fullPath counts,
            // including deeper entries. Only cancelled rows are considered.
            var item = await _dbAsync.Table<NetFile>().Where(e => e.Status == OfflineStatus.Cancel && e.FullPath.Contains(fullPath)).FirstOrDefaultAsync();
          
            return item!=null;
        }

        public async static Task SharedAsync(NetFile item)
        {
            if (_dbAsync != null)
                await _dbAsync.ExecuteAsync("UPDATE NetFile SET PublicUrl = @url where FullPath = @path", item.PublicUrl, item.FullPath);
        }

		// Deletion
		public async static Task<int> DeleteItemAsync(string fullPath)
		{

            // The row is looked up first because DeleteAsync works from the object's primary key.
            NetFile i = await GetItem(fullPath);
            if (i == null)
                return 0;

            return await _dbAsync.DeleteAsync(i);
          
            
		}

		/// <summary>
		/// Drops the table, closes both connections, nulls both handles, then deletes the file. Later
		/// guarded calls become no-ops; unguarded ones need the store reopened.
		/// </summary>
		public async static Task DropTable()
		{
			await _dbAsync.DropTableAsync<NetFile>();
            await _dbAsync.CloseAsync();
            _db.Close();
            _dbAsync = null;
            _db = null;
            await LocalStorage.DeleteFile(DB_PATH);
            
		}

        public async static Task<NetFile> GetIndexedFolder(NetFile item)
        {
            if (item.IsDirectory && item.FolderIndex > 0)
                return item;

            // Matches any indexed folder whose path is a substring of the item's path; with
            // several candidates, whichever comes first wins.
            return await _dbAsync.Table<NetFile>().Where(e => e.IsDirectory && e.FolderIndex > 0 && item.FullPath.Contains(e.FullPath)).FirstOrDefaultAsync();
        }
    }
}
