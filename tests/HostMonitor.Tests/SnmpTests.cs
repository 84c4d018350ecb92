/*
 * Polls SNMP hosts through the window and checks what a pass stores. It checks walk and get
 * values, counts failures by each subentry's bounds, reports a host with no agent as failed, and
 * lets autosense switch on a disabled subentry whose value passes.
 */
using System.Linq;
using Xunit;
using XmlCom;

namespace HostMonitor.Tests
{
    public class SnmpTests
    {
        [Fact]
        public void One_pass_reads_walk_and_get_values_and_counts_failures_by_bounds()
        {
            Host device = Make.Snmp("device", Make.SnmpPort,
                Make.Entry(Make.Table, true, Make.Sub("low", Make.Table + ".1", 10, 80), Make.Sub("mid", Make.Table + ".2", 10, 80), Make.Sub("high", Make.Table + ".3", 10, 80)),
                Make.Entry("1.3.6.1.4.1.99999.3.0", false, Make.Sub("get", null, 10, 80)));

            using (Window w = new Window(Make.Settings(60000, device)))
            {
                Host h = w.Host("device");
                SubEntrys[] subs = h.EntrysInfo.Cast<Entrys>().SelectMany(e => e.SubEntrysInfo.Cast<SubEntrys>()).ToArray();
                // One whole pass is done when snmp_finished is set and every subentry has been
                // read exactly once.
                Assert.True(Wait.Until(() => h.snmp_finished && subs.All(s => s.nr == 1)), "no pass ended");

                // With bounds 10 to 80, the values 5 and 90 each count one failure, while 50 and
                // 42 count none.
                Assert.Equal(new[] { 5, 50, 90, 42 }, subs.Select(s => s.entryCurrentValue));
                Assert.Equal(new[] { 1, 0, 1, 0 }, subs.Select(s => s.failures));
                // Out-of-range values count against subentries, not against the host's
                // snmp_failures.
                Assert.Equal(0, h.snmp_failures);
            }
        }

        [Fact]
        public void A_host_without_agent_fails_and_is_logged()
        {
            Host dead = Make.Snmp("dead", Make.DeadPort, Make.Entry(Make.Table, true, Make.Sub("row", Make.Table + ".1", 0, 0)));

            using (Window w = new Window(Make.Settings(1000, dead)))
            {
                Host h = w.Host("dead");
                // With a 1000 ms interval, failures keep growing while the subentry is never read,
                // so its nr stays 0.
                Assert.True(Wait.Until(() => h.snmp_failures >= 2, 15000), "snmp_failures did not grow");
                Assert.Equal(0, ((SubEntrys)((Entrys)h.EntrysInfo[0]).SubEntrysInfo[0]).nr);
                Assert.Contains(w.Log(), l => l.EndsWith("Snmp failed: 127.0.0.1"));
            }
        }

        [Fact]
        public void Autosense_enables_a_disabled_subentry_whose_value_passes()
        {
            SubEntrys passing = Make.Sub("mid", Make.Table + ".2", 10, 80);
            SubEntrys failing = Make.Sub("high", Make.Table + ".3", 10, 80);
            // Both start disabled; only the one whose value 50 lies in 10 to 80 should be enabled
            // by autosense.
            passing.status = failing.status = false;
            Settings s = Make.Settings(60000, Make.Snmp("device", Make.SnmpPort, Make.Entry(Make.Table, true, passing, failing)));
            s.autosense = true;

            using (Window w = new Window(s))
            {
                SubEntrys[] subs = ((Entrys)w.Host("device").EntrysInfo[0]).SubEntrysInfo.Cast<SubEntrys>().ToArray();
                Assert.True(Wait.Until(() => subs.All(e => e.nr == 1)));
                Assert.True(subs[0].status);
                Assert.False(subs[1].status);
                // The status change is logged with the subentry's name and the host address.
                Assert.True(Wait.Until(() => w.Log().Any(l => l.EndsWith("Detected change in status for subelement mid from host 127.0.0.1"))));
            }
        }
    }
}
