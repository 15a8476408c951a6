using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using General.LangRes;
using General.SaveLoad;
using General.Utils;
using PacketTypes;
using PacketTypes.Packets.InGame;

namespace General.GameClasses
{
    /// <summary>
    /// Delegate for events, raising when game is changing its state.
    /// </summary>
    public delegate void GameOverEventHandler(Country arg);
    
    /// <summary>
    /// General class for working with game process and all the 
    /// things concerned with playing process
    /// </summary>
    public static class Game
    {
        /// <summary>
        /// Determines game type - separate, co-op or competitive
        /// </summary>
        public static GameTypes GameType;

        /// <summary>
        /// True if current game is online
        /// </summary>
        public static bool IsOnline;

        /// <summary>
        /// Determines if music should is allowed to be played
        /// </summary>
        public static bool PlayMusic;

        /// <summary>
        /// Game world with the map and all the countries
        /// </summary>
        public static World world;

        /// <summary>
        /// Event will be raised when game is over
        /// </summary>
        public static event GameOverEventHandler GameOver;

        /// <summary>
        /// Event will be raised when next player state starts.
        /// Used to highlight state selected on a map, when it is a player's turn.
        /// </summary>
        public static event GameOverEventHandler NextPlayerTurn;

        /// <summary>
        /// Called when game is over
        /// </summary>
        /// <param name="c">Winning country</param>
        private static void OnGameOver(Country c)
        {
            if (GameOver != null)
                GameOver(c);
        }

        /// <summary>
        /// Called when game switches to another player's turn 
        /// (needed for highlights on a map)
        /// </summary>
        /// <param name="p">Country of another player</param>
        private static void OnNextPlayerTurn(Country p)
        {
            if (NextPlayerTurn != null)
                NextPlayerTurn(p);
        }

        /// <summary>
        /// Human players amount
        /// </summary>
        public static int humPlayers { get; private set; }

        /// <summary>
        /// Current year
        /// </summary>
        public static int CurYear { get; set; }

        /// <summary>
        /// Current player's turn index
        /// </summary>
        public static int CurTurn { get; set; }

        /// <summary>
        /// Current country - country with current turn
        /// </summary>
        public static Country CurCountry
        {
            get 
            {
                if (world == null)
                {
                    return null;
                }
                else
                {
                    return world.Countries[CurTurn];
                }
            }
        }

        /// <summary>
        /// Amount of alive countries on a map
        /// </summary>
        public static int AliveCountries
        {
            get
            {
                return world.Countries.Where(c => c != null && c.IsDead == false).Count();
            }
        }

        /// <summary>
        /// Gets and sets difficulty level
        /// </summary>
        public static int Difficulty { get; set; }

        /// <summary>
        /// Resets the saves counter, the started flag and the winner for the new game
        /// </summary>
        public static void NewGame()
        {
            SavesCount = 0;
            IsGameStarted = false;
            Winner = null;
        }

