using System;
using System.Net;
using System.Windows.Forms;

using XmlCom;

namespace HostMonitor
{
    public partial class HostMonitor : Form
    {
        public Settings sSetings;
        SettingsFunctions settingsFunctions = new SettingsFunctions();
        SnmpChecker snmpChecker;
        CesboChecker cesboChecker;
        Syslog.Syslog syslog;
        bool debug;

        public HostMonitor(bool _debug)
        {
            InitializeComponent();
            debug = _debug;
        }

        private void HostMonitor_Load(object sender, EventArgs e)
        {
            sSetings = settingsFunctions.LoadSetings();
            foreach (Group g in sSetings.GroupsInfo)
            {
                foreach (Host h in g.HostsInfo)
                {
                    h.CreateDeps(sSetings);
                }
            }
            create_hosts();

            snmpChecker = new SnmpChecker(this, debug);
            snmpChecker.Start();
            cesboChecker = new CesboChecker(this, debug);
            cesboChecker.Start();
            timerStatus.Start();
        }

        private void HostMonitor_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Mono does not close owned forms with their owner; an open ViewSubelements would keep
            // its refresh thread, and so the program, running.
            foreach (Form f in OwnedForms)
            {
                f.Close();
            }
            timerStatus.Stop();
            snmpChecker.Stop();
            cesboChecker.Stop();
            settingsFunctions.SaveSettings(sSetings);
        }

        /// <summary>
        /// One group per Group and one row per Host, in the column order 0 description, 1 hostname,
        /// 2 type, 3 status; each row's Tag is its Host.
        /// </summary>
        private void create_hosts()
        {
            listHosts.BeginUpdate();
            foreach (Group g in sSetings.GroupsInfo)
            {
                ListViewGroup grp = new ListViewGroup(g.groupName);
                grp.Tag = g;
                listHosts.Groups.Add(grp);

                foreach (Host h in g.HostsInfo)
                {
                    ListViewItem item = new ListViewItem(grp);
                    item.Text = h.description;
                    item.SubItems.Add(h.hostname);
                    item.SubItems.Add(h.type);
                    item.SubItems.Add("");
                    item.Tag = h;
                    listHosts.Items.Add(item);
                }
            }
            listHosts.EndUpdate();
        }

        /// <summary>
        /// An SNMP host is failed while its snmp_failures reach failure_before_alert. The hosts that
        /// depend on a failed host are then marked dep_failed, which stops their polling.
        /// </summary>
        private void timerStatus_Tick(object sender, EventArgs e)
        {
            foreach (ListViewItem l in listHosts.Items)
            {
                Host h = (Host)l.Tag;
                if (h.type == "SNMP")
                {
                    h.failed = h.snmp_failures >= sSetings.failure_before_alert;
                }
            }

            foreach (ListViewItem l in listHosts.Items)
            {
                Host h = (Host)l.Tag;
                h.isDepsAlive();

                string status = "ok";
                if (!h.status)
                {
                    status = "disabled";
                }
                else if (h.dep_failed)
                {
                    status = "dependency failed";
                }
                else if (h.failed)
                {
                    status = "failed";
                }

                if (l.SubItems[3].Text != status)
                {
                    l.SubItems[3].Text = status;
                }
            }
        }

        private void listHosts_DoubleClick(object sender, EventArgs e)
        {
            if (listHosts.SelectedItems.Count == 0) return;

            new ViewSubelements((Host)listHosts.SelectedItems[0].Tag, sSetings.show_subelements_disabled).Show(this);
        }

        /// <summary>
        /// Adds a time-stamped line to the log and, with use_syslog, sends it to the syslog server:
        /// important errors at level Error, the rest at Information.
        /// </summary>
        public void log(string message, bool ImportantErr)
        {
            listLog.Items.Add(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message);

            if (sSetings.use_syslog)
            {
                if (syslog == null)
                {
                    syslog = new Syslog.Syslog(new Syslog.SenderUdp(new IPEndPoint(IPAddress.Parse(sSetings.syslog_ip), int.Parse(sSetings.syslog_port)))) { AppName = Application.ProductName };
                }
                syslog.SendMessage(ImportantErr ? Syslog.Level.Error : Syslog.Level.Information, Syslog.Facility.Local0, Application.ProductName, message);
            }
        }
    }
}
