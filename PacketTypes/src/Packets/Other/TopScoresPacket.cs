/*
 * Carries a list of ScoreInfo entries as children of a topScores root. Build creates the children
 * from the list, and Parse reads them back into a new list.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using PacketTypes.Packets.Other;

namespace PacketTypes.Packets.Other
{
  public class TopScoresPacket : XmlPacket
  {
    public List<ScoreInfo> TopScores;
    protected static string Signature { get { return "topScores"; } }

    public override bool? IsClientPacket
    {
      get { return false; }
    }

    public TopScoresPacket(byte[] data) : base(data) { }
    public TopScoresPacket() { }

    public static bool RecognizeSignature(string sign)
    {
      return sign.StartsWith("<" + Signature);
    }

    public override void Parse()
    {
      base.Parse();
      TopScores = new List<ScoreInfo>();
      // Every child element is read as a ScoreInfo whatever its name. Attributes it lacks leave
      // defaults: null strings and a zero score.
      foreach (XElement element in XmlData.Elements())
      {
        TopScores.Add(new ScoreInfo(element));
      }
    }

    public override byte[] Build()
    {
      if (XmlData == null)
      {
        XmlData= new XElement(Signature);
        // A null list yields an empty root rather than an error.
        if (TopScores != null)
        {
          foreach (var scoreInfo in TopScores)
          {
            XmlData.Add(scoreInfo.Build());
          }
        }
      }

      return base.Build();
    }
  }
}
