// Stand-in for Microsoft.Phone.Shell.PhoneApplicationService: the app's lifecycle and state. The phone
// (the host or a test) raises Launching, Activated, Deactivated, Closing and ContractActivated through
// the methods named after them.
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

        /// <summary>Raised when the phone brings the app back from a picker.</summary>
        public event EventHandler<Windows.ApplicationModel.Activation.IActivatedEventArgs> ContractActivated;

        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ClosingEventArgs> Closing;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;

        public void ActivateContract(Windows.ApplicationModel.Activation.IActivatedEventArgs args) { var h = ContractActivated; if (h != null) h(this, args); }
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
