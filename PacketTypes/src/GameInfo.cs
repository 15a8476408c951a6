/*
 * Holds one game's description and converts it to and from a gameinfo XML element that several
 * packets embed. Parse copies each attribute that is present into a property and leaves the others
 * as they were, so parsing into an existing object merges values. Build writes every property back
 * under the same attribute names, and PlayersInfo and ToString format the player counts for
 * display.
 */
using System;
using System.Xml.Linq;

namespace PacketTypes
{
  public class GameInfo:IXmlParsable
  {
    public string Id { get; set; }
    public string CreatorNick { get; set; }
    public string MapSize { get; set; }
    public string JoinedPlayersNum { get; set; }
    public string CountriesNum { get; set; }
    public string Password { get; set; }
    public int CurrentTurn { get; set; }
    public bool WaitForLeavers { get; set; }

    /// <summary>
    /// Counts are joined as text with a trailing space, so JoinedPlayersNum "2" and CountriesNum
    /// "4" give "(2/4) ".
    /// </summary>
    public string PlayersInfo
    {
      get { return "(" + JoinedPlayersNum + "/" + CountriesNum + ") "; }
    }

    public GameTypes Type { get; set; }
    public TimeLimits TimeLimit { get; set; }
    public UserState userState { get; set; }
    #region Implementation of IXmlParsable

    public void Parse(XElement data)
    {
      XAttribute creator = data.Attribute("creator");
      if (creator != null)
      {
        CreatorNick = creator.Value;
      }

      XAttribute size = data.Attribute("size");
      if (size != null)
      {
        MapSize = size.Value;
      }

      XAttribute countries = data.Attribute("countries");
      if (countries != null)
      {
        CountriesNum = countries.Value;
      }
      XAttribute players = data.Attribute("players");
      if (players != null)
      {
        JoinedPlayersNum = players.Value;
      }

      XAttribute id = data.Attribute("id");
      if (id != null)
      {
        Id = id.Value;
      }

      XAttribute pass = data.Attribute("pass");
      if (pass != null)
      {
        Password = pass.Value;
      }

      // Convert.ToInt32 throws FormatException on non-numeric text, and no range check is made.
      XAttribute turn = data.Attribute("turn");
      if (turn != null)
      {
        CurrentTurn = Convert.ToInt32(turn.Value);
      }

      // Enum names are matched case-insensitively. An unknown name makes Enum.Parse throw, so the
      // attributes after it are not read.
      XAttribute type = data.Attribute("type");
      if (type != null)
      {
        Type = (GameTypes)Enum.Parse(typeof(GameTypes),type.Value,true);
      }
      XAttribute time = data.Attribute("time");
      if (time != null)
      {
        TimeLimit = (TimeLimits)Enum.Parse(typeof(TimeLimits) ,time.Value, true);
      }
      XAttribute state = data.Attribute("state");
      if (state != null)
      {
        userState = (UserState)Enum.Parse(typeof(UserState), state.Value, true);
      }
      XAttribute wait = data.Attribute("wait");
      if (wait != null)
      {
        // Text that bool.TryParse rejects leaves res false, so an unreadable wait attribute sets
        // WaitForLeavers to false rather than keeping its old value.
        bool res;
        bool.TryParse(wait.Value, out res);
        WaitForLeavers = res;
      }
    }

    /// <summary>
    /// The XAttribute constructor throws on a null value, so Id, CreatorNick, MapSize,
    /// JoinedPlayersNum and CountriesNum must be set. Only Password may be null, because a null
    /// child is skipped and no pass attribute is written. Enums are written by name and the bool as
    /// true or false, and Parse reads both back.
    /// </summary>
    public XElement Build()
    {
      return new XElement("gameinfo",
        new XAttribute("id",Id),
                          new XAttribute("creator",CreatorNick),
                          new XAttribute("size",MapSize),
                          new XAttribute("players",JoinedPlayersNum),
                          new XAttribute("countries",CountriesNum),
                          new XAttribute("type",Type),
                          Password != null ? new XAttribute("pass",Password) : null,
                          new XAttribute("time",TimeLimit),
                          new XAttribute("turn",CurrentTurn),
                          new XAttribute("state",userState),
                          new XAttribute("wait",WaitForLeavers)
                          );
    }
    #endregion

    override public string ToString()
    {
      string ret = CreatorNick + "(" + JoinedPlayersNum + "/" + CountriesNum + ") size:" + MapSize;
      // A turn of 0 or less adds no suffix. CurrentTurn 5 gives, for example, "host(2/4) size:20 -
      // 5 year".
      if (CurrentTurn > 0)
      {
        ret= ret+" - "+CurrentTurn+" year";
      }
              
      return ret;
    }


  }
}
