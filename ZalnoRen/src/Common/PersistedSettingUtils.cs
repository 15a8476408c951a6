/*
 * Stores and reads typed values in the application settings store and keeps a per-key cache in
 * memory, so each key is read from the store at most once until it is written. AddOrUpdateValue
 * writes the value, saves the whole store and refreshes the cache. GetValueOrDefault answers from
 * the cache or, on first use, from the store or the given default.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;

namespace ZalnoRen.Common
{
    internal class PersistedSettingUtils
    {
        #region Private Static Fields

        private static readonly IsolatedStorageSettings _isolatedStore = IsolatedStorageSettings.ApplicationSettings;

        /// <summary>
        /// Holds the last value read or written for each key, including defaults returned for
        /// missing keys.
        /// </summary>
        private static readonly Dictionary<string, object> _cache = new Dictionary<string, object>();

        #endregion

        #region Public Static Methods

        public static void AddOrUpdateValue(string key, object value)
        {
            bool valueHasChanged = false;

            try
            {
                if (_isolatedStore[key] != value)
                {
                    _isolatedStore[key] = value;
                    valueHasChanged = true;
                }
            }
            catch (KeyNotFoundException)
            {
                // A key not yet in the store makes the indexer throw, so the value is added
                // instead of replaced.
                _isolatedStore.Add(key, value);
                valueHasChanged = true;
            }
            catch (ArgumentException)
            {
                _isolatedStore.Add(key, value);
                valueHasChanged = true;
            }

            if (valueHasChanged)
            {
                // The save runs before the cache update, so the cache changes only after the store
                // accepted the write.
                Save();
                UpdateCache(key, value);
            }
        }

        public static T GetValueOrDefault<T>(string key, T defaultValue)
        {
            T value;

            object cachedValue = null;
            if (!_cache.TryGetValue(key, out cachedValue))
            {
                try
                {
                    // The cast requires the stored object to be of type T.
                    value = (T)_isolatedStore[key];
                }
                catch (KeyNotFoundException)
                {
                    // The default is cached too, so a later read of the same key returns it even
                    // when another default is passed.
                    value = defaultValue;
                }
                catch (ArgumentException)
                {
                    value = defaultValue;
                }

                UpdateCache(key, value);
            }
            else
            {
                value = (T)cachedValue;
            }

            return value;
        }

        #endregion

        #region Private Static Methods

        private static void UpdateCache(string key, object value)
        {
            lock (_cache)
            {
                if (_cache.ContainsKey(key))
                {
                    _cache[key] = value;
                }
                else
                {
                    _cache.Add(key, value);
                }
            }
        }

        private static void Save()
        {
            _isolatedStore.Save();
        }

        #endregion
    }
}
