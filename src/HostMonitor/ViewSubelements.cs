/*
 * Shows one host's SNMP subentries and stream entries in a details list, keeps their values and
 * alarm colours current, and lets the user enable, disable or mute rows from a right-click menu.
 * The constructor builds the rows once with create_subelements, then starts a thread whose endless
 * loop marshals update_subelements onto the window's thread about every half second; closing the
 * form aborts that thread. Each row's Tag holds the object it was built from, and the refresh pass
 * and the menu handlers read and write status and mute through that Tag. The sub-item indices 2,
 * 3, 6 and 7 used throughout follow the designer's column order: Name, Type, Nr, CurrentValue, Low
 * Value, High Value, Status, Muted.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace HostMonitor
{
    public partial class ViewSubelements : Form
    {
        /// <summary>
        /// The host whose subentries and streams are listed; its alarm switches also decide when a
        /// stream row turns red.
        /// </summary>
        XmlCom.Host h;
        /// <summary>
        /// Gates the console messages in both catch blocks; while false, any failure during a build
        /// or a refresh passes silently.
        /// </summary>
        bool debug = false;
        /// <summary>
        /// Holds the refresh thread; it stays null until start_updateLists runs.
        /// </summary>
        Thread _listSubelements;
        /// <summary>
        /// Applied only while the rows are built: disabled subentries are then left out, but a row
        /// disabled later from the menu stays in the list.
        /// </summary>
        bool show_disabled;

        /// <summary>
        /// The list must exist before any rows are built, so InitializeComponent comes first, and
        /// the rows are built before the refresh thread starts.
        /// </summary>
        public ViewSubelements(XmlCom.Host _h, bool _show_disabled)
        {
            InitializeComponent();
            h = _h;
            this.Text = this.Text + " " + h.description;
            show_disabled = _show_disabled;
            create_subelements();
            start_updateLists();
            SetDoubleBuffered(listsub);
        }

        /// <summary>
        /// Public static function to set any control to double buffered.
        /// How to USE :: 
        ///  SetDoubleBuffered(YOUR-CONTROL-OBJECT-NAME);
        /// </summary>
        /// <param name="control"></param>
        public static void SetDoubleBuffered(Control control)
        {
            // DoubleBuffered is protected on Control, so it can only be set from outside through
            // reflection with NonPublic and Instance; it cuts the flicker caused by recolouring
            // the list on every pass.
            typeof(Control).InvokeMember("DoubleBuffered", System.Reflection.BindingFlags.SetProperty | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, control, new object[] { true });
        }

        /// <summary>
        /// Method used to automatic refresh list in the UI
        /// </summary>
        private void start_updateLists()
        {
            _listSubelements = new Thread(updateSubElements);
            _listSubelements.Start();
        }

        /// <summary>
        /// Method used to stop the refresh started by start_updateLists
        /// </summary>
        private void stop_updateLists()
        {
            // The check covers a form whose refresh thread was never started.
            if (!ReferenceEquals(_listSubelements, null))
            {
                // The refresh loop has no exit of its own, so aborting the thread is what ends it.
                _listSubelements.Abort();
            }
        }
        
        /// <summary>
        /// Rebuilds the list from h: one group for SNMP subentries and one for streams, each headed
        /// by the host description and tagged with the host.
        /// </summary>
        private void create_subelements()
        {
            // The catch below does not rethrow, so EndUpdate always runs and painting resumes even
            // after a failure.
            listsub.BeginUpdate();
            listsub.Items.Clear();
            listsub.Groups.Clear();

            try
            {

                // A failure anywhere in this block skips the rest of the build, the stream group
                // included, and keeps the rows already added.
                if (h.EntrysInfo.Count > 0)
                { // subelements for snmp
                    ListViewGroup entryGroup = new ListViewGroup();
                    entryGroup.Header = h.description;
                    entryGroup.Tag = h;
                    listsub.Groups.Add(entryGroup);

                    foreach (XmlCom.Entrys e in h.EntrysInfo)
                    {
                        // Enabled subentries are always shown; disabled ones only when
                        // show_disabled is true. With it false, a subentry whose status is false
                        // gets no row.
                        foreach (XmlCom.SubEntrys se in e.SubEntrysInfo)

                            if (se.status || show_disabled)
                            {
                                // Passing the group to the constructor places the item in that
                                // group.
                                ListViewItem item = new ListViewItem(entryGroup);
                                item.Text = se.entryName;
                                // The sub-items are added in the same order as the columns, so
                                // each value lands under the matching heading.
                                item.SubItems.Add(se.entryType);
                                item.SubItems.Add(se.nr.ToString());
                                item.SubItems.Add(se.entryCurrentValue.ToString());
                                item.SubItems.Add(se.lowerThenValue.ToString());
                                item.SubItems.Add(se.gratherThenValue.ToString());

                                if (se.status)
                                {
                                    item.SubItems.Add("ENABLED");
                                }
                                else
                                {
                                    item.SubItems.Add("DISABLED");
                                    // Grey marks a disabled row; the refresh pass keeps this
                                    // colour while status stays false.
                                    item.BackColor = Color.Gray;
                                    item.ForeColor = Color.White;
                                }

                                if (se.mute)
                                {
                                    item.SubItems.Add("YES");
                                }
                                else
                                {
                                    item.SubItems.Add("NO");
                                }

                                // The Tag is how update_subelements and the menu handlers reach
                                // the entry behind the row.
                                item.Tag = se;

                                listsub.Items.Add(item);
                            }
                    }
                }



                // Unlike subentries, every stream is listed whether enabled or not.
                if (h.CesboStreams.Count > 0)
                { // subelemenets for cesbo streams

                    ListViewGroup streamGroup = new ListViewGroup();
                    streamGroup.Header = h.description;
                    streamGroup.Tag = h;
                    listsub.Groups.Add(streamGroup);


                    foreach (XmlCom.cstream cs in h.CesboStreams)
                    {
                        ListViewItem item = new ListViewItem(streamGroup);
                        item.Text = cs.name;
                        item.SubItems.Add(cs.eqtype);
                        item.SubItems.Add(cs.nr.ToString());
                        // The refresh pass later overwrites this first "0" with the bitrate; the
                        // Low and High columns keep "0".
                        item.SubItems.Add("0");
                        item.SubItems.Add("0");
                        item.SubItems.Add("0");

                        if (cs.status)
                        {
                            item.SubItems.Add("ENABLED");
                        }
                        else
                        {
                            item.SubItems.Add("DISABLED");
                            item.BackColor = Color.Gray;
                            item.ForeColor = Color.White;
                        }

                        if (cs.mute)
                        {
                            item.SubItems.Add("YES");
                        }
                        else
                        {
                            item.SubItems.Add("NO");
                        }

                        item.Tag = cs;

                        listsub.Items.Add(item);
                    }
                }



            }
            catch (Exception e)
            {
                // The exception is swallowed so that EndUpdate below still runs.
                if (debug) Console.WriteLine("create subelements: " + e.Message);
            }

            listsub.EndUpdate();
        }

        /// <summary>
        /// Runs on the background thread for the life of the form and never returns by itself; it
        /// is ended only by the Abort in stop_updateLists. While the list is hidden, or the window
        /// has no handle yet, it checks once a second without updating.
        /// </summary>
        private void updateSubElements()
        {

            while (true)
            {
                // The pass reads and changes the list, so it runs on the window's own thread, which
                // Invoke reaches once the window's handle is made there.
                if (listsub.Visible && IsHandleCreated)
                {
                    // Invoke waits until the pass has finished, so passes never overlap, and the
                    // 500 ms sleep is added after each one.
                    Invoke(new Action(update_subelements));
                    Thread.Sleep(500);
                }
                else
                {
                    // While the list is hidden or has no handle, it polls only once a second.
                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// Update subelements at a 500ms frequency
        /// </summary>
        private void update_subelements()
        {
            // Refreshes every row from the object in its Tag and recolours it: grey when disabled,
            // red when an alarm applies and the entry is not master-disabled, otherwise white with
            // black text.
            listsub.BeginUpdate();

            try
            {
                if (listsub.Items.Count > 0)
                {
                    foreach (ListViewItem l in listsub.Items)
                    {
                        ListViewItem.ListViewSubItemCollection sc = l.SubItems;

                        // An exact type test; any Tag that is not a SubEntrys is cast to cstream,
                        // and a failing cast ends the pass in the catch.
                        if (l.Tag.GetType() == typeof(XmlCom.SubEntrys))
                        {
                            XmlCom.SubEntrys se = (XmlCom.SubEntrys)l.Tag;

                            // For a disabled entry, only the Status text and the colours are
                            // refreshed; Nr, value and Muted keep their last text.
                            if (!se.status)
                            {
                                sc[6].Text = "DISABLED";
                                l.BackColor = Color.Gray;
                                l.ForeColor = Color.White;

                            }
                            else
                            {
                                sc[6].Text = "ENABLED";

                                if (se.mute)
                                {
                                    sc[7].Text = "YES";
                                }
                                else
                                {
                                    sc[7].Text = "NO";
                                }

                                sc[2].Text = se.nr.ToString();
                                sc[3].Text = se.entryCurrentValue.ToString();

                                // A threshold of zero turns its side off. With low 10 and high 0,
                                // a value of 5 is red (5 < 10 and 10 > 0), while 500 stays white
                                // because the high side is off.
                                if ((se.entryCurrentValue < se.lowerThenValue && se.lowerThenValue > 0) || (se.entryCurrentValue > se.gratherThenValue && se.gratherThenValue != 0))
                                {
                                    // A master-disabled entry never turns red, even while its
                                    // value is out of range.
                                    if (!se.master_disabled)
                                    {
                                        l.BackColor = Color.Red;
                                        l.ForeColor = Color.White;
                                    }
                                    else
                                    {
                                        l.BackColor = Color.White;
                                        l.ForeColor = Color.Black;
                                    }
                                }
                                else
                                {
                                    // Resetting the colours also clears the grey of a row
                                    // re-enabled from the menu and the red of a value back in
                                    // range.
                                    l.BackColor = Color.White;
                                    l.ForeColor = Color.Black;
                                }
                            }
                        }
                        else
                        {
                            XmlCom.cstream cs = (XmlCom.cstream)l.Tag;

                            if (!cs.status)
                            {
                                sc[6].Text = "DISABLED";
                                l.BackColor = Color.Gray;
                                l.ForeColor = Color.White;

                            }
                            else
                            {
                                sc[6].Text = "ENABLED";

                                if (cs.mute)
                                {
                                    sc[7].Text = "YES";
                                }
                                else
                                {
                                    sc[7].Text = "NO";
                                }

                                sc[2].Text = cs.nr.ToString();
                                // For streams, the CurrentValue column shows the bitrate in Kbps.
                                sc[3].Text = cs.bitrate.ToString() + "Kbps";

                                // Each alarm counts only when the host has it switched on. With
                                // pes_alarm off, a stream with pes_error 3 and a nonzero bitrate
                                // stays white unless a CC error is counted while cc_alarm is on.
                                if ((h.bitrate_alarm && cs.bitrate == 0) || (h.cc_alarm && cs.cc_error > 0) || (h.pes_alarm && cs.pes_error > 0))

                              
                                {
                                    if (!cs.master_disabled)
                                    {
                                        l.BackColor = Color.Red;
                                        l.ForeColor = Color.White;
                                    }
                                    else
                                    {
                                        l.BackColor = Color.White;
                                        l.ForeColor = Color.Black;
                                    }
                                }
                                else
                                {
                                    l.BackColor = Color.White;
                                    l.ForeColor = Color.Black;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A failure stops the rest of the pass; rows after it keep their old text until
                // the next pass.
                if (debug) Console.WriteLine("update subelements: " + e.Message);
            }

            listsub.EndUpdate();
        }

        private void ViewSubelements_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Stops the refresh thread, which would otherwise keep invoking on a closing form.
            stop_updateLists();
        }

        private void enableSub_Click(object sender, EventArgs e)
        {
            status_switchSub(listsub.SelectedItems, true);
        }

        private void disableSub_Click(object sender, EventArgs e)
        {
            status_switchSub(listsub.SelectedItems, false);
        }

        /// <summary>
        /// Reads each selected row's Tag as a Host, sets that host's status, and sets
        /// master_disabled on all its subentries to the opposite of status; streams are untouched.
        /// The local h hides the form's field.
        /// </summary>
        private void status_switch(ListView.SelectedListViewItemCollection items, bool status)
        {
            if (items.Count == 0) return;

            foreach (ListViewItem l in items)
            {
                XmlCom.Host h = (XmlCom.Host)l.Tag;
                h.status = status;

                foreach (XmlCom.Entrys e in h.EntrysInfo)
                {
                    foreach (XmlCom.SubEntrys se in e.SubEntrysInfo)
                    {
                        if (status)
                        {
                            se.master_disabled = false;
                        }
                        else
                        {
                            se.master_disabled = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Changes status on each selected row and updates its Status text at once; the colours
        /// follow on the next refresh pass.
        /// </summary>
        private void status_switchSub(ListView.SelectedListViewItemCollection items, bool status)
        {
            if (items.Count == 0) return;

            foreach (ListViewItem l in items)
            {
                // Dispatch here goes by the Type column text, not by the Tag's type as elsewhere:
                // only a row whose type reads exactly "CESBO STREAMER" is treated as a stream.
                if (l.SubItems[1].Text != "CESBO STREAMER")
                {
                    XmlCom.SubEntrys se = (XmlCom.SubEntrys)l.Tag;
                    se.status = status;
                    // Enabling or disabling always clears the mute, so a re-enabled entry alerts
                    // again.
                    se.mute = false;

                    if (status)
                    {
                        l.SubItems[6].Text = "ENABLED";
                    }
                    else
                    {
                        l.SubItems[6].Text = "DISABLED";
                    }
                }
                else
                {
                    XmlCom.cstream cs = (XmlCom.cstream)l.Tag;
                    cs.status = status;
                    cs.mute = false;

                    if (status)
                    {
                        l.SubItems[6].Text = "ENABLED";
                    }
                    else
                    {
                        l.SubItems[6].Text = "DISABLED";
                    }
                }
            }
        }

        /// <summary>
        /// Flips mute on each selected row on its own, so a selection of one muted and one unmuted
        /// row swaps them. The Muted column shows the change on the next pass, and only for enabled
        /// rows.
        /// </summary>
        private void muteAlert_Click(object sender, EventArgs e)
        {
            if (listsub.SelectedItems.Count == 0) return;

            foreach (ListViewItem l in listsub.SelectedItems)
            {
                if (l.Tag.GetType() == typeof(XmlCom.SubEntrys))
                {
                    XmlCom.SubEntrys se = (XmlCom.SubEntrys)l.Tag;
                    if (se.mute)
                    {
                        se.mute = false;
                    }
                    else
                    {
                        se.mute = true;
                    }
                }
                else
                {
                    XmlCom.cstream cs = (XmlCom.cstream)l.Tag;
                    if (cs.mute)
                    {
                        cs.mute = false;
                    }
                    else
                    {
                        cs.mute = true;
                    }
                }
            }
        }

        /// <summary>
        /// Opens the context menu only when the right-click lands on the focused item, labelling
        /// the mute entry from that one item's state even if more rows are selected.
        /// </summary>
        private void listsub_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // Bounds and e.Location are both in the list's client coordinates; a click on
                // empty space shows no menu.
                if (listsub.FocusedItem != null && listsub.FocusedItem.Bounds.Contains(e.Location))
                {
                    if (listsub.FocusedItem.Tag.GetType() == typeof(XmlCom.SubEntrys))
                    {
                        XmlCom.SubEntrys se = (XmlCom.SubEntrys)listsub.FocusedItem.Tag;

                        if (se.mute)
                        {
                            // Index 2 is muteAlert, the third item added to the menu.
                            right_click2.Items[2].Text = "Unmute Alert";
                        }
                        else
                        {
                            right_click2.Items[2].Text = "Mute Alert";
                        }
                    }
                    else
                    {
                        XmlCom.cstream cs = (XmlCom.cstream)listsub.FocusedItem.Tag;
                        if (cs.mute)
                        {
                            right_click2.Items[2].Text = "Unmute Alert";
                        }
                        else
                        {
                            right_click2.Items[2].Text = "Mute Alert";
                        }
                    }

                    // Cursor.Position is in screen coordinates, which is what this Show overload
                    // takes.
                    right_click2.Show(Cursor.Position);
                }
            }
        }
    }
}
