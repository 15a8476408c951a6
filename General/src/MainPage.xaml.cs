/*
 * Drives the game's main panorama page: it starts local or online games, lists saved games and
 * high scores from the local database, shows a downloaded forum feed and opens external pages. The
 * saves list and the records list are filled lazily the first time their panorama item is selected
 * after the page loads, tracked by two flags that the Loaded handler resets. Reading saves and
 * deleting saves run on worker threads and pass every list change back to the UI thread through
 * the Dispatcher. The music checkbox handlers are attached on arrival and detached on leaving, and
 * the checkbox state is written back to settings.
 */
namespace General
{
    #region Using Directives

    using System;
    using System.IO;
    using System.Data.Linq;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Imaging;
    using System.Windows.Navigation;
    using Microsoft.Phone.Controls;
    using Microsoft.Phone.Tasks;
    using System.Collections.Generic;
    using Microsoft.Xna.Framework.Media;
    using System.Threading;
    using System.Net;
    using System.Windows.Media.Animation;
    using General.SaveLoad;
    using General.Utils;
    using System.ServiceModel.Syndication;
    using System.Xml;
    using System.Collections;
    #endregion

    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// True once the matching list has been filled since the last page load;
        /// Panorama_SelectionChanged reloads a list only while its flag is false.
        /// </summary>
        bool LoadListUpdated, RecordsListUpdated;

        /// <summary>
        /// Lets the saves loader thread pass one SaveInfo to InsertSaveListItem through
        /// Dispatcher.BeginInvoke.
        /// </summary>
        public delegate void InsertSaveDelegate(SaveInfo si);

        public MainPage()
        {
            InitializeComponent();
            
            // Creates the local database on first run; a failure during creation is swallowed, so
            // the page still opens and later queries meet the missing database instead.
            using (SaveDataContext sc = new SaveDataContext())
            {
                if (!sc.DatabaseExists())
                {
                    try
                    {
                        sc.CreateDatabase();
                    }
                    catch
                    {
                    }
                }
            }
            // The purchase button is left visible only in trial mode.
            if (!App.IsTrial) Buy.Visibility = Visibility.Collapsed;
        }

        private void NewGame_Click(object sender, RoutedEventArgs e)
        {
            // Clears the online flag so the players page sets up a local game.
            General.GameClasses.Game.IsOnline = false;
            App.GotoPlayersPage();
        }
        
        private void MusicCB_Checked(object sender, RoutedEventArgs e)
        {
            General.Utils.MusicManager.StartPlay();
        }

        private void MusicCB_Unchecked(object sender, RoutedEventArgs e)
        {
            General.Utils.MusicManager.StopPlay();
            genUtils.getRankImageUri();
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Read once here; it indexes RankExp below to find the score range of the current
            // rank.
            int UserRank = AppSettings.PlayerRank;


            BitmapImage bmi = new BitmapImage() { UriSource = new Uri(genUtils.getRankImageUri(), UriKind.RelativeOrAbsolute) };
            RankImage.Source = bmi;
            Rank.Text = General.Utils.genUtils.GetRankName(-1);
            // Ranks inside RankExp have a next threshold, so the bar shows progress between the
            // previous and next thresholds; past the last threshold the bar is simply full.
            if (UserRank < AppSettings.RankExp.Length)
            {
                Scores.Text = AppSettings.GameRankScores.ToString("N0") + " | " + AppSettings.RankExp[UserRank].ToString("N0");
                // Cast to double before dividing so the fraction is not truncated to 0; e.g.
                // thresholds 1000 and 3000 with 2000 points give (2000-1000)/(3000-1000) = 0.5 of
                // the bar.
                ExpAnim.To = ((double)(AppSettings.GameRankScores - AppSettings.RankExp[UserRank - 1])) / (AppSettings.RankExp[UserRank] - AppSettings.RankExp[UserRank - 1]);
            }
            else
            {
                Scores.Text = AppSettings.GameRankScores.ToString("N0");
                ExpAnim.To = 1;
            }
            ExpStoryBoard.Begin();
            // Resetting both flags makes each list reload once, the next time its panorama item is
            // selected.
            LoadListUpdated = false;
            RecordsListUpdated = false;

            // Emptying the back stack means the Back key on this page leaves the app instead of
            // returning to an earlier game page.
            while (NavigationService.BackStack.Count() > 0)
                (App.Current as App).RootFrame.RemoveBackEntry();

            (App.Current as App).CheckTile();
        }

