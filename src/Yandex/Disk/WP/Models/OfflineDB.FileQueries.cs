using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Yandex.Disk.WP.Models.Files;
using Yandex.Disk.WP.Portable.Types;

namespace Yandex.Disk.WP.Models
{
	public static partial class OfflineDB
	{
		///<summary>
		/// Get the folder itself and everything below it
		///</summary>
		public static async Task<ObservableCollection<NetFile>> GetVisibleFilesAsync(string folderPath)
		{
			// The trailing slash keeps a sibling such as "/a/bc" from matching folder "/a/b"; the
			// folder row itself is caught by the equality test.
			var pathPart = folderPath + "/";

			return new ObservableCollection<NetFile>(await _dbAsync.Table<NetFile>().Where(e =>
							e.Path == folderPath || e.Path.StartsWith(pathPart)
						)
						.ToListAsync());
		}

		///<summary>
		/// Get offline folders at this path and the files below them
		/// that are not covered by one of these folders
		///</summary>
		public static async Task<List<NetFile>> GetFilesAsync(string folderPath)
		{
			var folders = await _dbAsync.Table<NetFile>().Where(e =>
							e.IsDirectory && e.FolderIndex != 0 && e.Status != OfflineStatus.Pending
							&& e.Path == folderPath
						)
						.ToListAsync();

			// The prefix ends with a slash, so "/a/b" does not pick up files under its sibling "/a/bc".
			var pathPart = folderPath.TrimEnd('/') + "/";
			var files = (await _dbAsync.Table<NetFile>().Where(e =>
							e.IsDirectory == false && e.Status != OfflineStatus.Pending
							&& (e.Path == folderPath || e.Path.StartsWith(pathPart))
						)
						.ToListAsync())
						.Where(e => !folders.Any(r => e.Path == r.FullPath || e.Path.StartsWith(r.FullPath + "/")));

			folders.AddRange(files);

			return new List<NetFile>(folders);
		}

		///<summary>
		/// Get all stored items
		///</summary>
		public static async Task<ObservableCollection<NetFile>> GetAllFilesAsync()
		{
			return new ObservableCollection<NetFile>(await _dbAsync.Table<NetFile>().ToListAsync());
		}

		public static async Task<long> GetSumSizeAsync()
		{
			{
				// Only downloaded files count; queued items and folders add nothing.
				var files = await _dbAsync.Table<NetFile>().Where(e =>
										e.Status == OfflineStatus.Synced &&
										e.IsDirectory == false
							).ToListAsync();

				return files.Sum((e) => e.Size);
			}
		}

		///<summary>
		/// Get the items checked longest ago
		///</summary>
		public static async Task<ObservableCollection<NetFile>> GetFilesToCheckAsync()
		{
			var items = await GetViewItems();

			// Oldest LastCheckTime first, capped at 80 items per refresh pass.
			return new ObservableCollection<NetFile>(items.OrderBy(e => e.LastCheckTime).Take(80));
		}
	}
}
