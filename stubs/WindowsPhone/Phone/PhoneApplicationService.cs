// Part of the plain stand-in of the Windows Phone platform: the application lifetime service; the host raises its events.
using System;
using System.Collections.Generic;

namespace Microsoft.Phone.Shell
{
    public enum IdleDetectionMode
    {
        Enabled,
        Disabled
    }

    public class LaunchingEventArgs : EventArgs { }

    public class ActivatedEventArgs : EventArgs
    {
        public ActivatedEventArgs(bool isApplicationInstancePreserved) { IsApplicationInstancePreserved = isApplicationInstancePreserved; }
        public bool IsApplicationInstancePreserved { get; }
    }

    public class DeactivatedEventArgs : EventArgs { }

    public class ClosingEventArgs : EventArgs { }

    public class PhoneApplicationService
    {
        private static PhoneApplicationService current;

        // The instance the application declares becomes the current one, as on the phone.
        public PhoneApplicationService()
        {
            current = this;
        }

        public static PhoneApplicationService Current
        {
            get { return current ?? new PhoneApplicationService(); }
        }

        public IDictionary<string, object> State { get; } = new Dictionary<string, object>();
        public IdleDetectionMode UserIdleDetectionMode { get; set; }

        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        // Host hooks: what the phone raises when the app starts, returns, goes to the background or closes.
        public void RaiseLaunching() { Launching?.Invoke(this, new LaunchingEventArgs()); }
        public void RaiseActivated(bool isAppInstancePreserved) { Activated?.Invoke(this, new ActivatedEventArgs(isAppInstancePreserved)); }
        public void RaiseDeactivated() { Deactivated?.Invoke(this, new DeactivatedEventArgs()); }
        public void RaiseClosing() { Closing?.Invoke(this, new ClosingEventArgs()); }
    }
}
