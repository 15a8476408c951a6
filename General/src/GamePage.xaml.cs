/*
 * Runs the main game screen. It follows the static Game and Fight events, redraws the map, the
 * neighbour list and the science, hire and info panels for the current country, and moves play
 * from turn to turn. The constructor subscribes to the events and starts the game only when a
 * world is loaded; otherwise it returns to the main page. Loaded builds one list item per country
 * and wires the three sliders, and Unloaded drops the subscriptions. DoNextTurn adds the elapsed
 * time to the current country, advances the game and refreshes the screen. The timer restarts when
 * the player dismisses the next-turn overlay with OK.
 */
namespace General
{
    using Microsoft.Phone.Controls;
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Media;
    using GameClasses;
    using UI;
    using Utils;
    using LangRes;
    using System.Collections.Generic;

    public partial class GamePage : PhoneApplicationPage
    {
        /// <summary>
        /// Public and static, so code outside the page can read it; Loaded sets it true and
        /// Unloaded sets it false.
        /// </summary>
        public static bool IsActive = false;
        /// <summary>
        /// Indexed directly by country ID; slot 0 is never filled because IDs start at 1.
        /// </summary>
        private ListBoxItem[] NeibListItems;
        /// <summary>
        /// Reset when OK dismisses the next-turn overlay; until then it holds the time the page was
        /// created.
        /// </summary>
        DateTime TurnStartTime = DateTime.Now;
        DateTime TurnEndTime = DateTime.Now;

        // Constructor
        public GamePage()
        {
            InitializeComponent();

            Game.GameOver += new GameOverEventHandler(Game_GameOver);
            Game.NextPlayerTurn += new GameOverEventHandler(Game_NextPlayerTurn);
            Fight.Kill += new KillEventHandler(Fight_Kill);

            // A null world, or an empty first matrix cell, counts as no loaded game, and the
            // method returns before Game.Begin runs.
            if (Game.world == null || Game.world.matrix[0, 0] == null)
            {
                App.GotoMainPage();
                return;
            }
            Game.Begin();
        }

        void Game_NextPlayerTurn(Country nextPlayer)
        {
            // Living, human-controlled countries, ordered from least to most accumulated play
            // time.
            var playingCountries = (from c in Game.world.Countries
                                        where (c != null && !c.IsRuledByAI && !c.IsDead)
                                        orderby c.TimeSpentPlaying
                                        select c).ToList();
            // With fewer than two human players there is nobody to hand the device to, so no
            // overlay is shown.
            if (playingCountries.Count() < 2)
                return;

            genUtils.UpdateTimeList(TimeSpentLB, playingCountries);

            // The overlay reads Game.CurCountry and Game.CurTurn, not the nextPlayer argument.
            FlagRect.Fill = genUtils.GetCountryFlag(Game.CurCountry.ID);
            CountryFlagNameTB.Text = Game.CurCountry.Name;
            YearTB.Text = Lang.Year + " " + Game.CurYear;
            RulerNameTB.Text = Game.CurCountry.RulerName;

            NextTurnGrid.Background = genUtils.GetCountryColor(Game.CurTurn);
            NextTurnGrid.Visibility = Visibility.Visible;
        }

        void Fight_Kill(Country killer, Country dead)
        {
            // Both arguments are ignored; every kill received while subscribed goes to the defeat
            // page.
            App.GotoDefeatPage();
        }

        void Game_GameOver(Country winner)
        {
            // A win by an AI country goes back to the main page; only a human winner reaches the
            // victory page.
            if (winner.IsRuledByAI)
                App.GotoMainPage();
            else
                App.GotoVictoryPage();
        }

        private void GamePage_Loaded(object sender, RoutedEventArgs e)
        {
            if (!MusicManager.MusicNotAllowed && AppSettings.IsMusicOn)
            {
                MusicManager.StartPlay();
            }
            IsActive = true;
            // Unloaded let go of the game's events; a page shown again takes them up again, once.
            Game.GameOver -= new GameOverEventHandler(Game_GameOver);
            Game.GameOver += new GameOverEventHandler(Game_GameOver);
            Game.NextPlayerTurn -= new GameOverEventHandler(Game_NextPlayerTurn);
            Game.NextPlayerTurn += new GameOverEventHandler(Game_NextPlayerTurn);
            Fight.Kill -= new KillEventHandler(Fight_Kill);
            Fight.Kill += new KillEventHandler(Fight_Kill);
            // Формируем элементы этого списка, как только становится доступным общее колличество компаний
            NeibListItems = new ListBoxItem[Game.world.countriesNum + 1];
            for (int i = 1; i <= Game.world.countriesNum; i++)
            {
                // Создание контейнера для контрола отображения информации о стране
                NeibListItems[i] = new ListBoxItem { Content = new CountryItem(i) };
            }

            //Update UI
            UpdateUI();

            // Each slider gets three delegates for its unit type: one to remove or sell, one to
            // hire or buy, and one to read the current count.
            SoldierSlider.SetDelegates(genUtils.FireSoldiers, genUtils.HireSoldiers, genUtils.GetSoldiers);
            ScientistSlider.SetDelegates(genUtils.FireScientists, genUtils.HireScientists, genUtils.GetScientists);
            ShipSlider.SetDelegates(genUtils.SellShips, genUtils.BuyShips, genUtils.GetShips);

            // Queued on the dispatcher, so the layout pass runs after the current Loaded
            // processing has finished.
            Dispatcher.BeginInvoke(() =>
            {
                LayoutRoot.UpdateLayout();
            });
        }

