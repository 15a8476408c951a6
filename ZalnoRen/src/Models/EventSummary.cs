/*
 * Pairs an event name with a count and writes them to a binary stream, the name as a string and
 * then the count as a 32-bit integer; Read takes them back in the same order.
 */
using ZalnoRen.Common;

namespace ZalnoRen.Models
{
    internal class EventSummary : ICustomSerializable
    {
        #region Public Properties

        public string Name
        {
            get;
            set;
        }

        public int Count
        {
            get;
            set;
        }

        #endregion

        #region ICustomSerializable Interface Implementation

        public void Read(CustomBinaryReader reader)
        {
            Name = reader.ReadString();
            Count = reader.ReadInt32();
        }

        public void Write(CustomBinaryWriter writer)
        {
            writer.Write(Name);
            writer.Write(Count);
        }

        #endregion
    }
}
