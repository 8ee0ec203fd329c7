using System.Threading.Tasks;
using WebDav;
using Yandex.Disk.WP.AlriRia;
using Yandex.Disk.WP.Models;
using Yandex.Disk.WP.Storage;

namespace Yandex.Disk.WP8.OfflineTask
{
    internal static class OfflineTaskHelper
    {
        /// <summary>
        /// Starts the offline engine in this process for the signed-in user, then brings the offline
        /// items in step with the server.
        /// </summary>
        public static async Task SyncSettingAsync(SettingsContainer settings)
        {
            WebDavData.Init(settings.Token);
            await OfflineDB.InitOrCreate();
            OfflineStorage.Init();
            OfflineDownloader.Init();
            OfflineDownloader.IsEnabled = settings.OfflineIsEnabled;
            OfflineDownloader.AnyNetwork = settings.OfflineAnyNetwork;
            if (OfflineDownloader.CanWork)
            {
                // The downloads left when the app ended are finished or started again first.
                await OfflineDownloader.FinishDownloads();
                await OfflineDownloader.RestartOld(true);
                await OfflineUpdater.Sync();
            }
        }
    }
}
