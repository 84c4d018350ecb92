/*
 * Opens the subelements window by double-clicking a host row, then checks its rows, colours and
 * menu actions. The host is built with fixed values and status false, so no poll changes them.
 * Every read or write of a control goes through w.On, which runs on the window's thread.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using XmlCom;

namespace HostMonitor.Tests
{
    public class SubelementsTests
    {
        // A host that is not polled, with subentries in range, out of range and disabled, and a stream.
        static Settings Settings(bool show_disabled)
        {
            SubEntrys inRange = Make.Sub("in", "1.3.1", 10, 80);
            SubEntrys outOfRange = Make.Sub("out", "1.3.2", 10, 80);
            SubEntrys disabled = Make.Sub("off", "1.3.3", 10, 80);
            inRange.entryCurrentValue = 50;
            outOfRange.entryCurrentValue = 90;
            disabled.status = false;
            Host h = Make.Snmp("device", Make.DeadPort, Make.Entry("1.3", true, inRange, outOfRange, disabled));
            // status false keeps the preset values above fixed for the whole test.
            h.status = false;
            h.CesboStreams.Add(new cstream { id = "s", name = "stream", eqtype = "CESBO STREAMER" });
            Settings s = Make.Settings(60000, h);
            s.show_subelements_disabled = show_disabled;
            return s;
        }

        // Double-clicks the host's row in the main window and gives the subelements window's list.
        static ListView Open(Window w)
        {
            ListView hosts = w.Control<ListView>(w.Form, "listHosts");
            w.On(() =>
            {
                hosts.Items[0].Selected = true;
                // OnDoubleClick is protected, so reflection raises the double-click on the list,
                // which fires listHosts_DoubleClick as wired in the designer.
                typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(hosts, new object[] { EventArgs.Empty });
            });
            // The subelements window is found among the main form's owned forms; Single fails if
            // none or several are open.
            ViewSubelements view = w.On(() => w.Form.OwnedForms.OfType<ViewSubelements>().Single());
            Assert.NotNull(w.On(() => view.Icon));
            return w.Control<ListView>(view, "listsub");
        }

        static string[] Row(Window w, ListView list, string name)
        {
            // Returns the text of every column in the named row, starting with the name.
            return w.On(() => list.Items.Cast<ListViewItem>().Single(l => l.Text == name).SubItems.Cast<ListViewItem.ListViewSubItem>().Select(c => c.Text).ToArray());
        }

        static Color Back(Window w, ListView list, string name)
        {
            return w.On(() => list.Items.Cast<ListViewItem>().Single(l => l.Text == name).BackColor);
        }

        [Fact]
        public void Lists_subentries_and_streams_and_draws_out_of_range_red()
        {
            using (Window w = new Window(Settings(false)))
            {
                ListView list = Open(w);
                // "off" is missing because it is disabled and show_subelements_disabled is false.
                Assert.Equal(new[] { "in", "out", "stream" }, w.On(() => list.Items.Cast<ListViewItem>().Select(l => l.Text).ToArray()));
                // The columns are name, type, then values, bounds 10 and 80, state, and mute flag.
                Assert.Equal(new[] { "in", "INTEGER", "0", "50", "10", "80", "ENABLED", "NO" }, Row(w, list, "in"));
                // the value column of a stream is rewritten by each refresh
                Assert.Equal(new[] { "stream", "CESBO STREAMER", "0", "0", "0", "ENABLED", "NO" }, Row(w, list, "stream").Where((c, i) => i != 3));

                // The red colour comes from a refresh, hence the wait; 90 lies outside 10 to 80.
                Assert.True(Wait.Until(() => Back(w, list, "out") == Color.Red));
                Assert.Equal(Color.White, Back(w, list, "in"));

                // the refresh changes the rows on the window's thread only, never while that thread works on them
                SubEntrys inRange = (SubEntrys)((Entrys)w.Host("device").EntrysInfo[0]).SubEntrysInfo[0];
                // Holding the window's thread for 1.5 s inside w.On, the row still reads 50,
                // because the refresh cannot run until that thread is free.
                Assert.Equal("50", w.On(() => { inRange.entryCurrentValue = 60; System.Threading.Thread.Sleep(1500); return Row(w, list, "in")[3]; }));
                Assert.True(Wait.Until(() => Row(w, list, "in")[3] == "60"));
            }

            using (Window w = new Window(Settings(true)))
            {
                ListView list = Open(w);
                // With show_subelements_disabled on, the disabled row is listed, reads DISABLED
                // and is drawn gray.
                Assert.Equal(new[] { "in", "out", "off", "stream" }, w.On(() => list.Items.Cast<ListViewItem>().Select(l => l.Text).ToArray()));
                Assert.Equal("DISABLED", Row(w, list, "off")[6]);
                Assert.Equal(Color.Gray, Back(w, list, "off"));
            }
        }

        [Fact]
        public void The_menu_disables_enables_and_mutes_rows()
        {
            using (Window w = new Window(Settings(false)))
            {
                ListView list = Open(w);
                ViewSubelements view = (ViewSubelements)w.On(() => list.FindForm());
                // Selects only the named row, then clicks the private menu item field with that
                // name.
                Action<string, string> click = (row, item) => w.On(() =>
                {
                    foreach (ListViewItem l in list.Items) l.Selected = l.Text == row;
                    ((ToolStripMenuItem)typeof(ViewSubelements).GetField(item, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(view)).PerformClick();
                });
                Host h = w.Host("device");
                SubEntrys inRange = (SubEntrys)((Entrys)h.EntrysInfo[0]).SubEntrysInfo[0];
                cstream stream = (cstream)h.CesboStreams[0];

                // Disabling changes the model at once; the gray colour only follows on a refresh.
                click("in", "disableSub");
                click("stream", "disableSub");
                Assert.False(inRange.status);
                Assert.False(stream.status);
                Assert.Equal("DISABLED", Row(w, list, "in")[6]);
                Assert.True(Wait.Until(() => Back(w, list, "in") == Color.Gray && Back(w, list, "stream") == Color.Gray));

                click("in", "enableSub");
                Assert.True(inRange.status);
                Assert.Equal("ENABLED", Row(w, list, "in")[6]);

                // The mute column shows YES after the next refresh.
                click("in", "muteAlert");
                Assert.True(inRange.mute);
                Assert.True(Wait.Until(() => Row(w, list, "in")[7] == "YES"));
            }
        }
    }
}
