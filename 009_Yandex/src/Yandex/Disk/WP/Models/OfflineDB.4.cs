using SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Yandex.Disk.WP.Models.Files;
using Yandex.Disk.WP.Storage;


namespace Yandex.Disk.WP.Models

{
    public static partial class OfflineDB
    {
        #region init

        private static async Task DataBaseInit()
        {
            // Only the first call opens the connections. Both connections use the same DB_PATH
            // file.
            if (_dbAsync == null)
            {
                _db = new SQLiteConnection(DB_PATH, false);
                _dbAsync = new SQLiteAsyncConnection(DB_PATH, false);
                await _dbAsync.CreateTableAsync<NetFile>();
            }
        }

        #endregion

        #region files

        public static async Task<bool> Exists(string fullPath)
        {
            // This lookup has no initialisation check, unlike the update methods.
            var item = await _dbAsync.Table<NetFile>().Where(e => e.FullPath == fullPath).FirstOrDefaultAsync();
            return item != null;
        }

        public static async Task<int> SaveItem(NetFile item)
        {
            if (await Exists(item))
                return await _dbAsync.UpdateAsync(item);
            return await _dbAsync.InsertAsync(item);
        }

        public async static Task<int> UpdateItem(NetFile item)
        {
            // Returns -1 if the database has not been initialised yet.
            if (_dbAsync != null)
                return await _dbAsync.UpdateAsync(item);
            return -1;
        }

        public async static Task SetLastCheckTimeAndPubUrl(NetFile item)
        {
            if (_dbAsync != null)
            {
                // LastCheckTime is stored as "yyyy-MM-dd HH:mm:ss" text.
                await _dbAsync.ExecuteAsync("UPDATE NetFile SET LastCheckTime = @checktime, PublicUrl = @url where FullPath = @fullpath",
                    item.LastCheckTime.ToString("yyyy-MM-dd HH:mm:ss"), item.PublicUrl, item.FullPath);
            }
        }

        public async static Task SetThumbPath(string fullpath, string thumbpath)
        {
            if (_dbAsync != null)
            {
                await _dbAsync.ExecuteAsync("UPDATE NetFile SET ThumbPath = @thbpath where FullPath = @fullpath",
                    thumbpath, fullpath);
            }
        }

        public static async Task<NetFile> GetItem(string fullPath)
        {
            var item = await _dbAsync.Table<NetFile>().Where(e => e.FullPath == fullPath).FirstOrDefaultAsync();
            return item;
        }

        public static async Task<bool> ExistsItem(string fullPath)
        {
            var item = await GetItem(fullPath);
            return (item != null);
        }

        public async static Task<string> RenameItem(NetFile item, string newName)
        {
            var newfullpath = NetFile.GetFullPath(item.Path, newName);
            // Files that cannot be opened offline get an empty offline path.
            var newofflineFullPath = (item.IsDirectory || item.IsCanOpenOffline) ? OfflineStorage.GetOfflineFullPath(newfullpath) : string.Empty;

            if (_dbAsync != null)
            {
                // SQLite gives a repeated named parameter the same index, so @newname in both name
                // columns takes the single newName argument. The remaining arguments bind in order
                // of first appearance. The WHERE clause matches the old item.FullPath, so call
                // this before changing the item in memory.
                var res = await _dbAsync.ExecuteAsync("UPDATE NetFile SET DisplayName1=@newname, DisplayName=@newname, FullPath = @newfullpath,  OfflineFullPath=@newofffullpath, OfflinePath=@offl_path where FullPath = @fullpath",
                    newName, newfullpath, newofflineFullPath,
                    OfflineStorage.GetOfflinePath(item.Path), item.FullPath);
                // If the offline path is empty, Path.Combine returns just the local folder path.
                return System.IO.Path.Combine(Windows.Storage.ApplicationData.Current.LocalFolder.Path, newofflineFullPath); 
            }
            return string.Empty;
        }

        public async static Task<string> MoveItem(NetFile item, string toFolderFullPath)
        {
            var fullpath = NetFile.GetFullPath(toFolderFullPath, item.Name);
            var ofl_fullpath = (item.IsDirectory || item.IsCanOpenOffline) ? OfflineStorage.GetOfflineFullPath(fullpath) : string.Empty;

            if (_dbAsync != null)
            {
                // FolderIndex is reset to 0 for the moved entry. Arguments bind in the order the
                // parameters first appear.
                var res = await _dbAsync.ExecuteAsync("UPDATE NetFile SET FolderIndex=0, Path=@newpath, FullPath = @newfullpath,  OfflinePath=@newoffpath, OfflineFullPath=@newofffullpath where FullPath = @fullpath",
                    toFolderFullPath, fullpath, OfflineStorage.GetOfflinePath(toFolderFullPath),
                    ofl_fullpath, item.FullPath);

                return System.IO.Path.Combine(Windows.Storage.ApplicationData.Current.LocalFolder.Path, ofl_fullpath);
            }
            return string.Empty;
        }

        /// <summary>
        /// Папки - не для офлайн просмотра, размер 0
        /// </summary>
        public static async Task<IEnumerable<NetFile>> GetFailBySizeFolders()
        {
            var foldersCache = await _dbAsync.Table<NetFile>()
                .Where(e => e.Size == 0 && e.IsDirectory == true &&
                   e.Status != (int)OfflineSyncStatus.NotDownloaded)
                .ToListAsync();           

            // Runs in memory over the loaded list. It keeps only folders whose parent folder is in
            // the same list, so the topmost matching folder is dropped. Each folder is checked
            // against every other one, so 100 folders mean up to 10,000 comparisons.
            var res = foldersCache.Where(e => foldersCache.Any(a => NetFile.GetParentFolderFullPath(e.FullPath) == a.FullPath));
            return res;
        }

        #endregion files

        #region cache

        /// <summary>
        /// All files with status != off
        /// </summary>
        public static async Task<List<NetFile>> GetCached()
        {
            return await _dbAsync.Table<NetFile>().Where(e => e.Status != (int)OfflineSyncStatus.NotDownloaded).ToListAsync(); 
        }

        public static async Task<List<NetFile>> GetFilesCached()
        {
            var res = await _dbAsync.Table<NetFile>()
                        .Where(e => e.IsDirectory == false && e.Status != (int)OfflineSyncStatus.NotDownloaded).ToListAsync();
            return res;
        }


        public static async Task<IEnumerable<NetFile>> GetFailSizeFiles()
        {
            var failFolders = await GetFailBySizeFolders();

            return (await _dbAsync.Table<NetFile>().Where(e => (e.Status == (int)OfflineSyncStatus.NotFullDownloaded ||
                e.Status == (int)OfflineSyncStatus.Updated || e.Size == 0) && e.IsDirectory == false).ToListAsync()).Where(g => failFolders.Contains(g));
        }

        #endregion
    }
}
