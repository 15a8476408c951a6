/*
 * A string packet carrying only the word host. RecognizeSignature matches a leading -host, and
 * Build writes host into StringData before the base class encodes it.
 */
namespace PacketTypes.Packets.CreatedGameScreen
{
    public class HostNotifyPacket : StringPacket
    {
        protected const string Signature = "host";

        public HostNotifyPacket(byte[] data) : base(data) { }
        public HostNotifyPacket() : base() { }

        public static bool RecognizeSignature(string sign)
        {
            return sign.StartsWith("-" + Signature);
        }

        public override bool? IsClientPacket { get { return false; } }

        public override byte[] Build()
        {
            StringData = Signature;
            return base.Build();
        }
    }
}
