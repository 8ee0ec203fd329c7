using System.Collections.Generic;
using Yandex.Disk.WP.Modals.Dialogs;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using System.Windows;
using Yandex.Disk.Elements;
using Yandex.Disk.WP.Elements;
using Yandex.Disk.WP.Models;
using Yandex.Disk.WP.Portable.Elements;
using Yandex.Disk.WP.Portable.Exceptions;
using Yandex.Disk.WP.Portable.OfflineDB;
using Yandex.Disk.WP.Portable.Utils;
using Yandex.Disk.WP.Utils;
using Yandex.Disk.WP.Storage;
using Yandex.Disk.WP.AlriRia;
using Yandex.Metrica;
using Windows.Storage;
using System.IO.IsolatedStorage;
using WebDav;

namespace Yandex.Disk.Utils
{
    /// <summary>
    /// Logout tears down the signed-in session in a fixed order. It stops list fetching, recursive
    /// downloads, uploads, auto-upload and offline work, then detaches contract-activated handlers.
    /// Next it deletes the offline database and clears list caches, the network folder and local
    /// storage. It then removes the push channel setting, blanks the access token, unregisters
    /// background agents, disposes App.ovm and resets the update and wizard flags.
    /// ClearOldNetListCache deletes two cached-list keys from isolated storage settings.
    /// </summary>
    public static class Sys
    {
        public static void Logout()
        {
            YandexMetrica.ReportEvent("logout");
            // Running list, download and upload work is cancelled before the offline database and
            // storage are deleted further down.
            AlriRia.AbortGetList();
            RecursiveDownload.Cancel();
            StorageItemsUploader.Cancel();
            AutoUploader.Reset();
            OfflineDownloader.Clear();
            OfflineUpdater.Clear();
            PhoneApplicationService.Current.ContractActivated -= NetCollection.Current_ContractActivated;
            PhoneApplicationService.Current.ContractActivated -= PhoneSaver.Current_ContractActivated;
            OfflineDB.Delete();
            AlriRia.Clear();
            NetCollection.Folder = null;
            NetCollection.Clear();
            LocalStorage.Clear();
            ApplicationData.Current.LocalSettings.Values.Remove("PushChannel");
            AppData.access_token = "";
            BGAgent.UnRegisterAll();
            // App.ovm is null after logout, so any later reader has to handle null until it is
            // assigned again.
            App.ovm.Dispose();
            App.ovm = null;
            App.NeedCheckOfflineItems = false;
            NetCollection.NeedUpdate = false;
            App.NeedUpdateOfflineItems = false;
            AppData.ShowWizzard = false;
            // Writes the running build's version as the stored Version value.
            ApplicationData.Current.LocalSettings.Values["Version"] = App.ver;
        }

        public static void ClearOldNetListCache()
        {
            // Each key is removed only if present, so calling this when neither key exists changes
            // nothing.
            if (IsolatedStorageSettings.ApplicationSettings.Contains("FoldersCache"))
                IsolatedStorageSettings.ApplicationSettings.Remove("FoldersCache");
            if (IsolatedStorageSettings.ApplicationSettings.Contains("cacheNetList3"))
                IsolatedStorageSettings.ApplicationSettings.Remove("cacheNetList3");
        }

        public static void ShowLastError()
        {

        }
    }
}
