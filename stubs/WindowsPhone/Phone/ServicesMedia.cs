// Part of the plain stand-in of the Windows Phone platform: XNA's media player; it records and prints what it was asked, plays nothing.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework
{
    public static class FrameworkDispatcher
    {
        // As on the phone, the media player's events are raised from here.
        public static void Update()
        {
            Media.MediaPlayer.RaisePending();
        }
    }
}

namespace Microsoft.Xna.Framework.Media
{
    public enum MediaState
    {
        Stopped,
        Playing,
        Paused
    }

    public sealed class Song
    {
        private Song(string name, Uri uri) { Name = name; Uri = uri; }

        public string Name { get; }
        public Uri Uri { get; }

        public static Song FromUri(string name, Uri uri) => new Song(name, uri);
    }

    // Nothing else plays music here, so the game has control; a song never ends by itself.
    public static class MediaPlayer
    {
        private static MediaState state = MediaState.Stopped;
        private static bool changed;

        // What the player was asked, oldest first, e.g. "Play 1 Wargeit (Music\1.mp3)".
        public static readonly List<string> Log = new List<string>();

        public static MediaState State => state;
        public static bool GameHasControl => true;
        public static bool IsRepeating { get; set; }
        public static Song Song { get; private set; }

        public static event EventHandler<EventArgs> MediaStateChanged;

        public static void Play(Song song)
        {
            Song = song;
            Ask("Play " + song.Name + " (" + song.Uri + ")", MediaState.Playing);
        }

        public static void Stop() => Ask("Stop", MediaState.Stopped);

        public static void Pause() => Ask("Pause", state == MediaState.Playing ? MediaState.Paused : state);

        public static void Resume() => Ask("Resume", state == MediaState.Paused ? MediaState.Playing : state);

        private static void Ask(string what, MediaState next)
        {
            lock (Log) Log.Add(what);
            Console.WriteLine("[media] " + what);
            if (next != state) changed = true;
            state = next;
        }

        internal static void RaisePending()
        {
            if (!changed) return;
            changed = false;
            MediaStateChanged?.Invoke(null, EventArgs.Empty);
        }
    }
}
