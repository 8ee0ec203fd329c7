using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Yandex.Disk.WP.Models;
using Yandex.Disk.WP.Models.Files;
using Yandex.Disk.WP.Portable.Types;
using Yandex.Disk.WP.Storage;
using Yandex.Disk.WP.AlriRia;

namespace Yandex.Disk.WP.AlriRia
{
    public static partial class OfflineDownloader
    {
        /// <summary>
        /// Indexes a remote folder and queues what it lacks offline; returns true when the folder
        /// is finished or queued, and false on any failure or when queuing must not go on.
        /// </summary>
        public static async Task<bool> EnqueueFolder(NetFile folder, bool isRoot)
        {
            try
            {
                var cts = new System.Threading.CancellationTokenSource();
                var index = await IndexFolder.Create(folder, cts.Token);
                if (index != null)
                {
                    // A folder with no database entry yet is queued as well.
                    var existedFolder = await OfflineDB.GetItem(folder.FullPath);
                    if (existedFolder == null || existedFolder.Status != OfflineStatus.Deleting)
                    {
                        folder.MpfsId = index.MpfsId;
                        if (existedFolder != null && await FolderIsFinished(existedFolder, index))
                            return true;

                        var items = await OfflineDB.GetAllItems(index.FullPath);
                        // Process runs synchronously here, so Items and Folders carry their
                        // exception flags before the queries below enumerate them.
                        index.Process(items).Wait(cts.Token);
                        // These queries are lazy and are re-run on each enumeration, so every
                        // later pass sees the state Process left.
                        var netFiles = index.Items.Where(x => !x.IsExcepted).Select(x => x.File);
                        var folders = index.Folders.Where(x => !x.IsExcepted).Select(x => x.File);
                        // Deepest folders come first, counted by '/' in the path, so a child is
                        // handled before its parent.
                        var ordered = folders.OrderByDescending(x => x.FullPath.Count(c => c == '/'));

                        if (isRoot)
                        {
                            folder.FolderIndex = index.Index;
                        }

                        // All returns true when items is empty, so a folder with no database
                        // entries counts as fully offline.
                        var allOffline = items.All(x => x.Status == OfflineStatus.Synced);
                        if (!netFiles.Any() && !ordered.Any() && allOffline)
                        {
                            folder.Status = OfflineStatus.Synced;
                            await OfflineDB.Update(folder);

                            await LocalStorage.CreateFolderIfNotExists(OfflineStorage.GetOfflineExtFullPath(folder));

                            // Only a nested folder calls CheckFoldersForFinish; the root call
                            // skips it.
                            if (!isRoot)
                                await CheckFoldersForFinish(folder);
                        }
                        else
                        {
                            // A false result stops queuing before any item is marked for download.
                            if (!await ExceptWithLongPathAndCheckContinuation(netFiles, folder))
                                return false;

                            foreach (var ifolder in ordered)
                                if (!ifolder.IsOffline)
                                    await UpdateInDbForDownload(ifolder, false);

                            foreach (var ifolder in netFiles)
                                await UpdateInDbForDownload(ifolder, false);

                            if (!await CanDownload(index, existedFolder))
                                return false;

                            if (!netFiles.Any() && existedFolder != null && allOffline)
                            {
                                folder.Status = OfflineStatus.Synced;
                                await OfflineDB.Update(folder);

                                foreach (var fld in ordered)
                                {
                                    await OfflineDB.UpdateStatus(fld, OfflineStatus.Synced);
                                    await LocalStorage.CreateFolderIfNotExists(OfflineStorage.GetOfflineExtFullPath(fld));
                                }
                            }
                            else
                            {
                                foreach (var fld in ordered)
                                {
                                    // A folder waits for its own files: each is taken off its
                                    // parent's list as it arrives (CheckFoldersForFinish).
                                    List<string> paths = netFiles.Where(x => x.Path == fld.FullPath).Select(x => x.FullPath).ToList();
                                    // Files deeper down keep the folder queued too; a sibling
                                    // whose name starts with this one's does not.
                                    if (!paths.Any() && !netFiles.Any(x => x.FullPath.StartsWith(fld.FullPath + "/")))
                                    {
                                        fld.Status = OfflineStatus.Synced;
                                        await OfflineDB.UpdateStatus(fld);
                                        await LocalStorage.CreateFolderIfNotExists(OfflineStorage.GetOfflineExtFullPath(fld));
                                    }
                                    else
                                    {
                                        // A queued folder also waits for its subfolders that have
                                        // files to come.
                                        paths.AddRange(ordered.Where(x => x.Path == fld.FullPath && netFiles.Any(f => f.FullPath.StartsWith(x.FullPath + "/"))).Select(x => x.FullPath));
                                        // This records the paths each subfolder still waits for;
                                        // the folder stays Queued until they arrive.
                                        _syncFolders[fld] = paths;
                                        await OfflineDB.UpdateStatus(fld, OfflineStatus.Queued);
                                    }
                                }

                                List<string> syncpaths = netFiles.Where(x => x.Path == folder.FullPath).Select(x => x.FullPath).ToList();
                                syncpaths.AddRange(ordered.Where(x => x.Path == folder.FullPath && netFiles.Any(f => f.FullPath.StartsWith(x.FullPath + "/"))).Select(x => x.FullPath));
                                _syncFolders[folder] = syncpaths;
                                // A file in a subfolder that is kept offline already, and so not
                                // queued above, is tracked with that folder and the folder with its parent.
                                foreach (var file in netFiles.Where(x => !_syncFolders.Keys.Any(e => e.FullPath.Equals(x.Path))).ToList())
                                    await UpdateSyncFoldes(file);
                                // The root folder's entry lists its pending files and the
                                // subfolders with files to come.
                                SetSyncingInfo(folder);

                                await OfflineDB.Update(folder);
                                await EndAddGroup(netFiles, cts);
                            }
                        }

                        return true;
                    }
                }
                return false;
            }
            catch (Exception)
            { return false; }
        }
    }
}
