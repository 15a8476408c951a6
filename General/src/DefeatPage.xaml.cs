/*
 * Shows the end screen after a player's country is destroyed, with the loser, the killer, both
 * flags, the score earned and progress toward the next rank, and then sends the player on. Loaded
 * does the scoring once, adds the score to AppSettings.GameRankScores, animates the experience bar
 * and logs an analytics event. Exit, which both the button and the back key reach, chooses between
 * the online hall, the victory page, the statistics page and returning to the running game.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using General.Utils;
using General.GameClasses;
using ZalnoRen.Models;
using Microsoft.Phone.Tasks;
using System.Net.NetworkInformation;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using General.LangRes;

namespace General
{
    public partial class DefeatPage : PhoneApplicationPage
    {
        /// <summary>
        /// Both values are kept so that ShareButton_Click can build its message, and a non-null
        /// ReceivedScores also marks that Loaded has already scored this defeat.
        /// </summary>
        String KillerName, ReceivedScores;
        public DefeatPage()
        {
            InitializeComponent();
        }

        private void LoseButton_Click(object sender, RoutedEventArgs e)
        {
            Exit();
        }

        private void PhoneApplicationPage_BackKeyPress(object sender, CancelEventArgs e)
        {
            // The default back navigation is cancelled so that Exit alone decides where to go.
            e.Cancel = true;
            Exit();
        }

        private void Exit()
        {
            if (Game.IsOnline)
            {
                App.GotoOnlineHallPage();
                return;
            }

            // This counts human-ruled countries that are still alive. The query is evaluated only
            // when Count() runs below.
            var aliveCountries = Game.world.Countries.Where(c => c != null && !c.IsDead && !c.IsRuledByAI);

            // An AI winner leads to statistics and a human winner to victory. With no winner, the
            // game continues while any human country survives, and otherwise goes to statistics.
            if (Game.Winner != null)
            {
                if (Game.Winner.IsRuledByAI)
                    App.GotoStatPage();
                else
                    App.GotoVictoryPage();
            }

            else if (aliveCountries.Count() > 0)
                App.GotoGamePage();
            else
                App.GotoStatPage();
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            MusicManager.PlayLacrimosa();
            // Loaded comes again when the app comes back (e.g. from sharing): the defeat is shown and scored once.
            if (ReceivedScores != null)
                return;
            Country c;
            int score;

            if (!Game.IsOnline)
            {
                // Offline, the defeated country comes from Fight.corpse rather than from the
                // current country.
                c = Fight.corpse;
                
                LoserNameTB.Text = c.RulerName;
                score = genUtils.CalculateDefeatScores(Game.world.size, Game.CurYear, c.science.levelSum, Game.world.countriesNum, c.CountriesKilled);
                // When Difficulty is 1 or the number of human players is not exactly one, the
                // score is hidden and set to 0, so nothing is added to the rank total.
                if (Game.Difficulty == 1 || Game.humPlayers!=1)
                {
                    ScoresTB.Visibility = Visibility.Collapsed;
                    score = 0;                    
                }
            }
            else
            {
                c = Game.CurCountry;
                LoserNameTB.Text = AppSettings.PlayerNick;                
                // The online score is read and then reset to 0 so that it is not counted again.
                score = App.OnlineGameVM.GameEndScores;
                App.OnlineGameVM.GameEndScores = 0;

            }

            PlayerFlagImage.Fill = genUtils.GetCountryFlag(c.ID);
            CountryNameTB.Text = c.Name;
            KillerName = genUtils.GetCountryName(c.KilledBy);
            CountryNameTB1.Text = KillerName;
            EnemyFlagImage.Fill = genUtils.GetCountryFlag(c.KilledBy);         
            ReceivedScores = score.ToString();
            ScoresTB.Text = Lang.Scores + score;

            AppSettings.GameRankScores += score;
            
            int tmpRank = AppSettings.PlayerRank;
            // Past the last rank threshold the bar is shown full with no target.
            if (tmpRank < AppSettings.RankExp.Length)
            {
                Scores.Text = AppSettings.GameRankScores.ToString("N0") + " | " + AppSettings.RankExp[tmpRank].ToString("N0"); 
                // The bar fills by progress within the current rank band. For example, with
                // thresholds 1000 and 3000 and a total of 2000, the fill is (2000-1000)/2000 =
                // 0.5.
                ExpAnim.To = (AppSettings.GameRankScores - AppSettings.RankExp[tmpRank - 1]) 
                                    / (double)(AppSettings.RankExp[tmpRank] - AppSettings.RankExp[tmpRank - 1]);
            }
            else
            {
                Scores.Text = AppSettings.GameRankScores.ToString("N0"); 
                ExpAnim.To = 1;
            }
            ExpStoryBoard.Begin();
            Txt_Nextlvl.Text = string.Format(Lang._031_TNL, AppSettings.RankExp[tmpRank] - AppSettings.GameRankScores, genUtils.GetNextRankName());
                
            PlayerRankTB.Text = genUtils.GetRankName(-1);            

            BitmapImage bm = new BitmapImage() { UriSource = new Uri(genUtils.getRankImageUri(), UriKind.Relative) };
            RankImage.Source = bm;
            RankImage1.Source = bm;
            StoryboardLacri.Begin();

            // Analytics failures are swallowed so that they never affect the defeat screen.
            try
            {
                var Myplist = new List<Parameter>
		                          {
			                          new Parameter("Countries num", Game.world.countriesNum.ToString()),
			                          new Parameter("Difficulty", Game.Difficulty.ToString()),
			                          new Parameter("Map size", Game.world.size.ToString()),
			                          new Parameter("Year", Game.CurYear.ToString()),
		                          };

                ZalnoRen.Api.LogEvent("Player defeated", Myplist);
            }
            catch { }
        }


        /// <summary>
        /// The shared text uses the killer name and score that Loaded stored.
        /// </summary>
        private void ShareButton_Click(object sender, RoutedEventArgs e)
        {
            ShareLinkTask task = new ShareLinkTask() 
            { 
                LinkUri = new Uri("http://share.example/sharedLink", UriKind.Absolute),
                Message = string.Format(Lang._029_shareMess_Defeat, KillerName, ReceivedScores)
            };
            task.Show();
        }
    }
}
