using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Yandex.Disk.WP.Models.Files;

namespace Yandex.Disk.WP.Models
{
    public static partial class OfflineDB
    {
    	public static async Task<List<string>> GetAllFilesFromDirForDelete(string folderPath)
    	{
        	// Exact match on Path, so only offline files directly in this folder are returned;
        	// files in subfolders are not.
        	var db_files = await _dbAsync.Table<NetFile>().Where(e => e.Status == NetFile.StatusFileType.Offline && e.Path.Equals(folderPath)).ToListAsync();

            return db_files.Select(e => e.FullPath).ToList();
	    }

        public static async Task<bool> CheckedRemoveItemInDBAndFs(string folderPath)
        {
        	NetFile file = await _dbAsync.Table<NetFile>().Where(e => e.Status == NetFile.StatusFileType.Offline && e.Path.StartsWith(folderPath)).FirstOrDefaultAsync();

            return (file != null);
	    }

	    public static async Task<bool> CheckedRemoveItemInDB(string folderPath)
	    {
	        // Counts offline or edited files only; directory rows are ignored.
	        NetFile file = await _dbAsync.Table<NetFile>().Where(e => (e.Status == NetFile.StatusFileType.Offline || e.Status == NetFile.StatusFileType.Editing) && e.Path.StartsWith(folderPath) && e.IsDirectory == false).FirstOrDefaultAsync();

            return (file != null);
        }

	    public static async Task<bool> CheckIncludeOnCache(string folderPath)
	    {
	        // Any cached row of any status whose Path begins with folderPath counts, including
	        // nested items.
	        NetFile file = await _dbAsync.Table<NetFile>().Where(e => e.Path.StartsWith(folderPath)).FirstOrDefaultAsync();

            return (file != null);
        }

        public static async Task<bool> CheckIncludeFolderOnCache()
        {
            // Folders with FolderIndex 0 are left out, so they never cover root files.
            var folders = await _dbAsync.Table<NetFile>().Where(r => r.IsDirectory == true && r.FolderIndex != 0).ToListAsync();

            var rootFiles = await _dbAsync.Table<NetFile>().Where(e => e.IsDirectory == false && e.Path == "/").ToListAsync();

            // True when some root file's Path starts with none of those folders' FullPath.
            var file = rootFiles.FirstOrDefault(e => !folders.Any(r => e.Path.StartsWith(r.FullPath)));

            return (file != null);
        }
    }
}
