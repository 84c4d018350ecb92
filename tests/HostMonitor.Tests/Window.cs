using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using XmlCom;

// The tests share the one Settings.xml that LoadSetings reads, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HostMonitor.Tests
{
    /// <summary>
    /// The main window on a UI thread of its own, opened on settings written where LoadSetings reads them.
    /// </summary>
    class Window : IDisposable
    {
        public HostMonitor Form;
        readonly Thread ui;

        // Where LoadSetings reads Settings.xml
        public static readonly string SettingsPath = Environment.OSVersion.Version.Major >= 6 ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "HostMonitor", "Settings.xml") : "Settings.xml";

        // The Settings.xml found before the tests ran (null: none), and whether its folder was there; put back when they end.
        static readonly byte[] found = File.Exists(SettingsPath) ? File.ReadAllBytes(SettingsPath) : null;
        static readonly string folder = Path.GetDirectoryName(Path.GetFullPath(SettingsPath));
        static readonly bool folderFound = Directory.Exists(folder);

        static Window()
        {
            AppDomain.CurrentDomain.DomainUnload += (s, e) => PutBack();
            AppDomain.CurrentDomain.ProcessExit += (s, e) => PutBack();
        }

        static void PutBack()
        {
            // Safe to run twice, where both events are raised.
            if (found != null) File.WriteAllBytes(SettingsPath, found);
            else if (folderFound) File.Delete(SettingsPath);
            else if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }

        public Window(Settings settings)
        {
            new SettingsFunctions().SaveSettings(settings);
            ManualResetEvent shown = new ManualResetEvent(false);
            ui = new Thread(() =>
            {
                Application.SetUnhandledExceptionMode(UnhandledExceptionMode.ThrowException);
                Form = new HostMonitor(false);
                Form.Shown += (s, e) => shown.Set();
                Application.Run(Form);
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            Assert.True(shown.WaitOne(30000), "the window did not open");
        }

        public T On<T>(Func<T> read)
        {
            return (T)Form.Invoke(read);
        }

        public void On(Action act)
        {
            Form.Invoke(act);
        }

        public T Control<T>(Form form, string name) where T : Control
        {
            return On(() => (T)form.Controls[name]);
        }

        IEnumerable<Host> Hosts
        {
            get { return Form.sSetings.GroupsInfo.Cast<Group>().SelectMany(g => g.HostsInfo.Cast<Host>()); }
        }

        public Host Host(string description)
        {
            return Hosts.Single(h => h.description == description);
        }

        public string[] Log()
        {
            return On(() => Control<ListBox>(Form, "listLog").Items.Cast<string>().ToArray());
        }

        // The host list's Status column of a host's row.
        public string Status(string description)
        {
            return On(() => Control<ListView>(Form, "listHosts").Items.Cast<ListViewItem>().Single(l => l.Text == description).SubItems[3].Text);
        }

        public void Dispose()
        {
            // A check under way may still log through the window, so closing waits for it.
            Wait.Until(() => Hosts.All(h => !h.snmp_running), 15000);
            On(Form.Close);
            ui.Join();
        }
    }

    static class Wait
    {
        public static bool Until(Func<bool> condition, int ms = 10000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (!condition())
            {
                if (DateTime.Now > end) return false;
                Thread.Sleep(10);
            }
            return true;
        }
    }

    /// <summary>
    /// Settings for the peers on 127.0.0.1: snmpd with stubs/snmpd.conf answers on SnmpPort.
    /// </summary>
    static class Make
    {
        public const int SnmpPort = 16161;
        public const int DeadPort = 16199;
        public const string Table = "1.3.6.1.4.1.99999.2";

        public static Settings Settings(int snmp_interval, params Host[] hosts)
        {
            Group g = new Group { groupName = "group" };
            g.HostsInfo.AddRange(hosts);
            Settings s = new Settings { snmp_interval = snmp_interval };
            s.GroupsInfo.Add(g);
            return s;
        }

        public static Host Snmp(string description, int port, params Entrys[] entries)
        {
            return new Host { hostname = "127.0.0.1", description = description, type = "SNMP", snmpCommunity = "public", snmp_port = port, snmpOID = "1.3.6.1.2.1.1.1.0", EntrysInfo = new ArrayList(entries) };
        }

        public static Entrys Entry(string oid, bool walk, params SubEntrys[] subs)
        {
            return new Entrys { name = oid, valueOID = oid, walk = walk, SubEntrysInfo = new ArrayList(subs) };
        }

        public static SubEntrys Sub(string name, string oid, int low, int high)
        {
            return new SubEntrys { entryName = name, entryOID = oid, entryType = "INTEGER", lowerThenValue = low, gratherThenValue = high };
        }
    }
}
