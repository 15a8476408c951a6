/*
 * Models one logged event with a capped name and parameter list, a start and end time and a flag
 * for timed events, and writes it to a binary stream. Times are stored as millisecond offsets: the
 * start relative to SessionStartTime and the end relative to the start. SessionStartTime must
 * therefore be set to the owning session's start before Read or Write is called.
 */
using System;
using System.Collections.Generic;
using ZalnoRen.Common;

namespace ZalnoRen.Models
{
    internal class EventLog : ICustomSerializable
    {
        #region Private Constants

        private const int MaxEventNameLength = 255;
        private const int MaxParametersToKeep = 10;

        #endregion
        #region Unpersisted Properties

        public DateTime SessionStartTime
        {
            get;
            set;
        }

        #endregion

        #region Persisted Properties

        public DateTime StartTime
        {
            get;
            set;
        }

        public DateTime EndTime
        {
            get;
            set;
        }

        private string _name;
        public string Name // Max 255 characters
        {
            get { return _name; }
            // A 300-character name keeps its first 255 characters; null is kept as is.
            set { _name = (value != null && value.Length > MaxEventNameLength) ? value.Substring(0, MaxEventNameLength) : value; }
        }

        public bool Timed
        {
            get;
            set;
        }

        public long Duration
        {
            get
            {
                // An untimed event has EndTime equal to StartTime, and an unfinished timed one has
                // DateTime.MinValue; both give 0. A start of 10:00:05.250 and an end of 10:00:07
                // give 1750.
                return (EndTime > StartTime) ? (long)EndTime.Subtract(StartTime).TotalMilliseconds : 0;
            }
        }

        private List<EventParameter> _parameters;
        public List<EventParameter> Parameters
        {
            get { return _parameters; }
            set
            {
                // Null becomes an empty list. The same list object is kept, so trimming a 13-item
                // list also removes the last 3 entries from the caller's list.
                _parameters = value ?? new List<EventParameter>();
                if (_parameters.Count > MaxParametersToKeep)
                {
                    _parameters.RemoveRange(MaxParametersToKeep, _parameters.Count - MaxParametersToKeep);
                }
            }
        }

        #endregion

        #region Constructors

        public EventLog()
            : this("", false, new List<EventParameter>())
        {
        }

        public EventLog(string name, bool timed, List<EventParameter> parameters)
        {
            SessionStartTime = DateTime.MinValue;
            StartTime = DateTime.Now;
            // A timed event starts with no end time; an untimed one ends at the moment it starts.
            EndTime = timed ? DateTime.MinValue : StartTime;
            Name = name;
            Timed = timed;
            Parameters = parameters ?? new List<EventParameter>();
        }

        #endregion

        #region ICustomSerializable Interface Implementation

        public void Read(CustomBinaryReader reader)
        {
            Name = reader.ReadString();
            Parameters = reader.ReadList<EventParameter>();
            // Fields are read in the order Write emits them. With a session start of 10:00:00 and
            // a stored offset of 5250, the start becomes 10:00:05.250 local time.
            StartTime = SessionStartTime.ToUniversalTime().Add(TimeSpan.FromMilliseconds(reader.ReadInt64())).ToLocalTime();
            EndTime = StartTime.ToUniversalTime().Add(TimeSpan.FromMilliseconds(reader.ReadInt64())).ToLocalTime();
        }

        public void Write(CustomBinaryWriter writer)
        {
            writer.Write(Name);
            writer.WriteList(Parameters);
            // Both times are converted to UTC before subtracting, so a daylight-saving change
            // between them does not skew the offset; the cast to long drops fractions of a
            // millisecond.
            writer.Write((long)StartTime.ToUniversalTime().Subtract(SessionStartTime.ToUniversalTime()).TotalMilliseconds);
            writer.Write((long)EndTime.ToUniversalTime().Subtract(StartTime.ToUniversalTime()).TotalMilliseconds);
        }

        #endregion
    }
}
