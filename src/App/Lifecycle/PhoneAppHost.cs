/*
 * Adapts the phone platform's application service to the IApplicationLifetimeSource events. Each
 * platform lifecycle callback goes through a private handler to a protected virtual raiser, which
 * calls subscribers with EventArgs.Empty. The constructor subscribes to the service when one
 * exists, then applies the initial interception setting. Exception hooks are attached and detached
 * on the UI dispatcher, so a change of the setting takes effect only after the queued work runs.
 * Application and task-scheduler exceptions are both wrapped in ErrorEventArgs and raised through
 * the single UnhandledError raiser.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Phone.Shell;
using Tracking;

namespace App.Lifecycle
{
    /// <summary>
    /// Raises the phone's lifecycle events: Launching, Closing, Activated and Deactivated. While
    /// ExceptionInterceptionEnabled is true, it also forwards unhandled and unobserved task
    /// exceptions as UnhandledError.
    /// </summary>
    internal class PhoneAppHost : IApplicationLifetimeSource
    {
        /// <summary>
        /// Defaults to true, so a new host forwards exceptions once the constructor's queued
        /// hook-up has run.
        /// </summary>
        bool exceptionInterceptionEnabled = true;

        public PhoneAppHost()
        {
            var phoneApplicationService = PhoneApplicationService.Current;
            if (null != phoneApplicationService)
            {
                phoneApplicationService.Launching += OnApplicationLaunching;
                phoneApplicationService.Closing += OnApplicationClosing;
                phoneApplicationService.Activated += OnApplicationActivated;
                phoneApplicationService.Deactivated += OnApplicationDeactivated;
            }
            // Applies the field's default directly, because the setter's equality check would skip
            // a first assignment of true and leave nothing hooked.
            UpdateExceptionInterceptionLogic(ExceptionInterceptionEnabled);
        }

        public bool ExceptionInterceptionEnabled
        {
            get { return exceptionInterceptionEnabled; }
            set
            {
                // Returning on an equal value avoids queueing a redundant hook update on the
                // dispatcher.
                if (exceptionInterceptionEnabled == value)
                {
                    return;
                }
                exceptionInterceptionEnabled = value;
                UpdateExceptionInterceptionLogic(value);
            }
        }

        private void UpdateExceptionInterceptionLogic(bool isEnabled)
        {
            var app = Application.Current;
            // Nothing is hooked without an application; a later change of
            // ExceptionInterceptionEnabled tries again.
            if (null == app)
            {
                return;
            }
            // Detaching before attaching keeps at most one subscription of each handler, so
            // repeated enabling never forwards one exception twice; removing a handler that is not
            // attached does nothing.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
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

        /// <summary>
        /// Handled is left unchanged here, so subscribers only observe the error and the platform's
        /// own handling continues.
        /// </summary>
        private void OnApplicationUnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            OnUnhandledError(new ErrorEventArgs(e.ExceptionObject));
        }

        public event EventHandler Launching;

        protected virtual void OnLaunching()
        {
            // Copying the delegate to a local keeps the null check and the call on the same value,
            // even if the last subscriber detaches in between.
            var handler = Launching;
            if (null != handler)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public event EventHandler Closing;

        protected virtual void OnClosing()
        {
            var handler = Closing;
            if (null != handler)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public event EventHandler Activated;

        protected virtual void OnActivated()
        {
            var handler = Activated;
            if (null != handler)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public event EventHandler Deactivated;

        protected virtual void OnDeactivated()
        {
            var handler = Deactivated;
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

        /// <summary>
        /// The platform's event arguments are dropped, so subscribers get only this host as sender.
        /// </summary>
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
