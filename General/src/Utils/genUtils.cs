/*
 * Static helpers for a turn-based world-conquest game. They save and restore a game through a data
 * context that uses InsertOnSubmit, DeleteOnSubmit and SubmitChanges, plus a separate map file in
 * isolated storage, and they map country, rank, ruler and warlord ids to names, colours and
 * images. Saving writes the map matrix to a GUID-named file first, then one SavedCountry row per
 * country, with science and warlord state packed into comma- and pipe-delimited strings. Loading
 * rebuilds Game.world from the same file and rows. Most methods read or change the shared static
 * Game state, so the wrappers that act on Game.CurCountry and Game.world depend on a game having
 * been started or loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using General.GameClasses;
using General.SaveLoad;
using System.IO.IsolatedStorage;
using System.IO;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using PacketTypes.Packets.InGame;
using System.Globalization;
using General.OnlineGameClasses;
using Microsoft.Phone.Info;
using System.Collections;
namespace General.Utils
{
    /// <summary>
    /// Holds no instance state; the static arrays and the shared Random below are built once, when
    /// the type is first used.
    /// </summary>
    public static class genUtils
    {
        /// <summary>
        /// Indexed directly by country id in GetCountryFlag. Slot 0 is a plain green brush rather
        /// than a flag, so real ids start at 1. The brushes are created once, and the same
        /// instances are handed to every caller.
        /// </summary>
        private static readonly Brush[] CountryFlags =
        {
            new SolidColorBrush(Colors.Green),
            new ImageBrush{ImageSource = new BitmapImage(new Uri("/General;component/CounryRes/RussiaFlag.png",UriKind.Relative))},
            new ImageBrush{ImageSource = new BitmapImage(new Uri("/General;component/CounryRes/GermanyFlag.png",UriKind.Relative))},
            new ImageBrush{ImageSource = new BitmapImage(new Uri("/General;component/CounryRes/USAFlag.png",UriKind.Relative))},
            new ImageBrush{ImageSource = new BitmapImage(new Uri("/General;component/CounryRes/ChinaFlag.png",UriKind.Relative))},
            new ImageBrush{ImageSource = new BitmapImage(new Uri("/General;component/CounryRes/SpainFlag.png",UriKind.Relative))},
            new ImageBrush{ImageSource = new BitmapImage(new Uri("/General;component/CounryRes/IraqFlag.png",UriKind.Relative))},
            new ImageBrush{ImageSource = new BitmapImage(new Uri("/General;component/CounryRes/PolandFlag.png",UriKind.Relative))},
            new ImageBrush{ImageSource = new BitmapImage(new Uri("/General;component/CounryRes/FranceFlag.png",UriKind.Relative))},
            new ImageBrush{ImageSource = new BitmapImage(new Uri("/General;component/CounryRes/CanadaFlag.png",UriKind.Relative))},
            new ImageBrush{ImageSource = new BitmapImage(new Uri("/General;component/CounryRes/AustraliaFlag.png",UriKind.Relative))},
            new ImageBrush{ImageSource = new BitmapImage(new Uri("/General;component/CounryRes/PakistanFlag.png",UriKind.Relative))},
            new ImageBrush{ImageSource = new BitmapImage(new Uri("/General;component/CounryRes/ItalyFlag.png",UriKind.Relative))},
            new ImageBrush{ImageSource = new BitmapImage(new Uri("/General;component/CounryRes/EnglandFlag.png",UriKind.Relative))},
            new ImageBrush{ImageSource = new BitmapImage(new Uri("/General;component/CounryRes/MexicoFlag.png",UriKind.Relative))},
            new ImageBrush{ImageSource = new BitmapImage(new Uri("/General;component/CounryRes/TurkeyFlag.png",UriKind.Relative))},
            new ImageBrush{ImageSource = new BitmapImage(new Uri("/General;component/CounryRes/JapanFlag.png",UriKind.Relative))},
            new ImageBrush{ImageSource = new BitmapImage(new Uri("/General;component/CounryRes/BrazilFlag.png",UriKind.Relative))},
            new ImageBrush{ImageSource = new BitmapImage(new Uri("/General;component/CounryRes/IndiaFlag.png",UriKind.Relative))},
            new ImageBrush{ImageSource = new BitmapImage(new Uri("/General;component/CounryRes/ArgentinaFlag.png",UriKind.Relative))},
            new ImageBrush{ImageSource = new BitmapImage(new Uri("/General;component/CounryRes/VietnamFlag.png",UriKind.Relative))}
        };

        /// <summary>
        /// Packed from four bytes with BitConverter, so the resulting int follows the platform's
        /// byte order. The field is public and writable.
        /// </summary>
        public static int BorderIntColor = BitConverter.ToInt32(new byte[] { 255, 255, 255, 255 }, 0);
        //1 zero, 2 RUS, 3 GER, 4 USA, 5 CHI, 6 ESP, 7 IRQ, 8 POL, 9 FRA, 10 CAN, 11 AUS, 12 PAK, 13 ITA, 14 ENG, 15 MEX, 16 TUR, 17 JPN, 18 BRA, 19 IND, 20 ARG, 21 VIE
        public static int[] EtalonCountryIntColors =  {
             BitConverter.ToInt32(new byte[]{  1,   1,   1,   1}, 0),	
            BitConverter.ToInt32(new byte[]{ 20,  20, 130, 255}, 0),	
            BitConverter.ToInt32(new byte[]{ 50,  50,  50, 255}, 0),	
            BitConverter.ToInt32(new byte[]{ 150, 100, 75, 255}, 0),	
            BitConverter.ToInt32(new byte[]{   0,  50, 100, 255}, 0),	
            BitConverter.ToInt32(new byte[]{ 10, 140, 180,  255}, 0),	
            BitConverter.ToInt32(new byte[]{ 75, 150,   0, 255}, 0),	
            BitConverter.ToInt32(new byte[]{  20,   0, 200, 255}, 0),	
            BitConverter.ToInt32(new byte[]{100,   0,   0, 255}, 0),	
            BitConverter.ToInt32(new byte[]{100, 100, 130, 255}, 0),	
            BitConverter.ToInt32(new byte[]{  0, 100,   0, 255}, 0),	
            BitConverter.ToInt32(new byte[]{100, 110, 100, 255}, 0),	
            BitConverter.ToInt32(new byte[]{150,  50, 100, 255}, 0),	
            BitConverter.ToInt32(new byte[]{ 0,  50,  25, 255}, 0),	
            BitConverter.ToInt32(new byte[]{ 25,   0,  50, 255}, 0),	
            BitConverter.ToInt32(new byte[]{ 140,  10, 180, 255}, 0),	
            BitConverter.ToInt32(new byte[]{200,  50,  50, 255}, 0),	
            BitConverter.ToInt32(new byte[]{ 0, 100, 100, 255}, 0),	
            BitConverter.ToInt32(new byte[]{ 0,  75, 150, 255}, 0),	
            BitConverter.ToInt32(new byte[]{ 100, 100,   0, 255}, 0),		
            BitConverter.ToInt32(new byte[]{ 50,  50, 150, 255}, 0)		
        };
        /// <summary>
        /// Fills Game.world.matrix from the save's map file, reading one byte per cell in the same
        /// i-outer, j-inner order that SaveMatrixFile writes. Game.world must already be sized to
        /// the saved WorldSize, which LoadGame does before calling this. Each byte carries both
        /// owner and terrain: a value above 99 marks a sea cell, and the value modulo 100 is the
        /// owner, so 105 becomes owner 5 on sea and 7 becomes owner 7 on land.
        /// </summary>
        private static void LoadMap(SaveData data)
        {
           
            IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication();
            using (var fStream = isoStore.OpenFile(data.MatrixFile, System.IO.FileMode.Open))
            {
              
                for (int i = 0; i < Game.world.size; i++)
                {
                    for (int j = 0; j < Game.world.size; j++)
                    {
                        byte cOwner = (byte)fStream.ReadByte();
                        // lastOwner is reset to 0 because the file stores only the current owner.
                        var point = new PointState
                        {
                            CurOwner = (byte) (cOwner % 100),
                            isSeaPoint = cOwner > 99,
                            lastOwner = 0,
                            point = new TPoint
                            {
                                x = i,
                                y = j
                            }
                        };
                        Game.world.matrix[i, j] = point;
                    }
                }
                fStream.Close();
            }
         }
        /// <summary>
        /// Rebuilds the whole global game from a stored SaveData. The order matters: the world must
        /// exist before LoadMap writes into its matrix, borders are computed only after every cell
        /// is loaded, and each country's neighbours are refreshed after its own state is restored.
        /// </summary>
        public static void LoadGame(SaveData sd)
        {
            Game.IsGameStarted = true;
            Game.CurTurn = sd.CurTurn;
            Game.CurYear = sd.CurYear;
            Game.SavesCount = sd.SaveCount;
            // Human players are the saved countries whose IsRuledByAI is 0. The country rows are
            // queried here and again a few lines below, each time through a new context.
            Game.SetPlayers(GetCountries(sd).Count(c => c.IsRuledByAI == 0));
            Game.Difficulty = sd.Difficulty;
            Game.world = new World(sd.WorldSize);
            // InitCountries creates the Countries array, which the loop below fills by id.
            Game.world.InitCountries(sd.CountriesNum);
            LoadMap(sd);
            Game.world.CalcBorders();
            var counArr = GetCountries(sd);
            // Country ids run from 1 to CountriesNum inclusive; index 0 of Countries is not
            // restored here.
            for (int i = 1; i <= sd.CountriesNum; i++)
            {
                // First throws if the save has no row for this id, so every id from 1 to
                // CountriesNum must have a SavedCountry.
                var country = counArr.Where(c => c.cID == i).First();
                Game.world.Countries[i].KilledBy = country.KilledBy;
                Game.world.Countries[i].CountriesKilled = country.CountriesKilled;
                Game.world.Countries[i].RulerName = country.RulerName;
                // The saved int does double duty: 0 means a human ruler, and any other value is
                // the AI type, cast back to AItype. This mirrors how SaveGame writes it.
                Game.world.Countries[i].IsRuledByAI = (country.IsRuledByAI != 0);
                if (country.IsRuledByAI != 0) Game.world.Countries[i].ai.type = (AItype)country.IsRuledByAI;
                Game.world.Countries[i].Eco.Peasants = country.Peasants;
                Game.world.Countries[i].Eco.FreeScientists = country.FreeScientists;
                Game.world.Countries[i].Eco.FreeShips = country.FreeShips;
                Game.world.Countries[i].Eco.FreeSoldiers = country.FreeSoldiers;
                Game.world.Countries[i].Eco.Money = country.Money;
                //sci stuff
                Game.world.Countries[i].science.Agriculture.SetScience(country.AgrLvl);
                Game.world.Countries[i].science.Fishery.SetScience(country.FishLvl);
                Game.world.Countries[i].science.Monetary.SetScience(country.FinLvl);
                Game.world.Countries[i].science.Navy.SetScience(country.NavLvl);
                Game.world.Countries[i].science.Scientific.SetScience(country.SciLvl);
                Game.world.Countries[i].science.WarTech.SetScience(country.WarLvl);
                Game.world.Countries[i].science.PopGrowth.SetScience(country.PopGrLvl);
                Game.world.Countries[i].science.PopulationDense.SetScience(country.PopDenLvl);
                //sci stuff end
                var warlords = country.Warlords.Split('|');
                // Splitting an empty string still yields one empty element, so this length check
                // is what keeps a country with no warlords from getting a bogus entry. Each piece
                // is one warlord record in the comma format written by SaveGame.
                if (country.Warlords.Length > 1)
                    foreach (string warlord in warlords)
                        Game.world.Countries[i].WarLords.Add(new Warlord(Game.world.Countries[i], warlord));
                // Called inside the loop, after this country's data and the whole map are in
                // place.
                Game.world.Countries[i].UpdateNeighbors(Game.world);
            }
            // Called once, after every country has been restored.
            Game.CalcTerrAmount();
        }
        /// <summary>
        /// Returns every SavedCountry row that belongs to the given SaveData. ToList runs the query
        /// while the context is still open; returning the deferred query instead would execute it
        /// after the context is disposed.
        /// </summary>
        private static IList<SavedCountry> GetCountries(SaveData sd)
        {
            IList<SavedCountry> counArr;
            using (var context = new SaveDataContext())
            {
                var arr = from c in context.Countries
                          where c.DataID == sd.ID
                          select c;
                counArr = arr.ToList();
            }
            return counArr;
        }
        /// <summary>
        /// Removes every autosave by passing each one to DeleteSave. DeleteSave opens its own
        /// context and submits its own changes, so the saves are committed one at a time.
        /// </summary>
        public static void DeleteAutosaves()
        {
            using (var context = new SaveDataContext())
            {
                var autoSaves = from s in context.SaveInfos
                                where s.IsAuto == true
                                select s;
                if (autoSaves.Count() == 0) return; 
                foreach (var auto in autoSaves)
                {
                    DeleteSave(auto.ID);
                }
            }
        }
        /// <summary>
        /// Loads the newest autosave by Date and returns true, or returns false without touching
        /// Game when there is none. The SaveData is read through the navigation property while this
        /// context is still open.
        /// </summary>
        public static bool LoadLastAutosave()
        {
            using(var context = new SaveDataContext()){
                var autosaves = from s in context.SaveInfos where s.IsAuto == true orderby s.Date descending select s;
                if (autosaves.Count() == 0) return false;
                LoadGame(autosaves.First().Data);
            }
            return true;
        }
        /// <summary>
        /// Deletes one save: all its SavedCountry rows, its map file, its SaveData and its
        /// SaveInfo. The database deletions are committed together by one SubmitChanges, while the
        /// map file is removed from storage right away, before that submit. First throws if the id,
        /// or a data row for it, doesn't exist.
        /// </summary>
        public static void DeleteSave(int infoID)
        { 
            using (var context = new SaveDataContext())
            {
                var info = (from c in context.SaveInfos where c.ID == infoID select c).First();
                // Takes the first SaveData linked to this info; the code expects one per save.
                var data = (from c in context.SaveDatas where c.InfoID == info.ID select c).First();
                var countries = from c in context.Countries where c.DataID == data.ID select c;
                foreach (var country in countries)
                {
                    context.Countries.DeleteOnSubmit(country);
                }
                DeleteMatrixFile(data.MatrixFile);
                context.SaveDatas.DeleteOnSubmit(data);
                context.SaveInfos.DeleteOnSubmit(info);
                context.SubmitChanges();
            }
        }
        /// <summary>
        /// The delete is skipped when the file is absent, so a save whose map file is already gone
        /// can still be removed.
        /// </summary>
        private static void DeleteMatrixFile(string filename)
        {
            using (var file = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (file.FileExists(filename))
                    file.DeleteFile(filename);
            }

        }
    
        /// <summary>
        /// Writes the current Game into a new SaveInfo, with its SaveData and one SavedCountry per
        /// country. The map file is written first. If that throws, a low-memory message is shown
        /// and nothing is inserted into the database.
        /// </summary>
        public static void SaveGame(string name, bool isAuto)
        {
            using (var context = new SaveDataContext())
            {
                // Data = { ... } without new is a nested object initializer: it sets properties on
                // the SaveData object that SaveInfo already holds, so it relies on SaveInfo
                // creating Data itself.
                var newInfo = new SaveInfo
                {
                    Name = name,
                    IsAuto = isAuto,
                    Date = DateTime.Now,
                    Data =
                        {
                            CountriesNum = Game.world.countriesNum,
                            CurYear = Game.CurYear,
                            CurTurn = Game.CurTurn
                        }
                };
                // Only manual saves advance the counter; autosaves record the current value
                // unchanged.
                if(!isAuto)
                    Game.SavesCount++;
                newInfo.Data.SaveCount = Game.SavesCount;
                newInfo.Data.Difficulty = Game.Difficulty;
                newInfo.Data.WorldSize = Game.world.size;
                // A fresh GUID per save keeps map file names unique, so a new save never
                // overwrites another save's matrix.
                newInfo.Data.MatrixFile = Guid.NewGuid().ToString() + ".map";
                // Any exception from writing the map lands in the catch below, including
                // SaveMatrixFile's own free-space check.
                try
                {
                    SaveMatrixFile(newInfo.Data.MatrixFile, Game.world);
                }
                catch
                {
                    MessageBox.Show(LangRes.Lang.NoMemory);
                    return;
                }
                // j is a byte because it becomes cID; ids run from 1 to countriesNum, the same
                // range LoadGame reads back.
                for(byte j = 1; j <= Game.world.countriesNum; j++)
                {
                    var savedCountry = new SavedCountry{cID = j};
                    var curCountry = Game.world.Countries[j];
                    savedCountry.CountriesKilled = curCountry.CountriesKilled;
                    savedCountry.KilledBy = Game.world.Countries[j].KilledBy;
                    var science = Game.world.Countries[j].science;
                    //sci stuff
                    savedCountry.AgrLvl = String.Format("{0},{1},{2}", science.Agriculture.CurLevel, science.Agriculture.Progress, science.Agriculture.BusyMen);
                    savedCountry.SciLvl = String.Format("{0},{1},{2}", science.Scientific.CurLevel, science.Scientific.Progress, science.Scientific.BusyMen);
                    savedCountry.FinLvl = String.Format("{0},{1},{2}", science.Monetary.CurLevel, science.Monetary.Progress, science.Monetary.BusyMen);
                    savedCountry.FishLvl = String.Format("{0},{1},{2}", science.Fishery.CurLevel, science.Fishery.Progress, science.Fishery.BusyMen);
                    savedCountry.WarLvl = String.Format("{0},{1},{2}", science.WarTech.CurLevel, science.WarTech.Progress, science.WarTech.BusyMen);
                    savedCountry.NavLvl = String.Format("{0},{1},{2}", science.Navy.CurLevel, science.Navy.Progress, science.Navy.BusyMen);
                    savedCountry.PopDenLvl = String.Format("{0},{1},{2}", science.PopulationDense.CurLevel, science.PopulationDense.Progress, science.PopulationDense.BusyMen);
                    savedCountry.PopGrLvl = String.Format("{0},{1},{2}", science.PopGrowth.CurLevel, science.PopGrowth.Progress, science.PopGrowth.BusyMen);
                    //sci stuff end
                    savedCountry.Money = curCountry.Eco.Money;
                    // Humans are stored as 0 and AI rulers as their AItype value, the encoding
                    // that LoadGame decodes.
                    if(curCountry.IsRuledByAI)
                        savedCountry.IsRuledByAI = (int) curCountry.ai.type;
                    else
                        savedCountry.IsRuledByAI = 0;
                    savedCountry.RulerName = curCountry.RulerName;
                    savedCountry.FreeScientists = curCountry.Eco.FreeScientists;
                    savedCountry.FreeShips = curCountry.Eco.FreeShips;
                    savedCountry.FreeSoldiers = curCountry.Eco.FreeSoldiers;
                    savedCountry.Peasants = curCountry.Eco.Peasants;
                    // All warlords go into one string. Each warlord is a type letter (A for
                    // admiral, G otherwise), then name id, age, morale, skill, speed, units,
                    // action as an int and target, each followed by a comma; '|' separates
                    // warlords. Two warlords give a string like "A,7,…,target,|G,4,…,target,". A
                    // country with none stores an empty string, which LoadGame skips.
                    savedCountry.Warlords = "";
                    for (int i = 0; i < curCountry.WarLords.Count; i++)
                    {
                        var l = curCountry.WarLords[i];
                        savedCountry.Warlords += (l.Type == GenType.Admiral) ? "A," : "G,";
                        // Names are stored as their id from GetGeneralNameID. A name not in that
                        // table is saved as 0, the same id as the first listed name.
                        savedCountry.Warlords += GetGeneralNameID(l.Name) + ",";
                        savedCountry.Warlords += l.Age + ",";
                        savedCountry.Warlords += l.Morale + ",";
                        savedCountry.Warlords += l.Skill + ",";
                        savedCountry.Warlords += l.Speed + ",";
                        savedCountry.Warlords += l.Units + ",";
                        savedCountry.Warlords += (int)l.Action + ",";
                        savedCountry.Warlords += l.Target + ",";

                        // The separator goes only between warlords, so the string never ends with
                        // '|'.
                        if (i < curCountry.WarLords.Count - 1)
                            savedCountry.Warlords += "|";
                    }
                    // The country is linked both ways, through Data and through the Countries
                    // collection, so it is tracked together with newInfo when that is inserted
                    // below.
                    savedCountry.Data = newInfo.Data;
                    newInfo.Data.Countries.Add(savedCountry);
                }
                context.SaveInfos.InsertOnSubmit(newInfo);
                context.SubmitChanges();
            }
        }
        /// <summary>
        /// Writes the map as size*size bytes in row-major order, one byte per cell. Before creating
        /// the file, it throws when isolated storage has fewer than 30000 bytes free; SaveGame
        /// catches that and aborts the save.
        /// </summary>
        private static void SaveMatrixFile(string filename, World map)
        {
            IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication();
            if (isoStore.AvailableFreeSpace < 30000)
            {
                throw new Exception("Not enough memory");
            }
            using (var fStream = isoStore.CreateFile(filename))
            {
                // The whole matrix is built in memory first and written with a single Write call.
                var bb = new byte[map.size * map.size];
                for (int i = 0; i < map.size; i++)
                {
                    for (int j = 0; j < map.size; j++)
                    {
                        bb[i * map.size + j] = map.matrix[i, j].CurOwner;
                        // Adding 100 marks a sea cell; for example, owner 3 on sea is written as
                        // 103. CurOwner must stay below 100 for LoadMap's modulo to recover it.
                        if (map.matrix[i, j].isSeaPoint) bb[i * map.size + j] += 100;
                    }
                }
                fStream.Write(bb, 0, bb.Count());
                fStream.Flush();
                fStream.Close();
            }
        }
        /// <summary>
        /// Returns true for death at the given age: never up to 60, always from 84, and in between
        /// only when the clock's current millisecond is divisible by 85 - Age. The chance rises
        /// with age. At 61 the divisor is 24, about 1 in 24, and at 83 it is 2, about 1 in 2. Calls
        /// within the same millisecond with the same age give the same answer.
        /// </summary>
        public static bool isDead(int Age)
        {
            if (Age <= 60) return false;
            if (Age >= 84) return true;
            int d = DateTime.Now.Millisecond % (85 - Age);
            if (d == 0) return true;
            return false;
        }
        /// <summary>
        /// Formats the device's unique id bytes as lowercase hex, two characters per byte. Byte 10
        /// becomes "0a", so the string is twice as long as the byte count.
        /// </summary>
        public static string DeviceID
        {
            get
            {
                var id = DeviceExtendedProperties.GetValue("DeviceUniqueId") as byte[];
                StringBuilder hexidecimal = new StringBuilder();
                foreach (byte b in id)
                {
                    hexidecimal.Append(b.ToString("x2"));
                }
                return hexidecimal.ToString();
            }
        }
        /// <summary>
        /// Builds a relative path to the rank badge: the Russian set when the UI language's
        /// two-letter code contains "ru", the international set otherwise. Ranks below 10 are
        /// zero-padded, so rank 7 on an English UI gives "Images/Ranks/US/Lvl_int_07.png". Ranks of
        /// 10 or more are used as they are.
        /// </summary>
        public static string getRankImageUri()
        {
            String s;
            if (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.Contains("ru"))
                s = "Images/Ranks/RU/Lvl_ru_";
            else
                s = "Images/Ranks/US/Lvl_int_";
            String rankStr = AppSettings.PlayerRank.ToString();
            if (rankStr.Length == 1) rankStr = "0" + rankStr;
            s += rankStr + ".png";
            return s;
        }
        /// <summary>
        /// Weighted sum of end-of-game figures, capped at 1000. For example, world size 100, end
        /// year 50, science sum 20, 10 countries and 3 killed give 100 + 100 + 60 + 70 + 87 = 417.
        /// </summary>
        public static int CalculateDefeatScores(int wSize, int endYear, int scienceSum, int countriesNum, int countriesKilled)
        {
            var res = wSize + 2 * endYear + 3 * scienceSum + 7 * countriesNum + 29 * countriesKilled;
            return Math.Min(res, 1000);
        }
        /// <summary>
        /// The price scales with the square of world size divided by 100, grows with skill and
        /// speed, and falls with age. On a size-100 map (scale 1), skill 4, speed 9 and age 40 give
        /// 5000 * (4 + 4*sqrt(36) + 9) / 40 = 5000 * 37 / 40 = 4625. A size-200 map makes the same
        /// warlord cost four times as much. The result is truncated to an int.
        /// </summary>
        public static int CalculateWarlordCost(int age, int skill, int speed)
        {
            double mapScale = 0.01 * Game.world.size;
            mapScale *= mapScale;
            return (int)(mapScale * 5000 * (skill + 4.0 * Math.Sqrt(skill * speed) + speed) / age);
        }
        #region WrappersForCurCountry
        /// <summary>
        /// These wrappers act on Game.CurCountry and report to ActionTracker only when the economy
        /// call succeeds. For hiring and buying, success is a positive return value, and the amount
        /// tracked is the requested x, not that return value.
        /// </summary>
        public static void HireSoldiers(int x)
        {
            if (Game.CurCountry.Eco.HireSoldiers(x) > 0)
                ActionTracker.TrackSol(x);
        }
        public static void HireScientists(int x)
        {
            if (Game.CurCountry.Eco.HireScientists(x) > 0)
                ActionTracker.TrackSci(x);
        }
        public static void BuyShips(int x)
        {
            if (Game.CurCountry.Eco.BuyShips(x) > 0)
                ActionTracker.TrackShip(x);
        }
        /// <summary>
        /// Firing and selling report success as a bool and are tracked as negative amounts, so
        /// ActionTracker sees -x on the same counter that hiring raises.
        /// </summary>
        public static void FireSoldiers(int x)
        {
            if (Game.CurCountry.Eco.FireSoldiers(x))
                ActionTracker.TrackSol(-x);
        }
        public static void FireScientists(int x)
        {
            if (Game.CurCountry.Eco.FireScientists(x))
                ActionTracker.TrackSci(-x);
        }
        public static void SellShips(int x)
        {
            if (Game.CurCountry.Eco.SellShips(x))
                ActionTracker.TrackShip(-x);
        }
        /// <summary>
        /// These getters return the current country's free counts straight from its economy.
        /// </summary>
        public static int GetSoldiers()
        {
            return Game.CurCountry.Eco.FreeSoldiers;
        }
        public static int GetScientists()
        {
            return Game.CurCountry.Eco.FreeScientists;
        }
        public static int GetShips()
        {
            return Game.CurCountry.Eco.FreeShips;
        }
        #endregion
        /// <summary>
        /// Rebuilds the list box from scratch: one row per country, in the order given. Each row is
        /// a grid as wide as the list box, with "name - ruler" on the left and the playing time on
        /// the right.
        /// </summary>
        public static void UpdateTimeList(ListBox LB, List<Country> countries)
        {
            LB.Items.Clear();
            foreach (var c in countries)
            {
                var lbi = new ListBoxItem();
                var grid = new Grid {Width = LB.Width};
                grid.Children.Add(new TextBlock
                    {
                        Text = c.Name + " - " + c.RulerName,
                        HorizontalAlignment = HorizontalAlignment.Left,
                        Foreground = new SolidColorBrush(Colors.White)
                    });
                grid.Children.Add(new TextBlock
                    {
                        Text = c.TimeSpentPlaying.ToString("hh\\:mm\\:ss"),
                        HorizontalAlignment = HorizontalAlignment.Right,
                        Foreground = new SolidColorBrush(Colors.White)
                    });
                lbi.Content = grid;
                LB.Items.Add(lbi);
            }
        }
        /// <summary>
        /// Refreshes the neighbour data of every country, ids 1 through countriesNum, against the
        /// current world.
        /// </summary>
        public static void UpdateAllNeibs()
        {
            for (int i = 1; i <= Game.world.countriesNum; i++)
            {
                Game.world.Countries[i].UpdateNeighbors(Game.world);
            }
        }
        /// <summary>
        /// Returns a new Image on every call, because a UI element can have only one parent. Ids
        /// that match none of the listed countries return null.
        /// </summary>
        public static Image GetCountryTitle(int id)
        {
            switch ((CountryEnum)id)
            {
                case CountryEnum.Argentina:
                    return new Image { Source = new BitmapImage(new Uri("/General;component/CounryRes/ArgentinaFlag.png", UriKind.Relative)) };
                case CountryEnum.Australia:
                    return new Image { Source = new BitmapImage(new Uri("/General;component/CounryRes/AustraliaFlag.png", UriKind.Relative)) };
                case CountryEnum.Brazil:
                    return new Image { Source = new BitmapImage(new Uri("/General;component/CounryRes/BrazilFlag.png", UriKind.Relative)) };
                case CountryEnum.Canada:
                    return new Image { Source = new BitmapImage(new Uri("/General;component/CounryRes/CanadaFlag.png", UriKind.Relative)) };
                case CountryEnum.China:
                    return new Image { Source = new BitmapImage(new Uri("/General;component/CounryRes/ChinaFlag.png", UriKind.Relative)) };
                case CountryEnum.England:
                    return new Image { Source = new BitmapImage(new Uri("/General;component/CounryRes/EnglandFlag.png", UriKind.Relative)) };
                case CountryEnum.France:
                    return new Image { Source = new BitmapImage(new Uri("/General;component/CounryRes/FranceFlag.png", UriKind.Relative)) };
                case CountryEnum.Germany:
                    return new Image { Source = new BitmapImage(new Uri("/General;component/CounryRes/GermanyFlag.png", UriKind.Relative)) };
                case CountryEnum.India:
                    return new Image { Source = new BitmapImage(new Uri("/General;component/CounryRes/IndiaFlag.png", UriKind.Relative)) };
                case CountryEnum.Iraq:
                    return new Image { Source = new BitmapImage(new Uri("/General;component/CounryRes/IraqFlag.png", UriKind.Relative)) };
                case CountryEnum.Italy:
                    return new Image { Source = new BitmapImage(new Uri("/General;component/CounryRes/ItalyFlag.png", UriKind.Relative)) };
                case CountryEnum.Japan:
                    return new Image { Source = new BitmapImage(new Uri("/General;component/CounryRes/JapanFlag.png", UriKind.Relative)) };
                case CountryEnum.Mexico:
                    return new Image { Source = new BitmapImage(new Uri("/General;component/CounryRes/MexicoFlag.png", UriKind.Relative)) };
                case CountryEnum.Pakistan:
                    return new Image { Source = new BitmapImage(new Uri("/General;component/CounryRes/PakistanFlag.png", UriKind.Relative)) };
                case CountryEnum.Poland:
                    return new Image { Source = new BitmapImage(new Uri("/General;component/CounryRes/PolandFlag.png", UriKind.Relative)) };
                case CountryEnum.Russia:
                    return new Image { Source = new BitmapImage(new Uri("/General;component/CounryRes/RussiaFlag.png", UriKind.Relative)) };
                case CountryEnum.Spain:
                    return new Image { Source = new BitmapImage(new Uri("/General;component/CounryRes/SpainFlag.png", UriKind.Relative)) };
                case CountryEnum.Turkey:
                    return new Image { Source = new BitmapImage(new Uri("/General;component/CounryRes/TurkeyFlag.png", UriKind.Relative)) };
                case CountryEnum.USA:
                    return new Image { Source = new BitmapImage(new Uri("/General;component/CounryRes/USAFlag.png", UriKind.Relative)) };
                case CountryEnum.Vietnam:
                    return new Image { Source = new BitmapImage(new Uri("/General;component/CounryRes/VietnamFlag.png", UriKind.Relative)) };
            }
            return null;
        }
        /// <summary>
        /// Indexes CountryFlags directly, so the id must be within 0..20: 0 yields the plain green
        /// brush, and any other id outside that range throws IndexOutOfRangeException.
        /// </summary>
        public static Brush GetCountryFlag(int ID)
        {
            return CountryFlags[ID];
        }
       
        #region CountryColors
        /// <summary>
        /// Solid brushes indexed by country id, with slot 0 the same plain green as in
        /// CountryFlags. Color.FromArgb takes alpha first, so every entry is fully opaque. The
        /// array has 21 entries, like CountryFlags, and the same instances are shared across
        /// callers.
        /// </summary>
        private static readonly Brush[] CountryColors =
                                        {
                                            new SolidColorBrush(Colors.Green),
                                            new SolidColorBrush(Color.FromArgb(255, 130, 20, 20)),
                                            new SolidColorBrush(Color.FromArgb(255, 50, 50, 50)),
                                            new SolidColorBrush(Color.FromArgb(255, 75, 100, 150)),   
                                            new SolidColorBrush(Color.FromArgb(255, 100, 50, 0)),     
                                            new SolidColorBrush(Color.FromArgb(255, 180, 140, 10)),    
                                            new SolidColorBrush(Color.FromArgb(255, 0, 150, 75)),     
                                            new SolidColorBrush(Color.FromArgb(255, 200, 0, 20)),     
                                            new SolidColorBrush(Color.FromArgb(255, 0,0, 100)), 

                                            new SolidColorBrush(Color.FromArgb(255, 130, 100, 100)), 
                                            new SolidColorBrush(Color.FromArgb(255, 0, 100, 0)), 
                                            new SolidColorBrush(Color.FromArgb(255, 100, 110, 100)), 
                                            new SolidColorBrush(Color.FromArgb(255, 100, 50, 150)), 
                                            new SolidColorBrush(Color.FromArgb(255, 25, 50, 0)), 
                                            new SolidColorBrush(Color.FromArgb(255, 50, 0, 25)), 
                                            new SolidColorBrush(Color.FromArgb(255, 180, 10, 140)), 
                                            new SolidColorBrush(Color.FromArgb(255, 50, 50, 200)), 
                                            new SolidColorBrush(Color.FromArgb(255, 100, 100, 0)), 
                                            new SolidColorBrush(Color.FromArgb(255, 150, 75, 0)), 
                                            new SolidColorBrush(Color.FromArgb(255, 0, 100, 100)), 
                                            new SolidColorBrush(Color.FromArgb(255, 150, 50, 50)), 
        };
        #region End CountryColors
        #endregion
        /// <summary>
        /// Both overloads index CountryColors by id, so ids outside 0..20 throw
        /// IndexOutOfRangeException.
        /// </summary>
        public static Brush GetCountryColor(Country c)
        {
            return GetCountryColor(c.ID);
        }
        public static Brush GetCountryColor(int id)
        {
            return CountryColors[id];
        }
        #endregion
        #region Misc
        /// <summary>
        /// Looks up one rank above the player's current rank. At rank 20 there is no next name, and
        /// GetRankName returns an empty string.
        /// </summary>
        public static string GetNextRankName()
        {
            return GetRankName(AppSettings.PlayerRank + 1);
        }
        /// <summary>
        /// A negative lvl, the default, means the player's current rank. Levels 1 through 20 map to
        /// localized rank names; anything else, including 0, gives an empty string.
        /// </summary>
        public static string GetRankName(int lvl = -1)
        {
            if (lvl < 0) lvl = AppSettings.PlayerRank;
            switch (lvl)
            {
                case 1: return LangRes.Lang._001_rank;
                case 2: return LangRes.Lang._002_rank;
                case 3: return LangRes.Lang._003_rank;
                case 4: return LangRes.Lang._004_rank;
                case 5: return LangRes.Lang._005_rank;
                case 6: return LangRes.Lang._006_rank;
                case 7: return LangRes.Lang._007_rank;
                case 8: return LangRes.Lang._008_rank;
                case 9: return LangRes.Lang._009_rank;
                case 10: return LangRes.Lang._010_rank;
                case 11: return LangRes.Lang._011_rank;
                case 12: return LangRes.Lang._012_rank;
                case 13: return LangRes.Lang._013_rank;
                case 14: return LangRes.Lang._014_rank;
                case 15: return LangRes.Lang._015_rank;
                case 16: return LangRes.Lang._016_rank;
                case 17: return LangRes.Lang._017_rank;
                case 18: return LangRes.Lang._018_rank;
                case 19: return LangRes.Lang._019_rank;
                case 20: return LangRes.Lang._020_rank;
            }
            return "";
        }
        #endregion
        /// <summary>
        /// Returns the localized display name for a country id, or null when the id matches none of
        /// the listed countries; GetEnglishCountryName uses the enum member's own name instead.
        /// </summary>
        public static string GetCountryName(int id)
        {
            switch ((CountryEnum) id)
            {
                case CountryEnum.Argentina:
                    return LangRes.Lang.c19;
                case CountryEnum.Australia:
                    return LangRes.Lang.c10;
                case CountryEnum.Brazil:
                    return LangRes.Lang.c17;
                case CountryEnum.Canada:
                    return LangRes.Lang.c9;
                case CountryEnum.China:
                    return LangRes.Lang.c4;
                case CountryEnum.England:
                    return LangRes.Lang.c13;
                case CountryEnum.France:
                    return LangRes.Lang.c8;
                case CountryEnum.Germany:
                    return LangRes.Lang.c2;
                case CountryEnum.India:
                    return LangRes.Lang.c18;
                case CountryEnum.Iraq:
                    return LangRes.Lang.c6;
                case CountryEnum.Italy:
                    return LangRes.Lang.c12;
                case CountryEnum.Japan:
                    return LangRes.Lang.c16;
                case CountryEnum.Mexico:
                    return LangRes.Lang.c14;
                case CountryEnum.Pakistan:
                    return LangRes.Lang.c11;
                case CountryEnum.Poland:
                    return LangRes.Lang.c7;
                case CountryEnum.Russia:
                    return LangRes.Lang.c1;
                case CountryEnum.Spain:
                    return LangRes.Lang.c5;
                case CountryEnum.Turkey:
                    return LangRes.Lang.c15;
                case CountryEnum.USA:
                    return LangRes.Lang.c3;
                case CountryEnum.Vietnam:
                    return LangRes.Lang.c20;
            }
            return null;
        }
        /// <summary>
        /// Uses the enum member's name. For an id with no named member, Enum.ToString gives the
        /// number as a string, for example "99".
        /// </summary>
        public static string GetEnglishCountryName(int id)
        {
            return ((CountryEnum)id).ToString();
        }
        /// <summary>
        /// One shared Random, so rapid successive calls don't reuse the same time-based seed.
        /// </summary>
        private static readonly Random rnd = new Random();
        /// <summary>
        /// Next(27) returns 0 through 26, exactly the cases below, so each of the 27 localized
        /// ruler names is equally likely.
        /// </summary>
        public static string GetRandomRulerName()
        {
            switch (rnd.Next(27))
            {
                case 0: return LangRes.Lang.Ruler0;
                case 1: return LangRes.Lang.Ruler1;
                case 2: return LangRes.Lang.Ruler2;
                case 3: return LangRes.Lang.Ruler3;
                case 4: return LangRes.Lang.Ruler4;
                case 5: return LangRes.Lang.Ruler5;
                case 6: return LangRes.Lang.Ruler6;
                case 7: return LangRes.Lang.Ruler7;
                case 8: return LangRes.Lang.Ruler8;
                case 9: return LangRes.Lang.Ruler9;
                case 10: return LangRes.Lang.Ruler10;
                case 11: return LangRes.Lang.Ruler11;
                case 12: return LangRes.Lang.Ruler12;
                case 13: return LangRes.Lang.Ruler13;
                case 14: return LangRes.Lang.Ruler14;
                case 15: return LangRes.Lang.Ruler15;
                case 16: return LangRes.Lang.Ruler16;
                case 17: return LangRes.Lang.Ruler17;
                case 18: return LangRes.Lang.Ruler18;
                case 19: return LangRes.Lang.Ruler19;
                case 20: return LangRes.Lang.Ruler20;
                case 21: return LangRes.Lang.Ruler21;
                case 22: return LangRes.Lang.Ruler22;
                case 23: return LangRes.Lang.Ruler23;
                case 24: return LangRes.Lang.Ruler24;
                case 25: return LangRes.Lang.Ruler25;
                case 26: return LangRes.Lang.Ruler26;
            }
            return "";
        }
        /// <summary>
        /// Inverse of GetGeneralName: maps each of the 60 known names to its id 0..59, which
        /// SaveGame stores in place of the name. Matching is exact and case-sensitive, and an
        /// unknown name returns 0, the same id as the first entry. Both tables must change
        /// together, or stored ids will stand for different names.
        /// </summary>
        public static int GetGeneralNameID(string name)
        {
            
            switch(name)
            {
                    case "A. Suvorov":
                        return 0;
                    case "M. Kutuzov":
                        return 1;
                    case "A. Kolchak":
                        return 2;
                    case "A. Brusilov":
                        return 3;
                    case "G. Zhukov":
                        return 4;
                    case "Chen Yi":
                        return 5;
                    case "Y. Isoroku":
                        return 6;
                    case "R. Spruance":
                        return 7;
                    case "A. Wavell":
                        return 8;
                    case "K. Student":
                        return 9;
                    case "W. Slim":
                        return 10;
                    case "E. Rommel":
                        return 11;
                    case "S. Manekshaw":
                        return 12;
                    case "P. Leclerc":
                        return 13;
                    case "R. Graziani":
                        return 14;
                    case "Che Guevara":
                        return 15;
                    case "Vo Nguyen Giap":
                        return 16;
                    case "Peng Dehuai":
                        return 17;
                    case "T. Blamey":
                        return 18;
                    case "W. Anders":
                        return 19;
                    case "F. Franco":
                        return 20;
                    case "O. N. Pasha":
                        return 21;
                    case "A. Currie":
                        return 22;
                    case "F. Foch":
                        return 23;
                    case "N. Maresuke":
                        return 24;
                    case "P. Villa":
                        return 25;
                    case "B. Bragg":
                        return 26;
                    case "S. Houston":
                        return 27;
                    case "J. Murat":
                        return 28;
                    case "A. Nevsky":
                        return 29;
                    case "D. Masamune":
                        return 30;
                    case "A. Khilji":
                        return 31;
                    case "Zafar Khan":
                        return 32;
                    case "Kemal Reis":
                        return 33;
                    case "Kekaumenos":
                        return 34;
                    case "J. Kourkouas":
                        return 35;
                    case "Sun Tzu":
                        return 36;
                    case "Spartacus":
                        return 37;
                    case "Artaphernes":
                        return 38;
                    case "Gilgamesh":
                        return 39;
                    case "Sudas":
                        return 40;
                    case "Fritigern":
                        return 41;
                    case "Themistocles":
                        return 42;
                    case "Ramesses III":
                        return 43;
                    case "Xiang Yu":
                        return 44;
                    case "Phormio":
                        return 45;
                    case "Lysander":
                        return 46;
                    case "George":
                        return 47;
                    case "F. Drake":
                        return 48;
                    case "W. Raleigh":
                        return 49;
                    case "M. Tromp":
                        return 50;
                    case "Tancred":
                        return 51;
                    case "G. Roger":
                        return 52;
                    case "Pattimura":
                        return 53;
                    case "I. Bonjol":
                        return 54;
                    case "U. Kenshin":
                        return 55;
                    case "Genghis Khan":
                        return 56;
                    case "Tokhtamysh":
                        return 57;
                    case "Batu Khan":
                        return 58;
                    case "El Cid":
                        return 59;
            }
            return 0;
        }
        /// <summary>
        /// Maps an id 0..59 to the name at that position in GetGeneralNameID; any other id gives an
        /// empty string.
        /// </summary>
        public static string GetGeneralName(int id)
        {

            switch(id)
            {

                    case 0:
                        return "A. Suvorov";
                    case 1:
                        return "M. Kutuzov";
                    case 2:
                        return "A. Kolchak";
                    case 3:
                        return "A. Brusilov";
                    case 4:
                        return "G. Zhukov";
                    case 5:
                        return "Chen Yi";
                    case 6:
                        return "Y. Isoroku";
                    case 7:
                        return "R. Spruance";
                    case 8:
                        return "A. Wavell";
                    case 9:
                        return "K. Student";
                    case 10:
                        return "W. Slim";
                    case 11:
                        return "E. Rommel";
                    case 12:
                        return "S. Manekshaw";
                    case 13:
                        return "P. Leclerc";
                    case 14:
                        return "R. Graziani";
                    case 15:
                        return "Che Guevara";
                    case 16:
                        return "Vo Nguyen Giap";
                    case 17:
                        return "Peng Dehuai";
                    case 18:
                        return "T. Blamey";
                    case 19:
                        return "W. Anders";
                    case 20:
                        return "F. Franco";
                    case 21:
                        return "O. N. Pasha";
                    case 22:
                        return "A. Currie";
                    case 23:
                        return "F. Foch";
                    case 24:
                        return "N. Maresuke";
                    case 25:
                        return "P. Villa";
                    case 26:
                        return "B. Bragg";
                    case 27:
                        return "S. Houston";
                    case 28:
                        return "J. Murat";
                    case 29:
                        return "A. Nevsky";
                    case 30:
                        return "D. Masamune";
                    case 31:
                        return "A. Khilji";
                    case 32:
                        return "Zafar Khan";
                    case 33:
                        return "Kemal Reis";
                    case 34:
                        return "Kekaumenos";
                    case 35:
                        return "J. Kourkouas";
                    case 36:
                        return "Sun Tzu";
                    case 37:
                        return "Spartacus";
                    case 38:
                        return "Artaphernes";
                    case 39:
                        return "Gilgamesh";
                    case 40:
                        return "Sudas";
                    case 41:
                        return "Fritigern";
                    case 42:
                        return "Themistocles";
                    case 43:
                        return "Ramesses III";
                    case 44:
                        return "Xiang Yu";
                    case 45:
                        return "Phormio";
                    case 46:
                        return "Lysander";
                    case 47:
                        return "George";
                    case 48:
                        return "F. Drake";
                    case 49:
                        return "W. Raleigh";
                    case 50:
                        return "M. Tromp";
                    case 51:
                        return "Tancred";
                    case 52:
                        return "G. Roger";
                    case 53:
                        return "Pattimura";
                    case 54:
                        return "I. Bonjol";
                    case 55:
                        return "U. Kenshin";
                    case 56:
                        return "Genghis Khan";
                    case 57:
                        return "Tokhtamysh";
                    case 58:
                        return "Batu Khan";
                    case 59:
                        return "El Cid";

            }
            return "";
        }
        /// <summary>
        /// Next(60) covers every id GetGeneralName knows, so the result is never empty; repeated
        /// calls can return the same name.
        /// </summary>
        public static string GetRandomGeneralName()
        {
            return GetGeneralName(rnd.Next(60));
        }
    }
}
