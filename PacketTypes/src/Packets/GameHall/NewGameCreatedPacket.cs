/*
 * Announces one game. The packet's root element is itself the gameinfo element, so all XML work is
 * delegated to its GameInfo.
 */
namespace PacketTypes.Packets.GameHall
{
  public class NewGameCreatedPacket : XmlPacket
  {
    protected const string Signature = "gameinfo";

    public GameInfo Info = new GameInfo();

    public NewGameCreatedPacket(byte[] data) : base(data) { }
    public NewGameCreatedPacket() { }


    public static bool RecognizeSignature(string sign)
    {
      return sign.StartsWith("<" + Signature);
    }

    public override bool? IsClientPacket
    {
      get { return false; }
    }

    #region Overrides of XmlPacket

    public override byte[] Build()
    {
      // This rebuilds from Info on every call, unlike the packets that keep existing XML.
      XmlData = Info.Build();
      return base.Build();
    }

    public override void Parse()
    {
      base.Parse();
      // Parses into the existing Info, so any attribute absent from the XML keeps its earlier
      // value.
      Info.Parse(XmlData);
    }

    #endregion
  }
}
