/*
 * SubEntrys is one monitored value under an entry. Its OID, type, current value, upper and lower
 * limits, and alarm flags are saved as attributes. Failure and counter fields, message flags,
 * listIndex and objectKey are XmlIgnore. Because objectKey is not saved, every load gives a
 * subentry a new GUID, and the runtime fields return to their initializers.
 */
using System;
using System.Xml.Serialization;

namespace XmlCom
{
    public class SubEntrys
    {
        [XmlAttribute]
        public string entryName;
        [XmlAttribute]
        public string entryOID;
        [XmlAttribute]
        public string entryType;
        [XmlAttribute]
        public int entryCurrentValue;
        [XmlAttribute]
        public int gratherThenValue;
        [XmlAttribute]
        public int lowerThenValue;
        [XmlAttribute]
        public bool master_disabled = false;
        [XmlIgnore]
        public int failures = 0;
        [XmlIgnore]
        public int nr = 0;
        [XmlAttribute]
        public bool status = true;
        [XmlAttribute]
        public bool mute = false;
        [XmlAttribute]
        public bool donotlog = false;
        [XmlIgnore]
        public bool sent_down_message = false;
        [XmlIgnore]
        public int listIndex = -1;
        [XmlAttribute]
        public DateTime down_time = new DateTime();
        [XmlIgnore]
        public bool sent_up_message = true;

        [XmlIgnore]
        public string objectKey = Guid.NewGuid().ToString();
    }
}
