/*
 * Settings is the root object of the settings file. It holds polling intervals, timeouts, thread
 * limits, UI and alert options, syslog and HTTP endpoints, the group tree and global notification
 * recipients. cesbo_streams is a plain property bag. cstream is one monitored stream, with saved
 * flags and runtime error readings. Fields marked XmlIgnore are runtime values; they are not saved
 * and start at their initializers after every load.
 */
using System;
using System.Xml.Serialization;
using System.Collections;

namespace XmlCom
{
    public class Settings //main settings class
    {
        [XmlAttribute]
        public int ping_interval = 1000;
        [XmlAttribute]
        public int snmp_interval = 10000;
        [XmlAttribute]
        public int max_parallel_pings = 10;
        [XmlAttribute]
        public int ping_timeout = 1000;
        [XmlAttribute]
        public int snmp_threads = 10;
        [XmlAttribute]
        public int log_auto_clear = 100;
        [XmlAttribute]
        public bool mute_all = false;
        [XmlAttribute]
        public bool start_minimized = false;
        [XmlAttribute]
        public bool start_maximized = false;
        [XmlAttribute]
        public bool taskbar_notifications = false;
        [XmlAttribute]
        public bool show_subelements_disabled = false;
        /// <summary>
        /// These running-thread counters are never saved, so they are zero after every load.
        /// </summary>
        [XmlIgnore]
        public int ping_running_threads = 0;
        [XmlIgnore]
        public int snmp_running_threads = 0;
        [XmlIgnore]
        public int cesbo_running_threads = 0;
        [XmlAttribute]
        public bool show_alarm;
        /// <summary>
        /// Both ports are stored as strings, not integers.
        /// </summary>
        [XmlAttribute]
        public string syslog_port = "514";
        [XmlAttribute]
        public string http_port = "80";
        [XmlAttribute]
        public bool show_subelements_tab = false;
        [XmlAttribute]
        public int alert_volume = 10;
        [XmlAttribute]
        public string putty_path = "";
        [XmlAttribute]
        public string winmtr_path = "";
        [XmlAttribute]
        public bool use_syslog;
        [XmlAttribute]
        public string syslog_ip;
        [XmlAttribute]
        public bool use_http;
        [XmlAttribute]
        public string http_ip;
        [XmlAttribute]
        public bool start_with_windows;
        /// <summary>
        /// The default is 3 when the attribute is missing.
        /// </summary>
        [XmlAttribute]
        public int failure_before_alert = 3;
        [XmlAttribute]
        public bool autosense = false;
        [XmlArray("Group"), XmlArrayItem("Group", typeof(Group))]
        public ArrayList GroupsInfo = new ArrayList();
        [XmlArray("NotifyItem"), XmlArrayItem("NotifyItem", typeof(NotifyItem))]
        public ArrayList NotifyList = new ArrayList();
    }
    /// <summary>
    /// cesbo_streams has no XML attributes, so its three properties are handled as elements, and
    /// make_stream is an untyped ArrayList.
    /// </summary>
    public class cesbo_streams
    {
        public ArrayList make_stream
        {
            get;
            set;
        }
        public string gid
        {
            get;
            set;
        }
        public string version
        {
            get;
            set;
        }
    }
    public class cstream
    {
        [XmlAttribute]
        public string type = "spts";
        [XmlAttribute]
        public string name;
        [XmlAttribute]
        public bool status = true;
        [XmlIgnore]
        public int listIndex = -1;
        [XmlAttribute]
        public DateTime down_time = new DateTime();
        [XmlIgnore]
        public bool onair = true;
        [XmlAttribute]
        public string eqtype;
        [XmlAttribute]
        public string id;
        [XmlAttribute]
        public int failures = 0;
        [XmlIgnore]
        public int nr = 0;
        [XmlAttribute]
        public bool master_disabled = false;
        [XmlAttribute]
        public bool mute = false;
        [XmlIgnore]
        public bool scrambled = false;
        /// <summary>
        /// cc_error, pes_error and bitrate are not saved; they start at -1 rather than 0 after
        /// every load.
        /// </summary>
        [XmlIgnore]
        public int cc_error = -1;
        [XmlIgnore]
        public int pes_error = -1;
        [XmlIgnore]
        public int bitrate = -1;
        [XmlIgnore]
        public bool sent_down_message = false;
        [XmlIgnore]
        public bool sent_up_message = true;
        [XmlAttribute]
        public bool donotlog = false;
        /// <summary>
        /// Unlike Host.objectKey, this key is XmlIgnore, so each stream gets a new GUID on every
        /// load.
        /// </summary>
        [XmlIgnore]
        public string objectKey = Guid.NewGuid().ToString();
    }
}
