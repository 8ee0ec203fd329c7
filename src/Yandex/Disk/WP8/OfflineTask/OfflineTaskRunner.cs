/*
 * Runs as a background task that loads saved settings and, if any exist, syncs them through the
 * offline helper, holding a deferral until done.
 */
using System;
using Windows.ApplicationModel.Background;
using Windows.Storage;

namespace Yandex.Disk.WP8.OfflineTask
{
    public sealed class OfflineTaskRunner: IBackgroundTask
    {
        static BackgroundTaskCanceledEventHandler _cancelInfo = (s, e) => { };
        async public void Run(IBackgroundTaskInstance taskInstance)
        {
                if (taskInstance == null) return;
                // The deferral keeps the task alive across the awaits below, because async void
                // Run returns to the caller at the first await.
                var deferral = taskInstance.GetDeferral();
                if (deferral == null) return;
                taskInstance.Canceled += _cancelInfo;

                var settings = await SettingsContainer.LoadSettingsAsync();
                {
                    if (settings != null)
                    {
                        await OfflineTaskHelper.SyncSettingAsync(settings);
                    }
                }

                // Completed only after the sync finishes, which lets the system end the task.
                deferral.Complete();

                EndInfo();
        }

        private void EndInfo()
        {

        }
    }
}