        private void RemoveAllBtn_Click(object sender, RoutedEventArgs e)
        {
            Game.CurCountry.Eco.RemoveAllScientists();
            // Passes false because the FreeScientists binding already points at this country's
            // Eco, so only the science blocks need redrawing.
            UpdateScience(false);
        }

        #region Updates

        public void UpdateUI()
        {
            // Both buttons stay disabled until the queued map drawing has run, so a turn cannot be
            // ended while a draw is still pending.
            NextButton.IsEnabled = false;
            PassButton.IsEnabled = false;
            // At difficulty 2 or above only the current country and its neighbours are drawn;
            // below that the whole map is drawn.
            if (Game.Difficulty >= 2)
            {
                Dispatcher.BeginInvoke(() =>
                {
                    WorldDrawer.DrawNeibs(GenMap.MapCanvas, Game.world, Game.CurCountry, true, true);
                    NextButton.IsEnabled = true;
                    PassButton.IsEnabled = true;
                });
            }
            else
            {
                Dispatcher.BeginInvoke(() =>
                {
                    WorldDrawer.DrawMap(GenMap.MapCanvas, Game.world, true, true, true);
                    NextButton.IsEnabled = true;
                    PassButton.IsEnabled = true;
                });
            }

            UpdateNeibsList();
            UpdateScience();
            warlordsPage.Update();
            UpdateHire();
        }

        public void UpdateHire()
        {
            SoldierSlider.SetHireState();
            ScientistSlider.SetHireState();
            ShipSlider.SetHireState();
        }

        public void UpdateNeibsList()
        {
            NeibsList.Items.Clear();
            // The current country is always listed first, followed by its neighbours.
            NeibsList.Items.Add(NeibListItems[Game.CurCountry.ID]);
            // The comparator c2 minus c1 sorts by territory, largest first; for example,
            // neighbours holding 5 and 12 end up ordered 12, 5. The sort reorders the country's
            // own Neighbors list.
            Game.CurCountry.Neighbors.Sort((int c1, int c2) => 
                { return Game.world.Countries[c2].TerrQuantity - Game.world.Countries[c1].TerrQuantity; });
            foreach (var CountryID in Game.CurCountry.Neighbors)
            {
                // ID 0 and the country itself are skipped, because its own item was already added
                // at the top.
                if (CountryID != 0 && CountryID != Game.CurCountry.ID)
                {
                    NeibsList.Items.Add(NeibListItems[CountryID]);
                }
            }
        }

