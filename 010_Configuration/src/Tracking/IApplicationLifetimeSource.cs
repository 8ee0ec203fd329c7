using System;

namespace Tracking
{
    /// <summary>
    /// Changed carries ChangeArgs, while the other four events use the plain EventHandler
    /// signature.
    /// </summary>
    internal interface IApplicationLifetimeSource
    {
        bool IsOnline { get; set; }

        event EventHandler Connected;

        event EventHandler Disconnected;

        event EventHandler Updated;

        event EventHandler Closed;

        event EventHandler<global::B.ChangeArgs> Changed;
    }
}
