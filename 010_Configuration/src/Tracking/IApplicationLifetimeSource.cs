using System;

namespace Tracking
{
    /// <summary>
    /// UnhandledError carries ErrorEventArgs, while the other four events use the plain
    /// EventHandler signature.
    /// </summary>
    internal interface IApplicationLifetimeSource
    {
        bool IsOnline { get; set; }

        event EventHandler Connected;

        event EventHandler Disconnected;

        event EventHandler Updated;

        event EventHandler Closed;

        event EventHandler<App.Lifecycle.ErrorEventArgs> UnhandledError;
    }
}
