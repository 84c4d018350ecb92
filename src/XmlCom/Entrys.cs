/*
 * Entrys holds one monitored entry: name and value OID attributes, a walk flag that defaults to
 * true, and a list of SubEntrys children.
 */
using System.Xml.Serialization;
using System.Collections;

namespace XmlCom
{
    public class Entrys
    {
        [XmlAttribute]
        public string nameOID;
        [XmlAttribute]
        public string name;
        [XmlAttribute]
        public string valueOID;
        [XmlAttribute]
        public bool walk = true;
        [XmlArray("SubEntrys"), XmlArrayItem("SubEntrys", typeof(SubEntrys))]
        public ArrayList SubEntrysInfo = new ArrayList();
    }
}
