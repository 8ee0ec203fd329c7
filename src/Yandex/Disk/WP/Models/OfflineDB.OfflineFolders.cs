/*
 * Answers questions about the offline store by querying NetFile rows through the shared async
 * SQLite connection _dbAsync. It can tell whether any offline content exists, list the top-level
 * offline items, list one folder's children as groups, and list rows marked for deletion. Each
 * method runs its own queries and wraps the rows in observable collections for binding.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Windows.Storage;
using SQLite;
using Yandex.Disk.WP.Models.Files;
using Yandex.Disk.WP.Portable.Types;
using Yandex.Disk.WP.Models;
using Yandex.Disk.WP.Utils;

namespace Yandex.Disk.WP.Models
{
    public static partial class OfflineDB
    {
        public static async Task<bool> IsExist(NetFile file)
        {
            // True if a folder with nonzero FolderIndex is syncing, or any row is synced.
            NetFile item = await _dbAsync.Table<NetFile>().Where(e => (e.IsDirectory && e.FolderIndex != 0 && e.Status == OfflineStatus.Syncing) || e.Status == OfflineStatus.Synced).FirstOrDefaultAsync();
            if (item == null)
                return false;
            else
                return true;
        }

        public static async Task<ObservableCollection<NetFile>> GetOfflineFolders()
        {
            // Folders need nonzero FolderIndex; cancelled rows are left out of folders and files.
            List<NetFile> folders = await _dbAsync.Table<NetFile>().Where(e => e.IsDirectory && e.FolderIndex != 0 && e.Status != OfflineStatus.Cancel).OrderBy(e => e.Name).ToListAsync();

            var t = _dbAsync.Table<NetFile>()
                .Where(e => e.IsDirectory == false && e.Status != OfflineStatus.Cancel)
                .OrderBy(e => e.Name)
                .ToListAsync();
            var files = await t;
            // A file is kept beside the folders only when it sits at the root or its Path does not
            // start with any listed folder's FullPath. For example, a file with Path "/Docs/A" is
            // dropped when a folder has FullPath "/Docs", because the folder already represents
            // it.
            folders.AddRange(files.Where(e => (e.Path == "/" || !folders.Any(r => e.Path.StartsWith(r.FullPath)))));
            return new ObservableCollection<NetFile>(folders);
        }

        public static async Task<ObservableCollection<GroupedOC>> GetOfflineFolderFiles(NetFile folder)
        {
            // Matching Path exactly against FullPath returns only direct children, not deeper
            // descendants.
            var db = _dbAsync.Table<NetFile>().Where(e => e.Path.Equals(folder.FullPath));
            var files = await db.ToListAsync();
            
            var groups = new ObservableCollection<GroupedOC>();
            // Camera folders are split into image groups by the helper; other folders get one
            // group.
            if (folder.IsPhotoCamera)
                groups = CollectionHelpers.CreateGroupedOCImages(files);
            else
            {
                // Ordering by IsFile puts false first, so subfolders precede files, each sorted by
                // name.
                GroupedOC neww = new GroupedOC(files.OrderBy(e => e.IsFile).ThenBy(e => e.Name));
                groups.Add(neww);
            }
            
            return groups;

        }

        public static async Task<ObservableCollection<NetFile>> GetOfflineDeletedFolders()
        {
            // This filter ignores FolderIndex, so any directory row in Deleting state is returned.
            List<NetFile> folders = await _dbAsync.Table<NetFile>().Where(e => e.IsDirectory && e.Status == OfflineStatus.Deleting).ToListAsync();
            return new ObservableCollection<NetFile>(folders);
        }

        public static async Task<ObservableCollection<NetFile>> GetOfflineDeletedFiles()
        {
            List<NetFile> files = await _dbAsync.Table<NetFile>().Where(e => e.IsDirectory == false && e.Status == OfflineStatus.Deleting).ToListAsync();
            return new ObservableCollection<NetFile>(files);
        }
    }
}
