/*
 * Defines a public name and value pair that adds detail to events, with each string cut to 255
 * characters when set. An internal subclass reads and writes the pair in binary form for
 * EventLog's parameter list.
 */
using ZalnoRen.Common;

namespace ZalnoRen.Models
{
    /// <summary>
    /// Used to provide additional data for dimensioning event summaries.
    /// </summary>
    public class Parameter
    {
        #region Private Constants

        private const int MaxStringLength = 255;

        #endregion

        #region Public Properties

        private string _name;
        public string Name
        {
            get { return _name; }
            // A longer string keeps its first 255 characters and null is stored unchanged; Value
            // follows the same rule.
            set { _name = (value != null && value.Length > MaxStringLength) ? value.Substring(0, MaxStringLength) : value; }
        }

        private string _value;
        public string Value
        {
            get { return _value; }
            set { _value = (value != null && value.Length > MaxStringLength) ? value.Substring(0, MaxStringLength) : value; }
        }

        #endregion

        /// <summary>
        /// Creates a Parameter object.
        /// </summary>
        internal Parameter() { }

        /// <summary>
        /// Creates a parameter with the given values.
        /// </summary>
        public Parameter(string name, string value)
        {
            this.Name = name;
            this.Value = value;
        }
    }

    internal class EventParameter : Parameter, ICustomSerializable
    {
        #region Constructors

        /// <summary>
        /// Leaves both strings null until they are set or read.
        /// </summary>
        public EventParameter() { }

        public EventParameter(Parameter parameter)
        {
            // The copy goes through the setters, and the source values were already capped by the
            // same limit.
            Name = parameter.Name;
            Value = parameter.Value;
        }

        #endregion

        #region ICustomSerializable Interface Implementation

        public void Read(CustomBinaryReader reader)
        {
            // Name comes before Value, matching the order Write uses.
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
