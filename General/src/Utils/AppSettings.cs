/*
 * Keeps the app's user preferences and progress in isolated-storage application settings and
 * exposes each one as a static property with a default. Every setter goes through AddOrUpdateValue
 * and calls Save only when that reports a change, so a written value is persisted at once. Every
 * getter goes through GetValueOrDefault, which returns the default until a value has been stored.
 * PlayerRank is not stored; it is worked out from GameRankScores against the RankExp threshold
 * table.
 */
using PacketTypes;
using System;
using System.IO.IsolatedStorage;
using System.Linq;

namespace General.Utils
{
    public static class AppSettings
    {
        /// <summary>
        /// One shared settings dictionary backs every property here, and Save flushes it to
        /// isolated storage.
        /// </summary>
        static IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
        /// <summary>
        /// Ascending score thresholds used by PlayerRank. Each entry the score reaches adds one
        /// rank, so these 20 entries give ranks 0 to 20. The order must stay ascending, because the
        /// rank loop stops at the first threshold the score does not reach.
        /// </summary>
        public static readonly int[] RankExp = 
            new int[]{  0, 
                        10000, 
                        25000, 
                        47000, 
                        81250, 
                        131875, 
                        207813, 
                        321719, 
                        492578, 
                        748867, 
                        1133301, 
                        1709951, 
                        2574927, 
                        3872390,
                        5818585, 
                        8737878,
                        13116817,
                        19685225,
                        29537838,
                        30000000};
        /// <summary>
        /// Returns true when the key was newly added or its stored entry was replaced, otherwise
        /// false. Setters use this result to decide whether to call Save. Values are stored as
        /// object, so later reads must cast back to the same type.
        /// </summary>
        private static bool AddOrUpdateValue(string Key, object value)
        {
            bool valueChanged = false;
            // If the key exists
            if (settings.Contains(Key))
            {
                // If the value has changed
                if (settings[Key] != value)
                {
                    // Store the new value
                    settings[Key] = value;
                    valueChanged = true;
                }
            }
            // Otherwise create the key.
            else
            {
                settings.Add(Key, value);
                valueChanged = true;
            }
            return valueChanged;
        }

        /// <summary>
        /// Reads a stored entry and casts it to T. A missing key yields defaultValue without
        /// storing it, so a default is not persisted until a setter runs. If the key holds a value
        /// of another type, the cast throws InvalidCastException.
        /// </summary>
        private static T GetValueOrDefault<T>(string Key, T defaultValue)
        {
            T value;

            // If the key exists, retrieve the value.
            if (settings.Contains(Key))
            {
                value = (T)settings[Key];
            }
            // Otherwise, use the default value.
            else
            {
                value = defaultValue;
            }
            return value;
        }
        public static int WaterAmount
        {
            get
            {
                return GetValueOrDefault<int>("WaterAmount", 25);
            }
            set
            {
                if (AddOrUpdateValue("WaterAmount", value))
                {
                    Save();
                }
            }
        }

        public static bool WaitForLeavers
        {
            get
            {
                return GetValueOrDefault<bool>("WaitForLeavers", false);
            }
            set
            {
                if (AddOrUpdateValue("WaitForLeavers", value))
                {
                    Save();
                }
            }
        }
        public static int MapSize
        {
            get
            {
                return GetValueOrDefault<int>("MapSize", 75);
            }
            set
            {
                if (AddOrUpdateValue("MapSize", value))
                {
                    Save();
                }
            }
        }
        public static int UserAge
        {
            get
            {
                return GetValueOrDefault<int>("UserAge", -1);
            }
            set
            {
                if (AddOrUpdateValue("UserAge", value))
                {
                    Save();
                }
            }
        }
        public static int CountriesNum
        {
            get
            {
                return GetValueOrDefault<int>("CountriesNum", 10);
            }
            set
            {
                if (AddOrUpdateValue("CountriesNum", value))
                {
                    Save();
                }
            }
        }
        public static TimeLimits OnlineGameTimeLimit
        {
            get
            {
                return GetValueOrDefault<TimeLimits>("OnlineGameTimeLimit", TimeLimits.nolimit);
            }
            set
            {
                if (AddOrUpdateValue("OnlineGameTimeLimit", value))
                {
                    Save();
                }
            }
        }
        public static string LastServerIP
        {
            get
            {
                return GetValueOrDefault<string>("LastServerIP", "203.0.113.10");
            }
            set
            {
                if (AddOrUpdateValue("LastServerIP", value))
                {
                    Save();
                }
            }
        }
        public static string PlayerNick
        {
            get
            {
                return GetValueOrDefault<string>("PlayerNick", "Player");
            }
            set
            {
                var tmp=value;
                // Nicknames longer than 16 characters are cut to their first 16 before storing; a
                // 20-character nick keeps characters 0 to 15. Shorter nicks are stored as given.
                if (value.Length > 16)
                    tmp= value.Substring(0, 16);
                if (AddOrUpdateValue("PlayerNick", tmp))
                {
                    Save();
                }
            }
        }

        public static bool IsMusicOn
        {
            get
            {
                return GetValueOrDefault<bool>("IsMusicOn", true);
            }
            set
            {
                if (AddOrUpdateValue("IsMusicOn", value))
                {
                    Save();
                }
            }
        }

        public static int GameRankScores
        {
            get
            {
                return GetValueOrDefault<int>("GameRankScores", 0);
            }
            set
            {
                if (AddOrUpdateValue("GameRankScores", value))
                {
                    Save();
                }
            }
        }

        /// <summary>
        /// Counts the RankExp thresholds that the current GameRankScores reaches and stops at the
        /// first one it misses. For example, 30000 points meets 0, 10000 and 25000 but not 47000,
        /// giving rank 3. Any score of 30000000 or more gives 20, and a negative score gives 0.
        /// </summary>
        public static int PlayerRank
        {
            get
            {
                int k = 0;
                for (int i = 0; i < RankExp.Length; ++i)
                {
                    // GameRankScores is read from the settings store again on each pass of the
                    // loop.
                    if (GameRankScores >= RankExp[i])
                        ++k;
                    else break;
                }
                return k;
            }
        }

        public static bool IsVizualizedGeneration
        {
            get { return false; }

            set
            {
                if (AddOrUpdateValue("IsVizualizedGeneration", value))
                {
                    Save();
                }
            }
        }

        public static int Difficulty
        {
            get
            {
                return GetValueOrDefault<int>("Difficulty", 2);
            }
            set
            {
                if (AddOrUpdateValue("Difficulty", value))
                {
                    Save();
                }
            }
        }


        /// <summary>
        /// Writes the whole settings dictionary to isolated storage. Each setter calls it only
        /// after AddOrUpdateValue reports a change.
        /// </summary>
        private static void Save()
        {
            settings.Save();
        }
    }
}
