/*
 * Carries a server greeting, with the online count as an attribute and the message as element
 * text. Parse reads both back, and Build makes the XML only when none exists yet.
 */
using System.Xml.Linq;

namespace PacketTypes.Packets.Authorization
{
  public class WelcomePacket : XmlPacket
  {
    const string Signature = "welcome";
    public string WelcomeMessage;
    public string OnlinePlayers;

    public WelcomePacket(byte[] data) : base(data) { }
    public WelcomePacket() { }
    public static bool RecognizeSignature(string sign)
    {
      return sign.StartsWith("<" + Signature);
    }

    public override bool? IsClientPacket
    {
      get { return false; }
    }

    public override void Parse()
    {
      base.Parse();
      if (XmlData.Attribute("online") != null)
      {
        OnlinePlayers = XmlData.Attribute("online").Value;
      }
      WelcomeMessage = XmlData.Value;
    }

    public override byte[] Build()
    {
      if (XmlData == null)
      {
        // OnlinePlayers must not be null, since XAttribute rejects a null value.
        XmlData = new XElement(Signature, new XAttribute("online",OnlinePlayers),
                               WelcomeMessage);
      }
      return base.Build();
    }

    
  }
}
