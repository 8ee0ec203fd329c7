using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Windows.Storage;
using SQLite;
using Yandex.Disk.WP.Models.Files;
using System.Collections.ObjectModel;

namespace Yandex.Disk.WP.Models
{
    public static partial class OfflineDB
    {
        /// <summary>
        /// Path is matched as a text prefix, so offline directories at any depth below folderPath
        /// are returned, along with any whose path text merely begins with the same characters.
        /// </summary>
        public async static Task<ObservableCollection<NetFile>> GetOfflineFolder(string folderPath)
        {
            var List = await _dbAsync.Table<NetFile>()
                .Where(e => e.IsDirectory && e.Status == ResourceStatus.Offline && e.Path.StartsWith(folderPath))
                .ToListAsync();
            return new ObservableCollection<NetFile>(List);
        }

        /// <summary>
        /// Items with a null or empty MpfsId are skipped. Example: ids "a", "b", "c" give "a,b,c".
        /// An empty view gives "".
        /// </summary>
        public async static Task<string> GetViewItemsIdsCommaSeparated()
        {
            ObservableCollection<NetFile> observableCollection = await GetViewItems();
            StringBuilder stringBuilder = new StringBuilder();
            for (int i = 0; i < observableCollection.Count; i++)
            {
                if (!string.IsNullOrEmpty(observableCollection[i].MpfsId))
                {
                    stringBuilder.Append(observableCollection[i].MpfsId);
                    // The separator depends on the item's position in the whole collection, not on
                    // whether a later id is written.
                    if (i != observableCollection.Count - 1)
                    {
                        stringBuilder.Append(",");
                    }
                }
            }
            return stringBuilder.ToString();
        }

        public async static Task<ObservableCollection<NetFile>> GetPublishFolder(string folderPath)
        {
            var List = await _dbAsync.Table<NetFile>()
                .Where(e => e.Status != ResourceStatus.Removed && e.Path.Equals(folderPath))
                .ToListAsync();
            return new ObservableCollection<NetFile>(List);
        }

        public async static Task<ObservableCollection<NetFile>> GetOfflineFiles(string folderPath)
        {
            var List = await _dbAsync.Table<NetFile>()
                .Where(e => e.Path.Equals(folderPath) && e.IsDirectory == false && e.Status == ResourceStatus.Offline)
                .ToListAsync();
            return new ObservableCollection<NetFile>(List);
        }

        /// <summary>
        /// Returns non-directory items with status OnlyOnline.
        /// </summary>
        public async static Task<IList<NetFile>> GetOfflineDirs()
        {
            var List = await _dbAsync.Table<NetFile>()
                .Where(e => e.IsDirectory == false && e.Status == ResourceStatus.OnlyOnline)
                .ToListAsync();
            return List;
        }

        public async static Task<List<string>> GetAllOfflineFilesPaths(string folderPath)
        {
            // Matches only items whose Path equals folderPath exactly, both files and directories.
            var allOfflineFolder = await _dbAsync.Table<NetFile>()
                .Where(e => e.Status == ResourceStatus.Offline && e.Path.Equals(folderPath))
                .ToListAsync();
            return allOfflineFolder.Select(e => e.FullPath)
                .ToList();
        }
    }
}
