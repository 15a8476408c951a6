/*
 * Holds a player's nick, id, turn-done flag and online flag, and converts them to and from a
 * Player element whose attribute names are capitalised.
 */
using System;
using System.Xml.Linq;

namespace PacketTypes.Packets
{
  public class PlayerInfo:IXmlParsable
  {
    public string Nick;
    public string Id;
    public bool IsTurnDone;
    public bool IsPlayerOnline;
    
    #region Implementation of IXmlParsable

    public void Parse(XElement data)
    {
      XAttribute nick = data.Attribute("Nick");
      if (nick != null)
      {
        Nick = nick.Value;
      }
      XAttribute id = data.Attribute("Id");
      if (id != null)
      {
        Id = id.Value;
      }
      XAttribute td = data.Attribute("TurnDone");
      if (td != null)
      {
        // Convert.ToBoolean accepts true or false in any case, which covers Build's output, and
        // throws FormatException on other text.
        IsTurnDone = Convert.ToBoolean(td.Value);
      }
      XAttribute ol= data.Attribute("Online");
      if (ol != null)
      {
        IsPlayerOnline = Convert.ToBoolean(ol.Value);
      }
    }

    public XElement Build()
    {
      // Nick and Id must be non-null, because XAttribute rejects a null value.
      return new XElement("Player",
        new XAttribute("Nick",Nick),
        new XAttribute("Id",Id),
        new XAttribute("TurnDone", IsTurnDone),
        new XAttribute("Online", IsPlayerOnline)
        );
    }

    #endregion
  }
}
