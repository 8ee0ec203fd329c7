/*
 * Completes background downloads made for offline use. HandleDownloadAsync waits for a transfer
 * and, if every byte arrived while the app is active, looks up the matching NetFile by the
 * download's Guid and passes it to Finish. Finish moves the file to its offline location, records
 * its hash, path, size and Synced status, raises SyncErrorResponse and calls
 * CheckFoldersForFinish. That method uses the shared _syncFolders map, filled by ReinitSyncList,
 * to work up through parent sync folders and mark each one whose tracked files are all done.
 * GetOperationsAsync finds one current "offline" transfer by its Guid string.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;    
using System.IO;
using Windows.Storage;
using Windows.Networking.BackgroundTransfer;
using Windows.Storage.FileProperties;
using Yandex.Disk.WP.Portable.Types;
using Yandex.Disk.WP.Models.Files;
using Yandex.Disk.WP.Models;
using Yandex.Disk.WP.Portable.Utils;
using Yandex.Disk.WP.Elements;
using Yandex.Disk.WP.Storage;
using Yandex.Disk.WP.Utils;
using Windows.ApplicationModel;
using Windows.UI.Notifications;

namespace Yandex.Disk.WP.AlriRia
{
    /// <summary>
    /// Класс реализует функциональность асинхронной загрузки файлов на телефон (офлайн).
    /// Имеется три типа файлов которые загружаются:
    ///  1) Единичный файл для офлайн обращения
    ///  2) Файлы, находящиеся в папках синхронизации
    ///  3) Одиночные файлы для менеджера загрузок.
    /// </summary>
    public static partial class OfflineDownloader
    {
        /// <summary>
        /// An item finished syncing.
        /// </summary>
        public static event FileUpdatedEventHandler SyncErrorResponse;

        #region HandleDownloadAsync()
        private async static Task HandleDownloadAsync(Task<DownloadOperation> op)
        {
            // Any exception from awaiting the operation or from Finish is caught here and ends the
            // handling without a report.
            try
            {
                DownloadOperation download = await op;
                // A transfer is finished here only when received bytes equal the total, the app is
                // not deactivated and the status is Running or Completed. In every other case the
                // method returns without touching the record.
                if (download.Progress.BytesReceived == download.Progress.TotalBytesToReceive
                    && !AppData.IsDeactivated
                    && (download.Progress.Status == BackgroundTransferStatus.Running
                        || download.Progress.Status == BackgroundTransferStatus.Completed))
                {
                    NetFile offlineItem = await OfflineDB.GetItem(download.Guid);
                    // A download with no matching database record is ignored.
                    if (offlineItem == null)
                    {
                        return;
                    }
                    StorageFile resultFile = (StorageFile)download.ResultFile;
                    await Finish(offlineItem, resultFile);
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region Finish()
        private async static Task Finish(NetFile offlineItem, StorageFile resultFile)
        {
            try
            {
                StorageFile offlineFile = await OfflineStorage.GetFile(offlineItem);
                // The move replaces any file already at the offline location, so a repeated
                // download overwrites the older copy.
                await resultFile.MoveAndReplaceAsync(offlineFile);
                // Etag holds the MD5 of the stored file's content.
                offlineItem.Etag = await StreamHelpers.GetMD5(offlineFile.Path);
                // The path is made relative to the local folder, and the +1 drops the separator.
                // For example, local "C:\L" and file "C:\L\off\a.txt" give "off\a.txt".
                offlineItem.OfflineFullPath = offlineFile.Path.Substring(ApplicationData.Current.LocalFolder.Path.Length + 1);
                BasicProperties properties = await offlineFile.GetBasicPropertiesAsync();
                offlineItem.Size = (long)properties.Size;
                FreeReservedSpace(offlineItem.Size);
                // Using the previous example, "off\a.txt" has the parent path "off".
                offlineItem.OfflinePath = PathHelpers.GetParentPath(offlineItem.OfflineFullPath, "\\");
                if (string.IsNullOrEmpty(offlineItem.ThumbPath))
                {
                    await OfflineStorage.CacheImagePreview(offlineItem);
                }
                offlineItem.Status = OfflineStatus.Synced;
                await OfflineDB.Update(offlineItem);
                if (SyncErrorResponse != null) SyncErrorResponse(offlineItem);
                await CheckFoldersForFinish(offlineItem);
            }
            catch (FileNotFoundException)
            {
            }
        }
        #endregion

        #region ReinitSyncList()

        /// <summary>
        /// Заполняет список папок для синхронизации, состоящих из этой базы папку,
        /// а также идов ФАЙЛОВ, находящихся в них
        /// </summary>
        /// <returns></returns>
        public async static Task ReinitSyncList()
        {
            // The map is loaded only while it is empty, so sync folders added later are not picked
            // up until it empties again. Each key maps to the list of paths from
            // GetSyncFoldersPathList.
            if (_syncFolders.Count==0)
            {
                ObservableCollection<NetFile> synced = await OfflineDB.GetSyncFolders();
                foreach (NetFile currentSyncedFolder in synced)
                {
                _syncFolders[currentSyncedFolder] = await OfflineDB.GetSyncFoldersPathList(currentSyncedFolder.FullPath);
                }
               
            }
        }

        #endregion

        #region CheckFoldersForFinish()

        private async static Task CheckFoldersForFinish(NetFile lastDownloadedItem)
        {
            await ReinitSyncList();
            //перестало быть ли нужным отслеживать папку?
				NetFile res = _syncFolders.Keys.FirstOrDefault(e => e.FullPath.Equals(lastDownloadedItem.Path));
				// The tracked folder is found by matching its FullPath to the finished item's
				// Path, which is its parent folder.
				if(res != null)
				{
					_syncFolders[res].Remove(lastDownloadedItem.FullPath);
				    // The folder's status is checked only after its last tracked path has been
				    // removed.
				    if (_syncFolders[res].Count == 0)
				    {
					// найдена папка, у который в именном пути которой есть файл под нашим контролем, и она не синхронизируется более
					bool IsPendinOrSync = await OfflineDB.IsHasSyncOrPendingFiles(res.FullPath);
					if (!IsPendinOrSync)
					{
						await OfflineDB.UpdateStatus(res, OfflineStatus.Synced);
						res.Status = OfflineStatus.Synced;
						if (SyncErrorResponse != null) SyncErrorResponse(res);
					}
					// The folder is removed from the map and then passed back in, so its own
					// parent drops it too. This stops at the first parent that is not tracked. If
					// this removal empties the map, ReinitSyncList reloads it in the next call.
					_syncFolders.Remove(res);                
					await CheckFoldersForFinish(res);
				   }
				}
        }
        #endregion

        #region GetOperationsAsync()
        public static async Task<IReadOnlyList<DownloadOperation>> GetOperationsAsync(string guid)
        {
            // Only transfers in the "offline" group are searched.
            var tasklist = await BackgroundDownloader.GetCurrentDownloadsAsync("offline");
            
            // Guids are compared as strings, so guid must be in the default Guid.ToString format.
            DownloadOperation result = tasklist.FirstOrDefault(e => e.Guid.ToString().Equals(guid));
            if (result == null)
            {
                // If no transfer matches, the result is null, not an empty list.
                return null;
            }
            List<DownloadOperation> pool = new List<DownloadOperation>();
            pool.Add(result);
            return pool;
        }        

        #endregion
       
    }
}
