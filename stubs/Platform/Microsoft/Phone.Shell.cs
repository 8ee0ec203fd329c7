// Stand-in for Microsoft.Phone.Shell.PhoneApplicationService: the app's lifecycle. The phone (the host
// or a test) raises Launching, Activated, Deactivated and Closing through the methods named after them.
using System;
using System.Collections.Generic;

namespace Microsoft.Phone.Shell
{
    public class PhoneApplicationService
    {
        static readonly PhoneApplicationService _current = new PhoneApplicationService();

        public static PhoneApplicationService Current { get { return _current; } }

        /// <summary>The app's state kept while it is deactivated.</summary>
        public IDictionary<string, object> State { get; } = new Dictionary<string, object>();

        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ClosingEventArgs> Closing;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;

        public void Launch() { var h = Launching; if (h != null) h(this, new LaunchingEventArgs()); }
        public void Close() { var h = Closing; if (h != null) h(this, new ClosingEventArgs()); }
        public void Activate(bool isApplicationInstancePreserved) { var h = Activated; if (h != null) h(this, new ActivatedEventArgs { IsApplicationInstancePreserved = isApplicationInstancePreserved }); }
        public void Deactivate() { var h = Deactivated; if (h != null) h(this, new DeactivatedEventArgs()); }
    }

    public class LaunchingEventArgs : EventArgs { }
    public class ClosingEventArgs : EventArgs { }
    public class DeactivatedEventArgs : EventArgs { }

    public class ActivatedEventArgs : EventArgs
    {
        public bool IsApplicationInstancePreserved { get; internal set; }
    }
}
