// Stand-in for WinRT Windows.ApplicationModel.Background: the app's background task registrations, kept
// in "Settings/tasks.json" of the phone's data folder. The phone (the host) runs a registered task by
// its entry point with BackgroundTaskHost.RunAsync and waits for its deferral to complete.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.ApplicationModel.Background
{
    public enum BackgroundAccessStatus
    {
        Unspecified,
        AllowedWithAlwaysOnRealTimeConnectivity,
        AllowedMayUseActiveRealTimeConnectivity,
        Denied
    }

    public enum BackgroundTaskCancellationReason
    {
        Abort,
        Terminating,
        LoggingOff,
        ServicingUpdate
    }

    public enum SystemConditionType
    {
        Invalid,
        UserPresent,
        UserNotPresent,
        InternetAvailable,
        InternetNotAvailable
    }

    public interface IBackgroundCondition
    {
    }

    public interface IBackgroundTrigger
    {
    }

    public sealed class SystemCondition : IBackgroundCondition
    {
        public SystemCondition(SystemConditionType conditionType)
        {
            ConditionType = conditionType;
        }

        public SystemConditionType ConditionType { get; private set; }
    }

    public sealed class TimeTrigger : IBackgroundTrigger
    {
        public TimeTrigger(uint freshnessTime, bool oneShot)
        {
            // Any freshness value is kept here, while the platform rejects a time under 15 minutes
            // when the task is registered.
            FreshnessTime = freshnessTime;
            OneShot = oneShot;
        }

        public uint FreshnessTime { get; private set; }
        public bool OneShot { get; private set; }
    }

    public static class BackgroundExecutionManager
    {
        public static IAsyncOperation<BackgroundAccessStatus> RequestAccessAsync()
        {
            // This always grants access, while on the phone the result can be Denied, for example
            // when the user has barred the app's background tasks.
            return Op.Run(() => BackgroundAccessStatus.AllowedMayUseActiveRealTimeConnectivity);
        }
    }

    public interface IBackgroundTaskRegistration
    {
        Guid TaskId { get; }
        string Name { get; }
        void Unregister(bool cancelTask);
    }

    public sealed class BackgroundTaskRegistration : IBackgroundTaskRegistration
    {
        public Guid TaskId { get; set; }
        public string Name { get; set; }
        /// <summary>The class the phone starts, as the app registered it.</summary>
        public string TaskEntryPoint { get; set; }
        public uint FreshnessTime { get; set; }
        public List<SystemConditionType> Conditions { get; set; }

        static string File
        {
            get { return Path.Combine(Windows.Storage.ApplicationData.Current.LocalFolder.Path, "..", "Settings", "tasks.json"); }
        }

        static List<BackgroundTaskRegistration> Load()
        {
            return System.IO.File.Exists(File) ? JsonSerializer.Deserialize<List<BackgroundTaskRegistration>>(System.IO.File.ReadAllText(File)) : new List<BackgroundTaskRegistration>();
        }

        internal static void Save(Func<List<BackgroundTaskRegistration>, List<BackgroundTaskRegistration>> change)
        {
            lock (typeof(BackgroundTaskRegistration))
            {
                var list = change(Load());
                Directory.CreateDirectory(Path.GetDirectoryName(File));
                System.IO.File.WriteAllText(File, JsonSerializer.Serialize(list));
            }
        }

        public static IReadOnlyDictionary<Guid, IBackgroundTaskRegistration> AllTasks
        {
            get
            {
                lock (typeof(BackgroundTaskRegistration))
                    return Load().ToDictionary(r => r.TaskId, r => (IBackgroundTaskRegistration)r);
            }
        }

        public void Unregister(bool cancelTask)
        {
            // cancelTask is ignored here: a running instance is not cancelled, as the platform
            // does when the flag is true.
            Save(list => list.Where(r => r.TaskId != TaskId).ToList());
        }
    }

    public sealed class BackgroundTaskBuilder
    {
        readonly List<SystemConditionType> _conditions = new List<SystemConditionType>();
        uint _freshness;

        public string Name { get; set; }
        public string TaskEntryPoint { get; set; }

        public void AddCondition(IBackgroundCondition condition)
        {
            _conditions.Add(((SystemCondition)condition).ConditionType);
        }

        public void SetTrigger(IBackgroundTrigger trigger)
        {
            // Only a TimeTrigger is accepted here; any other trigger throws an
            // InvalidCastException. Its OneShot flag is dropped, so the registration keeps just
            // the freshness minutes.
            _freshness = ((TimeTrigger)trigger).FreshnessTime;
        }

        public BackgroundTaskRegistration Register()
        {
            var registration = new BackgroundTaskRegistration { TaskId = Guid.NewGuid(), Name = Name, TaskEntryPoint = TaskEntryPoint, FreshnessTime = _freshness, Conditions = _conditions };
            BackgroundTaskRegistration.Save(list => { list.Add(registration); return list; });
            return registration;
        }
    }

    public interface IBackgroundTask
    {
        void Run(IBackgroundTaskInstance taskInstance);
    }

    public delegate void BackgroundTaskCanceledEventHandler(IBackgroundTaskInstance sender, BackgroundTaskCancellationReason reason);

    public interface IBackgroundTaskInstance
    {
        BackgroundTaskDeferral GetDeferral();
        event BackgroundTaskCanceledEventHandler Canceled;
    }

    public sealed class BackgroundTaskDeferral
    {
        readonly TaskCompletionSource<object> _done;

        internal BackgroundTaskDeferral(TaskCompletionSource<object> done)
        {
            _done = done;
        }

        public void Complete()
        {
            _done.TrySetResult(null);
        }
    }

    /// <summary>
    /// The phone's side of a run: the task is done when Run returns without a deferral, or when its
    /// deferral is completed.
    /// </summary>
    public sealed class BackgroundTaskInstance : IBackgroundTaskInstance
    {
        readonly TaskCompletionSource<object> _done = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
        bool _deferred;

        public event BackgroundTaskCanceledEventHandler Canceled;

        public BackgroundTaskDeferral GetDeferral()
        {
            _deferred = true;
            return new BackgroundTaskDeferral(_done);
        }

        public void Cancel(BackgroundTaskCancellationReason reason)
        {
            var handler = Canceled;
            if (handler != null) handler(this, reason);
        }

        public bool Deferred { get { return _deferred; } }
        public Task Completed { get { return _done.Task; } }
    }

    public static class BackgroundTaskHost
    {
        /// <summary>
        /// Creates the task class the registration names (from the loaded assemblies), runs it, and
        /// returns once it is done; true if done within the timeout, else the task is cancelled.
        /// </summary>
        public static async Task<bool> RunAsync(BackgroundTaskRegistration registration, TimeSpan timeout)
        {
            var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(registration.TaskEntryPoint)).FirstOrDefault(t => t != null);
            if (type == null)
                throw new TypeLoadException("No class " + registration.TaskEntryPoint);
            var task = (IBackgroundTask)Activator.CreateInstance(type);
            var instance = new BackgroundTaskInstance();
            task.Run(instance);
            if (!instance.Deferred)
                return true;
            if (await Task.WhenAny(instance.Completed, Task.Delay(timeout)) == instance.Completed)
                return true;
            instance.Cancel(BackgroundTaskCancellationReason.Abort);
            return false;
        }
    }
}
