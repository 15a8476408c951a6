using System;
using System.Windows;

namespace TorranorAdLocation
{
    /// <summary>
    /// Finds the device's position for the ads once and reports it through Done, on the UI thread.
    /// No location service can be had on this host, so Done carries no location.
    /// </summary>
    public class IaLocationClass
    {
        public event EventHandler<IaLocationEventArgs> Done;
        private bool isDone;

        public void StartWatchLocation()
        {
            Deployment.Current.Dispatcher.BeginInvoke(() => OnDone(null));
        }

        private void OnDone(string location)
        {
            if (isDone)
                return;
            isDone = true;
            if (Done != null)
                Done(this, new IaLocationEventArgs(location));
        }
    }
}
