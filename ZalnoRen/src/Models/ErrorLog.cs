/*
 * Holds one recorded error (id, message, class name and time stamp) and serializes it into the
 * session's binary record. Read and Write use the same field order, time stamp first, so a change
 * to one must be mirrored in the other.
 */
using System;
using ZalnoRen.Common;

namespace ZalnoRen.Models
{
    internal class ErrorLog : ICustomSerializable
    {
        public ErrorLog()
        {

        }

        public ErrorLog(string id, string message, string className, DateTime timeStamp)
        {
            TimeStamp = timeStamp;
            Id = id;
            Message = message;
            Class = className;
        }

        public void Read(CustomBinaryReader reader)
        {
            // The time stamp uses the custom reader/writer pair rather than a plain long, matching
            // WriteTalvivikTimeStamp in Write.
            TimeStamp = reader.ReadTalvivikTimeStamp();
            Id = reader.ReadString();
            Message = reader.ReadString();
            Class = reader.ReadString();
        }

        public void Write(CustomBinaryWriter writer)
        {
            writer.WriteTalvivikTimeStamp(TimeStamp);
            writer.Write(Id);
            writer.Write(Message);
            writer.Write(Class);
        }

        public DateTime TimeStamp { get; set; }

        public string Id { get; set; }

        public string Message { get; set; }

        public string Class { get; set; }
    }
}