        private void UpdateSavesList()
        {

            // Cleared on the UI thread before the worker starts, so items queued by the worker
            // land in an empty list.
            SavedGamesLB.Items.Clear();

            Thread SaveListLoader = new Thread(() =>
                {
                    List<SaveLoad.SaveInfo> Fsaves = GetSaves().ToList();
                    // Newest first: when s2 is later than s1 the difference is positive, so s2
                    // sorts ahead; e.g. saves dated Monday and Tuesday come out Tuesday, Monday.
                    Fsaves.Sort((SaveInfo s1, SaveInfo s2) => { return (int)(s2.Date - s1.Date).TotalSeconds; });
                    // ListBox items may only be touched on the UI thread, so each save is queued
                    // to InsertSaveListItem instead of being added here.
                    for (int i = 0; i < Fsaves.Count; i++)
                        Dispatcher.BeginInvoke(new InsertSaveDelegate(InsertSaveListItem), Fsaves[i]);

                    // Set as soon as the inserts are queued, which may be before they have all run
                    // on the UI thread.
                    LoadListUpdated = true;
                });
            SaveListLoader.Start();
        }

        private void InsertSaveListItem(SaveInfo si)
        {
            // SavedGameItem keeps the SaveInfo so Load and Delete can find the stored row; the
            // grid only shows the name on the left and the short date on the right.
            SavedGameItem item = new SavedGameItem()
            {
                Info = si
            };
            Grid g = new Grid();
            g.Width = SavedGamesLB.Width-28;
            g.Children.Add(new TextBlock() { Text = si.Name, HorizontalAlignment = HorizontalAlignment.Left });
            g.Children.Add(new TextBlock() { Text = si.Date.ToShortDateString(), HorizontalAlignment = HorizontalAlignment.Right });
            item.Content = g;
            SavedGamesLB.Items.Add(item);
        }


        private void LoadButton_Click(object sender, RoutedEventArgs e)
        {
            SavedGameItem soData = SavedGamesLB.SelectedItem as SavedGameItem;
            if (soData == null)
                return;
            // Loading needs exactly one save, while the list allows several selections for
            // deleting.
            if ( SavedGamesLB.SelectedItems.Count >1)
            {
                MessageBox.Show(LangRes.Lang.Select1toLoad);
                return;
            }
            try
            {
                // GetData throws when no data row matches the save, and LoadGame may also fail;
                // the catch turns any such failure into the Cant_Load message.
                genUtils.LoadGame(GetData(soData.Info));
                App.GotoGamePage();
            }
            catch
            {
                MessageBox.Show(LangRes.Lang.Cant_Load);
            }
        }

