/*
 * Serializes values to a stream in big-endian order. Each primitive goes through BitConverter and
 * is byte-reversed on little-endian machines, strings carry a two-byte length prefix, and optional
 * items and lists are framed by a flag or a count before each ICustomSerializable writes itself
 * back through this same writer. CustomBinaryReader reads this exact layout, so the two must
 * change together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using ZalnoRen.Models;

namespace ZalnoRen.Common
{
    /// <summary>
    /// It is a BinaryWriter wrapper specific for this API, which can convert endian.
    /// </summary>
    class CustomBinaryWriter
    {
        private BinaryWriter _writer  = null;
        public CustomBinaryWriter(Stream stream)
        {
            _writer = new BinaryWriter(stream);
        }

        public void Close()
        {
            _writer.Close();
        }

        public void Write(sbyte value)
        {
            _writer.Write(value);
        }

        public void Write(bool value)
        {
            // BitConverter gives a single byte for a bool, so the reversal leaves it as is.
            _writer.Write(Reverse(BitConverter.GetBytes(value), BitConverter.IsLittleEndian));
        }

        public void Write(ushort value)
        {
            // Example: 258 gives bytes 02 01 on a little-endian machine, which are reversed to 01
            // 02.
            _writer.Write(Reverse(BitConverter.GetBytes(value), BitConverter.IsLittleEndian));
        }

        public void Write(int value)
        {
            _writer.Write(Reverse(BitConverter.GetBytes(value), BitConverter.IsLittleEndian));
        }

        public void Write(float value)
        {
            _writer.Write(Reverse(BitConverter.GetBytes(value), BitConverter.IsLittleEndian));
        }

        public void Write(long value)
        {
            _writer.Write(Reverse(BitConverter.GetBytes(value), BitConverter.IsLittleEndian));
        }

        public void Write(double value)
        {
            _writer.Write(Reverse(BitConverter.GetBytes(value), BitConverter.IsLittleEndian));
        }

        public void Write(string value)
        {
            UTF8Encoding encoding = new UTF8Encoding();

            // Note: String must be less than 65535 bytes.
            if (value == null)
            {
                // Null and the empty string both write a zero length, so both read back as null.
                Write((ushort)0); // No string
            }
            else
            {
                byte[] bytes = encoding.GetBytes(value);
                Write((ushort)bytes.Length);
                _writer.Write(bytes);
            }
        }

        public void WriteTalvivikTimeStamp(DateTime time)
        {
            // Convert timestamp for the server.
            DateTime universalTime = time.ToUniversalTime();
            // Milliseconds between the UTC time and the UTC epoch; ReadTalvivikTimeStamp adds them
            // back to the same epoch.
            long unixTime = (long)universalTime.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
            Write(unixTime);
        }

        // WriteOptional and WriteList.
        public void WriteOptional<T>(T obj) where T : ICustomSerializable
        {
            // A one-byte presence flag comes before the item, and ReadOptional uses it to decide
            // whether to build an instance.
            Write(obj != null);
            if (obj != null)
            {
                obj.Write(this);
            }
        }

        public void WriteList<T>(List<T> objs) where T : ICustomSerializable
        {
            // A two-byte count comes first, then each item in list order with nothing between
            // them.
            Write((ushort)objs.Count);
            foreach (T obj in objs)
            {
                obj.Write(this);
            }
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
