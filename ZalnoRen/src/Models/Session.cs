/*
 * Represents one app usage session. It captures start time, locale, time zone and default values
 * when created, collects event and error logs while it runs, and serializes itself into a
 * versioned binary record. Both log lists are capped, with the oldest entry dropped first;
 * overflowing the event list also clears EventLogComplete. Write derives per-name event counts and
 * the session length as it goes. Read consumes the same fields in order but discards the counts
 * and rebuilds EndTime from StartTime plus the length.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ZalnoRen.Common;

namespace ZalnoRen.Models
{
    internal class Session : ICustomSerializable
    {

        #region ICustomSerializable Properties

        public ushort SessionSerializationVersion
        {
            get { return SessionSerializationVersionValue; }
        }

        #endregion

        #region Session Properties

        public string AppVersion { get; set; }
        public DateTime StartTime { get; private set; }
        public DateTime EndTime { get; set; }
        public string StoreName
        {
            // Ticks divided by 10000 gives whole milliseconds, since a tick is 100 ns; e.g. 25,000
            // ticks gives "Session_2". Sessions started within the same millisecond get the same
            // name.
            get { return FilePrefix + (StartTime.Ticks / 10000); }
        }
        public long SessionLength
        {
            get
            {
                // Stays 0 until EndTime is moved past StartTime, because the constructor sets both
                // to the same instant.
                return (long)(EndTime.Subtract(StartTime)).TotalMilliseconds;
            }
        }
        public long PauseTime { get; set; }
        public string Locale { get; set; }
        public string TimeZone { get; set; }
        public NetworkStatus NetworkStatus { get; set; }
        public string UserId { get; set; }
        public Location Location { get; set; }
        public bool LocationPresent
        {
            get { return Location != null; }
        }
        public int PageViewCount { get; set; }
        public sbyte Jailbroken { get; set; }
        public sbyte Cracked { get; set; }
        public Gender UserGender { get; set; }
        public DateTime UserBirthdate { get; private set; }
        private List<EventLog> EventLogs { get; set; }
        public bool EventLogComplete { get; set; }
        /// <summary>
        /// Always 0; Write appends it as the trailing ushort that Read skips.
        /// </summary>
        public ushort NumAdLogs { get { return 0; } }
        public int NumErrors { get; set; }
        /// <summary>
        /// Counts only retained error logs, which after trimming can be fewer than NumErrors.
        /// </summary>
        public int NumErrorLogCount
        {
            get { return ErrorLogs.Count; }
        }
        private List<ErrorLog> ErrorLogs { get; set; }
        public int NumEventLogCount
        {
            get { return EventLogs.Count; }
        }

        #endregion

        #region Constants

        public const string FilePrefix = "Session_";
        /// <summary>
        /// Caps: at most 1000 stored events and 10 stored errors, and at most 100 distinct event
        /// names in the written summary.
        /// </summary>
        private const int MaxEventsToKeep = 1000;
        private const int MaxEventSummariesToReport = 100;
        private const int MaxErrorsToKeep = 10;
        private const int SessionSerializationVersionValue = 1;

        #endregion


        public Session()
        {
            Debugger.Log("Initialize Session.");
            // May be null when the manifest has no App element.
            AppVersion = AppAttributeUtils.GetAppVersion();
            StartTime = DateTime.Now;
            EndTime = StartTime;
            PauseTime = 0;
            //Region and Culture are the same in WP7. Use culture to preserve same formatting.
            Locale = CultureInfo.CurrentCulture.Name.Replace("-", "_"); //Convert to expected format.
            TimeZone = GetDSTAdjustedTimeZone();
            NetworkStatus = NetworkStatus.Unknown;
            Location = null;
            UserId = "";
            PageViewCount = 0;
            Jailbroken = -1;
            Cracked = -1;
            UserGender = Gender.Unknown;
            EventLogs = new List<EventLog>();
            EventLogComplete = true;
            NumErrors = 0;
            ErrorLogs = new List<ErrorLog>();
        }

        public void Read(CustomBinaryReader reader)
        {
            Debugger.Log("Read Session: Start.");
            reader.ReadUInt16();
            AppVersion = reader.ReadString();
            StartTime = reader.ReadTalvivikTimeStamp();
            // The stored value is a length in milliseconds, so EndTime is rebuilt relative to
            // StartTime; e.g. 5000 gives an EndTime five seconds after StartTime.
            EndTime = StartTime.Add(TimeSpan.FromMilliseconds(reader.ReadInt64()));
            PauseTime = reader.ReadInt64();
            Locale = reader.ReadString();
            TimeZone = reader.ReadString();
            NetworkStatus = (NetworkStatus)reader.ReadSByte();
            UserId = reader.ReadString();
            Location = reader.ReadOptional<Location>();
            PageViewCount = reader.ReadInt32();
            Jailbroken = reader.ReadSByte();
            Cracked = reader.ReadSByte();
            UserGender = (Gender)reader.ReadSByte();
            // A boolean flag precedes the birthdate; when it is false, UserBirthdate stays
            // DateTime.MinValue.
            var hasBirthdate = reader.ReadBoolean();
            if (hasBirthdate)
                UserBirthdate = reader.ReadTalvivikTimeStamp();
            // Stored summaries are only skipped; Write recomputes them from EventLogs each time.
            reader.ReadList<EventSummary>();
            EventLogs = reader.ReadEventLogs<EventLog>(StartTime);
            EventLogComplete = reader.ReadBoolean();
            NumErrors = reader.ReadInt32();
            ErrorLogs = reader.ReadList<ErrorLog>();
            // Consumes the ad-log count that Write appends last.
            reader.ReadUInt16();
            Debugger.Log("Read Session: End.");
        }

        public void Write(CustomBinaryWriter writer)
        {
            Debugger.Log("Write Session: Start.");
            writer.Write(SessionSerializationVersion);
            writer.Write(AppVersion);
            writer.WriteTalvivikTimeStamp(StartTime);
            // Both ends are converted to UTC before subtracting; e.g. a start at 10:00:00 and an
            // end at 10:00:05 write 5000.
            writer.Write((long)EndTime.ToUniversalTime().Subtract(StartTime.ToUniversalTime()).TotalMilliseconds);
            writer.Write(PauseTime);
            writer.Write(Locale);
            writer.Write(TimeZone);
            writer.Write((sbyte)NetworkStatus);
            writer.Write(UserId);
            writer.WriteOptional<Location>(Location);
            writer.Write(PageViewCount);
            writer.Write(Jailbroken);
            writer.Write(Cracked);
            writer.Write((sbyte)UserGender);
            // MinValue means no birthdate was set, so the flag is written false and the date is
            // omitted.
            writer.Write(UserBirthdate != DateTime.MinValue);
            if (UserBirthdate != DateTime.MinValue)
                writer.WriteTalvivikTimeStamp(UserBirthdate);
            writer.WriteList(GetEventSummary());
            writer.WriteList(EventLogs);
            writer.Write(EventLogComplete);
            writer.Write(NumErrors);
            writer.WriteList(ErrorLogs);
            writer.Write(NumAdLogs);

            Debugger.Log("Write Session: End.");
        }


        #region Private Utilities

        private string GetDSTAdjustedTimeZone()
        {
            // For a display name shaped like "(UTC+02:00) City", this yields "(UTC+02:00)", then
            // "(UTC+02", then "+02" after Substring(4).
            var offsetParts = TimeZoneInfo.Local.DisplayName.Split(' ')[0];
            var offset = offsetParts.Split(':')[0];
            int offsetInt;
            // If parsing fails, offsetInt stays 0; e.g. "(UTC)" leaves ")" and gives "GMT+0".
            // Minutes are dropped, so "(UTC+05:30)" gives 5.
            int.TryParse(offset.Substring(4), out offsetInt);
            // One hour is added when daylight saving applies at the moment of creation; e.g. +2
            // becomes "GMT+3".
            if (TimeZoneInfo.Local.IsDaylightSavingTime(DateTime.Now))
                offsetInt++;
            offset = "GMT" + (offsetInt < 0 ? "-" : "+") + Math.Abs(offsetInt);
            return offset;
        }

        private List<EventSummary> GetEventSummary()
        {
            Debugger.Log("Translate List<EventLog> to List<EventSummary>.");
            var summaryDict = new Dictionary<string, int>();
            foreach (var eventLog in EventLogs)
            {
                // Counts events per name; e.g. names A, B, A give A=2 and B=1.
                if (summaryDict.ContainsKey(eventLog.Name))
                    summaryDict[eventLog.Name]++;
                else
                    summaryDict.Add(eventLog.Name, 1);
            }
            var summaries = new List<EventSummary>();
            foreach (var name in summaryDict.Keys)
            {
                summaries.Add(new EventSummary { Name = name, Count = summaryDict[name] });
                // Stops after 100 distinct names, and the dictionary's key order decides which
                // names are kept.
                if (summaries.Count >= MaxEventSummariesToReport)
                {
                    Debugger.Log("Enforce MaxEventSummariesToReport. Max:" + MaxEventSummariesToReport +
                                 ". Summaries:" + summaryDict.Keys.Count);
                    break;
                }
            }
            return summaries;
        }

        #endregion
        #region Publicly-callable Utilities

        public void AddEventLog(EventLog eventLog)
        {
            Debugger.Log("AddEventLog. Name:" + eventLog.Name + ". NewCount:" + (EventLogs.Count + 1));
            // Stamps each event with this session's StartTime before storing it.
            eventLog.SessionStartTime = StartTime;
            EventLogs.Add(eventLog);
            // Adding the 1001st event removes the oldest one, so at most 1000 remain.
            // EventLogComplete then stays false for this instance unless Read overwrites it.
            if (EventLogs.Count > MaxEventsToKeep)
            {
                Debugger.Log("Enforce MaxEventsToKeep. Remove Event:" + EventLogs[0].Name);
                EventLogs.RemoveAt(0);
                EventLogComplete = false;
            }
        }

        /// <summary>
        /// Search for Timed Event log and update it if it exists
        /// </summary>
        /// <param name="eventName"></param>
        /// <param name="parameters"></param>
        public void EndTimedEvent(string eventName, List<EventParameter> parameters)
        {
            Debugger.Log("EndTimedEvent. Name:" + eventName);
            // Walks from the newest entry, so only the most recent timed event with that name is
            // updated; if none matches, nothing changes.
            for (int i = EventLogs.Count - 1; i >= 0; i--)
            {
                if (EventLogs[i].Timed && eventName.Equals(EventLogs[i].Name))
                {
                    Debugger.Log("Timed event found. Update event.");
                    EventLogs[i].EndTime = DateTime.Now;
                    // Union keeps the existing parameters first and adds only the new ones not
                    // already equal to one of them.
                    EventLogs[i].Parameters = new List<EventParameter>(EventLogs[i].Parameters.Union(parameters));
                    break;
                }
            }
        }

        public void AddErrorLog(ErrorLog errorLog)
        {
            // NumErrors counts every error added, while ErrorLogs keeps only the newest 10.
            NumErrors++;
            Debugger.Log("AddErrorLog. Message:" + errorLog.Message + ". NewCount:" + NumErrors);
            ErrorLogs.Add(errorLog);
            if (ErrorLogs.Count > MaxErrorsToKeep)
            {
                Debugger.Log("Enforce MaxErrorsToKeep. Remove Error:" + ErrorLogs[0].Message);
                ErrorLogs.RemoveAt(0);
            }
        }

        public void SetAge(int age)
        {
            var yearsAgo = DateTime.Now.AddYears(age * -1);
            // e.g. age 30 on the 17th of a month yields the 1st of that month 30 years earlier;
            // only year and month survive.
            UserBirthdate = new DateTime(yearsAgo.Year, yearsAgo.Month, 1); //Round to the month to pass as birthday only
            Debugger.Log("New UserBirthdate:" + UserBirthdate);
        }

        #endregion
    }
}
