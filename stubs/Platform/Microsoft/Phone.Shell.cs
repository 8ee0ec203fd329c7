// Stand-in for Microsoft.Phone.Shell.PhoneApplicationService: the app's lifecycle events and its state.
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
    }

    public class LaunchingEventArgs : EventArgs { }
    public class ClosingEventArgs : EventArgs { }
    public class DeactivatedEventArgs : EventArgs { }

    public class ActivatedEventArgs : EventArgs
    {
        public bool IsApplicationInstancePreserved { get; internal set; }
    }
}
