/*
 * Shows the victory screen. On first load it plays the fanfare, names the winner and awards rank
 * points. Offline single-player games on a difficulty other than 1 also store a Record and log a
 * "Victory" event. DealWithScores adds the points to the saved total and animates progress towards
 * the next rank. Leaving by the button or the back key goes to the online hall or the statistics
 * page.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel.Syndication;
using System.Windows;
using System.Windows.Controls;
using General.SaveLoad;

using General.GameClasses;
using General.Utils;
using System.Windows.Media.Imaging;
using General.LangRes;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;

namespace General
{
    public partial class VictoryPage : PhoneApplicationPage
    {
        /// <summary>
        /// Both hold text for the share message; ReceivedScores also marks that scoring has already
        /// happened on this page.
        /// </summary>
        string CntrNum;
        string ReceivedScores;

        public VictoryPage()
        {
            InitializeComponent();
        }

        private void WinButton_Click(object sender, RoutedEventArgs e)
        {
            Exit();
        }

        private void PhoneApplicationPage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The default back navigation is cancelled so the player always leaves through Exit.
            e.Cancel = true;
            Exit();
        }

        private void Exit()
        {
            if (Game.IsOnline)
            {
                App.GotoOnlineHallPage();
            }
            else
            {
                App.GotoStatPage();
            }
        }

        /// <summary>
        /// Adds the points to the stored total and shows the total against the next rank's
        /// threshold.
        /// </summary>
        private void DealWithScores(int receivedScr)
        {
            AppSettings.GameRankScores += receivedScr;

            int rank = AppSettings.PlayerRank;
            if (rank < AppSettings.RankExp.Length)
            {
                Scores.Text = AppSettings.GameRankScores.ToString("N0") + " | " + AppSettings.RankExp[rank].ToString("N0");
                // The bar's fill is the share of the current rank band earned so far: with
                // thresholds of 1000 and 3000 and a total of 2000, it is 0.5.
                ExpAnim.To = ((double)(AppSettings.GameRankScores - AppSettings.RankExp[rank - 1]))
                    / (AppSettings.RankExp[rank] - AppSettings.RankExp[rank - 1]);
            }
            else
            {
                // Past the last threshold there is no next target, so only the total is shown and
                // the bar fills completely.
                Scores.Text = AppSettings.GameRankScores.ToString("N0");
                ExpAnim.To = 1;
            }
            
            ExpStoryBoard.Begin();
            
            Txt_Nextlvl.Text = String.Format(Lang._031_TNL, AppSettings.RankExp[rank] - AppSettings.GameRankScores, genUtils.GetNextRankName());
            ScoresTB.Text = Lang.Scores + receivedScr;
            ReceivedScores = receivedScr + "";

            PlayerRankTB.Text = genUtils.GetRankName(-1);
            var imgsrc = new BitmapImage();
            // The same image goes into both rank image controls.
            imgsrc.UriSource = new Uri(genUtils.getRankImageUri(), UriKind.Relative);
            RankImage.Source = imgsrc;
            RankImage1.Source = imgsrc;
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            MusicManager.PlayVictoryFanfare();

            VictoryAnimation.Begin();
            // Loaded comes again when the app comes back (e.g. from sharing): the victory is scored and recorded once.
            if (ReceivedScores != null)
                return;
            if (Game.IsOnline)
            {
                // Online the winner shown is the local player's nick, since reaching this page
                // online is treated as this player winning.
                WinnerNameTB.Text = AppSettings.PlayerNick;
            }
            else
            {
                WinnerNameTB.Text = Game.Winner.RulerName;
            }
            ScoresTB.Visibility = Visibility.Visible;

            

            if (Game.IsOnline)
            {
                // Online the share message counts all countries in the world; offline it counts
                // the countries the winner destroyed.
                CntrNum = Game.world.countriesNum + "";
                DealWithScores(App.OnlineGameVM.GameEndScores);
                // Zeroed after use so the same online points can't be added a second time.
                App.OnlineGameVM.GameEndScores = 0;
            }
            else
            {
                // Difficulty 1 and games with more or fewer than one human player earn no points,
                // and no record is saved.
                if (Game.Difficulty == 1 || Game.humPlayers != 1)
                {
                    ScoresTB.Visibility = Visibility.Collapsed;
                    return;
                }
                // Save winner to a list
                using (SaveDataContext ctx = new SaveDataContext())
                {
                    Record rec = new Record{
                        CountriesDestroyed = Game.Winner.CountriesKilled,
                        SavesNum = Game.SavesCount,
                        SumSciLevs = Game.Winner.science.levelSum,
                        TotalCountries = Game.world.countriesNum,
                        WinnerName = Game.Winner.RulerName,
                        YearOfVictory = Game.CurYear
                    };
                    // CalculateScore derives the Score from the fields set above, and
                    // DealWithScores then awards that Score.
                    rec.CalculateScore();
                    DealWithScores(rec.Score);

                    CntrNum = Game.Winner.CountriesKilled + "";
                    ctx.Records.InsertOnSubmit(rec);
                    // The record is committed at once, inside the using block, before the context
                    // is disposed.
                    ctx.SubmitChanges();

                    // Logging failures are swallowed so they can't interrupt the victory screen.
                    try
                    {
                        List<ZalnoRen.Models.Parameter> eventParams = new List<ZalnoRen.Models.Parameter> 
                        {
                            new ZalnoRen.Models.Parameter("Scores", rec.Score.ToString()), 
                            new ZalnoRen.Models.Parameter("Countries num", Game.world.countriesNum.ToString()), 
                            new ZalnoRen.Models.Parameter("Difficulty", Game.Difficulty.ToString()),
                            new ZalnoRen.Models.Parameter("Map size", Game.world.size.ToString()),
                            new ZalnoRen.Models.Parameter("Year", Game.CurYear.ToString())
                        };
                        ZalnoRen.Api.LogEvent("Victory", eventParams);
                    }
                    catch (Exception) { }
                }
            }
        }

        private void ShareButton_Click(object sender, RoutedEventArgs e)
        {
            ShareLinkTask shareLinkTask = new ShareLinkTask();

            shareLinkTask.LinkUri = new Uri("http://share.example/sharedLink");
            // If no scoring took place, both fields are null, and string.Format puts empty text in
            // their place.
            shareLinkTask.Message = string.Format(Lang._030_shareMess_Victory, CntrNum, ReceivedScores);

            shareLinkTask.Show();
        }
    }
}
