/*
 * A notification recipient with a name and a phone, both stored as attributes.
 */
using System.Xml.Serialization;

namespace XmlCom
{
    public class NotifyItem
    {
        [XmlAttribute]
        public string name;
        [XmlAttribute]
        public string phone;
    }
}
