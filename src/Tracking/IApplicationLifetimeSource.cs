using System;

namespace Tracking
{
    /// <summary>
    /// UnhandledError carries ErrorEventArgs, while the other four events use the plain
    /// EventHandler signature.
    /// </summary>
    internal interface IApplicationLifetimeSource
    {
        bool ExceptionInterceptionEnabled { get; set; }

        event EventHandler Launching;

        event EventHandler Closing;

        event EventHandler Activated;

        event EventHandler Deactivated;

        event EventHandler<App.Lifecycle.ErrorEventArgs> UnhandledError;
    }
}
