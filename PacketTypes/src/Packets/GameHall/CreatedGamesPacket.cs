/*
 * Carries a list of games, each as a gameinfo child under a games root. Build appends one element
 * per list entry when no XML exists yet. Parse rebuilds the list from the gameinfo children in
 * document order.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace PacketTypes.Packets.GameHall
{
  public class CreatedGamesPacket : XmlPacket
  {
    protected const string Signature = "games";
    public List<GameInfo> CreatedGames = new List<GameInfo>();

    public CreatedGamesPacket(byte[] data) : base(data) { }
    public CreatedGamesPacket() { }

    public static bool RecognizeSignature(string sign)
    {
      return sign.StartsWith("<" + Signature);
    }

    public override bool? IsClientPacket
    {
      get { return false; }
    }

    public override byte[] Build()
    {
      if (XmlData == null)
      {
        XmlData = new XElement(Signature);
        foreach (var createdGame in CreatedGames)
        {
          var game = createdGame.Build();
          XmlData.Add(game);
        }        
      }

      return base.Build();
    }

    public override void Parse()
    {
      base.Parse();
      // Clearing first keeps a repeated parse from appending duplicates after earlier entries.
      // Child elements with other names are ignored.
      CreatedGames.Clear();
      foreach (var element in XmlData.Elements("gameinfo"))
      {
        var game = new GameInfo();
        game.Parse(element);

        CreatedGames.Add(game);
      }
    }

  }
}
