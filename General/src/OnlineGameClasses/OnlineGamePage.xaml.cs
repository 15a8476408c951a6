/*
 * A Windows Phone page for one online game session that shows chat, the map, neighbours, science,
 * hiring and country figures, all bound to the view model held by App. Navigating to the page
 * subscribes it to the view model's turn, win and loss events and then activates the view model
 * with the page's Dispatcher. Loaded builds the neighbour list items and wires the hire sliders
 * before the first UpdateUI. The turn buttons are disabled when a move is sent and re-enabled only
 * after the map redraw that UpdateUI queues. The back key closes any open overlay before it offers
 * to quit.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using General.GameClasses;
using General.Utils;
using General.LangRes;
using General.UI;
using System.Windows.Data;
using General.ViewModels;

namespace General.OnlineGameClasses {
    public partial class OnlineGamePage : PhoneApplicationPage {
        /// <summary>
        /// The page does not create its view model; every instance of this page reads the same
        /// object from App.OnlineGameVM.
        /// </summary>
        private OnlineGameViewModel viewModel = App.OnlineGameVM;

        public OnlineGamePage() {
            InitializeComponent();
            // Setting DataContext lets the XAML bindings resolve against the view model.
            DataContext = viewModel;
        }

        #region EventHandlers

        /// <summary>
        /// No empty-text check happens here, so whatever the box holds goes to SendChatMessage
        /// before the box is cleared.
        /// </summary>
        void SendBtn_Click(object sender, RoutedEventArgs e) {
            viewModel.SendChatMessage(ChatMessageTB.Text);
            ChatMessageTB.Text = "";
        }

        /// <summary>
        /// Works like SendBtn_Click, but for the second chat box and its own button.
        /// </summary>
        void SendBtn2_Click(object sender, RoutedEventArgs e) {
            viewModel.SendChatMessage(ChatMessageTB2.Text);
            ChatMessageTB2.Text = "";
        }

        /// <summary>
        /// Enter reuses the button handler with null arguments, which it never reads, and then
        /// calls Focus() to move focus to the page and away from the text box.
        /// </summary>
        void ChatMessageTB2_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Enter) {
                SendBtn2_Click(null, null);
                Focus();
            }
        }
        void ChatMessageTB_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Enter) {
                SendBtn_Click(null, null);
                Focus();
            }
        }

        /// <summary>
        /// Scrolls both chat views to the bottom. For example, an extent of 800 and a viewport of
        /// 300 give an offset of 500, which leaves the last line visible.
        /// </summary>
        void ChatTB_SizeChanged(object sender, SizeChangedEventArgs e) {
            ChatScroll.ScrollToVerticalOffset(ChatScroll.ExtentHeight - ChatScroll.ViewportHeight);
            ChatScroll2.ScrollToVerticalOffset(ChatScroll2.ExtentHeight - ChatScroll2.ViewportHeight);
        }

        void viewModel_PlayerWin(object state) {
            App.GotoVictoryPage();
        }

        void viewModel_PlayerLost(object state) {
            App.GotoDefeatPage();
        }

        /// <summary>
        /// On each new turn, every tab is refreshed and the pivot returns to the map.
        /// </summary>
        void ViewModelNextTurn(object state) {
            UpdateUI();
            MainPivot.SelectedItem = MapItem;
        }

        /// <summary>
        /// The default back navigation is always cancelled. Each press closes one overlay, the
        /// fight panel first and then the save screen. Only when neither is visible does it ask to
        /// quit; OK leaves the game and opens the hall, and Cancel stays on the page.
        /// </summary>
        private void PhoneApplicationPage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e) {
            e.Cancel = true;
            if (FightInfoPanel.Visibility == Visibility.Visible) {
                FightInfoPanel.Visibility = Visibility.Collapsed;
                return;
            }
            if (Scr_Save.Visibility == Visibility.Visible) { 
                Scr_Save.Visibility = Visibility.Collapsed;
                return;
            }
            MessageBoxResult res = MessageBox.Show(Lang.ReallyQuit, Lang.Quit, MessageBoxButton.OKCancel);
            if (res == MessageBoxResult.OK) {
                viewModel.LeaveGame();
                App.GotoOnlineHallPage();
            }
        }
        #endregion

        protected override void OnNavigatedTo(NavigationEventArgs e) {
            base.OnNavigatedTo(e);
            // Subscribed while the page is shown (OnNavigatedFrom unsubscribes), so pages left behind don't react.
            viewModel.NextTurn += new UpdateEvent(ViewModelNextTurn);
            viewModel.PlayerLost += new UpdateEvent(viewModel_PlayerLost);
            viewModel.PlayerWin += new UpdateEvent(viewModel_PlayerWin);
            // The handlers are attached before Activate, so any event the view model raises from
            // this point on reaches this page.
            viewModel.Activate(Dispatcher);
            // Only the full version resizes the events list to a height of 298 with side margins
            // of 24. The trial version keeps the layout from the XAML.
            if (!App.IsTrial) {
                EventsLB.Height = 298;
                EventsLB.Margin = new Thickness(24, 0, 24, 0);
            }


        }

        /// <summary>
        /// Removes the same three handlers that OnNavigatedTo added.
        /// </summary>
        protected override void OnNavigatedFrom(NavigationEventArgs e) {
            viewModel.NextTurn -= ViewModelNextTurn;
            viewModel.PlayerLost -= viewModel_PlayerLost;
            viewModel.PlayerWin -= viewModel_PlayerWin;
        }
        /// <summary>
        /// Items are indexed by country ID. Index 0 stays null, and the array has room for IDs 1 to
        /// 20.
        /// </summary>
        ListBoxItem[] NeibListItems;
        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e) {

            // Music starts only when it is permitted and the user setting has it switched on.
            if (!MusicManager.MusicNotAllowed && AppSettings.IsMusicOn) {
                MusicManager.StartPlay();
            }
            // The header flag is picked by Game.CurTurn, while UpdateInfo picks its flag by
            // CurCountry.ID.
            FlagRect.Fill = genUtils.GetCountryFlag(Game.CurTurn);
            CountryFlagNameTB.Text = Game.CurCountry.Name;

            NeibListItems = new ListBoxItem[21];

            // One item is built per country, for IDs 1 up to and including countriesNum, and
            // UpdateNeibsList reuses these items on every refresh.
            for (int i = 1; i <= Game.world.countriesNum; i++) {
                NeibListItems[i] = new ListBoxItem() { Content = new CountryItem(i) };
            }

            // Each slider receives fire, hire and getter delegates from genUtils. This happens
            // before UpdateUI, which calls SetHireState through UpdateHire.
            SoldierSlider.SetDelegates(new Fire(genUtils.FireSoldiers), new Hire(genUtils.HireSoldiers), new Getter(genUtils.GetSoldiers));
            ScientistSlider.SetDelegates(new Fire(genUtils.FireScientists), new Hire(genUtils.HireScientists), new Getter(genUtils.GetScientists));
            ShipSlider.SetDelegates(new Fire(genUtils.SellShips), new Hire(genUtils.BuyShips), new Getter(genUtils.GetShips));
            UpdateUI();
        }


        private void MainPivot_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // Ads are hidden on the map and science tabs and shown on every other tab.
            if (MainPivot.SelectedItem == MapItem || MainPivot.SelectedItem == ScienceItem) {
                Ads.Visibility = Visibility.Collapsed;
            } else {
                Ads.Visibility = Visibility.Visible;
            }


            // Only the tab being opened is refreshed. The info animation runs only while the info
            // tab is selected.
            if (MainPivot.SelectedItem == HireItem) {
                UpdateHire();
            } else if (MainPivot.SelectedItem == InfoItem) {
                UpdateInfo();
                StoryboardInfoText.Begin();
            } else {
                StoryboardInfoText.Stop();
                if (MainPivot.SelectedItem == WarlordsItem) {
                    warlordsPage.Update();
                }
            }
        }

        private void EventsLB_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            GenEvent evt = EventsLB.SelectedItem as GenEvent;
            // Only events that carry fightInfo open the panel. Clearing the selection lets the
            // same entry be tapped again; the SelectionChanged that the clearing raises finds a
            // null item and does nothing.
            if (evt != null) {
                if (evt.fightInfo != null) {
                    FightInfoPanel.Show(new ExtendedFightInfo(evt.fightInfo));
                    EventsLB.SelectedItem = null;
                }
            }
        }

        private void RemoveAllBtn_Click(object sender, RoutedEventArgs e) {
            Game.CurCountry.Eco.RemoveAllScientists();
            // The binding made earlier still points at the same Eco object, so passing false
            // refreshes the science blocks without rebinding.
            UpdateScience(false);
        }

        private void NextButton_Click(object sender, RoutedEventArgs e) {
            // Both buttons stay disabled so the turn cannot be sent twice; the next UpdateUI turns
            // them back on.
            PassButton.IsEnabled = NextButton.IsEnabled = false;
            viewModel.TurnDone();
        }

        private void PassButton_Click(object sender, RoutedEventArgs e) {
            PassButton.IsEnabled = NextButton.IsEnabled = false;
            viewModel.PassTurn();
        }
        #region UpdateElements
        /// <summary>
        /// The map draw is queued through BeginInvoke, so it runs after the current handler and
        /// after the synchronous updates below. The buttons come back on only once that drawing has
        /// finished.
        /// </summary>
        public void UpdateUI() {
            NextButton.IsEnabled = false;
            PassButton.IsEnabled = false;
            Dispatcher.BeginInvoke(delegate() {
                WorldDrawer.DrawMap(GenMap.MapCanvas, Game.world, true, true, true);
                NextButton.IsEnabled = true;
                PassButton.IsEnabled = true;
            });
            UpdateNeibsList();
            UpdateScience();
            warlordsPage.Update();
            UpdateHire();
            UpdateInfo();
        }

        public void UpdateHire() {
            SoldierSlider.SetHireState();
            ScientistSlider.SetHireState();
            ShipSlider.SetHireState();
        }

        /// <summary>
        /// Rebuilds the list with the current country first, followed by its neighbours ordered by
        /// territory, largest first.
        /// </summary>
        public void UpdateNeibsList() {
            NeibsList.Items.Clear();
            NeibsList.Items.Add(NeibListItems[Game.CurCountry.ID]);
            // ID 0 is removed from the country's own Neighbors list, which changes the game data.
            // Remove deletes only the first 0, so the loop below also skips any 0 that remains.
            if (Game.CurCountry.Neighbors.Contains(0))
                Game.CurCountry.Neighbors.Remove(0);
            Game.CurCountry.Neighbors.Sort(
              delegate(int c1, int c2) {
                  // The comparer sorts in descending order. For neighbours 3 with territory 5 and
                  // 7 with territory 12, comparing 3 with 7 gives 12 - 5 = 7, which is positive,
                  // so 7 comes first.
                  return Game.world.Countries[c2].TerrQuantity - Game.world.Countries[c1].TerrQuantity;
              }
              );
            foreach (int i in Game.CurCountry.Neighbors) {
                if (i == 0)
                    continue;
                if (i != Game.CurCountry.ID)
                    NeibsList.Items.Add(NeibListItems[i]);
            }
        }

        public void UpdateScience(bool IsNeedRebind=true) {

            if (IsNeedRebind) {
                // Rebinding points the idle-scientists label at the Eco object of whichever
                // country is current now.
                Binding idleSciBinding = new Binding("FreeScientists");
                idleSciBinding.Source = Game.CurCountry.Eco;
                IdleSciLbl.SetBinding(TextBlock.TextProperty, idleSciBinding);
            }

           PopulationScienceBlock.Update(Game.CurCountry.science.PopulationDense);
           PopGrowthScienceBlock.Update(Game.CurCountry.science.PopGrowth);
           AgriScienceBlock.Update(Game.CurCountry.science.Agriculture);
           MoneyScienceBlock.Update(Game.CurCountry.science.Monetary);
           FishScienceBlock.Update(Game.CurCountry.science.Fishery);
           NavyScienceBlock.Update(Game.CurCountry.science.Navy);
           WarScienceBlock.Update(Game.CurCountry.science.WarTech);
           ScienceScienceBlock.Update(Game.CurCountry.science.Scientific);
        }

        public void UpdateInfo() {
            FlagImage.Fill = genUtils.GetCountryFlag(Game.CurCountry.ID);
            YearTB.Text = turn.Text = Game.CurYear + " " + Lang.Year;
            territory.Text = Lang.Territory + " " + Game.CurCountry.TerrQuantity + Lang.sq_mi;
            maxpop.Text = Lang.Max_Population + " " + Game.CurCountry.Eco.MaxPopulation;

            CountryNameTB.Text = Game.CurCountry.Name;
            PopulationTB.Text = "" + Game.CurCountry.Eco.Population;
            PeasantTB.Text = "" + Game.CurCountry.Eco.Peasants;
            ScientistsTB.Text = "" + Game.CurCountry.Eco.Scientists;
            SoldiersTB.Text = "" + Game.CurCountry.Eco.Soldiers;
            ShipsTB.Text = "" + Game.CurCountry.Eco.Ships;
            // Each ship counts as ten seamen, so 4 ships show as 40.
            SeamenTB.Text = "" + (Game.CurCountry.Eco.Ships * 10);
            MoneyTB.Text = "" + Game.CurCountry.Eco.Money;


            PopulationGrowthLbl.Text = "+" + Game.CurCountry.Eco.PeopleInc;
            GrainIncomeTB.Text = "+" + Game.CurCountry.Eco.GrainInc + "T";
            FishIncomeTB.Text = "+" + Game.CurCountry.Eco.FishInc + "T";


            ScienceExpenseTB.Text = "-" + Game.CurCountry.Eco.ScienceExp;
            SoldiersExpenseTB.Text = "-" + Game.CurCountry.Eco.ArmyExp;
            FleetExpenseTB.Text = "-" + Game.CurCountry.Eco.FleetExp;

            // A balance of zero counts as positive and shows "+$0". A balance of -150 shows as
            // "-$150" in red.
            if (Game.CurCountry.Eco.Balance >= 0) {
                BalanceTB.Text = "+$" + Game.CurCountry.Eco.Balance;
                BalanceTB.Foreground = (Brush)Application.Current.Resources["PhoneForegroundBrush"];
            } else {
                BalanceTB.Text = "-$" + Math.Abs(Game.CurCountry.Eco.Balance);
                BalanceTB.Foreground = new SolidColorBrush(Colors.Red);
            }
        }
        #endregion
    }
}
