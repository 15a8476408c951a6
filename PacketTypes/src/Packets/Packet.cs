/*
 * Base packet: the byte constructor stores the raw data, then calls the overriding Parse before
 * any subclass constructor body runs.
 */
namespace PacketTypes.Packets
{
	public abstract class Packet
	{
        public const string ProtocolVersion = "1";
        protected byte[] Data;

		public abstract bool? IsClientPacket { get; }

		public abstract void Parse();
		public abstract byte[] Build();

        public Packet() { }
        public Packet(byte[] data) 
        {
            Data = data;
            Parse();    
        }
    }
}
