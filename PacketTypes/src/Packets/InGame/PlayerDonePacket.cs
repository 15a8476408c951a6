/*
 * Carries one player's state as a Player child element, which PlayerInfo builds and reads.
 */
using System.Xml.Linq;

namespace PacketTypes.Packets.InGame
{
  public class PlayerDonePacket : XmlPacket
  {
    protected const string Signature = "pdone";

    public PlayerInfo Pinfo;

    public PlayerDonePacket(byte[] data) : base(data) { }
    public PlayerDonePacket() { }

    public override bool? IsClientPacket
    {
      get { return false; }
    }

    public static bool RecognizeSignature(string sign)
    {
      return sign.StartsWith("<" + Signature);
    }

    #region Overrides of XmlPacket

    public override void Parse()
    {
      base.Parse();
      Pinfo = new PlayerInfo();
      // The Player child must exist. A missing one passes null to PlayerInfo.Parse, which then
      // throws.
      Pinfo.Parse(XmlData.Element("Player"));
    }

    public override byte[] Build()
    {
      // The XML is rebuilt from Pinfo on every call, so Pinfo must be set before Build.
      XmlData = new XElement(Signature, Pinfo.Build());
      return base.Build();
    }

    #endregion
  }
}
