using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Phone.Shell;
using Tracking;

namespace App.Lifecycle
{
    /// <summary>
    /// Turns phone lifecycle events into Connected, Disconnected, Updated and Closed. While
    /// IsOnline is true, it also forwards unhandled and unobserved task exceptions as
    /// UnhandledError.
    /// </summary>
    internal class PhoneAppHost : IApplicationLifetimeSource
    {
        bool exceptionInterseptionEnabled = true;

        public PhoneAppHost()
        {
            var phoneApplicationService = PhoneApplicationService.Current;
            // With no current service, no lifecycle events are ever raised.
            if (null != phoneApplicationService)
            {
                phoneApplicationService.Launching += OnApplicationLaunching;
                phoneApplicationService.Closing += OnApplicationClosing;
                phoneApplicationService.Activated += OnApplicationActivated;
                phoneApplicationService.Deactivated += OnApplicationDeactivated;
            }
            // The field starts true, so the setter would skip this as unchanged. The handlers must
            // be hooked here explicitly.
            UpdateExceptionInterceptionLogic(IsOnline);
        }

        public bool IsOnline
        {
            get { return exceptionInterseptionEnabled; }
            set
            {
                // Only a real change re-hooks the handlers.
                if (exceptionInterseptionEnabled == value)
                {
                    return;
                }
                exceptionInterseptionEnabled = value;
                UpdateExceptionInterceptionLogic(value);
            }
        }

        private void UpdateExceptionInterceptionLogic(bool isEnabled)
        {
            var app = Application.Current;
            // Nothing is hooked without an application; a later change of IsOnline tries again.
            if (null == app)
            {
                return;
            }
            // Queued on the UI dispatcher, so capture starts only after this call returns.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    // Detaching first keeps at most one subscription each. Repeated enables never
                    // report an error twice.
                    app.UnhandledException -= OnApplicationUnhandledException;
                    TaskScheduler.UnobservedTaskException -= OnUnobservedTaskException;
                    if (isEnabled)
                    {
                        app.UnhandledException += OnApplicationUnhandledException;
                        TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
                    }
                });
        }

        private void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            OnUnhandledError(new ErrorEventArgs(e.Exception));
        }

        private void OnApplicationUnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            OnUnhandledError(new ErrorEventArgs(e.ExceptionObject));
        }

        public event EventHandler Connected;

        protected virtual void OnLaunching()
        {
            // A local copy keeps a concurrent unsubscribe from nulling the handler between the
            // check and the call.
            var handler = Connected;
            if (null != handler)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public event EventHandler Disconnected;

        protected virtual void OnClosing()
        {
            var handler = Disconnected;
            if (null != handler)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public event EventHandler Updated;

        protected virtual void OnActivated()
        {
            var handler = Updated;
            if (null != handler)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public event EventHandler Closed;

        protected virtual void OnDeactivated()
        {
            var handler = Closed;
            if (null != handler)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public event EventHandler<ErrorEventArgs> UnhandledError;

        protected virtual void OnUnhandledError(ErrorEventArgs e)
        {
            var handler = UnhandledError;
            if (null != handler)
            {
                handler(this, e);
            }
        }

        private void OnApplicationLaunching(object sender, LaunchingEventArgs e)
        {
            OnLaunching();
        }

        private void OnApplicationClosing(object sender, ClosingEventArgs e)
        {
            OnClosing();
        }

        private void OnApplicationActivated(object sender, ActivatedEventArgs e)
        {
            OnActivated();
        }

        private void OnApplicationDeactivated(object sender, DeactivatedEventArgs e)
        {
            OnDeactivated();
        }
    }
}
