using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SQLite;
using Windows.ApplicationModel.Background;
using Windows.Storage;
using Windows.Storage.FileProperties;
using Windows.System.Threading;
using Yandex.Disk.WP.Helpers;
using Yandex.Disk.WP.Models.Files;
using Yandex.Disk.WP.Portable.Types;
using Yandex.Disk.WP.Settings;
using Yandex.Disk.WP.Storage;
using System.Linq.Expressions;

namespace Yandex.Disk.WP.Models
{
    public static partial class OfflineDB
    {
        public static async Task DeleteOfflineDb()
        {
            await _dbAsync.DropTableAsync<NetFile>();
            // The connection is closed and both fields are nulled before the file is deleted. The
            // methods below that check for null then skip their updates instead of using a closed
            // connection.
            _db.Close();

            _dbAsync = null;
            _db = null;
            await LocalStorage.DeleteFile(DB_PATH);
        }

        public static async Task<bool> ItemContainsFolder(string fullPath)
        {
            // sqlite-net turns Contains into LIKE '%…%', so a match may occur anywhere in the
            // stored path, not only as a prefix.
            var item = await _dbAsync.Table<NetFile>().Where(t => ( t.Status == OfflineStatus.Synced ) && t.FullPath.Contains(fullPath)).FirstOrDefaultAsync();
            return item != null;
        }

        public static async Task<string> UpdateFilePath(NetFile item, string newName)
        {
            string newFullPath = NetFile.GetFullPath(item.Path, newName);
            string newOfflineFullPath = (item.IsDirectory || item.IsCanOpenOffline) ? OfflineStorage.GetOfflineFullPath(newFullPath) : string.Empty;
            if (_dbAsync == null)
                return string.Empty;

            await _dbAsync.ExecuteAsync("UPDATE NetFile SET FullPath = @newfullpath, OfflineFullPath=@newofffullpath where FullPath = @fullpath",
                newFullPath, newOfflineFullPath, item.FullPath);
            // When the offline path is empty, Path.Combine returns the local folder path
            // unchanged.
            string path = Path.Combine(Windows.Storage.ApplicationData.Current.LocalFolder.Path, newOfflineFullPath);

            return path;
        }

        public static async Task UpdateShare(NetFile item)
        {
            // Shared is written as the text "1" or "0".
            string shared = item.Shared ? "1" : "0";
            if (_dbAsync != null)
                await _dbAsync.ExecuteAsync("UPDATE NetFile SET Shared = @shared, PublicUrl = @url, IsReadOnly=@readonly where FullPath = @path", shared, item.PublicUrl, item.IsReadOnly, item.FullPath);
        }

        public static async Task DropFolderIndex(NetFile item)
        {
            if (_dbAsync != null)
                await _dbAsync.ExecuteAsync("UPDATE NetFile SET FolderIndex=0 where FullPath = @path", item.FullPath);
        }

        public static async Task UpdateStatus(NetFile item, OfflineStatus status)
        {
            if (_dbAsync != null)
                await _dbAsync.ExecuteAsync("UPDATE NetFile SET Status = @val where FullPath = @path", ((int)status).ToString(), item.FullPath);
        }

        public static async Task UpdatePublicUrl(NetFile item)
        {
            if (_dbAsync != null)
                await _dbAsync.ExecuteAsync("UPDATE NetFile SET PublicUrl = @url where FullPath = @path", item.PublicUrl, item.FullPath);
        }

        public static async Task<int> DeleteItem(string fullPath)
        {
            NetFile item = await GetItem(fullPath);
            return await _dbAsync.DeleteAsync(item);
        }

        public static async Task<NetFile> GetIndexedParentFolder(NetFile item)
        {
            // An indexed directory is its own answer, so no query runs.
            if (item.IsDirectory && item.FolderIndex > 0L)
                return item;

            // Matches any indexed directory whose full path appears anywhere in the item's path,
            // returning the first row found. Returns null when none matches.
            return await _dbAsync.Table<NetFile>().Where(e => e.IsDirectory && e.FolderIndex > 0L && item.FullPath.Contains(e.FullPath)).FirstOrDefaultAsync();
        }
    }
}
