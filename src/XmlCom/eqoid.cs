/*
 * These classes hold equipment type definitions. eq_type holds a list of oids. Each oids has a
 * type name, a counter flag and its eqoid entries. Each eqoid holds a name, name and value OIDs,
 * method and type numbers, and text placed before or after the name.
 */
using System;
using System.Collections;
using System.Xml.Serialization;

namespace XmlCom
{
    public class eqoid
    {
        [XmlAttribute]
        public string name;
        [XmlAttribute]
        public string name_oid;
        [XmlAttribute]
        public string value_oid;
        [XmlAttribute]
        public int method;
        [XmlAttribute]
        public string prepend_name;
        [XmlAttribute]
        public string postpend_name;
        [XmlAttribute]
        public int type;
    }
    [Serializable()]
    public class oids
    {
        [XmlAttribute]
        public string type;
        [XmlAttribute]
        public bool counter;
        [XmlArrayItem("eqoid", typeof(eqoid)), XmlArray("eqoid")]
        public ArrayList EqOidsInfo = new ArrayList();
    }

    [Serializable()]
    public class eq_type
    {
        [XmlArray("oids"), XmlArrayItem("oids", typeof(oids))]
        public ArrayList EqTypeInfo = new ArrayList();
    }
}
