/*
 * Server packet wrapping one XML element as StatData: Parse fills it from the received XML, and
 * Build sends it after renaming its root to "stat".
 */
using System.Xml.Linq;

namespace PacketTypes.Packets.Other
{
    public class StatPacket : XmlPacket
    {
        protected static string Signature { get { return "stat"; } }

        public XElement StatData;

        public override bool? IsClientPacket { get { return false; } }


        public StatPacket(byte[] data) : base(data) {}
        public StatPacket() : base() {}

        public static bool RecognizeSignature(string sign)
        {
            return sign.StartsWith("<" + Signature);
        }

        public override void Parse()
        {
            base.Parse();
            StatData = XmlData;
        }

        public override byte[] Build()
        {
            // Only a packet created empty reaches this branch; the caller's StatData element is
            // renamed in place, not copied.
            if (XmlData == null)
            {
                StatData.Name = Signature;
                XmlData = StatData;
            }

            return base.Build();
        }
    }
}
