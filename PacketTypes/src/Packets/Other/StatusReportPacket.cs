/*
 * Server packet carrying one report value as "report=VALUE" text: Build writes it, and Parse, run
 * by the byte constructor, reads it back.
 */
using System;

namespace PacketTypes.Packets.Other
{
    public class StatusReportPacket : StringPacket
    {
        protected const string Signature = "report";

        public string ReportData;

		public override bool? IsClientPacket { get { return false; } }


		public StatusReportPacket(byte[] data) : base(data) {}
		public StatusReportPacket() : base() {}

        public static bool RecognizeSignature(string sign)
        {
            return sign.StartsWith("-" + Signature);
        }

        public override void Parse()
        {
            base.Parse();

            try
            {
                // Only the text between the first and second '=' is kept, so "-report=a=b" gives
                // "a"; with no '=' the catch sets "?".
                ReportData = StringData.Split('=')[1];
            }
            catch (Exception)
            {
                ReportData = "?";
            }
        }

        public override byte[] Build()
        {
            StringData = Signature + "=" + ReportData;
			return base.Build();
        }
    }
}
