/*
 * Controls background music through the XNA MediaPlayer. It respects audio already playing from
 * outside the game, cycles through nine numbered tracks as a playlist, and plays single tracks for
 * special moments. MusicNotAllowed records whether the game may take over playback; Init and
 * Resume set it. StartPlay subscribes StateChanged so that each finished track starts the next,
 * and StopPlay unsubscribes it. Turning music on or off also writes AppSettings.IsMusicOn, so the
 * choice is saved.
 */
using System;
using Microsoft.Xna.Framework.Media;
using General.LangRes;
using System.Windows;

namespace General.Utils
{
    public static class MusicManager
    {
        /// <summary>
        /// Number of the next track to play; StartPlay keeps it in the range 1 to 9.
        /// </summary>
        static int SongNumber = 1;

        public static bool MusicNotAllowed { get; private set; }


        public static void Init()
        {
            if (MediaPlayer.State == MediaState.Playing || !MediaPlayer.GameHasControl)
            {
                MusicNotAllowed = true;
                AppSettings.IsMusicOn = false;
            }
            else
            {
                MusicNotAllowed = !AppSettings.IsMusicOn;
            }
        }

        /// <summary>
        /// Advances the playlist: when playback leaves the Playing state, and music is allowed and
        /// switched on, the next track starts. Repeating playback, as PlayGameCreation sets up, is
        /// left alone.
        /// </summary>
        static void StateChanged(object sender, EventArgs e)
        {
            if(MediaPlayer.IsRepeating)
                return;
            if(MediaPlayer.State!=MediaState.Playing 
                && !MusicNotAllowed
                && AppSettings.IsMusicOn)
                StartPlay();
        }
        public static void StartPlay()
        {
            if (MusicNotAllowed)
            {
                // When other audio had control, the user is asked before the game takes over.
                // Cancel leaves everything unchanged.
                if (MessageBox.Show(Lang.Another_Music, Lang.Music, MessageBoxButton.OKCancel) !=MessageBoxResult.OK)
                    return;
                MusicNotAllowed = false;
                AppSettings.IsMusicOn = true;
            }
            MediaPlayer.IsRepeating = false;
            MediaPlayer.Play(Song.FromUri(SongNumber + " Wargeit", new Uri("Music\\" + SongNumber + ".mp3", UriKind.Relative)));
            // Cycles 1, 2, up to 9 and back to 1; after track 9 the next is (9 % 9) + 1 = 1.
            SongNumber = (SongNumber % 9) + 1;
            // Removing the handler before adding it keeps at most one StateChanged subscription,
            // however often StartPlay runs.
            MediaPlayer.MediaStateChanged -= new EventHandler<EventArgs>(StateChanged);
            MediaPlayer.MediaStateChanged += new EventHandler<EventArgs>(StateChanged);
        }

        public static void PlayLacrimosa()
        {
            if (!AppSettings.IsMusicOn)
                return;
            MediaPlayer.Play(Song.FromUri("Lacrimosa", new Uri("Music\\Lacrimosa_64.mp3", UriKind.Relative)));
        }
        
        public static void PlayVictoryFanfare()
        {
            if (!AppSettings.IsMusicOn)
                return;
            MediaPlayer.Play(Song.FromUri("Victory Wargeit", new Uri("Music\\Victory.mp3", UriKind.Relative)));
        }

        public static void PlayGameCreation()
        {
            if (!AppSettings.IsMusicOn)
                return;
            MediaPlayer.IsRepeating = true;
            MediaPlayer.Play(Song.FromUri("Creation Wargeit", new Uri("Music\\GameCreation.mp3", UriKind.Relative)));
        }
        public static void StopPlay()
        {
            if (MusicNotAllowed)
                return;
            // Unsubscribing before Stop keeps the resulting state change from starting the next
            // track.
            MediaPlayer.MediaStateChanged -= new EventHandler<EventArgs>(StateChanged);
            MediaPlayer.Stop();
            AppSettings.IsMusicOn = false;
        }


        public static void Pause()
        {
            if (MusicNotAllowed)
                return;
            MediaPlayer.Pause();
        }

        public static void Resume()
        {
            // Control is checked again on resume because other audio may have started in the
            // meantime.
            if(MediaPlayer.State==MediaState.Playing
                || !MediaPlayer.GameHasControl)
            {
                MusicNotAllowed = true;
                return;
            }
                MusicNotAllowed = !AppSettings.IsMusicOn;
                if(!MusicNotAllowed)
                MediaPlayer.Resume();
        }
    }
}
