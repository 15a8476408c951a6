/*
 * A request with no payload. Build sets the text to the bare signature, and RecognizeSignature
 * matches raw text that begins with "-askgames".
 */
namespace PacketTypes.Packets.GameHall
{
  public class AskCreatedGamesPacket : StringPacket
  {
    protected const string Signature = "askgames";

    public AskCreatedGamesPacket(byte[] data) : base(data) { }
    public AskCreatedGamesPacket() { }

    public static bool RecognizeSignature(string sign)
    {
      return sign.StartsWith("-" + Signature);
    }

    public override bool? IsClientPacket
    {
      get { return true; }
    }

    #region Overrides of StringPacket

    /// <summary>
    /// Any existing StringData is overwritten on every call, so the sent text is always exactly the
    /// signature.
    /// </summary>
    public override byte[] Build()
    {
      StringData = Signature;
      return base.Build();
    }

    #endregion
  }
}
