/*
 * Declares the callback signatures for offline-file events and restores synced files whose local
 * copies are missing, guarded by a settings flag.
 */
using Yandex.Disk.WP.Models;
using Yandex.Disk.WP.Models.Files;
using Yandex.Disk.WP.Storage;
using Yandex.Disk.WP.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.Storage.Streams;

namespace Yandex.Disk.WP.AlriRia
{
    public static partial class OfflineDownloader 
    {
        public delegate void FileUpdatedEventHandler(NetFile offline);
        public delegate void ErrorFlagEventHandler(bool flag);
        public delegate void ErrorEventHandler(string msg);

        internal static async Task RestoreMissingSyncedFiles() {
            try {
                // Once the flag is stored, later calls do nothing.
                if (!ApplicationData.Current.LocalSettings.Values.ContainsKey("RestoredFiles")) {
                    IList<NetFile> AllFiles = await OfflineDB.GetSyncedFiles();
                    // Each synced record without a file at its offline path is passed back to Add.
                    foreach (NetFile nf in AllFiles)
                        if (!await LocalStorage.ExistsFile(nf.ExtOfflineFullPath))
                            await Add(nf, false, true);
                    // Written only after the loop completes; an exception skips this, so the next
                    // call repeats the whole pass.
                    ApplicationData.Current.LocalSettings.Values["RestoredFiles"] = true;
                }
            }
            catch (Exception) {
            }
        }
    }
}
