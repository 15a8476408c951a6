/*
 * Server packet carrying the players-online figure as "online=N" text: Build writes it, and Parse,
 * run by the byte constructor, reads it back.
 */
using System;

namespace PacketTypes.Packets.Other
{
	public class OnlinePacket : StringPacket
    {
        protected const string Signature = "online";

        public string PlayersOnline;

        public OnlinePacket(byte[] data) : base(data) { }
        public OnlinePacket() : base() { }

		public override bool? IsClientPacket { get { return false; } }
		
        public static bool RecognizeSignature(string sign)
        {
            return sign.StartsWith("-" + Signature);
        }

        public override void Parse()
        {
            base.Parse();

            try
            {
                // For "-online=5" the split gives "-online" and "5", so the value is "5"; with no
                // '=' index 1 throws and the catch sets "?".
                PlayersOnline = StringData.Split('=')[1];
            }
            catch (Exception)
            {
                PlayersOnline = "?";
            }
        }

        public override byte[] Build()
        {
            StringData = Signature + "=" + PlayersOnline;
            return base.Build();
        }
    }
}
