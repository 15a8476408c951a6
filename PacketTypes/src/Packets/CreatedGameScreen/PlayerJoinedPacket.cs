/*
 * Carries room state as XML: a joined flag and a list of player entries. Parse runs the base parse
 * first, then reads the flag and each Player child from XmlData. Build creates XmlData from the
 * fields only when none exists yet, then hands off to the base Build.
 */
using System;
using System.Collections.Generic;
using PacketTypes;
using System.Xml.Linq;

namespace PacketTypes.Packets.CreatedGameScreen
{
    public class PlayerJoinedPacket : XmlPacket
    {
        protected const String Signature = "pjoined";

        public PlayerJoinedPacket(Byte[] data) : base(data) { }
        public PlayerJoinedPacket(PlayerInfo data)
        {
            Pinfo = new List<PlayerInfo>() { data };
        }
        public PlayerJoinedPacket()
        {
            Pinfo = new List<PlayerInfo>() { };
        }

        public override Boolean? IsClientPacket { get { return null; } } //any can

        public static Boolean RecognizeSignature(String sign) { return sign.StartsWith("<" + Signature); }

        //описание состояния комнаты
        public Boolean isJoined;
        public List<PlayerInfo> Pinfo;


        public override void Parse()
        {
            base.Parse();
            var xaJoined = XmlData.Attribute("isJoined");
            // A missing isJoined attribute gives false; a present one must be a Boolean string
            // such as "true", or Convert throws FormatException.
            isJoined = xaJoined != null && Convert.ToBoolean(xaJoined.Value);

            Pinfo = new List<PlayerInfo>();
            PlayerInfo player;
            foreach (var xml in XmlData.Elements("Player"))
            {
                player = new PlayerInfo();
                player.Parse(xml);
                Pinfo.Add(player);
            }
        }


        public override Byte[] Build()
        {
            // XmlData is only built from the fields when it is unset. A packet that was parsed or
            // built before keeps its existing XML, and later changes to isJoined or Pinfo are not
            // written.
            if (this.XmlData == null)
            {
                this.XmlData = new XElement(Signature, new XAttribute("isJoined", isJoined));
                foreach (var player in Pinfo)
                    XmlData.Add(player.Build());
            }
            return base.Build();
        }
    }
}
