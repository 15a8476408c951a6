/*
 * Sends a nickname change as the text newnick=<nick>. Parse keeps everything after the first '=',
 * so the nickname itself may contain '='.
 */
using System;
using PacketTypes;

namespace PacketTypes.Packets.Other
{
    public class ChangeNickPacket : StringPacket
    {
        protected const String Signature = "newnick";
        public ChangeNickPacket(Byte[] data) : base(data) { }

        public ChangeNickPacket() { }

        public String NewNick;

        public override Boolean? IsClientPacket { get { return true; } }

        public static Boolean RecognizeSignature(String sign) { return sign.StartsWith("-" + Signature); }

        public override void Parse()
        {
            base.Parse();
            // Text without '=' splits into one part, so index 1 throws IndexOutOfRangeException.
            NewNick = StringData.Split(new[] { '=' }, 2)[1];
        }

        public override Byte[] Build()
        {
            StringData = Signature + "=" + NewNick;
            return base.Build();
        }
    }
}
