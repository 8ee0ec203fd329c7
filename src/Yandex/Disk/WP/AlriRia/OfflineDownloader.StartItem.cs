/*
 * Queues offline copies of Disk files and folders. StartAddItem hands folders to StartAddFolder;
 * for files it checks space unless the call is part of a group, then GetOperation prepares a
 * background download into the cache folder and records its state in OfflineDB, and the download
 * is awaited. AddAllFilesInFolder uses _downloadingFolders, keyed by full path, so one folder is
 * not enumerated twice at once, and runs EnqueueFolder on the thread pool. The UpdateSyncFoldes
 * overloads file an item's path under its target folder in _syncFolders, registering that folder
 * as Waiting the first time it is seen.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.Networking.BackgroundTransfer;
using Windows.Storage;
using Windows.Storage.Streams;
using Yandex.Disk.WP.Models;
using Yandex.Disk.WP.Models.Files;
using Yandex.Disk.WP.Portable.Lang;
using Yandex.Disk.WP.Portable.Types;
using Yandex.Disk.WP.Storage;
using Yandex.Disk.WP.Utils;
using WebDav;

#endregion

namespace Yandex.Disk.WP.AlriRia
{
	/// <summary>
	/// Класс отвечающий за Offline синхронизацию
	/// </summary>
	public static partial class OfflineDownloader
	{
		#region [Методы]
		#region [AddAllFilesInFolder]
		public static async Task<bool> AddAllFilesInFolder(NetFile folder, bool isRoot)
		{
			// A Waiting folder whose parent (folder.Path) is already tracked in _syncFolders,
			// while the folder itself is not, is reported as done without being enumerated.
			if (folder.Status == OfflineStatus.Waiting)
			{
				var rootFolder = _syncFolders.Keys.FirstOrDefault(e => e.FullPath.Equals(folder.Path));
				if (rootFolder != null && !_syncFolders.Keys.Any(e => e.FullPath.Equals(folder.FullPath)))
				{
					return true;
				}
			}

			if (!IsEnabled || !NetHelpers.IsConnected(AnyNetwork))
				return false;

			if (!LocalStorage.HasSpace)
			{
				folder.StatusMessage = Lang.ErrSpace;
				await UpdateInDbForDownload(folder, isRoot);
				return false;
			}

			// A live token for the same path means an enumeration is already running, so the call
			// reports success and starts nothing.
			if (_downloadingFolders.ContainsKey(folder.FullPath) && !_downloadingFolders[folder.FullPath].IsCancellationRequested)
				return true; 

			var cts = new CancellationTokenSource();
			_downloadingFolders[folder.FullPath] = cts;
			// The entry stays in _downloadingFolders when EnqueueFolder returns false, so a later call for
			// the same folder is skipped until its token is cancelled.
			return await Task.Run(() => EnqueueFolder(folder, isRoot), cts.Token).ContinueWith(task => 
			{
				// If EnqueueFolder threw, task.Result rethrows it wrapped in an
				// AggregateException.
				if (task.Result)
				{
					_downloadingFolders.Remove(folder.FullPath);
					CallFolderComplete(folder);
				}

				return task.Result;	
			});
		}
		/// <summary>
		/// The folder's index is taken and its items queued: listeners refresh it.
		/// </summary>
		private static void CallFolderComplete(NetFile folder)
		{
			if (FileUpdated != null)
				FileUpdated(folder);
		}
		#endregion
		#region [UpdateSyncFoldes]
		/// <summary>
		/// When toFolder is new, it is marked Waiting and given a list holding the item. The record
		/// for its own parent (toFolder.Path) is then loaded, and if that record exists it is
		/// passed with toFolder to AddItemToFoldeQueue.
		/// </summary>
		private static async Task UpdateSyncFoldes(NetFile item, NetFile toFolder)
		{
			var syncFolder = _syncFolders.Keys.FirstOrDefault(e => e.FullPath.Equals(toFolder.FullPath));
			if (syncFolder != null)
			{
				_syncFolders[syncFolder].Add(item.FullPath);
			}
			else
			{
				await OfflineDB.UpdateStatus(toFolder, OfflineStatus.Waiting);
				_syncFolders.Add(toFolder, new List<string>());
				_syncFolders[toFolder].Add(item.FullPath);
				var folder = await OfflineDB.GetItem(toFolder.Path);
				if (folder != null)
					await AddItemToFoldeQueue(toFolder, folder);
			}
		}

		/// <summary>
		/// Same as the overload above, but the target is the item's parent, found by item.Path. If
		/// the parent has no database record, the item is not recorded at all.
		/// </summary>
		private static async Task UpdateSyncFoldes(NetFile item)
		{
			var toFolder = _syncFolders.Keys.FirstOrDefault(e => e.FullPath.Equals(item.Path));
			if (toFolder != null)
			{
				_syncFolders[toFolder].Add(item.FullPath);
			}
			else
			{
				var parentFolder = await OfflineDB.GetItem(item.Path);
				if (parentFolder == null)
					return;

				await OfflineDB.UpdateStatus(parentFolder, OfflineStatus.Waiting);
				_syncFolders.Add(parentFolder, new List<string>());
				_syncFolders[parentFolder].Add(item.FullPath);
				var folder = await OfflineDB.GetItem(parentFolder.Path);
				if (folder != null)
					await AddItemToFoldeQueue(parentFolder, folder);
			}
		}
		#endregion
		#region [StartAddItem]
		/// <summary>
		/// Функция инициализации Offline
		/// </summary>
		/// <param name="isGroup">Вызывать или нет стартовые события. Для групповых операций = True, стартовые события не вызываются</param>
		public static async Task<bool> StartAddItem(NetFile item, bool isGroup = false, bool informing = false)
		{
			if (item.IsDirectory)
			{
				return await StartAddFolder(item, true);
			}

			// Group operations skip InitAddOfflineSpace and its start events.
			var canAdd = isGroup || await InitAddOfflineSpace(item, informing) == 1;
			if (!canAdd)
				return false;

			// With offline mode off, the item is still accepted but no download starts.
			if (!IsEnabled) return true;

			var operation = await GetOperation(item);
			if (operation == null) return false;

			// Space is reserved only after an operation exists, so a failed lookup reserves
			// nothing.
			ReserveSpace(item.Size);

			// The download is awaited to its end, when its completion moves the file into offline
			// storage.
			await HandleDownloadAsync(operation.StartAsync().AsTask());

			return true;
		}
		#endregion
		#region [GetOperation]
		private static async Task<DownloadOperation> GetOperation(NetFile file)
		{
			// The name is the hash of the path plus the hash of the Etag, so a new server version
			// of the file gets a new cache name, while the same version replaces the old file.
			var localFilename = file.FullPath.GetMd5Hash() + "_" + file.Etag.GetMd5Hash();
			// EscapeDataString also encodes "/" as %2F, so the separators are restored: "/Docs/a
			// b.txt" becomes "/Docs/a%20b.txt".
			var uri = new Uri(WebDavData.Server + Uri.EscapeDataString(file.FullPath).Replace("%2F", "/"));

			var storageFile = await Cache.Folder.CreateFileAsync(localFilename, CreationCollisionOption.ReplaceExisting);
			var operation = _bd.CreateDownload(uri, storageFile);
			// When AnyNetwork is false, the transfer runs only on unrestricted-cost networks.
			operation.CostPolicy = AnyNetwork ? BackgroundTransferCostPolicy.Always : BackgroundTransferCostPolicy.UnrestrictedOnly;

			await OfflineStorage.CacheImagePreview(file);

			// The stored record takes the operation's status and is copied onto file. Progress,
			// public link and thumbnail from the caller's object are written back before saving.
			var nfile = await OfflineDB.GetItem(file.FullPath);
			UpdateStatus(nfile, operation);
			file.SetOfflineInfo(nfile);
			nfile.Progress = file.Progress;
			nfile.PublicUrl = file.PublicUrl;
			nfile.ThumbPath = file.ThumbPath;
			await OfflineDB.Update(nfile);
			return operation;
		}
		#endregion
		#endregion
	}
}
