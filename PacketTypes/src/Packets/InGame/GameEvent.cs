/*
 * Describes one in-game event as an e element: a country number, a colour, optional fight details
 * and a list of id children. GameEvent converts to and from XML. It delegates the fight attribute
 * to FightInfo, whose ToString writes an underscore-separated string and whose Parse reads it
 * back.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace PacketTypes.Packets.InGame
{
  public class GameEvent
  {
    public int country;
    public string[] Info;
    public int color;
    public FightInfo fightResult;

    public GameEvent()
    {

    }

    public GameEvent(int c, string[] eventInfo)
    {
      country = c;
      Info = eventInfo;
      color = 0xFFFFFF;
    }

    public GameEvent(int c, string[] eventInfo, int col)
    {
      country = c;
      Info = eventInfo;
      color = col;
    }

    public void Parse(XElement data)
    {
      // Info is always replaced, and it becomes an empty array when there are no id children.
      Info = (from id in data.Elements("id") select id.Value).ToArray();

      XAttribute col = data.Attribute("col");
      if (col != null)
      {
        // The colour is read as hex to match Build's X6 format, so "0000FF" gives 255.
        color = Convert.ToInt32(col.Value, 16);
      }

      XAttribute xaCountry = data.Attribute("country");
      if (xaCountry != null)
      {
        country = Convert.ToInt32(xaCountry.Value);
      }

      XAttribute fight = data.Attribute("fight");
      if (fight != null)
      {
        fightResult = new FightInfo();
        fightResult.Parse(fight.Value);
      }
    }

    public XElement Build()
    {
      var rx = new XElement("e", new XAttribute("col", color.ToString("X6")), new XAttribute("country", country));

      if (fightResult != null)
      {
        rx.Add(new XAttribute("fight", fightResult.ToString()));
      }
      // Info must be set before Build. The parameterless constructor leaves it null, which makes
      // this loop throw.
      foreach (string s in Info)
      {
        rx.Add(new XElement("id", s));
      }
      return rx;
    }


  }

  public class FightInfo
  {
    public bool IsSeaFight;
    public int Attacker;
    public int Defender;
    public int attBeginUnits;
    public int attEndUnits;
    public int defBeginUnits;
    public int defEndUnits;
    public int TerrCaptured;

    public void Parse(string info)
    {
      // Only a "sea" prefix marks a sea fight. Any other first part counts as land, and substr[0]
      // is not used otherwise.
      IsSeaFight = info.StartsWith("sea");
      var substr = info.Split('_');
      // The string needs at least eight parts. "sea_1_2_8_5_3_0_1" gives Attacker 1, Defender 2,
      // attacker units 8 to 5, defender units 3 to 0, and TerrCaptured 1.
      Attacker = int.Parse(substr[1]);
      Defender = int.Parse(substr[2]);
      attBeginUnits = int.Parse(substr[3]);
      attEndUnits = int.Parse(substr[4]);
      defBeginUnits = int.Parse(substr[5]);
      defEndUnits = int.Parse(substr[6]);
      TerrCaptured = int.Parse(substr[7]);
    }

    override public string ToString()
    {
      string rx = IsSeaFight ? "sea" : "land";
      rx = rx + "_" + Attacker + "_" + Defender + "_" + attBeginUnits + "_" + attEndUnits + "_" + defBeginUnits + "_" + defEndUnits + "_" + TerrCaptured;
      return rx;
    }
  }


}
