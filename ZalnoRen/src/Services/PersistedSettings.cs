/*
 * Exposes the kit's settings as static properties, each backed by one key in the application
 * settings store through PersistedSettingUtils, which reads through a memory cache and saves on
 * each changed write. Every getter supplies the value returned when its key was never written, so
 * callers never see a missing setting. SessionManager reads and writes CurrentSessionStoreName,
 * SessionContinueSeconds and InitialTimeStamp to decide whether a start revives a session, and
 * SessionPersistenceManager reads MaxSessionsStored when it trims saved sessions.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using ZalnoRen.Common;

namespace ZalnoRen.Services
{
    internal class PersistedSettings
    {
        #region Keys

        /// <summary>
        /// Each key is a fixed string in the settings store; renaming one leaves the old value
        /// unread, and the getter falls back to its default.
        /// </summary>
        private const string InitialTimeStampKeyName = "Flurry_InitialTimeStamp";
        private const string MaxSessionsStoredKeyName = "Flurry_MaxSessionsStored";
        private const string CurrentSessionStoreNameKeyName = "Flurry_CurrentSessionStoreName";
        private const string SessionContinueSecondsKeyName = "Flurry_SessionContinueSeconds";
        private const string EndOfSessionReportingKeyName = "Flurry_EndOfSessionReporting";
        private const string ReportDelayKeyName = "Flurry_ReportDelay";
        private const string APIKeyKeyName = "Flurry_APIKey";

        #endregion

        #region Private Constants

        /// <summary>
        /// Ten saved session files are kept unless MaxSessionsStored has been set.
        /// </summary>
        private const int DefaultMaxSessionsStored = 10;

        #endregion

        #region Public Constants

        public const int DefaultSessionContinueSeconds = 10;
        public const bool DefaultEndOfSessionReporting = true;
        public const int DefaultReportDelay = 0;

        #endregion

        #region Properties

        public static int MaxSessionsStored
        {
            get { return PersistedSettingUtils.GetValueOrDefault(MaxSessionsStoredKeyName, DefaultMaxSessionsStored); }
            set { PersistedSettingUtils.AddOrUpdateValue(MaxSessionsStoredKeyName, value); }
        }

        public static DateTime InitialTimeStamp
        {
            // DateTime.MinValue marks that no session has started yet; StartSession replaces it
            // once with the first session's start time.
            get { return PersistedSettingUtils.GetValueOrDefault(InitialTimeStampKeyName, DateTime.MinValue); }
            set { PersistedSettingUtils.AddOrUpdateValue(InitialTimeStampKeyName, value); }
        }

        public static string CurrentSessionStoreName
        {
            // An empty name means no session is current, so StartSession creates a new one instead
            // of trying to revive.
            get { return PersistedSettingUtils.GetValueOrDefault(CurrentSessionStoreNameKeyName, string.Empty); }
            set { PersistedSettingUtils.AddOrUpdateValue(CurrentSessionStoreNameKeyName, value); }
        }

        public static int SessionContinueSeconds
        {
            // This is the grace period in seconds: a paused session that ended less than this long
            // ago is revived, and zero or less turns revival off.
            get { return PersistedSettingUtils.GetValueOrDefault(SessionContinueSecondsKeyName, DefaultSessionContinueSeconds); }
            set { PersistedSettingUtils.AddOrUpdateValue(SessionContinueSecondsKeyName, value); }
        }

        public static bool EndOfSessionReporting
        {
            get { return PersistedSettingUtils.GetValueOrDefault(EndOfSessionReportingKeyName, DefaultEndOfSessionReporting); }
            set { PersistedSettingUtils.AddOrUpdateValue(EndOfSessionReportingKeyName, value); }
        }

        public static int ReportDelay
        {
            get { return PersistedSettingUtils.GetValueOrDefault(ReportDelayKeyName, DefaultReportDelay); }
            set { PersistedSettingUtils.AddOrUpdateValue(ReportDelayKeyName, value); }
        }

        public static string APIKey
        {
            get { return PersistedSettingUtils.GetValueOrDefault(APIKeyKeyName, ""); }
            set { PersistedSettingUtils.AddOrUpdateValue(APIKeyKeyName, value); }
        }

        #endregion
    }
}
