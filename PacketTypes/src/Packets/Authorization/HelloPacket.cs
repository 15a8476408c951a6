/*
 * Carries a player's greeting: nick, protocol version and language as attributes, and the device
 * ID as the element's text. Build creates the XML only while XmlData is still null, so a packet
 * that already has XML sends it unchanged.
 */
using System;
using System.Xml.Linq;

namespace PacketTypes.Packets.Authorization
{
  public class HelloPacket : XmlPacket
  {
    protected static string Signature { get { return "hello"; } }

    public string PlayerName;
    public string UserProtocolVersion;
    public string DeviceID;
    public string Language;

    public HelloPacket(byte[] data) : base(data) { }
    public HelloPacket() { }

    public static bool RecognizeSignature(string sign)
    {
      // This is a plain prefix test on the raw text, so "<hello" followed by anything matches.
      return sign.StartsWith("<" + Signature);
    }

    public override bool? IsClientPacket
    {
      get { return true; }
    }

    #region Overrides of XmlPacket

    public override void Parse()
    {
      base.Parse();
      if (XmlData.Attribute("nick") != null)
      {
        PlayerName = XmlData.Attribute("nick").Value;
      }
      if (XmlData.Attribute("protocol") != null)
      {
        UserProtocolVersion = XmlData.Attribute("protocol").Value;
      }
      if (XmlData.Attribute("lang") != null)
      {
        Language = XmlData.Attribute("lang").Value;
      }
      // XmlData.Value is all the text content of the element, and it is empty when there is none.
      DeviceID = XmlData.Value;
    }

    public override byte[] Build()
    {
      if (XmlData == null)
      {
          // The protocol attribute takes the inherited ProtocolVersion, not UserProtocolVersion,
          // which only Parse fills. Nick and Language must be non-null, because XAttribute rejects
          // null.
          XmlData = new XElement(Signature,
                                  new XAttribute("nick", PlayerName),
                                  new XAttribute("protocol", ProtocolVersion),
                                  new XAttribute("lang",Language),
                                  DeviceID);
      }
      return base.Build();
    }

    #endregion
  }
}
