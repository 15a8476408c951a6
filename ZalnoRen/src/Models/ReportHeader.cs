/*
 * Builds the header of a usage report and writes it in one binary layout that Read consumes back.
 * The layout holds fixed protocol and agent values, the API key, app version, a device-derived ID,
 * two timestamps and the property and session lists. The protocol fields are constants exposed as
 * read-only properties, so Read only skips past them. The report constructor fills the other
 * fields from its arguments, PersistedSettings and the ANID user property.
 */
using System;
using System.Collections.Generic;
using ZalnoRen.Common;
using ZalnoRen.Services;

namespace ZalnoRen.Models
{
    internal class ReportHeader : ICustomSerializable
    {
        #region ICustomSerializable Properties

        public ushort ReportProtocolVersion { get { return ReportProtocolVersionValue; } }
        public ushort ResponseProtocolVersion { get { return ResponseProtocolVersionValue; } }
        public long AgentCacheTimeStamp { get { return AgentCacheTimeStampValue; } }
        public ushort NumCachedItems { get { return NumCachedItemsValue; } }
        public ushort AgentPlatform { get { return AgentPlatformValue; } }
        public ushort AgentVersion { get { return AgentVersionValue; } }

        #endregion

        #region ReportHeader Properties

        public DateTime TimeStamp { get; private set; }
        public string APIKey { get; private set; }
        public string AppVersion { get; private set; }
        public ushort TalvivikIDHashType { get { return TalvivikIDHashTypeValue; } }
        public string TalvivikID { get; private set; }
        public DateTime InitialTimeStamp { get; private set; }
        public DateTime SessionTimeStamp { get; private set; }
        public List<Property> Properties { get; private set; }
        public List<Session> Sessions { get; private set; }

        #endregion
        #region Constants

        /// <summary>
        /// These values are written verbatim into every header. The ushort properties convert the
        /// int constants, so each must stay within 0 to 65535.
        /// </summary>
        private const int ReportProtocolVersionValue = 15;
        private const int ResponseProtocolVersionValue = 0;
        private const long AgentCacheTimeStampValue = 0;
        private const ushort NumCachedItemsValue = 0;
        private const ushort AgentVersionValue = 8;
        private const int TalvivikIDHashTypeValue = 0;
        private const int AgentPlatformValue = 9;

        #endregion

        /// <summary>
        /// Empty instance for Read to fill; the lists start empty so they are not null before
        /// reading.
        /// </summary>
        public ReportHeader()
        {
            Debugger.Log("Initialize Empty ReportHeader.");
            Properties = new List<Property>();
            Sessions = new List<Session>();
        }

        public ReportHeader(string apiKey, string appVersion, DateTime sessionTimeStamp, List<Property> properties, List<Session> sessions)
        {
            Debugger.Log("Initialize ReportHeader.");
            // Records when this header was built, not when any session ran.
            TimeStamp = DateTime.Now;
            APIKey = apiKey;
            AppVersion = appVersion;
            TalvivikID = GetTalvivikID();
            InitialTimeStamp = PersistedSettings.InitialTimeStamp;
            // Taken from the StartTime of the last session in the list; with a null or empty list
            // it is DateTime.MinValue.
            SessionTimeStamp = sessions != null && sessions.Count > 0 ? sessions[(sessions.Count - 1)].StartTime : DateTime.MinValue;
            Properties = properties;
            Sessions = sessions;

            // When no initial timestamp has been persisted yet (MinValue), the session timestamp
            // stands in, so such a report carries the same value in both fields.
            if (InitialTimeStamp == DateTime.MinValue)
                InitialTimeStamp = SessionTimeStamp;
        }

        public void Read(CustomBinaryReader reader)
        {
            Debugger.Log("Read ReportHeader: Start.");
            // The six leading protocol fields, and the hash type further down, are read only to
            // advance the stream. Their widths must match what Write emits: ushort, ushort, long,
            // then three ushorts.
            reader.ReadUInt16();
            reader.ReadUInt16();
            reader.ReadInt64();
            reader.ReadUInt16();
            reader.ReadUInt16();
            reader.ReadUInt16();
            TimeStamp = reader.ReadTalvivikTimeStamp();
            APIKey = reader.ReadString();
            AppVersion = reader.ReadString();
            reader.ReadUInt16();
            TalvivikID = reader.ReadString();
            InitialTimeStamp = reader.ReadTalvivikTimeStamp();
            SessionTimeStamp = reader.ReadTalvivikTimeStamp();
            Properties = reader.ReadList<Property>();
            Sessions = reader.ReadList<Session>();
            Debugger.Log("Read ReportHeader: End.");
        }

        public void Write(CustomBinaryWriter writer)
        {
            Debugger.Log("Write ReportHeader: Start.");
            // Field order and widths here form the wire layout; Read must follow any change step
            // for step.
            writer.Write(ReportProtocolVersion);
            writer.Write(ResponseProtocolVersion);
            writer.Write(AgentCacheTimeStamp);
            writer.Write(NumCachedItems);
            writer.Write(AgentPlatform);
            writer.Write(AgentVersion);
            writer.WriteTalvivikTimeStamp(TimeStamp);
            writer.Write(APIKey);
            writer.Write(AppVersion);
            writer.Write(TalvivikIDHashType);
            writer.Write(TalvivikID);
            writer.WriteTalvivikTimeStamp(InitialTimeStamp);
            writer.WriteTalvivikTimeStamp(SessionTimeStamp);
            writer.WriteList(Properties);
            writer.WriteList(Sessions);
            Debugger.Log("Write ReportHeader: End.");
        }

        #region Private Utilities

        private static string GetTalvivikID()
        {
            // The ID is "WIN" followed by the ANID user property when that is present and
            // non-empty, otherwise just "WIN"; e.g. ANID "abc" gives "WINabc".
            var talvivikID = "WIN"; //ID Prefix
            Property anidProperty;
            if (PropertyUtils.TryGetUserProperty("ANID", out anidProperty) && anidProperty != null && !string.IsNullOrEmpty(anidProperty.Value))
            {
                return talvivikID + anidProperty.Value;
            }
            Debugger.Log("GetTalvivikID. ID:" + talvivikID);
            return talvivikID;
        }

        #endregion

    }
}
