/*
 * Takes a player count from a slider and a difficulty from three radio buttons. Either map button
 * stores the difficulty in AppSettings, passes the rounded player count to Game.SetPlayers and
 * then opens its map page.
 */
using System;
using System.Windows;
using Microsoft.Phone.Controls;
using General.GameClasses;
using General.Utils;

namespace General
{
    /// <summary>
    /// New offline game: how many humans play (1–5, hot-seat) and the difficulty
    /// (1 tutorial, 2 normal, 3 hard), then the random or the real map settings.
    /// </summary>
    public partial class PlayersPage : PhoneApplicationPage
    {
        /// <summary>
        /// Starts from the saved difficulty, so the page reopens with the last choice checked.
        /// </summary>
        int difficulty = AppSettings.Difficulty;

        public PlayersPage()
        {
            InitializeComponent();
            TutorialRB.IsChecked = difficulty == 1;
            NormalRB.IsChecked = difficulty == 2;
            HardRB.IsChecked = difficulty == 3;
        }

        private void PlayersSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // ValueChanged can fire while InitializeComponent is still building the page, before
            // PlayersNumTB exists, hence the null check.
            if (PlayersNumTB != null)
                PlayersNumTB.Text = PlayersNum() + "";
        }

        private int PlayersNum()
        {
            // Rounds rather than truncates, so a slider at 2.6 counts as 3 players.
            return (int)Math.Round(PlayersSlider.Value);
        }

        private void Difficulty_Checked(object sender, RoutedEventArgs e)
        {
            // Any sender other than the tutorial or hard button gives 2.
            difficulty = sender == TutorialRB ? 1 : sender == HardRB ? 3 : 2;
        }

        private void SetPlayers()
        {
            AppSettings.Difficulty = difficulty;
            Game.SetPlayers(PlayersNum());
        }

        private void RandomMapBtn_Click(object sender, RoutedEventArgs e)
        {
            // Settings are applied before navigating, so the next page already sees them.
            SetPlayers();
            App.GotoRandomMapPage();
        }

        private void RealMapBtn_Click(object sender, RoutedEventArgs e)
        {
            SetPlayers();
            App.GotoRealMapPage();
        }
    }
}