        /// <summary>
        /// Every save header in the database, in stored order; the caller sorts them.
        /// </summary>
        public IList<SaveInfo> GetSaves()
        {
            using (SaveDataContext sc = new SaveDataContext())
            {
                IEnumerable<SaveInfo> all =
                    from SaveInfo c in sc.SaveInfos
                    select c;

                // Materialized with ToList inside the using block, because a deferred query could
                // not run once the context is disposed.
                return all.ToList();
            }
        }
        public SaveData GetData(SaveInfo si)
        {
            using (SaveDataContext sc = new SaveDataContext())
            {
                var q_saveData = from c in sc.SaveDatas
                                 where c.InfoID == si.ID
                                 select c;

                // First throws when the save has no matching data row; the Load button's catch
                // handles that.
                return q_saveData.First();
            }

        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens unless a save is selected and the user confirms with OK.
            if (!(SavedGamesLB.SelectedItem is SavedGameItem) || MessageBox.Show(LangRes.Lang.Is_Sure, LangRes.Lang.Delete_Save, MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                return;
            // Both buttons stay disabled until the worker finishes, so no load or second delete
            // starts against a list that is being rebuilt.
            DeleteButton.IsEnabled = false;
            LoadButton.IsEnabled = false;

            // Copied before Items.Clear below, which would otherwise empty the selection the
            // worker needs.
            List<SavedGameItem> items = SavedGamesLB.SelectedItems.OfType<SavedGameItem>().ToList();

            SavedGamesLB.Items.Clear();
             // A single "Deleting" placeholder occupies the list while the worker runs.
             ListBoxItem lbit = new ListBoxItem();
            Grid g = new Grid();
            g.Width = SavedGamesLB.Width;
            g.Children.Add(new TextBlock() { Text = LangRes.Lang.Deleting, HorizontalAlignment=HorizontalAlignment.Center });
            
            lbit.Content = g;
            SavedGamesLB.Items.Add(lbit);
            Thread t = new Thread(() =>
                {
                    try
                    {
                        // A failing delete ends the loop, so saves after it in the selection stay
                        // undeleted; the error message is shown on the UI thread.
                        foreach (var item in items)
                        {
                            General.Utils.genUtils.DeleteSave(item.Info.ID);
                        }
                    }
                    catch { Dispatcher.BeginInvoke(() => MessageBox.Show(LangRes.Lang.Cant_Delete)); }
                    // Runs whether or not deletion failed: it re-enables the buttons and reloads
                    // the list from the database, replacing the placeholder.
                    Dispatcher.BeginInvoke(
                        new Action(() =>
                    {
                        DeleteButton.IsEnabled = true;
                        LoadButton.IsEnabled = true;
                        UpdateSavesList();
                    })
                    );
                });
            t.Start();
        }
        #region Records
        private void Panorama_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the selection stops a save picked on an earlier visit from being loaded or
            // deleted by accident.
            if (MainPanorama.SelectedItem == LoadGameItem)
            {
                SavedGamesLB.SelectedItem = null;
                if (!LoadListUpdated)
                    UpdateSavesList();
            }
            else if (MainPanorama.SelectedItem == HallOfFameItem)
                if (!RecordsListUpdated)
                    UpdateRecList();
        }

        private void UpdateRecList()
        {
            // Unlike the saves list, records are read and pruned synchronously on the UI thread.
            RecordsLB.Items.Clear();
            using (SaveDataContext sc = new SaveDataContext())
            {
                List<SaveLoad.Record> rl = sc.Records.ToList();
                // Highest score first; returning r2.Score - r1.Score puts the larger score ahead.
                rl.Sort((Record r1, Record r2) => { return r2.Score - r1.Score; });
                for (int i = 0; i < rl.Count; i++)
                {
                    // Only the top 100 are shown, ranked from 1; every record below them is
                    // deleted, e.g. with 105 records the five lowest are removed when
                    // SubmitChanges runs.
                    if (i < 100)
                    {
                        var rec = new SaveLoad.RecordListItem(rl[i], i + 1);
                        RecordsLB.Items.Add(rec);
                    }
                    else
                        sc.Records.DeleteOnSubmit(rl[i]);
                }

                sc.SubmitChanges();
            }
            RecordsListUpdated = true;
        }

        private void RecordsLB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cast rather than a type check, so a null selection and a non-record item are both
            // ignored.
            RecordListItem r1 = RecordsLB.SelectedItem as RecordListItem;
            if (r1 == null)
                return;
            r1.ShowInfo();
        }

