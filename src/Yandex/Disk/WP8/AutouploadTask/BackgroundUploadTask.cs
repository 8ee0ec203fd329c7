/*
 * Holds a Windows background task open while the auto-uploader works, and completes its deferral
 * once, when the uploader reports it stopped or the system cancels the task.
 */
using Windows.ApplicationModel.Background;

namespace Yandex.Disk.WP8.AutouploadTask
{
    public sealed class BackgroundUploadTask : IBackgroundTask
    {
        private BackgroundTaskDeferral _deferral;

        /// <summary>
        /// Guards the deferral, because both the stop event and cancellation can reach it, and it
        /// must be completed only once.
        /// </summary>
        private bool completed;

        public void Run(IBackgroundTaskInstance taskInstance)
        {
            _deferral = taskInstance.GetDeferral();
            taskInstance.Canceled += OnCancel;
            // Subscribed before initialising, so a stop raised during BackgroundInit still ends
            // the task.
            WebDav.AutoUploader.Stopped += AutoUploader_Stopped;
            WebDav.AutoUploader.BackgroundInit();
        }

        private void AutoUploader_Stopped(string msg = "")
        {
            if (completed)
            {
                return;
            }
            completed = true;
            _deferral.Complete();
        }

        private void OnCancel(IBackgroundTaskInstance s, BackgroundTaskCancellationReason e)
        {
            AutoUploader_Stopped("");
        }
    }
}
