/*
 * A pass request with no payload. Build always sends the bare signature, and RecognizeSignature
 * matches text that begins with "-pass".
 */
namespace PacketTypes.Packets.InGame
{
  public class PassPacket : StringPacket
  {
    protected const string Signature = "pass";

    public PassPacket(byte[] data) : base(data) { }
    public PassPacket() { }

    public static bool RecognizeSignature(string sign)
    {
      return sign.StartsWith("-" + Signature);
    }

    public override bool? IsClientPacket
    {
      get { return true; }
    }

    #region Overrides of StringPacket

    public override byte[] Build()
    {
      StringData = Signature;
      return base.Build();
    }

    #endregion
  }
}
