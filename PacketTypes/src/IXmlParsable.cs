/*
 * Declares a contract for objects that read from and write to an XElement.
 */
using System.Xml.Linq;

namespace PacketTypes
{
    public interface IXmlParsable
    {
        void Parse(XElement data);
        XElement Build();
    }
}
