/*
 * Reports that a game has been removed, carrying its ID as text in the form remgame=ID.
 */
namespace PacketTypes.Packets.GameHall
{
  public class RemoveGamePacket : StringPacket
  {
    protected const string Signature = "remgame";
    public override bool? IsClientPacket
    {
       get{ return false;}
    }

    public string GameId = "";

    public RemoveGamePacket(byte[] data) : base(data) { }
    public RemoveGamePacket() { }

    public static bool RecognizeSignature(string sign)
    {
      return sign.StartsWith("-" + Signature);
    }

    public override byte[] Build()
    {
       StringData = Signature + "=" + GameId;
       return base.Build();
    }

    public override void Parse()
    {
      base.Parse();
      // Keeps only the text between the first and second '='. Text with no '=' makes the [1] index
      // throw.
      GameId = StringData.Split('=')[1];
    }    
  }
}
