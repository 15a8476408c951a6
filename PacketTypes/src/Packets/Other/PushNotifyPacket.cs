/*
 * Sends a URL as text in the form pushurl=URL.
 */
namespace PacketTypes.Packets.Other
{
  public class PushNotifyPacket : StringPacket
  {
    protected const string Signature = "pushurl";

    public string Url;

    public override bool? IsClientPacket
    {
      get { return true; }
    }

    public PushNotifyPacket(byte[] data) : base(data) { }
    public PushNotifyPacket() { }

    public static bool RecognizeSignature(string sign)
    {
      return sign.StartsWith("-" + Signature);
    }

    public override void Parse()
    {
      base.Parse();
      try
      {
        // Everything after the first '=' is kept, so "pushurl=a?b=c" gives "a?b=c". With no '=',
        // IndexOf returns -1 and the whole text becomes Url. An exception, such as one from null
        // StringData, leaves Url empty.
        int ind = StringData.IndexOf("=");
        Url = StringData.Substring(ind + 1);
      }
      catch
      {
        Url = "";
      }
    }

    public override byte[] Build()
    {
      StringData = Signature + "=" + Url;
      return base.Build();
    }
  }
}
