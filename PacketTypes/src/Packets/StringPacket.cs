/*
 * Text packets: Parse decodes the whole UTF-8 body, dash included, into StringData. Build adds the
 * dash, encodes once and then returns the cached bytes, so later changes are not sent.
 */
namespace PacketTypes.Packets
{
    public abstract class StringPacket : Packet
    {
        protected string StringData;

        public StringPacket(byte[] data) : base (data) { }
        protected StringPacket() : base() { }

        public override void Parse()
        {
            StringData = System.Text.Encoding.UTF8.GetString(Data, 0, Data.Length);    
        }

        public override byte[] Build()
        {
            if (Data != null) return Data; // was already built.
            if (StringData == null) return null;
            Data = System.Text.Encoding.UTF8.GetBytes("-" + StringData);
            return Data;
        }
    }
}
