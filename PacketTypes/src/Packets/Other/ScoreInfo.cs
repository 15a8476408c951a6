/*
 * Holds one player's id, nick and score and converts them to and from a scoreinfo element. The
 * constructor that takes an XElement parses it immediately.
 */
using System.Xml.Linq;

namespace PacketTypes.Packets.Other
{
  public class ScoreInfo:IXmlParsable
  {
    public string playerId { get; set; }
    public string playerNick { get; set; }
    public int Score { get; set; }

    public ScoreInfo()
    {
      
    }

    public ScoreInfo(XElement scoreInfo)
    {
      Parse(scoreInfo);
    }

    #region Implementation of IXmlParsable

    public void Parse(XElement data)
    {
      XAttribute pid = data.Attribute("id");
      if (pid != null)
      {
        playerId = pid.Value;
      }
      XAttribute pnick = data.Attribute("nick");
      if (pnick != null)
      {
        playerNick = pnick.Value;
      }
      XAttribute psc = data.Attribute("score");
      if (psc != null)
      {
        int res=0;
        // Text that int.TryParse rejects gives 0, so a bad score reads as zero instead of
        // throwing.
        int.TryParse(psc.Value, out res);
        Score = res;
      }
    }

    /// <summary>
    /// playerId and playerNick must be non-null, since XAttribute rejects a null value.
    /// </summary>
    public XElement Build()
    {
        return new XElement("scoreinfo",
            new XAttribute("id",playerId),
            new XAttribute("nick",playerNick),
            new XAttribute("score",Score)
                );
    }

    #endregion
  }
}
