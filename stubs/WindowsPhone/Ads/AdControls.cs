// Part of the plain stand-in of the Windows Phone platform: ad controls; no ad network exists here, so each shows nothing and reports that it has no ad.
using System;
using System.Windows.Controls;

namespace Microsoft.Advertising
{
    public class AdErrorEventArgs : EventArgs
    {
        public AdErrorEventArgs(Exception error) { Error = error; }
        public Exception Error { get; }
    }
}

namespace Microsoft.Advertising.Mobile.UI
{
    // Like the real control, it asks for an ad once the page runs; the answer is always an error.
    public class AdControl : Control
    {
        public AdControl(string applicationId, string adUnitId, bool isAutoRefreshEnabled)
        {
            Console.WriteLine("[ads] Microsoft AdControl app=" + applicationId + " unit=" + adUnitId + " refresh=" + isAutoRefreshEnabled);
            Dispatcher.BeginInvoke(() => ErrorOccurred?.Invoke(this, new AdErrorEventArgs(new InvalidOperationException("No ad available"))));
        }

        public bool IsAutoCollapseEnabled { get; set; }

        public event EventHandler<AdErrorEventArgs> ErrorOccurred;
    }
}

namespace MobFox.Ads
{
    public class NoAdEventArgs : EventArgs { }

    public delegate void NoAdEventHandler(object sender, NoAdEventArgs args);

    // Asks for an ad once the page runs; the answer is always "no ad".
    public class AdControl : Control
    {
        public AdControl()
        {
            Dispatcher.BeginInvoke(() =>
            {
                Console.WriteLine("[ads] MobFox AdControl publisher=" + PublisherID + ": no ad");
                NoAd?.Invoke(this, new NoAdEventArgs());
            });
        }

        public string PublisherID { get; set; }

        public event NoAdEventHandler NoAd;
    }
}

namespace AdDuplex
{
    // The last one AdHell falls back to; it has no event and simply shows nothing.
    public class AdControl : Control
    {
        public AdControl() => Dispatcher.BeginInvoke(() => Console.WriteLine("[ads] AdDuplex AdControl app=" + AppId + " refresh=" + RefreshInterval));

        public string AppId { get; set; }
        public int RefreshInterval { get; set; }
    }
}
