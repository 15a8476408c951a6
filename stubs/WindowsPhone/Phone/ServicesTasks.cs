// Part of the plain stand-in of the Windows Phone platform: launchers and the store; they record and print what they were asked.
using System;
using System.Collections.Generic;

namespace Microsoft.Phone.Tasks
{
    // What the launchers were asked to show, oldest first, e.g. "WebBrowserTask.Show uri=http://...".
    public static class TaskLog
    {
        public static readonly List<string> Shown = new List<string>();

        internal static void Show(string what)
        {
            lock (Shown) Shown.Add(what);
            Console.WriteLine("[task] " + what);
        }
    }

    public enum MarketplaceContentType
    {
        Applications
    }

    public sealed class WebBrowserTask
    {
        public Uri Uri { get; set; }
        public void Show() => TaskLog.Show("WebBrowserTask.Show uri=" + Uri);
    }

    public sealed class MarketplaceReviewTask
    {
        public void Show() => TaskLog.Show("MarketplaceReviewTask.Show");
    }

    public sealed class MarketplaceDetailTask
    {
        public string ContentIdentifier { get; set; }
        public MarketplaceContentType ContentType { get; set; }
        public void Show() => TaskLog.Show("MarketplaceDetailTask.Show id=" + ContentIdentifier + " type=" + ContentType);
    }

    public sealed class ShareLinkTask
    {
        public Uri LinkUri { get; set; }
        public string Message { get; set; }
        public void Show() => TaskLog.Show("ShareLinkTask.Show uri=" + LinkUri + " message=" + Message);
    }
}

namespace Microsoft.Phone.Marketplace
{
    // The store is not reachable here: the application is never bought.
    public sealed class LicenseInformation
    {
        private static bool trial = true;

        public bool IsTrial() => trial;
    }
}
