/*
 * Runs read-only queries against the shared async SQLite connection _dbAsync over the NetFile
 * table to check for offline entries under a folder path. Each method applies a Where filter, then
 * either fetches the matching list or takes the first match and turns it into paths or a boolean.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Yandex.Disk.WP.Models.Files;
using SQLite;
using Yandex.Disk.WP.Portable.Types;

namespace Yandex.Disk.WP.Models
{
    public static partial class OfflineDB
    {
        public static async Task<List<String>> GetOfflineFilePaths(string folderPath)
        {
            // Path must equal folderPath exactly, so only Synced entries directly in that folder
            // are returned, not deeper descendants; each result is mapped to its FullPath.
            var ls = await _dbAsync.Table<NetFile>()
                .Where(e => e.Status == OfflineStatus.Synced && e.Path.Equals(folderPath)).ToListAsync();
     
            return ls.Select(e => e.FullPath).ToList();
        }


        public static async Task<Boolean> isOfflineFolderChildren(string folderPath)  {
 
            var child =
                await
                    _dbAsync.Table<NetFile>().Where(e =>(e.Status == OfflineStatus.Synced ) && e.Path.StartsWith(folderPath)).FirstOrDefaultAsync();

            return child != null;
        }

        public static async Task<Boolean> isOfflineFolderApplicable(string folderPath)
        {
            var child =
                   await
                       _dbAsync.Table<NetFile>()
                           .Where(
                               e =>
                                   ((e.Status == OfflineStatus.Synced ||
                                     e.Status == OfflineStatus.Waiting) && e.Path.StartsWith(folderPath)) &&
                                  (e.IsDirectory == false)).FirstOrDefaultAsync();

            return child != null;
        }

        public static async Task<Boolean> isChildrenFolderNotGood(string folderPath)
        {
            // Any row under the prefix, whatever its status or type, makes this true.
            return await _dbAsync.Table<NetFile>().Where(e => e.Path.StartsWith(folderPath)).FirstOrDefaultAsync() != null;
        }

        /// <summary>
        /// Checks if any root file lies outside every indexed folder
        /// </summary>
        /// <returns></returns>
        public static async Task<Boolean> isOfflineFileParentForFolder()
        {
            // Both lists are fully loaded, and the prefix test below runs in memory over them.
            var folders = await _dbAsync.Table<NetFile>().Where(e => e.IsDirectory && e.FolderIndex != 0).ToListAsync();
            var files = await _dbAsync.Table<NetFile>().Where(e => e.IsDirectory == false && e.Path == "/").ToListAsync();
            var child =
                files.FirstOrDefault(
                    e =>
                        !folders.Any(r => e.Path.StartsWith(r.FullPath)));
            return child != null;
        }


    }
}
