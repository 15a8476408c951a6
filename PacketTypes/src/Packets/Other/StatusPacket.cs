/*
 * A status request with no payload. Build always sends the bare signature, and RecognizeSignature
 * matches text that begins with "-status".
 */
namespace PacketTypes.Packets.Other
{
  public class StatusPacket : StringPacket
  {
    protected const string Signature = "status";

    public StatusPacket(byte[] data) : base(data) { }
    public StatusPacket() { }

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
