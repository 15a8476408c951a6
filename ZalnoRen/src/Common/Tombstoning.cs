/*
 * Keeps values in the phone application's transient state dictionary across deactivation and takes
 * each value out of the dictionary when it is loaded.
 */
using System.Collections.Generic;
using Microsoft.Phone.Shell;
using System.IO.IsolatedStorage;
using System.Windows;

namespace ZalnoRen.Common
{
    internal class Tombstoning
    {
        #region Public Static Methods

        public static void Save(string key, object value)
        {
            IDictionary<string, object> state = PhoneApplicationService.Current.State;
            // Removing the key first lets Add replace an existing entry instead of throwing.
            if (state.ContainsKey(key))
            {
                state.Remove(key);
            }
            state.Add(key, value);
        }

        public static T Load<T>(string key)
        {
            object value;

            if (!PhoneApplicationService.Current.State.TryGetValue(key, out value))
            {
                // A missing key yields default(T). A found key is removed, so a second Load of the
                // same key returns the default.
                value = default(T);
            }
            else
            {
                PhoneApplicationService.Current.State.Remove(key);
            }

            return (T)value;
        }

        #endregion
    }
}
