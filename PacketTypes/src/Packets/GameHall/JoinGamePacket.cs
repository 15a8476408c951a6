/*
 * Asks to join a game by its ID, which is sent as text in the form join=ID.
 */
namespace PacketTypes.Packets.GameHall
{
  public class JoinGamePacket : StringPacket
  {
    protected const string Signature = "join";

    public string JoinGameID;

    public override bool? IsClientPacket
    {
     get{ return true;}
    } 

    public JoinGamePacket(byte[] data) : base(data) { }
    public JoinGamePacket() { }

    public static bool RecognizeSignature(string sign)
    {
      return sign.StartsWith("-" + Signature);
    }

    public override void Parse()
    {
      base.Parse();
      // Takes the piece between the first and second '='. "join=17" gives "17", and text with no
      // '=' throws IndexOutOfRangeException.
      JoinGameID = StringData.Split('=')[1];
    }

    public override byte[] Build()
    {
      StringData = Signature + "=" + JoinGameID;
      return base.Build();
    }
  }
}
