/*
 * Idle packet, marked as a client packet: Build writes the fixed text "idle", which StringPacket
 * encodes with a leading dash, the form RecognizeSignature matches.
 */
namespace PacketTypes.Packets.Other
{
    public class IdlePacket : StringPacket
    {
        protected const string Signature = "idle";

        public IdlePacket(byte[] data) : base(data) { }
        public IdlePacket() : base() { }

        public static bool RecognizeSignature(string sign)
        {
            return sign.StartsWith("-" + Signature);
        }

        public override bool? IsClientPacket { get { return true; } }

        public override byte[] Build()
        {
            StringData = Signature;
            return base.Build();
        }
    }
}