        private void SavedGamesLB_DoubleTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Double tap toggles: it selects every save unless all are already selected, in which
            // case it clears the selection.
            if (SavedGamesLB.SelectedItems.Count < SavedGamesLB.Items.Count)
                SavedGamesLB.SelectAll();
            else
                SavedGamesLB.SelectedItem = null;
        }
        #endregion
 
        #region Settings
        private void RateButton_Click(object sender, RoutedEventArgs e)
        {
            MarketplaceReviewTask mrt = new MarketplaceReviewTask();

            mrt.Show();
        }

        private void Buy_Click(object sender, RoutedEventArgs e)
        {
            MarketplaceDetailTask mdt = new MarketplaceDetailTask();
            // Opens the store detail page for this app; the button is only visible in trial mode.
            mdt.ContentIdentifier = "00000000-0000-0000-0000-000000000000";
            mdt.ContentType = MarketplaceContentType.Applications;
            mdt.Show();
        }

        #endregion


        #region Help Us
      

        private void FacebookIm_Click(object sender, RoutedEventArgs e)
        {
            try{
            		// Logging failures are swallowed so the browser always opens; the same pattern
            		// is used by the other link buttons below.
            		ZalnoRen.Api.LogEvent("ToFacebook");
            	}catch{}
            WebBrowserTask wbt = new WebBrowserTask() { Uri = new Uri("http://m.facebook.com/examplegame.page?v=feed") };
            wbt.Show();        
        }

        private void TwitterIm_Click(object sender, RoutedEventArgs e)
        {
            try{
            		ZalnoRen.Api.LogEvent("ToTwitter");
            	}catch{}
            WebBrowserTask wbt = new WebBrowserTask() { Uri = new Uri("http://mobile.twitter.com/examplegame") };
            wbt.Show();    
        }

        private void GalvitraIm_Click(object sender, RoutedEventArgs e)
        {
            
            try{ZalnoRen.Api.LogEvent("ToWebsite");}catch{}
            WebBrowserTask wbt = new WebBrowserTask() { Uri = new Uri("http://www.gamesite.example/") };
            wbt.Show();
        }

        private void youtubeIm_Click(object sender, RoutedEventArgs e)
        {
            try{
            		ZalnoRen.Api.LogEvent("ToYoutube");
            	}catch{}
            WebBrowserTask wbt = new WebBrowserTask() { Uri = new Uri("http://m.youtube.com/user/examplegame") };
            wbt.Show();    
        }
        #endregion


        private void PlayOnline_Click(object sender, RoutedEventArgs e)
        {
            // A negative age means the question has not been asked yet; OK stores 15 and
            // continues, Cancel stores 10, shows the disabled notice and stops.
            if (General.Utils.AppSettings.UserAge < 0)
            {
                MessageBoxResult mbr = MessageBox.Show(LangRes.Lang._047_ask13years, "", MessageBoxButton.OKCancel);
                if (mbr == MessageBoxResult.OK)
                {
                    General.Utils.AppSettings.UserAge = 15;
                }
                else
                {
                    General.Utils.AppSettings.UserAge = 10;
                    MessageBox.Show(LangRes.Lang._047_onlineDisabled);
                    return;
                }
            }
            // Checked again even after a stored decline: a user saved as 10 is asked once more,
            // and OK stores 15 and lets them through.
            if (General.Utils.AppSettings.UserAge < 13)
            {
                MessageBoxResult mbr = MessageBox.Show(LangRes.Lang._047_oldEnough, "", MessageBoxButton.OKCancel);
                if (mbr == MessageBoxResult.OK)
                {
                    General.Utils.AppSettings.UserAge = 15;
                }
                else
                {
                    General.Utils.AppSettings.UserAge = 10;
                    MessageBox.Show(LangRes.Lang._047_onlineDisabled);
                    return;
                }
            }

            // Set before navigating so the online hall sets up an online game.
            General.GameClasses.Game.IsOnline = true;
            App.GotoOnlineHallPage();
        }
        
        private void loadFeedButton_Click(object sender, RoutedEventArgs e)
        {
            WebClient client = new WebClient();
            // The handler runs when the download completes; the click returns at once.
            client.DownloadStringCompleted +=
                new DownloadStringCompletedEventHandler(
                              webClient_DownloadStringCompleted);
            client.DownloadStringAsync(new Uri("http://www.gamesite.example/index.php/en/forum/rss?format=feed"));
        }

        private void webClient_DownloadStringCompleted(object sender,
                          DownloadStringCompletedEventArgs e)
        {
            // Failed downloads and parse errors leave the current list unchanged and are not
            // reported.
            if (e.Error == null)
            {
                try
                {
                    UpdateFeedList(e.Result);
                    // Stored only after parsing succeeds, so the page state never keeps XML that
                    // failed to load; OnNavigatedTo rebuilds the list from it.
                    State["feed"] = e.Result;
                }
                catch (Exception)
                {
                }
            }
        }
      
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // The checkbox is set before the handlers are attached, so restoring the saved state
            // does not trigger MusicCB_Checked and start playback twice.
            MusicCB.IsChecked = AppSettings.IsMusicOn;
            if (MusicCB.IsChecked && AppSettings.IsMusicOn)
                MusicManager.StartPlay();
            MusicCB.Checked += MusicCB_Checked;
            MusicCB.Unchecked += MusicCB_Unchecked;
            // Rebuilds the feed from the saved XML when returning to the page with an empty list,
            // without downloading it again.
            if (State.ContainsKey("feed") && feedListBox.Items.Count == 0)
                UpdateFeedList(State["feed"] as string);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // save settings on the closing page
            General.Utils.AppSettings.IsMusicOn=MusicCB.IsChecked;
            // Detached here so the next OnNavigatedTo does not attach a second copy of each
            // handler.
            MusicCB.Checked -= MusicCB_Checked;
            MusicCB.Unchecked -= MusicCB_Unchecked;
        }

        private void UpdateFeedList(string feedXML)
        {
            // Parsing runs on the calling thread and throws on malformed XML; only the UI updates
            // are posted to the dispatcher.
            StringReader stringReader = new StringReader(feedXML);
            XmlReader reader = XmlReader.Create(stringReader);
            SyndicationFeed feed = SyndicationFeed.Load(reader);

            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                feedListBox.ItemsSource = feed.Items;
                // After the first successful load the button text changes to the refresh label.
                loadFeedButton.Content = LangRes.Lang._038_Refresh_Forum;
            });
        }

       

        private void feedListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
                    ListBox lb = (sender as ListBox);

                    if (lb == null || lb.SelectedItem == null)
                        return;

                    // Opens only the first link of the selected item; items with no links are
                    // ignored.
                    SyndicationItem item = (SyndicationItem)lb.SelectedItem;
                    if (item.Links.Count <= 0)
                        return;

                    Uri link = item.Links.FirstOrDefault().Uri;

                    WebBrowserTask wbt = new WebBrowserTask() { Uri = link };
                    wbt.Show();
        }

        private void SocButton_Click(object sender, RoutedEventArgs e)
        {
            SocWindow.Visibility = Visibility.Visible;
        }

        private void Help_Click(object sender, RoutedEventArgs e)
        {
            (App.Current as App).RootFrame.Navigate(new Uri("/InfoHelp.xaml", UriKind.Relative));
        }

        private void Rules_Click(object sender, RoutedEventArgs e)
        {
            (App.Current as App).RootFrame.Navigate(new Uri("/Help/RulesPage.xaml", UriKind.Relative));
        }
    
        private void PhoneApplicationPage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // While the social overlay is open, Back closes it instead of leaving the page.
            if (SocWindow.Visibility == Visibility.Visible)
            {
                e.Cancel = true;
                SocWindow.Visibility = Visibility.Collapsed;
            }
        }
    }
}
