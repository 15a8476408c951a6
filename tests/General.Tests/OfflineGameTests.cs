/*
 * Drives the phone app through its host by text commands, the way a player taps, and checks the
 * screen text and the engine's static Game state after each step. Each test starts a fresh app
 * with Program.Start. Most then use NewGame to go from MainPage through map making and country
 * selection to GamePage, and some play on to the end pages. Screen, Line and Find read the current
 * page, Do sends commands, and Until repeats a command while map making or many turns of war
 * finish. Game state is static, so each test builds its own game, and the save test deletes what
 * it wrote.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using General.GameClasses;
using General.SaveLoad;
using General.Utils;
using PhoneHost;
using Xunit;

namespace General.Tests
{
    // An offline game as a player plays it by taps in the host, from MainPage to the statistics.
    public class OfflineGameTests
    {
        /// <summary>
        /// Set by each test from Program.Start. Every helper reads its RootFrame.
        /// </summary>
        private App app;
        /// <summary>
        /// The whole current page as text, read again on every access. Line and the asserts expect
        /// one line per named element, such as NextBtn: Button "Next".
        /// </summary>
        private string Screen => Program.Show(app.RootFrame);
        private void Do(params string[] commands) { foreach (var c in commands) Program.Do(app.RootFrame, c); }
        /// <summary>
        /// Returns the first screen line that starts with the name and a colon, or an empty string,
        /// so Contains on a missing element fails instead of throwing. SoldierSlider.ValSlider is
        /// not found by SoldierSlider, because the full name must come before the colon.
        /// </summary>
        private string Line(string name) => Screen.Split('\n').FirstOrDefault(l => l.StartsWith(name + ":")) ?? "";
        /// <summary>
        /// Looks the name up in the current page's namescope and casts the result. A missing name
        /// gives null.
        /// </summary>
        private T Find<T>(string name) => (T)((FrameworkElement)app.RootFrame.Content).FindName(name);

        // Taps until the screen shows the text (a map is made on a thread, a war takes years).
        private bool Until(string text, string command = "show", int times = 40)
        {
            // The check comes before each repeat, so a text already on screen costs no command. At
            // most times commands are sent, and the result only tells whether the text is there at
            // the end.
            for (int i = 0; i < times && !Screen.Contains(text); i++) Do(command);
            return Screen.Contains(text);
        }

        // From MainPage to GamePage: players, normal difficulty, a random map, then each human picks the next free country.
        private void NewGame(int countries, int size, params string[] rulers)
        {
            // Water is set to 0. Map making runs on a thread, so NextBtn is waited for. The
            // trailing newline makes the match cover the whole caption, not a longer one.
            Do("tap New", "type PlayersSlider " + rulers.Length, "tap NormalRB", "tap RandomMapBtn",
               "type CountryNumSlider " + countries, "type MapSizeSlider " + size, "type WaterAmountSlider 0", "tap GenerateMapBtn");
            Assert.True(Until("NextBtn: Button \"Next\"\n"));
            Do("tap NextBtn");
            // One pass per human, in order. NextCountryBtn moves to the next free country, then
            // the ruler name is typed and confirmed. The last confirm opens GamePage.
            foreach (var ruler in rulers)
                Do("tap NextCountryBtn", "type RulerNameTB " + ruler, "tap ConfirmButton");
            Assert.Contains("== GamePage", Screen);
        }

        [Fact]
        public void NewGame_PlayersAndDifficulty_RandomMapMadeTwice_OrRealMap_LeadToCountrySelection()
        {
            app = Program.Start();
            Do("tap New", "type PlayersSlider 3", "tap TutorialRB", "tap RandomMapBtn");
            Assert.Equal((3, 1), (Game.humPlayers, Game.Difficulty));
            Assert.Contains("= 5 [3..5]", Line("CountryNumSlider")); // tutorial: five countries at most
            Do("type CountryNumSlider 4", "type MapSizeSlider 40", "type WaterAmountSlider 10", "tap GenerateMapBtn");
            Assert.True(Until("NextBtn: Button \"Next\"\n"));
            // Kept to show that the second GenerateMapBtn tap builds a new world object.
            var first = Game.world;
            Assert.Equal((4, 40), (first.countriesNum, first.size));
            Do("tap GenerateMapBtn");
            Assert.True(Until("NextBtn: Button \"Next\"\n"));
            Assert.NotSame(first, Game.world);
            Do("tap NextBtn");
            Assert.Contains("== CountrySelectionPage", Screen);

            // Two backs return to the settings page. For the real map only the country count is
            // set and checked.
            Do("back", "back", "tap NormalRB", "type PlayersSlider 1", "tap RealMapBtn", "type CountryNumSlider 3", "tap GenerateMapBtn");
            // The generate button takes the caption "Another map" once a map is there, and this is
            // waited for before NextBtn.
            Assert.True(Until("GenerateMapBtn: Button \"Another map\""));
            Assert.True(Until("NextBtn: Button \"Next\"\n"));
            Assert.Equal(3, Game.world.countriesNum);
            Do("tap NextBtn");
            Assert.Contains("== CountrySelectionPage", Screen);
            Assert.Equal(PacketTypes.GameTypes.real, Game.GameType);
        }

        [Fact]
        public void CountrySelection_EachHumanPicksACountryAndNamesItsRuler_ThenTheGameBegins()
        {
            app = Program.Start();
            Do("tap New", "type PlayersSlider 2", "tap NormalRB", "tap RandomMapBtn", "type CountryNumSlider 3", "type MapSizeSlider 30", "tap GenerateMapBtn");
            Assert.True(Until("NextBtn: Button \"Next\"\n"));
            Do("tap NextBtn");
            // A ruler name can't be typed until a country is chosen.
            Assert.Contains("RulerNameTB: TextBox (disabled)", Screen);
            // Next, Next, Prev leaves the selection one step on from the start, and Ann takes that
            // country.
            Do("tap NextCountryBtn", "tap NextCountryBtn", "tap PrevCountryBtn", "type RulerNameTB Ann", "tap ConfirmButton");
            var ann = Game.world.Countries.First(c => c != null && c.RulerName == "Ann");
            // Any cell whose owner is neither 0 (no owner) nor Ann's country. Countries is indexed
            // by that owner ID.
            var p = Game.world.matrix.Cast<PointState>().First(q => q.CurOwner != 0 && q.CurOwner != ann.ID).point;
            var bens = Game.world.Countries[Game.world.matrix[p.x, p.y].CurOwner];
            // Taps the centre of the cell, with the canvas taken as 480 units across for 30 cells.
            // Cell (3,7) gives (56,120).
            Do($"tap MapCnv {(p.x + 0.5) * 480 / 30},{(p.y + 0.5) * 480 / 30}");
            Assert.Contains(bens.Name, Line("CountryTB"));
            Do("type RulerNameTB Ben", "tap ConfirmButton");

            Assert.Contains("== GamePage", Screen);
            Assert.Equal(1, ann.ID);
            // Both picked countries are human-ruled, and the game opens at year 1, turn 1.
            Assert.False(ann.IsRuledByAI || bens.IsRuledByAI);
            Assert.Equal("Ben", bens.RulerName);
            Assert.Equal((1, 1), (Game.CurYear, Game.CurTurn));
        }

        [Fact]
        public void GamePage_InfoNeighboursHireScienceWarlords_NextAndPass_EventsAndAFight()
        {
            app = Program.Start();
            NewGame(2, 30, "Ann");
            var me = Game.CurCountry;
            var eco = me.Eco;
            // The neighbour list holds CountryItem controls. The first is the player's own
            // country, and each other one has a Smile shape filled with an image from
            // /Images/smile/.
            var neighbour = Find<ListBox>("NeibsList").Items.Cast<ListBoxItem>().Select(i => (UI.CountryItem)i.Content).ToList();
            Assert.Equal(me, neighbour[0].country);
            Assert.Contains("/Images/smile/", ((BitmapImage)((ImageBrush)((System.Windows.Shapes.Shape)neighbour[1].FindName("Smile")).Fill).ImageSource).UriSource.ToString());
            // Pivot 1 shows the country name and the money as a plain number.
            Do("select MainPivot 1");
            Assert.Equal((me.Name, eco.Money + ""), (Find<TextBlock>("CountryNameTB").Text, Find<TextBlock>("MoneyTB").Text));

            // Hire: what the money and peasants allow, no more
            long money = eco.Money; int peasants = eco.Peasants;
            // Each slider value is typed, and its OkBtn applies it to eco at once.
            Do("select MainPivot 2", "type SoldierSlider.ValSlider 10", "tap SoldierSlider.OkBtn", "type ScientistSlider.ValSlider 5", "tap ScientistSlider.OkBtn",
               "type ShipSlider.ValSlider 1", "tap ShipSlider.OkBtn");
            Assert.Equal((10, 5, 1, money - 3000, peasants - 25), (eco.Soldiers, eco.Scientists, eco.Ships, eco.Money, eco.Peasants));
            Assert.Contains("= 0 [0..0]", Line("ShipSlider.ValSlider")); // no money for another
            // With FireRB the same sliders remove units: the one ship and four of the ten
            // soldiers. This leaves six soldiers and gives back 500 in all.
            Do("tap ShipSlider.FireRB", "type ShipSlider.ValSlider 1", "tap ShipSlider.OkBtn", "tap SoldierSlider.FireRB", "type SoldierSlider.ValSlider 4", "tap SoldierSlider.OkBtn");
            Assert.Equal((6, 0, money - 3000 + 500), (eco.Soldiers, eco.Ships, eco.Money));

            // Science: scientists on and off the branches
            Do("select MainPivot 3", "tap AgriScienceBlock.MoreBtn", "tap AgriScienceBlock.MoreBtn", "tap MoneyScienceBlock.AllBtn", "tap AgriScienceBlock.LessBtn");
            Assert.Equal((1, 3, 1), (me.science.Agriculture.BusyMen, me.science.Monetary.BusyMen, eco.FreeScientists));
            Assert.Contains("\"1\"", Line("AgriScienceBlock.BusyTB"));
            // RemoveAllBtn empties every branch, so all five scientists are free again.
            Do("tap RemoveAllBtn");
            Assert.Equal((0, 5), (me.science.branches.Sum(b => b.BusyMen), eco.FreeScientists));
            Assert.Contains("\"5\"", Line("IdleSciLbl"));

            // Warlords: too dear a one is refused, a cheap one takes units and an attack order
            Do("select MainPivot 4", "tap warlordsPage.NewGenBtn", "type warlordsPage.newGenWindow.SkillSlider 10", "type warlordsPage.newGenWindow.SpeedSlider 10");
            Assert.True(int.Parse(new string(Line("warlordsPage.newGenWindow.PriceTB").Where(char.IsDigit).ToArray())) > eco.Money); // the price shown
            // Hiring with too little money adds no warlord.
            Do("tap warlordsPage.newGenWindow.HireBtn");
            Assert.Empty(me.WarLords);
            // A cheap warlord takes 2 of the 6 soldiers through ArmyNumSlider, which leaves 4
            // free.
            Do("type warlordsPage.newGenWindow.SkillSlider 1", "type warlordsPage.newGenWindow.SpeedSlider 1", "tap warlordsPage.newGenWindow.HireBtn",
               "select warlordsPage.GensList 0", "type warlordsPage.ArmyNumSlider 2");
            Assert.Equal((2, 4), (me.WarLords.Single().Soldiers, eco.FreeSoldiers));
            // Item 3 of OrdersLB is the attack order, and it gives the warlord every free soldier:
            // 6 with him and 0 free.
            Do("select warlordsPage.OrdersLB 3");
            Assert.Equal((6, 0, PacketTypes.Packets.InGame.OrdersType.Attack), (me.WarLords[0].Soldiers, eco.FreeSoldiers, me.WarLords[0].Action));
            // a split the player set stays while another leader is looked at
            Do("type warlordsPage.ArmyNumSlider 5", "tap warlordsPage.NewGenBtn", "type warlordsPage.newGenWindow.SkillSlider 1", "type warlordsPage.newGenWindow.SpeedSlider 1",
               "tap warlordsPage.newGenWindow.HireBtn", "select warlordsPage.GensList 1");
            Assert.Equal((5, 0, 1), (me.WarLords[0].Soldiers, me.WarLords[1].Soldiers, eco.FreeSoldiers));
            Do("select warlordsPage.GensList 0");
            Assert.Equal((5, 0, 1), (me.WarLords[0].Soldiers, me.WarLords[1].Soldiers, eco.FreeSoldiers));
            // The second warlord is dismissed before the turn, so only the attacking one remains.
            Do("select warlordsPage.GensList 1", "tap warlordsPage.DismissGenBtn");

            // Next: the year ends, the computer moves, and the fight is in the events list
            Do("select MainPivot 0", "tap NextButton", "select MainPivot 1");
            Assert.Equal(2, Game.CurYear);
            var events = Line("EventsLB");
            // EventsLB lists its items after '[', separated by " | ". The item naming the player's
            // country followed by " - " is selected, and this opens the fight panel.
            Do("select EventsLB " + events.Substring(events.IndexOf('[') + 1).Split(" | ").ToList().FindIndex(e => e.Contains(me.Name + " - ")));
            Assert.Contains("FightInfoPanel.AttackerTB: TextBlock \"" + me.Name + "\"", Screen);
            // The remaining warlord is dismissed, then PassButton ends another year.
            Do("tap FightInfoPanel.CloseBtn", "select MainPivot 4", "select warlordsPage.GensList 0", "tap warlordsPage.DismissGenBtn");
            Assert.Empty(me.WarLords);
            Do("select MainPivot 0", "tap PassButton");
            Assert.Equal(3, Game.CurYear);
        }

        [Fact]
        public void HotSeat_TheHandOverScreenNamesTheNextRulerAndTheTimeEachSpent()
        {
            app = Program.Start();
            NewGame(3, 30, "Ann", "Ben");
            // The hand-over screen names Ann first, and OKbutton closes it.
            Assert.Contains("RulerNameTB: TextBlock \"Ann\"", Screen);
            Do("tap OKbutton");
            Assert.DoesNotContain("OKbutton", Screen);
            Do("tap NextButton");
            Assert.Contains("RulerNameTB: TextBlock \"Ben\"", Screen);
            // Ann's entry shows less than ten seconds spent, and her country keeps a time above
            // zero.
            Assert.Contains("- Ann 00:00:0", Line("TimeSpentLB"));
            Assert.True(Game.world.Countries.Single(c => c?.RulerName == "Ann").TimeSpentPlaying > TimeSpan.Zero);
            Assert.Equal("Ben", Game.CurCountry.RulerName);
        }

        [Fact]
        public void Save_InTheSaveScreen_IsListedOnMainPage_AndLoadsBack()
        {
            app = Program.Start();
            NewGame(2, 30, "Ann");
            Do("tap NextButton", "tap SaveGameBtton");
            // After one turn, the save name offered is the country name and year 2.
            Assert.Contains("\"" + Game.CurCountry.Name + " 2\"", Line("Scr_Save.SaveNameTB"));
            // The game is saved and a turn is played past it. Then back leads to MainPage, where
            // panorama item 2 lists the saved games.
            Do("type Scr_Save.SaveNameTB OfflineTest save", "tap Scr_Save.SaveBtn", "tap NextButton", "back", "select MainPanorama 2");
            try
            {
                var list = Line("SavedGamesLB");
                // Set to zero, so the load itself must bring the human count back to 1.
                Game.SetPlayers(0); // as after a new start of the app
                // Picks the save by its index in the list text, in the same way as with EventsLB.
                Do("select SavedGamesLB " + list.Substring(list.IndexOf('[') + 1).Split(" | ").ToList().FindIndex(s => s.Contains("OfflineTest save")), "tap LoadButton");
                Assert.Contains("== GamePage", Screen);
                Assert.Equal((2, "Ann", 1), (Game.CurYear, Game.CurCountry.RulerName, Game.humPlayers));
            }
            finally
            {
                // Runs even when an assert fails, so no save with this name is left for the next
                // run.
                using (var sc = new SaveDataContext())
                    foreach (var id in sc.SaveInfos.Where(s => s.Name == "OfflineTest save").Select(s => s.ID).ToList())
                        genUtils.DeleteSave(id);
            }
        }

        // Left to itself the war takes some forty years either way, so the enemy is given the money of a long game
        // through the engine: it arms and conquers the player within a few years.
        [Fact]
        public void GameToItsEnd_DefeatShowsTheScoreAndTheVictor_ThenTheStatistics_ThenMainPage()
        {
            app = Program.Start();
            NewGame(2, 30, "Ann");
            // Countries is indexed by ID. Ann's country is 1, and the computer's is 2.
            var enemy = Game.world.Countries[2];
            enemy.Eco.Money = 1000000;
            // Read before the game ends, so the defeat score can be checked as the difference.
            int rankScores = AppSettings.GameRankScores;
            // Up to 60 years are played.
            Assert.True(Until("== DefeatPage", "tap NextButton", 60));
            // The expected score from map size 30, the year of defeat, Ann's science level sum and
            // two countries. The page must show this same number.
            var score = genUtils.CalculateDefeatScores(30, Game.CurYear, Game.world.Countries[1].science.levelSum, 2, 0);
            Assert.Contains("ScoresTB: TextBlock \"" + LangRes.Lang.Scores + score + "\"", Screen);
            Assert.Contains("CountryNameTB1: TextBlock \"" + enemy.Name + "\"", Screen);
            // The score is added to the stored rank once, when the page appears, and the reload
            // below must not add it again.
            Assert.Equal(rankScores + score, AppSettings.GameRankScores);
            Do("tap ShareButton");
            var page = (FrameworkElement)app.RootFrame.Content; // back from sharing, the page is loaded again
            System.Windows.Xaml.XamlLoader.SetLoaded(page, false);
            System.Windows.Xaml.XamlLoader.SetLoaded(page, true);
            Assert.Equal(rankScores + score, AppSettings.GameRankScores);

            Do("tap LoseButton");
            Assert.Contains("== StatPage", Screen);
            Assert.Contains(enemy.Name, Line("WinnerTB"));
            // StatPage shows each country's name followed by its territory values, separated by
            // spaces.
            Assert.Contains(enemy.Name + ": " + string.Join(" ", Game.Stats.CountryStats[2].TerrytoryValues), Screen);
            Do("tap OKButton");
            Assert.Contains("== MainPage", Screen);
        }

        [Fact]
        public void GameWon_TheVictoryIsScoredAndRecordedOnce_EvenWhenTheAppComesBackToIt()
        {
            app = Program.Start();
            // A world 12 cells across. Ann gets a million money, 1000 peasants, 300 soldiers and a
            // warlord with every unit, sent to attack country 2. Up to 20 turns are tried.
            NewGame(2, 12, "Ann");
            var me = Game.CurCountry;
            me.Eco.Money = 1000000;
            me.Eco.Peasants = 1000;
            genUtils.HireSoldiers(300);
            me.Eco.BuyWarLord(30, 30, 100, PacketTypes.Packets.InGame.GenType.General);
            me.WarLords[0].Target = 2;
            me.WarLords[0].Action = PacketTypes.Packets.InGame.OrdersType.Attack;
            me.WarLords[0].GetAllUnits();
            int rankScores = AppSettings.GameRankScores;
            Assert.True(Until("== VictoryPage", "tap NextButton", 20));
            // The score won and the record count are taken on arrival, and the reload must change
            // neither.
            int won = AppSettings.GameRankScores - rankScores, records = new SaveDataContext().Records.Count();
            Assert.True(won > 0);
            Do("tap ShareButton");
            var page = (FrameworkElement)app.RootFrame.Content; // back from sharing, the page is loaded again
            System.Windows.Xaml.XamlLoader.SetLoaded(page, false);
            System.Windows.Xaml.XamlLoader.SetLoaded(page, true);
            Assert.Equal((rankScores + won, records), (AppSettings.GameRankScores, new SaveDataContext().Records.Count()));
        }

        [Fact]
        public void SecondNewGame_InTheSameRun_StartsAfresh()
        {
            app = Program.Start();
            NewGame(2, 30, "Ann");
            // The first game's GamePage, kept to check that none of its handlers survive.
            var first = app.RootFrame.Content;
            // Two turns, then back to MainPage before a new game.
            Do("tap NextButton", "tap NextButton", "back");
            NewGame(3, 30, "Ben");
            // Reads the delegate stored in a private static event field, by name, through
            // reflection.
            Delegate Listeners(Type t, string name) => (Delegate)t.GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            Assert.DoesNotContain(new[] { Listeners(typeof(Game), "GameOver"), Listeners(typeof(Game), "NextPlayerTurn"), Listeners(typeof(Fight), "Kill") }
                .SelectMany(d => d.GetInvocationList()), d => d.Target == first); // the first game's page no longer answers
            // The new game starts at year 1 with Ben and three countries, with peasants and no
            // winner, so nothing is carried over from the first game.
            Assert.Equal((1, "Ben", 3), (Game.CurYear, Game.CurCountry.RulerName, Game.world.countriesNum));
            Assert.True(Game.CurCountry.Eco.Peasants > 0);
            Assert.Null(Game.Winner);
        }
    }
}