        /// <summary>
        /// Starts a game - all the countries get some peasants to start with,
        /// calculates terr amount for all the countries.
        /// If game is continuing, only statistics are restarted.
        /// </summary>
        public static void Begin()
        {
            if (IsGameStarted)
            {
                //after loading a game
                Stats.StartNew(world.countriesNum, CurYear);

            }
            else
            {
                //brand new game

                // peasants are split equally
                for (int i = 1; i <= world.countriesNum; ++i)
                    world.Countries[i].Eco.Peasants = (int)(0.9 * world.Countries[i].TerrQuantity);

                CurYear = 0;
                CurTurn = 0;
                Stats.StartNew(world.countriesNum, CurYear);

                NextYear();
                NextTurn();

                IsGameStarted = true;

                try
                {
                    List<ZalnoRen.Models.Parameter> eventParams = new List<ZalnoRen.Models.Parameter> 
                    {
                        new ZalnoRen.Models.Parameter("Players num", humPlayers.ToString()), 
                        new ZalnoRen.Models.Parameter("Countries num", world.countriesNum.ToString()), 
                        new ZalnoRen.Models.Parameter("Difficulty", Difficulty.ToString()),
                        new ZalnoRen.Models.Parameter("Map size", world.size.ToString())
                    };
                    ZalnoRen.Api.LogEvent("Game started", eventParams);
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Calculates terr amount for all countries
        /// </summary>
        public static void CalcTerrAmount()
        {
            for (int i = 1; i <= world.countriesNum; ++i)
            {
                world.Countries[i].TerrQuantity = 0;
                world.Countries[i].SeaTerrQuantity = 0;
            }
            for (int i = 0; i < world.size; i++)
                for (int j = 0; j < world.size; j++)
                    if (world.matrix[i, j].CurOwner != 0)
                        if (world.matrix[i, j].isSeaPoint)
                            world.Countries[world.matrix[i, j].CurOwner].SeaTerrQuantity += 1;
                        else
                            world.Countries[world.matrix[i, j].CurOwner].TerrQuantity += 1;
        }

        /// <summary>
        /// Sets human players amount
        /// </summary>
        /// <param name="HumPlayers">Human players amount</param>
        public static void SetPlayers(int HumPlayers)
        {
            humPlayers = HumPlayers;
            Difficulty = AppSettings.Difficulty;
        }

        /// <summary>
        /// Sets rulername for a state, chosen by player, and updates ruledbyAI property,
        /// called when new game is started and user selected his country
        /// </summary>
        /// <param name="countryID">Country id</param>
        /// <param name="Ruler">Rulername</param>
        public static void PlayerSelectedCountry(int countryID, string Ruler)
        {
            world.Countries[countryID].RulerName = Ruler;
            world.Countries[countryID].IsRuledByAI = false;
        }

        /// <summary>
        /// Resets human players selections - used when new game started
        /// </summary>
        public static void ResetSelections()
        {
            for (int i = 1; i <= world.countriesNum; ++i)
            {
                world.Countries[i].RulerName = "";
                world.Countries[i].IsRuledByAI = true;
            }
        }

        /// <summary>
        /// StatisticManager object.
        /// </summary>
        public static StatisticManager Stats = new StatisticManager();

        /// <summary>
        /// Amount of saves in current game session
        /// </summary>
        public static int SavesCount = 0;

        /// <summary>
        /// Winner county, when game is over 
        /// </summary>
        public static Country Winner;

        /// <summary>
        /// True if game is in process
        /// </summary>
        public static bool IsGameStarted = false;

        #region PrivateWork

        /// <summary>
        /// Goes to next player turn, AIs make their move, player moves are displayed on a screen.
        /// Throws exception if method called in online game.
        /// </summary>
        public static void NextTurn()
        {
            if (IsOnline)
                throw new Exception("offline game function called in online game!");

            ++CurTurn;
            //switch Turn to the next country and if last do new year calcs
            if (CurTurn > world.countriesNum)
            {
                CurTurn = 0;
                if (NextYear())
                {
                    CurTurn = Winner.ID;
                    return;
                }
                CurTurn = 1;
            }
            //if we lost since our last move - call next turn again!
            if (CurCountry.IsDead) 
            { 
                NextTurn(); 
                return; 
            }
            //Play for another dude if he is robot
            CurCountry.UpdateNeighbors(world);
            CurCountry.ai.UpdateRels();
            CurCountry.WarlordsAging();

            if (CurCountry.IsRuledByAI)
            {
                CurCountry.ai.DoMove();
                NextTurn();
            }
            else
            {
                OnNextPlayerTurn(CurCountry);
            }
        }

        /// <summary>
        /// Calculates science, economy and terr changes
        /// </summary>
        private static void CalcScienceAndEco()
        {
            //General changings for countries
            foreach (Country r in world.Countries)
            {
                if (r == null || r.ID == 0 || r.IsDead == true) { continue; }
                //part processing - scientific 
                foreach (ScienceBranch branch in r.science.branches) { branch.Develop(); }

                //part processing - Eco and Terralost/gain
                TerDelta[r.ID] += r.TerrQuantity;
                if (TerDelta[r.ID] >= 0) { EventManager.Add(r, LangRes.Lang.Terr_Gain + TerDelta[r.ID] + " " + LangRes.Lang.sq_miles); }
                else { EventManager.Add(r, LangRes.Lang.Terr_Lost + Math.Abs(TerDelta[r.ID]) + " " + LangRes.Lang.sq_miles); }
                r.Eco.CalculateYear(TerDelta[r.ID]);
            }

        }

        /// <summary>
        /// Terrain delta array
        /// </summary>
        private static int[] TerDelta;

        /// <summary>
        /// Goes to the next year and all the countries do their moves
        /// </summary>
        /// <returns>True if victory</returns>
        private static bool NextYear()
        {
            world.clearLastOwners();
            Stats.Collect();

            ++CurYear;
            EventManager.clear();
            TerDelta = new int[21];
            //pre-calc Deltas
            foreach (Country r in world.Countries) { if (r == null || r.ID == 0) { continue; } TerDelta[r.ID] = -r.TerrQuantity; }

            //processing general logic and storings    
            var aliveCountries = from cntr in world.Countries
                                 where cntr != null && cntr.IsDead == false
                                 select cntr;

            List<Warlord> armies = new List<Warlord>();
            armies = aliveCountries.Aggregate(armies, (current, cntr) => current.Concat(cntr.WarLords).ToList());

            armies.Sort((w1, w2) => w2.Speed - w1.Speed);
            foreach (Warlord w in armies)
            {
                w.DoAction();
            }

            //partProc - CalculateGameChanges           
            CalcTerrAmount();
            CalcScienceAndEco();

            return VictoryCheck();
        }

        private static bool VictoryCheck()
        {
            var aliveCountries = from cnt in world.Countries
                                 where cnt != null && !cnt.IsDead
                                 select cnt;
            var alivePlayers = from c in aliveCountries
                               where c.IsRuledByAI == false
                               select c;
            if (aliveCountries.Count() == 1 || alivePlayers.Count() == 0)
            {
                Winner = aliveCountries.First();
                if (Winner.IsRuledByAI == false)
                {
                    MessageBox.Show(Lang.State + " " + Winner.Name + Lang.Has_Won);
                }
                OnGameOver(Winner);
                return true;
            }

            return false;
        }
        #endregion

    }//end of class
}//end of namespace
