/*
 * Group holds a named set of hosts and notification recipients, serialized to XML. Its helpers
 * search the host tree for hosts, for entries, and for subentries or streams. It can download a
 * remote host list from a URL and test whether a host is already a member. Fields marked XmlIgnore
 * are runtime message state; they are not saved and return to their initializers on every load.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Collections;
using System.Xml;
using System.Windows.Forms;

namespace XmlCom
{
    public class Group
    {
        [XmlAttribute]
        public string groupName;
        [XmlArrayItem("Host", typeof(Host)), XmlArray("Host")]
        public ArrayList HostsInfo = new ArrayList();
        [XmlAttribute]
        public string groupNotify;
        [XmlArrayItem("NotifyItem", typeof(NotifyItem)), XmlArray("NotifyItem")]
        public ArrayList NotifyList = new ArrayList();
        [XmlAttribute]
        public string remote_group_url = null;

        /// <summary>
        /// sent_down_message starts false and sent_up_message starts true after every load, because
        /// neither is stored in the file.
        /// </summary>
        [XmlIgnore]
        public bool sent_down_message = false;
        [XmlAttribute]
        public bool groupNotifyDead;
        [XmlAttribute]
        public string external_group_url;
        [XmlAttribute]
        public bool url_test_ok;
        [XmlIgnore]
        public bool sent_up_message = true;
        [XmlIgnore]
        public ArrayList to = new ArrayList();


        //check if group has hosts
        public bool hasHosts()
        {
            // A group with an empty HostsInfo gives false.
            if (this.HostsInfo.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        //check if hosts in this group has entrys
        public bool hasHostsEntrys()
        {
            // Returns true at the first host with at least one entry. A group with no hosts gives
            // false.
            foreach (Host h in this.HostsInfo)
            {
                if (h.EntrysInfo.Count > 0)
                {
                    return true;
                }
            }
            //if no item with entrys return false
            return false;
        }
        //check if hosts in this group has subentrys or streams
        public bool hasHostsSubEntrys()
        {

            // Each host passes if any of its entries has subentries or if it has any Cesbo
            // streams. For example, a host with one entry that has no subentries and two streams
            // returns true through the stream check.
            foreach (Host h in this.HostsInfo)
            {
                //loop entryinfo only if it has
                if (h.EntrysInfo.Count > 0)
                {
                    foreach (Entrys e in h.EntrysInfo)
                    {
                        if (e.SubEntrysInfo.Count > 0)
                        {
                            return true;
                        }
                    }
                }

                if (h.CesboStreams.Count > 0)
                {
                    return true;
                }
            }
            //if no item with entrys return false
            return false;
        }
        //download remote hosts list and serialize XML
        public List<Host> downloadGroup(string url)
        {
            
                try
                {
                    // This sets the process-wide ServicePointManager setting before the read, so
                    // it also applies to later connections made by the process.
                    System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12 | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls;

                    using XmlTextReader reader = new XmlTextReader(url);
                    // With DTD processing prohibited, a remote document that contains a DTD throws
                    // and goes to the catch path.
                    reader.DtdProcessing = DtdProcessing.Prohibit;
                    XmlSerializer ser = new XmlSerializer(typeof(List<Host>));
                    // The remote root element must match what XmlSerializer produces for
                    // List<Host>, or deserialization throws.
                    List<Host> rem_hosts = (List<Host>)ser.Deserialize(reader);
                    reader.Close();
                    
                    return rem_hosts;
                }
                catch (Exception ex)
                {
                    // Any failure shows a message box naming the group and returns null, so
                    // callers must check for null before using the list.
                    MessageBox.Show("Error group " + this.groupName + "\nError: " + ex.Message, "Error download!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return null;
                }
            
        }
        //function to check if host is in this group list
        public bool Contains(Host h)
        {
            foreach (Host lh in HostsInfo)
            {
                // Membership needs both description and hostname to match. objectKey is ignored,
                // so a host with a different key but the same description and hostname still
                // counts as contained.
                if (lh.description == h.description && lh.hostname == h.hostname)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
