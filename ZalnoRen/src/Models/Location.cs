/*
 * Holds a latitude, longitude and accuracy and writes them to a binary stream for storage with
 * other model data.
 */
using ZalnoRen.Common;

namespace ZalnoRen.Models
{
    internal class Location : ICustomSerializable
    {
        #region Public Properties

        public double Latitude
        {
            get;
            set;
        }

        public double Longitude
        {
            get;
            set;
        }

        public float Accuracy
        {
            get;
            set;
        }

        #endregion

        #region Constructors

        public Location() { }

        public Location(double latitude, double longitude, float accuracy)
        {
            Latitude = latitude;
            Longitude = longitude;
            Accuracy = accuracy;
        }

        #endregion

        #region ICustomSerializable Interface Implementation

        /// <summary>
        /// Reads two doubles and then a float, in the order Write emits them; changing one side
        /// without the other misreads every later field in the stream.
        /// </summary>
        public void Read(CustomBinaryReader reader)
        {
            Latitude = reader.ReadDouble();
            Longitude = reader.ReadDouble();
            Accuracy = reader.ReadFloat();
        }

        public void Write(CustomBinaryWriter writer)
        {
            writer.Write(Latitude);
            writer.Write(Longitude);
            writer.Write(Accuracy);
        }

        #endregion
    }
}
