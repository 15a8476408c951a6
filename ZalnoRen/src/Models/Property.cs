/*
 * Holds a name and value pair and stores it in binary form; unlike Parameter, its strings have no
 * length cap and start as null.
 */
using ZalnoRen.Common;

namespace ZalnoRen.Models
{
    internal class Property : ICustomSerializable
    {
        #region Public Properties

        public string Name
        {
            get;
            set;
        }

        public string Value
        {
            get;
            set;
        }

        #endregion

        #region Constructors

        public Property()
        {
            Name = null;
            Value = null;
        }

        #endregion

        #region ICustomSerializable Interface Implementation

        public void Read(CustomBinaryReader reader)
        {
            // Name is read before Value, the same order Write uses.
            Name = reader.ReadString();
            Value = reader.ReadString();
        }

        public void Write(CustomBinaryWriter writer)
        {
            writer.Write(Name);
            writer.Write(Value);
        }

        #endregion
    }
}
