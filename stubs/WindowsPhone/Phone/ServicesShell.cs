// Part of the plain stand-in of the Windows Phone platform: the start tile and push channels; they record and print, send nothing.
using System;
using System.Collections.Generic;

namespace Microsoft.Phone.Shell
{
    public abstract class ShellTileData { }

    public class StandardTileData : ShellTileData
    {
        public string BackTitle { get; set; }
        public Uri BackBackgroundImage { get; set; }
    }

    // The application's own tile is always pinned; Update prints the data it is given.
    public sealed class ShellTile
    {
        private static readonly ShellTile primary = new ShellTile();

        private ShellTile() { }

        public static IEnumerable<ShellTile> ActiveTiles => new[] { primary };

        public void Update(ShellTileData data)
        {
            var std = data as StandardTileData;
            Console.WriteLine("[tile] Update backTitle=" + std?.BackTitle + " backImage=" + std?.BackBackgroundImage);
        }
    }
}

namespace Microsoft.Phone.Notification
{
    public class NotificationChannelUriEventArgs : EventArgs
    {
        public NotificationChannelUriEventArgs(Uri channelUri) { ChannelUri = channelUri; }
        public Uri ChannelUri { get; }
    }

    public class NotificationChannelErrorEventArgs : EventArgs { }

    // No push service exists here: a channel opens but never gets a URI, so ChannelUri stays null
    // and ChannelUriUpdated is never raised.
    public class HttpNotificationChannel
    {
        private static readonly Dictionary<string, HttpNotificationChannel> open = new Dictionary<string, HttpNotificationChannel>();

        public HttpNotificationChannel(string channelName) { ChannelName = channelName; }

        public string ChannelName { get; }
        public Uri ChannelUri { get; private set; }

        public event EventHandler<NotificationChannelUriEventArgs> ChannelUriUpdated;
        public event EventHandler<NotificationChannelErrorEventArgs> ErrorOccurred;

        public static HttpNotificationChannel Find(string channelName)
        {
            lock (open) return open.TryGetValue(channelName, out var c) ? c : null;
        }

        public void Open()
        {
            lock (open) open[ChannelName] = this;
            Console.WriteLine("[push] Open " + ChannelName);
        }

        public void BindToShellTile()
        {
            Console.WriteLine("[push] BindToShellTile " + ChannelName);
        }
    }
}
