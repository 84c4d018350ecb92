/*
 * Opens a window on settings with two groups and a dependency, checks the list it shows, and
 * reloads the settings saved when it closes. Host b is a CESBO host in a second group; it depends
 * on a and is not polled.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using XmlCom;

namespace HostMonitor.Tests
{
    public class WindowTests
    {
        [Fact]
        public void Opens_on_the_settings_and_saves_them_on_closing()
        {
            Host a = Make.Snmp("a", Make.DeadPort, Make.Entry(Make.Table, true, Make.Sub("row", Make.Table + ".1", 10, 80)));
            Host b = new Host { hostname = "127.0.0.2", description = "b", type = "CESBO", cesboPort = "1", status = false };
            b.CesboStreams.Add(new cstream { id = "c1", name = "one" });
            b.dependecies.Add(a.objectKey);
            Settings s = Make.Settings(60000, a);
            s.GroupsInfo.Add(new Group { groupName = "second", HostsInfo = { b } });

            using (Window w = new Window(s))
            {
                ListView list = w.Control<ListView>(w.Form, "listHosts");
                // The first header is that of the group built by Make.Settings.
                Assert.Equal(new[] { "group", "second" }, w.On(() => list.Groups.Cast<ListViewGroup>().Select(g => g.Header).ToArray()));
                Assert.Equal(new[] { "a 127.0.0.1 SNMP", "b 127.0.0.2 CESBO" }, w.On(() => list.Items.Cast<ListViewItem>().Select(l => l.Text + " " + l.SubItems[1].Text + " " + l.SubItems[2].Text).ToArray()));
                // b's dependecies key is resolved to the very host object a in host_dep.
                Assert.Same(w.Host("a"), w.Host("b").host_dep.Single());

                // The settings file is deleted while the window is open, so the file loaded
                // afterwards can only be the one written on closing.
                File.Delete(Window.SettingsPath);
            }

            Settings saved = new SettingsFunctions().LoadSetings();
            Host a2 = (Host)((Group)saved.GroupsInfo[0]).HostsInfo[0];
            Host b2 = (Host)((Group)saved.GroupsInfo[1]).HostsInfo[0];
            Assert.Equal(a.objectKey, a2.objectKey);
            Assert.Equal(Make.Table + ".1", ((SubEntrys)((Entrys)a2.EntrysInfo[0]).SubEntrysInfo[0]).entryOID);
            Assert.Equal("c1", ((cstream)b2.CesboStreams[0]).id);
            // The dependency is saved as a's objectKey.
            Assert.Equal(new[] { a.objectKey }, b2.dependecies);
        }
    }
}
