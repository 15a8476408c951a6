/*
 * Carries a game description together with its map: a gameinfo child produced by GameInfo, and a
 * map child holding the run-length text from Utils.EncodeMap.
 */
using System.Xml.Linq;

namespace PacketTypes.Packets.CreatedGameScreen
{
  public class JoinedPacket : XmlPacket
  {
    const string Signature = "joined";
    public GameInfo Info;
    public byte[] Map;

    public static bool RecognizeSignature(string sign)
    {
      return sign.StartsWith("<" + Signature);
    }

    public override bool? IsClientPacket
    {
      get { return false; }
    }

    public JoinedPacket(byte[] data) : base(data) { }
    public JoinedPacket() { }

    #region Overrides of XmlPacket

    public override void Parse()
    {
      base.Parse();

      // Info must be parsed first because its MapSize is the map's side length. DecodeMap then
      // requires exactly MapSize squared cells, for example 400 for size 20.
      Info = new GameInfo();
      Info.Parse(XmlData.Element("gameinfo"));

      Map = Utils.DecodeMap(XmlData.Element("map").Value, System.Convert.ToInt32(Info.MapSize));
    }
    
    public override byte[] Build()
    {
      if (XmlData == null)
      {
        XmlData = new XElement(Signature,
                               Info.Build(),
                               new XElement("map", Utils.EncodeMap(Map)));
      }
      return base.Build();
    }
    
    #endregion
  }
}