        public void UpdateScience(bool IsNeedRebind = true)
        {
            // The binding's Source is the current country's Eco object, which changes with each
            // turn, so it must be rebuilt after a turn change.
            if (IsNeedRebind)
            {
                var binding = new Binding("FreeScientists") { Source = Game.CurCountry.Eco };
                IdleSciLbl.SetBinding(TextBlock.TextProperty, binding);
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

        public void UpdateInfo()
        {
            FlagImage.Fill = genUtils.GetCountryFlag(Game.CurCountry.ID);
            maxpop.Text = Lang.Max_Population + " " + Game.CurCountry.Eco.MaxPopulation;
            turn.Text = Game.CurYear +" "+ Lang.Year;
            territory.Text = Lang.Territory + " " + Game.CurCountry.TerrQuantity + Lang.sq_mi;

            List<GenEvent> currentEvents = EventManager.getEventsForCountry(Game.CurCountry);

            EventsLB.Items.Clear();
            foreach (var currentEvent in currentEvents)
            {
                EventsLB.Items.Add(currentEvent);
            }

            CountryNameTB.Text = Game.CurCountry.Name;
            PopulationTB.Text = Game.CurCountry.Eco.Population + "";
            PeasantTB.Text = Game.CurCountry.Eco.Peasants + "";
            ScientistsTB.Text = Game.CurCountry.Eco.Scientists + "";
            SoldiersTB.Text = Game.CurCountry.Eco.Soldiers + "";
            ShipsTB.Text = Game.CurCountry.Eco.Ships + "";
            // Seamen are shown as ten per ship; for example, 3 ships shows 30.
            SeamenTB.Text = Game.CurCountry.Eco.Ships * 10 + "";
            MoneyTB.Text = Game.CurCountry.Eco.Money + "";
            PopulationGrowthLbl.Text = "+" + Game.CurCountry.Eco.PeopleInc;
            GrainIncomeTB.Text = "+" + Game.CurCountry.Eco.GrainInc + "T";
            FishIncomeTB.Text = "+" + Game.CurCountry.Eco.FishInc + "T";
            ScienceExpenseTB.Text = "-" + Game.CurCountry.Eco.ScienceExp + "";
            SoldiersExpenseTB.Text = "-" + Game.CurCountry.Eco.ArmyExp + "";
            FleetExpenseTB.Text = "-" + Game.CurCountry.Eco.FleetExp + "";

            // A zero or positive balance gets a "+" prefix in the theme foreground colour. A
            // negative one is written as "-" plus its absolute value in red, so -40 shows as
            // "-40".
            if (Game.CurCountry.Eco.Balance >= 0)
            {
                BalanceTB.Text = "+" + Game.CurCountry.Eco.Balance + "";
                BalanceTB.Foreground = ((Brush)Application.Current.Resources["PhoneForegroundBrush"]);
            }
            else
            {
                BalanceTB.Text = "-" + Math.Abs(Game.CurCountry.Eco.Balance) + "";
                BalanceTB.Foreground = new SolidColorBrush(Colors.Red);
            }
        }

        #endregion

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            // Only non-trial builds change the events list, giving it a fixed height of 298 and
            // side margins of 24.
            if (!App.IsTrial)
            {
                EventsLB.Height = 298;
                EventsLB.Margin = new System.Windows.Thickness(24, 0, 24, 0);
            }
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            DoNextTurn();
        }

        private void PassButton_Click(object sender, RoutedEventArgs e)
        {
            // Pass has the country's AI make this turn's moves, then ends the turn as Next does.
            Game.CurCountry.ai.DoMove();
            DoNextTurn();
        }

        private void DoNextTurn()
        {
            TurnEndTime = DateTime.Now;
            // The time between OK and this click is added; for example, OK at 10:00:00 and Next at
            // 10:02:30 adds two and a half minutes.
            Game.CurCountry.TimeSpentPlaying += TurnEndTime - TurnStartTime;
           
            Game.NextTurn();
            
            UpdateUI();
            MainPivot.SelectedItem = MapItem;
            // Called directly with nulls because the handler reads only MainPivot. This brings the
            // ad visibility and the info animation into line with the map tab.
            Pivot_SelectionChanged(null, null);
        }

        private void PhoneApplicationPage_BackKeyPress(object sender, CancelEventArgs e)
        {
            // Back never leaves the page directly. It first closes an open fight panel, then the
            // save panel, and only then asks whether to quit.
            e.Cancel = true;
            if (FightInfoPanel.Visibility == Visibility.Visible)
            {
                FightInfoPanel.Visibility = Visibility.Collapsed;
                return;
            }
            
            if (Scr_Save.Visibility == Visibility.Visible)
            {
                Scr_Save.Visibility = Visibility.Collapsed;
                return;
            }

            // If showing the message box throws, the page still goes to the main page.
            try
            {
                MessageBoxResult result = MessageBox.Show(Lang.ReallyQuit, Lang.Quit, MessageBoxButton.OKCancel);
                if (result == MessageBoxResult.OK)
                    App.GotoMainPage();
            }
            catch (Exception)
            {
                App.GotoMainPage();
            }
        }

        private void Pivot_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ads are hidden on the map and science tabs and shown on all the others.
            if (MainPivot.SelectedItem == MapItem || MainPivot.SelectedItem == ScienceItem)
            {
                Ads.Visibility = Visibility.Collapsed;
            }
            else
            {
                Ads.Visibility = Visibility.Visible;
            }

            if (MainPivot.SelectedItem == HireItem)
            {
                UpdateHire();
            }
            else if (MainPivot.SelectedItem == InfoItem)
            {
                // The info tab is refreshed on every visit, and its text animation runs only while
                // that tab is selected.
                UpdateInfo();
                StoryboardInfoText.Begin();
            }
            else
            {
                StoryboardInfoText.Stop();
                if(MainPivot.SelectedItem == WarlordsItem)
                    warlordsPage.Update();
            }
        }

        private void OKbutton_Click(object sender, RoutedEventArgs e)
        {
            NextTurnGrid.Visibility = Visibility.Collapsed;
            // Starting the timer here keeps the time spent on the hand-over overlay out of the
            // next player's total.
            TurnStartTime = DateTime.Now;
        }

        private void EventsLB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            GenEvent selected = EventsLB.SelectedItem as GenEvent;
            // Only events that carry fight details open the detail panel.
            if (selected == null || selected.fightInfo == null)
                return;
            ExtendedFightInfo extendedInfo = new ExtendedFightInfo(selected.fightInfo);
            FightInfoPanel.Show(extendedInfo);
            // Clearing the selection lets the same event be tapped again. The SelectionChanged
            // this raises finds no selected item and returns at the guard.
            EventsLB.SelectedItem = null;
        }

        private void SaveGameBtton_Click(object sender, RoutedEventArgs e)
        {
            Scr_Save.Show();
        }

        private void PhoneApplicationPage_Unloaded(object sender, RoutedEventArgs e)
        {
            IsActive = false;
            // Removing with new delegate instances works because delegates compare equal when
            // their target and method match.
            Game.GameOver -= new GameOverEventHandler(Game_GameOver);
            Game.NextPlayerTurn -= new GameOverEventHandler(Game_NextPlayerTurn);
            Fight.Kill -= new KillEventHandler(Fight_Kill);
        }
    }
}
