/*
 * Carries a text message, with an optional sender in a by attribute. IsClientPacket returns null
 * here, whereas the other packet types in these files return true or false.
 */
using System;
using System.Xml.Linq;

namespace PacketTypes.Packets.Other
{
  public class MessagePacket : XmlPacket
  {
    protected static string Signature { get { return "message"; } }

    public string Sender;
    public string Message;

    public MessagePacket(byte[] data) : base(data) { }
    public MessagePacket() { }

    public static bool RecognizeSignature(string sign)
    {
      return sign.StartsWith("<" + Signature);
    }

    public override bool? IsClientPacket
    {
      get { return null; }
    }

    public override void Parse()
    {
      base.Parse();

      XAttribute tgt = XmlData.Attribute("by");
      if (tgt != null)
      {
        Sender = tgt.Value;
      }
      // Sender keeps any earlier value when by is absent. Message is all the text inside the
      // element.
      Message = XmlData.Value;
    }

    public override byte[] Build()
    {
      if (XmlData == null)
      {
        // A null or empty sender leaves out the by attribute, so Parse on the receiving side
        // leaves Sender unset.
        if (String.IsNullOrEmpty(Sender))
        {
          XmlData = new XElement(Signature,Message);
        }
        else
        {
          XmlData = new XElement(Signature, new XAttribute("by", Sender), Message);
        }
      }

      return base.Build();
    }

  }
}
