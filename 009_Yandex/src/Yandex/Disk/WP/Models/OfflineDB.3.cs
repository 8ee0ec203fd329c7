using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Windows.Storage;
using Yandex.Disk.WP.Common;
using Yandex.Disk.WP.Models.Files;

namespace Yandex.Disk.WP.Models
{
    public static partial class OfflineDB
    {
        public static async Task<ObservableCollection<NetFile>> GetFilesInFolderAsync(string folderPath)
        {
            // The trailing slash keeps a sibling such as "/ab" from matching children of "/a".
            var pathPart = folderPath + "/";
            return new ObservableCollection<NetFile>(await _dbAsync.Table<NetFile>().Where(e => 
                e.Path == folderPath 
                || e.Path.StartsWith(pathPart)).ToListAsync());
        }

        public static async Task<List<NetFile>> GetFolderSnapAsync(string folderPath)
        {
            var folders = await _dbAsync.Table<NetFile>().Where(
                e => 
                    e.IsDirectory
                    && e.FolderIndex != 0 
                    && e.Status != PersistentFileStatus.Error 
                    && e.Path == folderPath).ToListAsync();

            // Non-directory entries whose Path starts with the FullPath of a directory picked
            // above are dropped, so contents already covered by that directory are not listed
            // again.
            folders.AddRange((await _dbAsync.Table<NetFile>().Where(
                e => 
                    e.IsDirectory == false
                    && e.Status != PersistentFileStatus.Error 
                    && e.Path.StartsWith(folderPath)).ToListAsync()).Where(
                e => !folders.Any(r => e.Path.StartsWith(r.FullPath))));

            return new List<NetFile>(folders);
            
        }

        public static async Task<ObservableCollection<NetFile>> FetchAllFilesAsync()
        {
            return new ObservableCollection<NetFile>(await _dbAsync.Table<NetFile>().ToListAsync());
        }

        public static async Task<long> GetFilesSizeAsync()
        {
            // Summed in memory after loading the rows; an empty result gives 0.
            return (await _dbAsync.Table<NetFile>().Where(e => e.Status == PersistentFileStatus.Exist && e.IsDirectory == false).ToListAsync()).Sum(e => e.Size);
        }

        public static async Task<ObservableCollection<NetFile>> GetOldestViewItemsAsync()
        {
            // Ascending order puts the least recently checked first; returns at most 80, fewer if
            // fewer exist.
            return new ObservableCollection<NetFile>((await OfflineDB.GetViewItems()).OrderBy(e => e.LastCheckTime).Take(80));
        }

        public static async Task<IEnumerable<NetFile>> GetFailFoldersAsync()
        {
            var folders = (await _dbAsync.Table<NetFile>().Where(
                e => 
                    e.IsDirectory == false
                    && e.Status != PersistentFileStatus.Error 
                    && e.StatusCode == (int)StatusCode.CorruptedSdChange).ToListAsync());

            // Keeps only entries whose Path starts with no listed entry's FullPath.
            var failFolders = folders.Where(e => !folders.Any(r => e.Path.StartsWith(r.FullPath)));

            return failFolders;
        }
    }
}
