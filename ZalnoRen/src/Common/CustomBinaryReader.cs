/*
 * Deserializes the big-endian layout that CustomBinaryWriter produces. Each read takes a fixed
 * number of bytes and reverses them on little-endian machines before BitConverter converts them,
 * then traces the value through Debugger.Log. Strings, optional items and lists read a length or
 * presence prefix first. They then build instances with Activator.CreateInstance and let each
 * ICustomSerializable read its own fields back through this reader, so reads must follow exactly
 * the order of the matching writes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using ZalnoRen.Models;

namespace ZalnoRen.Common
{
    /// <summary>
    /// It is a BinaryReader wrapper specific for this API, which can convert endian.
    /// </summary>
    class CustomBinaryReader
    {
        private BinaryReader _reader = null;
        public CustomBinaryReader(Stream stream)
        {
            _reader = new BinaryReader(stream);
        }

        public sbyte ReadSByte()
        {
            sbyte value = _reader.ReadSByte();
            Debugger.Log(Debugger.LogLevel.Trace, value + "(" + value.GetType() + ")");
            return value;
        }

        public bool ReadBoolean()
        {
            bool value = BitConverter.ToBoolean(_reader.ReadBytes(1), 0);
            Debugger.Log(Debugger.LogLevel.Trace, value + "(" + value.GetType() + ")");
            return value;
        }

        public ushort ReadUInt16()
        {
            // Example: bytes 01 02 become 02 01 on a little-endian machine and give 258. At end of
            // stream ReadBytes returns fewer bytes, so the conversion throws instead of returning
            // a partial value.
            ushort value = BitConverter.ToUInt16(Reverse(_reader.ReadBytes(2), BitConverter.IsLittleEndian), 0);
            Debugger.Log(Debugger.LogLevel.Trace, value + "(" + value.GetType() + ")"); 
            return value;
        }

        public int ReadInt32()
        {
            int value = BitConverter.ToInt32(Reverse(_reader.ReadBytes(4), BitConverter.IsLittleEndian), 0);
            Debugger.Log(Debugger.LogLevel.Trace, value + "(" + value.GetType() + ")");
            return value;
        }

        public float ReadFloat()
        {
            float value = BitConverter.ToSingle(Reverse(_reader.ReadBytes(4), BitConverter.IsLittleEndian), 0);
            Debugger.Log(Debugger.LogLevel.Trace, value + "(" + value.GetType() + ")");
            return value;
        }

        public long ReadInt64()
        {
            long value = BitConverter.ToInt64(Reverse(_reader.ReadBytes(8), BitConverter.IsLittleEndian), 0);
            Debugger.Log(Debugger.LogLevel.Trace, value + "(" + value.GetType() + ")");
            return value;
        }

        public double ReadDouble()
        {
            double value = BitConverter.ToDouble(Reverse(_reader.ReadBytes(8), BitConverter.IsLittleEndian), 0);
            Debugger.Log(Debugger.LogLevel.Trace, value + "(" + value.GetType() + ")");
            return value;
        }

        public string ReadString()
        {
            string value = null;
            UTF8Encoding encoding = new UTF8Encoding();
            // A zero length, which is written for both null and empty strings, returns null
            // without reading any further bytes.
            ushort length = this.ReadUInt16();
            // Note: String must be less than 65535 bytes.
            if (length > 0)
            {
                // The prefix counts bytes and not characters, so a string with multi-byte UTF-8
                // characters decodes to fewer characters than length.
                value = new string(encoding.GetChars(_reader.ReadBytes(length)));
            }

            Debugger.Log(Debugger.LogLevel.Trace, value + "(string)");
            return value;
        }

        public DateTime ReadTalvivikTimeStamp()
        {
            // Convert timestamp for the server.
            long time = ReadInt64();

            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // Reverses WriteTalvivikTimeStamp: the stored milliseconds are added to the UTC
            // epoch, and the result is returned in local time.
            DateTime date = epoch.ToUniversalTime().Add(TimeSpan.FromMilliseconds(time)).ToLocalTime();

            Debugger.Log(Debugger.LogLevel.Trace, date + "(" + date.GetType() + ")");
            return date;
        }

        // ReadOptional and ReadList.
        public T ReadOptional<T>() where T : ICustomSerializable
        {
            // False means no item bytes follow, and default(T) is returned, which is null for a
            // class.
            bool exist = ReadBoolean();
            if (exist)
            {
                // Activator.CreateInstance<T> needs T to have a public parameterless constructor.
                T instance = Activator.CreateInstance<T>();
                instance.Read(this);
                return instance;
            }
            return default(T);
        }

        public List<T> ReadList<T>() where T : ICustomSerializable
        {
            List<T> results = new List<T>();
            // The two-byte count limits a list to 0 to 65535 items, and a zero count returns an
            // empty list, never null.
            int length = ReadUInt16();
            for (int i = 0; i < length; i++)
            {
                T instance = Activator.CreateInstance<T>();
                instance.Read(this);
                results.Add(instance);
            }
            return results;
        }

        public List<T> ReadEventLogs<T>(DateTime sessionStartTime) where T : EventLog
        {
            List<T> results = new List<T>();
            int length = ReadUInt16();
            for (int i = 0; i < length; i++)
            {
                T instance = Activator.CreateInstance<T>();
                // Set before Read, so every event already carries the session start while its own
                // fields are read; otherwise this works like ReadList.
                instance.SessionStartTime = sessionStartTime;
                instance.Read(this);
                results.Add(instance);
            }
            return results;
        }

        private byte[] Reverse(byte[] bytes, bool isLittleEndian)
        {
            if (isLittleEndian)
            {
                Array.Reverse(bytes);
            }
            return bytes;
        }
    }
}
