/*
 * Drives the offline game engine directly, without pages, the way the map, country-selection,
 * game, main and victory pages call it. Helpers build a random or hand-drawn map, register the
 * human country, and add warlords with set units and orders. Tests then call Game.Begin, NextTurn,
 * Fight.Calculate, the genUtils economy wrappers and the save and load routines, and check the
 * resulting World and Country state, events and scores. Game, EventManager and Fight are static
 * and shared, so tests reset them with Game.NewGame or EventManager.clear, or unhook their
 * handlers in finally. Snapshot turns a world into a string so a loaded game can be compared with
 * the saved one.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using General.GameClasses;
using General.LangRes;
using General.OnlineGameClasses;
using General.SaveLoad;
using General.Utils;
using PacketTypes.Packets.InGame;
using Xunit;
using Record = General.SaveLoad.Record;

namespace General.Tests
{
    // The offline game engine, driven as the map, country-selection, game, main and victory pages drive it.
    public class EngineTests
    {
        // A random map as RandomMapSettingsPage makes it; country 1 is the human, chosen as CountrySelectionPage does.
        static World NewGame(int size = 40, int countries = 4)
        {
            Game.IsOnline = false;
            Game.NewGame();
            // Size 40 with 4 countries and 25 for water, the same arguments
            // RandomMap_GivesEveryCountryLandAndTheAskedWater checks.
            var w = new World(size, countries, 25, new Canvas());
            Game.SetPlayers(1);
            Game.Difficulty = 2;
            Game.ResetSelections();
            Game.CalcTerrAmount();
            // Country 1 is picked for the human player, so the human-turn and economy tests act on
            // it.
            Game.PlayerSelectedCountry(1, "Tester");
            return w;
        }

        // A hand-made map as LoadGame builds one. Digits: land of that country; a, b: sea of 1, 2; '.': free sea.
        static World Map(params string[] rows)
        {
            Game.IsOnline = false;
            var w = new World(rows.Length);
            // The country count is the highest digit on the map: rows using 1 and 2 give two
            // countries.
            w.InitCountries(rows.SelectMany(r => r).Where(char.IsDigit).Max() - '0');
            for (int x = 0; x < w.size; x++)
                for (int y = 0; y < w.size; y++)
                {
                    char ch = rows[y][x];
                    // Digits are land of that owner and '.' is free sea with owner 0; a letter is
                    // sea owned by its position in the alphabet, so 'a' - 'a' + 1 = 1 and 'b'
                    // gives 2.
                    int owner = char.IsDigit(ch) ? ch - '0' : ch == '.' ? 0 : ch - 'a' + 1;
                    w.matrix[x, y] = new PointState { CurOwner = (byte)owner, isSeaPoint = !char.IsDigit(ch), point = new TPoint { x = x, y = y } };
                }
            // Borders, territory amounts and neighbour lists are computed only after every cell is
            // set, so fights and turns see the finished map.
            w.CalcBorders();
            Game.CalcTerrAmount();
            genUtils.UpdateAllNeibs();
            return w;
        }

        static Warlord Leader(Country c, GenType type, int units, OrdersType order, int target)
        {
            // Skill 10 and Speed 50 are fixed, so only type, units and orders differ between
            // tests; Units is set after construction and the leader is added to the country's
            // WarLords.
            var g = new Warlord(c) { Type = type, Skill = 10, Speed = 50, Action = order, Target = target };
            g.Units = units;
            c.WarLords.Add(g);
            return g;
        }

        [Fact]
        public void RandomMap_GivesEveryCountryLandAndTheAskedWater()
        {
            var canvas = new Canvas();
            var w = new World(40, 4, 25, canvas);
            Game.CalcTerrAmount();

            // Countries[0] is skipped, as it is everywhere here; real countries are numbered from
            // 1.
            Assert.All(w.Countries.Skip(1), c => Assert.True(c.TerrQuantity > 0));
            int sea = w.matrix.Cast<PointState>().Count(p => p.isSeaPoint);
            // With 25 asked on a 40 by 40 map, the sea share of the 1600 cells must fall between
            // 15% and 35%.
            Assert.InRange(sea / 1600.0, 0.15, 0.35);

            WorldDrawer.DrawMap(canvas, w, false, false, false);
            // DrawMap fills the canvas's first Rectangle with a WriteableBitmap. Its Pixels are
            // row-major, so cell (x, y) sits at y * 40 + x and must carry its owner's colour.
            var pixels = ((WriteableBitmap)((ImageBrush)((Rectangle)canvas.Children.First()).Fill).ImageSource).Pixels;
            var p0 = w.matrix.Cast<PointState>().First(p => !p.isSeaPoint);
            Assert.Equal(genUtils.EtalonCountryIntColors[p0.CurOwner], pixels[p0.point.y * 40 + p0.point.x]);
        }

        [Fact]
        public void RealMap_SharesTheLandOfTheMaskAndLeavesItsSeaFree()
        {
            var w = new World(30);
            int land = 0;
            for (int x = 0; x < 30; x++)
                for (int y = 0; y < 30; y++)
                {
                    // Columns 0 to 19 are land and 20 to 29 are sea, which gives 600 land cells
                    // for SetLandAmount.
                    w.matrix[x, y] = new PointState { isSeaPoint = x >= 20, point = new TPoint { x = x, y = y } };
                    if (x < 20) land++;
                }
            w.SetLandAmount(land);

            // GenerateOnRealMap with 3 countries must return true, give each country land, and
            // leave exactly the sea cells unowned. 10 of 30 columns are sea, so WaterPercent is
            // one third.
            Assert.True(w.GenerateOnRealMap(3, null));
            Game.CalcTerrAmount();
            Assert.All(w.Countries.Skip(1), c => Assert.True(c.TerrQuantity > 0));
            Assert.All(w.matrix.Cast<PointState>(), p => Assert.Equal(p.point.x >= 20, p.CurOwner == 0));
            Assert.Equal(1 / 3.0, w.WaterPercent, 3);
        }

        [Fact]
        public void BeginAndNextTurn_PlayTheComputersAndTheYearsUntilTheHumansTurn()
        {
            var w = NewGame();
            var turns = new List<Country>();
            // NextPlayerTurn records which country the game hands to the human; with one human,
            // every entry must be country 1.
            GameOverEventHandler onTurn = c => turns.Add(c);
            Game.NextPlayerTurn += onTurn;
            try
            {
                Game.Begin();
                Assert.Equal(1, Game.CurYear);
                Assert.Equal(1, Game.CurTurn);
                Assert.All(w.Countries.Skip(1), c => Assert.True(c.Eco.Peasants > 0));

                // Each NextTurn plays the computer countries and advances years until the human is
                // due again; the loop stops on a winner or at year 12.
                while (Game.Winner == null && Game.CurYear < 12)
                    Game.NextTurn();
            }
            finally { Game.NextPlayerTurn -= onTurn; }

            Assert.All(turns, c => Assert.Equal(1, c.ID));
            var ais = w.Countries.Skip(2).ToList();
            Assert.Contains(ais, c => c.Eco.Soldiers > 0);
            Assert.Contains(ais, c => c.Eco.Scientists > 0);
            Assert.Contains(ais, c => c.science.levelSum > 8);
            Assert.Contains(ais, c => c.WarLords.Count > 0);
            // Country 2's population history gains one value per year played.
            Assert.Equal(Game.CurYear, Game.Stats.CountryStats[2].PopulationValues.Count);
            Assert.NotEmpty(EventManager.getEventsForCountry(w.Countries[1]));
        }

        [Fact]
        public void EconomyWrappers_HireFireBuySell_AndRefuseWithoutMoneyOrPeasants()
        {
            NewGame();
            // CurTurn 1 makes country 1, the human, the current country that the wrappers act on.
            Game.CurTurn = 1;
            var eco = Game.CurCountry.Eco;
            // ActionTracker is reset so its count reflects only the calls below.
            ActionTracker.Reset();
            eco.Money = 100000;
            eco.Peasants = 20;

            genUtils.HireSoldiers(5);
            genUtils.HireScientists(15);   // refused: one peasant must stay
            genUtils.HireScientists(3);
            genUtils.BuyShips(1);
            genUtils.BuyShips(1);          // refused: 2 peasants left, a ship needs 10
            genUtils.FireSoldiers(6);      // refused: only 5 free
            genUtils.FireSoldiers(2);
            genUtils.SellShips(1);
            Assert.Equal(new[] { 3, 3, 0 }, new[] { genUtils.GetSoldiers(), genUtils.GetScientists(), genUtils.GetShips() });
            // Money: 5 soldiers cost 500, 3 scientists 300 and one ship 1500; selling the ship
            // returns 500, and firing soldiers costs nothing.
            Assert.Equal(100000 - 500 - 300 - 1500 + 500, eco.Money);
            // Peasants: 20, minus 5 soldiers, 3 scientists and 10 for the ship, plus 2 fired
            // soldiers and 10 back from the sold ship, leaves 14.
            Assert.Equal(20 - 5 - 3 - 10 + 2 + 10, eco.Peasants);
            // The test expects 3 here, the same as 5 hired less 2 fired.
            Assert.Equal(3, ActionTracker.SoldiersBought);

            eco.Money = 50;
            genUtils.HireSoldiers(1);      // refused: no money
            Assert.Equal(3, genUtils.GetSoldiers());
        }

        [Fact]
        public void YearGrowth_ClippedAtTheLimit_IsToldWithTheNumberAdded()
        {
            NewGame();
            Game.Begin();
            var eco = Game.CurCountry.Eco;
            // Peasants are raised so Population sits exactly 5 below MaxPopulation. The year's
            // growth is then cut to 5, and the event text must give that 5 rather than the uncut
            // growth.
            eco.Peasants += eco.MaxPopulation - 5 - eco.Population;
            int peasants = eco.Peasants;
            eco.CalculateYear(0);
            Assert.Equal(peasants + 5, eco.Peasants);
            Assert.Contains(EventManager.getEventsForCountry(Game.CurCountry), e => e.Text == string.Format(Lang.Pop_Grown, "5 " + Lang.People));
        }

        [Fact]
        public void FightCalculate_SeaAndLandAttacks_DestroyACountry()
        {
            // Five land rows are split 3 and 3 between countries 1 and 2, over a sea row whose
            // left half belongs to 1 and right half to 2.
            var w = Map("111222", "111222", "111222", "111222", "111222", "aaabbb");
            EventManager.clear();
            while (Fight.corpse != null) { }   // humans killed in earlier games
            var c1 = w.Countries[1];
            var c2 = w.Countries[2];
            // Country 2 is made human-ruled, so its destruction is expected to leave it in
            // Fight.corpse.
            c2.IsRuledByAI = false;
            var killed = new List<Country>();
            KillEventHandler onKill = (k, d) => killed.Add(d);
            Fight.Kill += onKill;
            try
            {
                // A one-unit admiral attack takes country 2's 3 sea cells, so country 1 holds all
                // 6 and country 2 none.
                Fight.Calculate(Leader(c1, GenType.Admiral, 1, OrdersType.Attack, 2), c2);
                Game.CalcTerrAmount();
                Assert.Equal(new[] { 6, 0 }, new[] { c1.SeaTerrQuantity, c2.SeaTerrQuantity });
                Assert.Equal(3, EventManager.getEventsForCountry(c2).Last().fightInfo.TerrCaptured);

                // The land fight sets 200 attackers against 20 defenders; all 15 land cells of
                // country 2 (5 rows of 3) are taken, which destroys it.
                var defender = Leader(c2, GenType.General, 20, OrdersType.Defend, 2);
                var attacker = Leader(c1, GenType.General, 200, OrdersType.Attack, 2);
                Fight.Calculate(attacker, c2);
            }
            finally { Fight.Kill -= onKill; }

            // Country 1's first non-sea fight event is the land battle: no defenders are left, and
            // the attackers lost some units but not all.
            var fight = EventManager.getEventsForCountry(c1).First(e => e.fightInfo != null && !e.fightInfo.IsSeaFight).fightInfo;
            Assert.Equal(0, fight.defEndUnits);
            Assert.InRange(fight.attEndUnits, 1, 199);
            Assert.Equal(15, fight.TerrCaptured);
            Assert.True(c2.IsDead);
            Assert.Equal(1, c2.KilledBy);
            Assert.Equal(1, c1.CountriesKilled);
            // Kill fires once, with country 2 as the dead country, and the destruction message is
            // added to the winner's events.
            Assert.Equal(new[] { c2 }, killed);
            Assert.Same(c2, Fight.corpse);
            Assert.Contains(EventManager.getEventsForCountry(c1), e => e.Text == Lang.State + " " + c2.Name + Lang.Is_Destroyed);
        }

        [Fact]
        public void FightCalculate_BeatingTwoDefenders_DestroysTheCountryOnce()
        {
            var w = Map("111222", "111222", "111222", "111222", "111222", "111222");
            // Waits, as in the test above, for Fight.corpse to clear, so the corpse checked at the
            // end comes from this fight.
            while (Fight.corpse != null) { }
            var c1 = w.Countries[1];
            var c2 = w.Countries[2];
            c2.IsRuledByAI = false;
            // One 300-unit attack beats both defenders; the country must still die once, be
            // counted once and be reported once by Kill.
            Leader(c2, GenType.General, 20, OrdersType.Defend, 2);
            Leader(c2, GenType.General, 20, OrdersType.Defend, 2);
            var killed = new List<Country>();
            KillEventHandler onKill = (k, d) => killed.Add(d);
            Fight.Kill += onKill;
            try { Fight.Calculate(Leader(c1, GenType.General, 300, OrdersType.Attack, 2), c2); }
            finally { Fight.Kill -= onKill; }

            Assert.True(c2.IsDead);
            Assert.Equal(1, c1.CountriesKilled);
            Assert.Equal(new[] { c2 }, killed);
            Assert.Same(c2, Fight.corpse);
            Assert.Null(Fight.corpse);
        }

        [Fact]
        public void FightCalculate_OnAReceivedMap_TakesLandAlongTheFirstRow()
        {
            // As the online game builds it: x-major cells, 1 and 2 meet on row 0 only, row 1 is free sea.
            Game.IsOnline = false;
            var w = new World(2, new byte[] { 1, 0, 2, 0 }, 2);
            w.InitCountries(2);
            w.CalcBorders();
            Game.CalcTerrAmount();
            genUtils.UpdateAllNeibs();

            // Taking country 2's only cell, at (1, 0), destroys it.
            Fight.Calculate(Leader(w.Countries[1], GenType.General, 10, OrdersType.Attack, 2), w.Countries[2]);
            Assert.Equal(1, w.matrix[1, 0].CurOwner);
            Assert.True(w.Countries[2].IsDead);
        }

        [Fact]
        public void ScienceBranch_WithThreeCountries_CostsTheUnroundedShare()
        {
            // (20 / 3)^0.625 * 40 * 40 / 100 = 52 men to the next level; 50 are not enough.
            Game.IsOnline = false;
            var w = new World(40);
            w.InitCountries(3);
            var branch = w.Countries[1].science.Monetary;
            branch.BusyMen = 50;
            branch.Develop();
            Assert.Equal(1, branch.CurLevel);
        }

        [Fact]
        public void Victory_WhenOneCountryIsLeft_RaisesGameOverAndScores()
        {
            // Two countries, with country 1 human and named Hero. It gets 300 soldiers and a
            // general holding all units with orders to attack country 2, so the first NextTurn
            // destroys 2 and ends the game.
            var w = Map("111222", "111222", "111222", "111222", "111222", "111222");
            Game.NewGame();
            Game.SetPlayers(1);
            Game.Difficulty = 2;
            Game.ResetSelections();
            Game.PlayerSelectedCountry(1, "Hero");
            Country winner = null;
            GameOverEventHandler onOver = c => winner = c;
            Game.GameOver += onOver;
            try
            {
                Game.Begin();
                var c1 = Game.CurCountry;
                c1.Eco.Money = 1000000;
                c1.Eco.Peasants = 1000;
                genUtils.HireSoldiers(300);
                c1.Eco.BuyWarLord(30, 30, 100, GenType.General);
                var gen = c1.WarLords[0];
                gen.Target = 2;
                gen.Action = OrdersType.Attack;
                gen.GetAllUnits();
                Game.NextTurn();
            }
            finally { Game.GameOver -= onOver; }

            Assert.Same(w.Countries[1], winner);
            Assert.Same(winner, Game.Winner);
            // The record is built from the winner and the game's counters, as the victory page
            // builds it.
            var rec = new Record
            {
                CountriesDestroyed = winner.CountriesKilled, SavesNum = Game.SavesCount, SumSciLevs = winner.science.levelSum,
                TotalCountries = w.countriesNum, WinnerName = winner.RulerName, YearOfVictory = Game.CurYear
            };
            // (10000 + 2 countries * 1 destroyed * 20000 + 8 levels * 20000) / (year 2 + 1), halved on normal
            Assert.Equal(35000, rec.CalculateScore());
        }

        [Fact]
        public void Victory_WhenNoHumanIsLeft_TheComputerWins()
        {
            // Four countries and no country picked for a human after ResetSelections, so Begin
            // plays only computers until one wins and raises GameOver.
            var w = Map("111222", "111222", "111222", "333444", "333444", "333444");
            Game.NewGame();
            Game.ResetSelections();
            Country winner = null;
            GameOverEventHandler onOver = c => winner = c;
            Game.GameOver += onOver;
            try { Game.Begin(); }
            finally { Game.GameOver -= onOver; }
            Assert.NotNull(winner);
            Assert.True(winner.IsRuledByAI);
        }

        static void EnsureDb()
        {
            using (var sc = new SaveDataContext())
                if (!sc.DatabaseExists())
                    sc.CreateDatabase();
        }

        /// <summary>
        /// Returns the newest save with the name, or null when there is none.
        /// </summary>
        static SaveInfo Find(string name)
        {
            using (var sc = new SaveDataContext())
                return sc.SaveInfos.Where(s => s.Name == name).OrderByDescending(s => s.Date).FirstOrDefault();
        }

        /// <summary>
        /// Reads the SaveData row linked to the SaveInfo through InfoID.
        /// </summary>
        static SaveData DataOf(SaveInfo si)
        {
            using (var sc = new SaveDataContext())
                return sc.SaveDatas.First(d => d.InfoID == si.ID);
        }

        static string Snapshot(World w)
        {
            // Each cell becomes its owner plus 100 for sea, so land and sea of the same owner
            // produce different values.
            var map = string.Concat(w.matrix.Cast<PointState>().Select(p => (p.isSeaPoint ? 100 : 0) + p.CurOwner + ","));
            // For each country it records death and killer, the AI flag and type (0 for humans),
            // ruler, economy, every science branch with Coeff fixed to 4 decimals, every warlord's
            // fields and the sorted neighbour list. Equal strings before saving and after loading
            // mean all these values round-trip.
            var countries = w.Countries.Skip(1).Select(c => string.Join(";", c.IsDead, c.KilledBy, c.IsRuledByAI, c.RulerName,
                c.IsRuledByAI ? (int)c.ai.type : 0, c.Eco.Money, c.Eco.Peasants, c.Eco.FreeSoldiers, c.Eco.FreeScientists, c.Eco.FreeShips,
                string.Join("/", c.science.branches.Select(b => b.CurLevel + "," + b.Progress + "," + b.BusyMen + "," + b.Coeff.ToString("F4"))),
                string.Join("/", c.WarLords.Select(g => string.Join(",", g.Type, g.Name, g.Age, g.Morale, g.Skill, g.Speed, g.Units, g.Action, g.Target))),
                string.Join(",", c.Neighbors.OrderBy(n => n))));
            return map + "\n" + string.Join("\n", countries);
        }

        [Fact]
        public void SaveAndLoad_RestoreTheGame_AndDeleteSaveRemovesIt()
        {
            EnsureDb();
            // Deletes every earlier save with this name, so Find returns this run's save.
            for (SaveInfo old; (old = Find("EngineTestSave")) != null; )
                genUtils.DeleteSave(old.ID);   // left by an interrupted run
            var w = NewGame();
            Game.Begin();
            var c1 = Game.CurCountry;
            // The state is varied so the snapshot covers many saved fields: scientists working a
            // branch, two warlords with one attack order, a set war technology, a country marked
            // as killed by 2, and an AI switched to Scientist.
            c1.Eco.Money = 500000;
            c1.Eco.Peasants = 1000;
            genUtils.HireScientists(40);
            c1.Eco.OneYearScientistToBranch(c1.science.Monetary);
            c1.Eco.BuyWarLord(30, 10, 10, GenType.General);
            c1.Eco.BuyWarLord(40, 5, 20, GenType.Admiral);
            c1.WarLords[0].Action = OrdersType.Attack;
            c1.WarLords[0].Target = c1.Neighbors[0];
            c1.science.WarTech.SetScience("3,5,0");
            w.Countries[3].KilledBy = 2;
            w.Countries[2].ai.type = AItype.Scientist;
            genUtils.UpdateAllNeibs();
            string before = Snapshot(w);

            genUtils.SaveGame("EngineTestSave", false);
            var info = Find("EngineTestSave");
            // One SaveGame call counts as one save in Game.SavesCount.
            Assert.Equal(1, Game.SavesCount);
            genUtils.LoadGame(DataOf(info));

            // LoadGame builds a new World and makes it Game.world; that world must match the
            // snapshot and resume on turn 1.
            Assert.NotSame(w, Game.world);
            Assert.Equal(before, Snapshot(Game.world));
            Assert.Equal(1, Game.CurTurn);

            // The data row is read before deleting, so its ID and matrix file name stay known for
            // the checks below.
            var data = DataOf(info);
            genUtils.DeleteSave(info.ID);
            using (var sc = new SaveDataContext())
            {
                Assert.DoesNotContain(sc.SaveInfos, s => s.ID == info.ID);
                Assert.DoesNotContain(sc.SaveDatas, d => d.ID == data.ID);
                // DeleteSave must remove the info, data and country rows as well as the matrix
                // file in isolated storage.
                Assert.DoesNotContain(sc.Countries, c => c.DataID == data.ID);
            }
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                Assert.False(store.FileExists(data.MatrixFile));
        }
    }
}
