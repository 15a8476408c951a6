/*
 * XML packets: Parse decodes the UTF-8 body and parses a single XElement, throwing on malformed
 * XML. Build serializes XmlData once and caches the bytes, so a received packet is resent
 * unchanged.
 */
using System.Xml.Linq;

namespace PacketTypes.Packets
{
    public abstract class XmlPacket : Packet
    {
        protected XElement XmlData;

        public XmlPacket(byte[] data) : base (data) { }
        public XmlPacket() : base() { }

        public override void Parse()
        {
            string s = System.Text.Encoding.UTF8.GetString(Data, 0, Data.Length);
            XmlData = XElement.Parse(s);
        }

        public override byte[] Build()
        {
            if (Data != null) return Data; // was already built.
            if (XmlData == null) return null;
            Data = System.Text.Encoding.UTF8.GetBytes(XmlData.ToString());
            return Data;
        }
    }
}
