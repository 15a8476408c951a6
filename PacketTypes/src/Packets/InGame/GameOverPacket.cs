/*
 * Reports the end of a game for one player: win or loss, who killed them and a score. Parse resets
 * each field to a default when its attribute is missing, so no value survives from an earlier
 * parse.
 */
using System;
using System.Xml.Linq;

namespace PacketTypes.Packets.InGame
{
  public class GameOverPacket : XmlPacket
  {
    protected const string Signature = "gameover";
    public bool IsWinner;
    public int Scores;
    public int KilledBy;
    

    public GameOverPacket(byte[] data) : base(data) { }
    public GameOverPacket() { }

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
      XAttribute res = XmlData.Attribute("result");
      if (res != null)
      {
        // Only the exact text "victory" counts as a win. Build writes "defeat" for a loss, and any
        // other text also reads as false.
        IsWinner = res.Value == "victory";
      }
      else
      {
        IsWinner = false;
      }

      XAttribute killed = XmlData.Attribute("killedBy");
      KilledBy = killed != null ? Convert.ToInt32(killed.Value) : 0;

      XAttribute sc = XmlData.Attribute("scores");
      Scores = sc != null ? Convert.ToInt32(sc.Value) : 0;
    }

    public override byte[] Build()
    {
      if (XmlData == null)
      {
        XmlData = new XElement(Signature,
                               new XAttribute("result", IsWinner ? "victory" : "defeat"),
                               new XAttribute("killedBy", KilledBy),
                               new XAttribute("scores", Scores));
      }
      return base.Build();
    }

    #endregion
  }
}
