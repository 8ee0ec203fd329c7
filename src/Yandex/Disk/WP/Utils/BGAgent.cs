/*
 * Registers and removes two recurring Windows background tasks, one for automatic upload and one
 * for offline work, each of which runs only when internet is available. Each registration's task
 * GUID is saved in local settings under a fixed key. Later lookups resolve that key against the
 * system's list of registered tasks.
 */
using System;
using Windows.ApplicationModel.Background;
using Windows.Storage;
using System.Windows;

namespace Yandex.Disk.WP.Utils
{
    public static class BGAgent
    {
		public static bool IsRegistered(string taskName)
		{
			// Both checks matter, because a saved id stays in settings after its task is
			// unregistered.
			return ApplicationData.Current.LocalSettings.Values.ContainsKey(taskName) &&
			BackgroundTaskRegistration.AllTasks.ContainsKey((Guid)ApplicationData.Current.LocalSettings.Values[taskName]);
		}

		public static IBackgroundTaskRegistration GetTask(string taskName)
		{
			// Any failure, such as a bad stored value, falls through to null.
			try
			{
				if (ApplicationData.Current.LocalSettings.Values.ContainsKey(taskName))
					return BackgroundTaskRegistration.AllTasks[(Guid)ApplicationData.Current.LocalSettings.Values[taskName]];
			}
			catch
			{
				
			}
			return null;
		}

		/// <summary>
		/// Being async void, this returns at the first await, so registration finishes later and
		/// callers cannot observe its errors.
		/// </summary>
		public async static void RegisterAutoupload()
		{
			if (!IsRegistered("AutouploadTask.TaskId"))
			{
				var requestStatus = await BackgroundExecutionManager.RequestAccessAsync();

				if (requestStatus != BackgroundAccessStatus.Denied)
				{
					var task = new BackgroundTaskBuilder() {Name = "Yandex.Disk.AutouploadTask", TaskEntryPoint = "Yandex.Disk.WP8.AutouploadTask.BackgroundUploadTask"};
					task.AddCondition(new SystemCondition(SystemConditionType.InternetAvailable));
					// Fires every 30 minutes, and false makes it repeat instead of running once.
					task.SetTrigger(new TimeTrigger(30, false));

					// Register task
					var registration = task.Register();
					// The saved id is what keeps later calls from registering a duplicate.
					ApplicationData.Current.LocalSettings.Values["AutouploadTask.TaskId"] = registration.TaskId;
				}
			}
		}

		public async static void RegisterOffline()
		{
			if (!IsRegistered("OfflineTask.TaskId"))
			{
				var requestStatus = await BackgroundExecutionManager.RequestAccessAsync();

				if (requestStatus != BackgroundAccessStatus.Denied)
				{
					var task = new BackgroundTaskBuilder() { Name = "Yandex.Disk.OfflineTask", TaskEntryPoint = "Yandex.Disk.WP8.OfflineTask.OfflineTaskRunner" };
					task.AddCondition(new SystemCondition(SystemConditionType.InternetAvailable));
					// Repeats every 120 minutes.
					task.SetTrigger(new TimeTrigger(120, false));

					// Register task
					var registration = task.Register();
					ApplicationData.Current.LocalSettings.Values["OfflineTask.TaskId"] = registration.TaskId;
				}
			}
		}

		public static void RegisterAll()
		{
			RegisterOffline();
			if (WebDav.AutoUploader.IsEnabled)
			   RegisterAutoupload();
		}

		public static void UnRegisterAll()
		{
			// Cancels and removes every task the app has registered, and leaves the saved ids in
			// settings.
			foreach (var task in BackgroundTaskRegistration.AllTasks.Values)
			{
				task.Unregister(true);
			}
		}

		public static void UnRegisterAutoupload()
		{
			UnRegister("AutouploadTask.TaskId");
		}

		public static void UnRegisterOffline()
		{
			UnRegister("OfflineTask.TaskId");
		}

		public static void UnRegister(string taskName)
		{
			var task = GetTask(taskName);
			if (task != null)
				task.Unregister(true);
		}
    }
}
