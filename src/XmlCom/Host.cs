/*
 * Host describes one monitored device: SNMP and Cesbo connection settings, alarm and notification
 * flags, and its entries, streams and recipients, all stored as XML. Fields marked XmlIgnore hold
 * runtime state such as failure counters, worker threads, a websocket and timing; they reset to
 * their initializers on every load. Dependencies are saved as objectKey strings. After settings
 * load, CreateDeps resolves those keys into host_dep, and isDepsAlive then checks those hosts.
 * objectKey gets a new GUID when the object is constructed, but a stored attribute value replaces
 * it during deserialization, so keys stay the same across save and load.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Collections;
using System.Threading;
using WebSocket4Net;

namespace XmlCom
{
    public class Host
    {
        [XmlAttribute]
        public string hostname;
        [XmlAttribute]
        public string description;
        [XmlAttribute]
        public string type;
        [XmlAttribute]
        public string eqtype;
        [XmlAttribute]
        public string snmpCommunity;
        /// <summary>
        /// If the attribute is missing from the file, these defaults apply: timeout 10, port 161
        /// and version 2.
        /// </summary>
        [XmlAttribute]
        public int snmp_timeout = 10;
        [XmlAttribute]
        public int snmp_port = 161;
        [XmlAttribute]
        public int snmp_version = 2;
        [XmlAttribute]
        public int walk;
        [XmlAttribute]
        public string snmpOID;
        [XmlAttribute]
        public string snmpUser;
        [XmlAttribute]
        public string snmpPassword;
        [XmlIgnore]
        public bool failed;
        [XmlIgnore]
        public int ping_failures;
        [XmlIgnore]
        public int snmp_failures;
        [XmlIgnore]
        public int nr;
        [XmlAttribute]
        public int value;
        [XmlAttribute]
        public bool mute;
        [XmlAttribute]
        public bool testOk;
        [XmlAttribute]
        public bool testOkCesbo;
        [XmlAttribute]
        public string cesboUser;
        [XmlAttribute]
        public string cesboPassword;
        [XmlAttribute]
        public string cesboPort;
        [XmlAttribute]
        public bool cesboAuth;
        [XmlAttribute]
        public bool status = true;
        [XmlAttribute]
        public bool master_disabled = false;
        [XmlAttribute]
        public bool bitrate_alarm = false;
        [XmlAttribute]
        public bool cc_alarm = false;
        [XmlAttribute]
        public bool pes_alarm = false;
        [XmlAttribute]
        public bool scrambled_alarm = false;
        [XmlAttribute]
        public bool donotlog = false;
        [XmlIgnore]
        public bool dep_failed = false;
        /// <summary>
        /// The default is new DateTime(), which is DateTime.MinValue. It is saved and reloaded as
        /// an attribute.
        /// </summary>
        [XmlAttribute]
        public DateTime down_time = new DateTime();
        [XmlIgnore]
        public int success_replies = 0;
        [XmlIgnore]
        public int min_success_replies = 0;
        [XmlAttribute]
        public bool send_down_message = true;
        [XmlIgnore]
        public bool sent_down_message = false;
        [XmlAttribute]
        public bool send_up_message = true;
        [XmlIgnore]
        public bool snmp_finished = true;
        [XmlIgnore]
        public DateTime snmp_start_time;
        [XmlIgnore]
        public DateTime snmp_end_time;
        /***************************/
        [XmlIgnore]
        public BackgroundWorker BackgroundWorker_snmp = null;
        [XmlIgnore]
        public int bgWorker_busy = 0;
        [XmlIgnore]
        public Thread Thread_snmp = null;
        [XmlIgnore]
        public int thread_busy = 0;
        [XmlIgnore]
        public bool snmp_running = false;
        [XmlIgnore]
        public bool ping_running = false;
        [XmlIgnore]
        public WebSocket wb;
         [XmlIgnore]
        public Thread Thread_ping = null;
        [XmlIgnore]
        public DateTime ping_start_time;
        [XmlAttribute]
        public List<string> dependecies = new List<string>();
        /// <summary>
        /// host_dep is empty after deserialization until CreateDeps fills it.
        /// </summary>
        [XmlIgnore]
        public List<Host> host_dep = new List<Host>();
        /// <summary>
        /// This is the key that other hosts list in dependecies to point at this host.
        /// </summary>
        [XmlAttribute]
        public string objectKey = Guid.NewGuid().ToString();
        [XmlIgnore]
        public bool sent_up_message = true;
        [XmlIgnore]
        public Dictionary<String, object> streams = new Dictionary<string, object>();
        [XmlArrayItem("Entrys", typeof(Entrys)), XmlArray("Entrys")]
        public ArrayList EntrysInfo = new ArrayList();
        [XmlArray("CesboStreams"), XmlArrayItem("CesboStreams", typeof(cstream))]
        public ArrayList CesboStreams = new ArrayList();
        [XmlArray("NotifyItem"), XmlArrayItem("NotifyItem", typeof(NotifyItem))]
        public ArrayList NotifyList = new ArrayList();
        [XmlIgnore]
        public ArrayList to = new ArrayList();


        //check if dependecies are alive
        public bool isDepsAlive()
        {
            // A host with no resolved dependencies always counts as alive. Otherwise every
            // dependency must be neither failed nor below its own min_success_replies. For
            // example, a dependency with min_success_replies 3 and success_replies 2 makes this
            // false even though it is not failed.
            bool ret = true;

            //check if has dependecies
            if (host_dep.Count == 0)
            {
                return true;
            }

            //check state of dependecies
            foreach (Host h in host_dep)
            {
                if (h.failed || h.success_replies < h.min_success_replies)
                {
                    ret = false;
                }
            }

            // Besides returning the result, this sets dep_failed. When any dependency is down it
            // also resets this host's ping_failures to 0, so its own failure count starts over.
            if (ret == false)
            {
                dep_failed = true;
                ping_failures = 0;
            }
            else
            {
                dep_failed = false;
            }

            return ret;
        }
        //after loading settings this function creates a list of host who acutaly are dependecis
        public void CreateDeps(Settings s)
        {
            //loop trough setting and fin corresponding hosts
            foreach (Group g in s.GroupsInfo)
            {
                // Every host in every group is scanned, including this one. host_dep is not
                // cleared first, so each call appends the matching hosts again.
                foreach (Host h in g.HostsInfo)
                {
                    //if host is in dependecy list add that host to object host list
                    if (dependecies.Contains(h.objectKey))
                    {
                        host_dep.Add(h);
                    }
                }
            }
        }
    }
}
