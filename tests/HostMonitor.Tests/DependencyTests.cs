/*
 * Checks that host B, which lists A's objectKey as a dependency, shows "dependency failed" and
 * stops polling while A fails, and that both recover once A's port points at a live agent. With
 * failure_before_alert 2 and a 1000 ms interval, A is marked failed after two failed passes.
 */
using System.Threading;
using Xunit;
using XmlCom;

namespace HostMonitor.Tests
{
    public class DependencyTests
    {
        [Fact]
        public void A_host_whose_dependency_failed_is_not_polled_until_it_recovers()
        {
            Host a = Make.Snmp("A", Make.DeadPort, Make.Entry(Make.Table, true));
            Host b = Make.Snmp("B", Make.SnmpPort, Make.Entry("1.3.6.1.4.1.99999.3.0", false, Make.Sub("value", null, 0, 0)));
            b.dependecies.Add(a.objectKey);
            Settings s = Make.Settings(1000, a, b);
            s.failure_before_alert = 2;

            using (Window w = new Window(s))
            {
                SubEntrys value = (SubEntrys)((Entrys)w.Host("B").EntrysInfo[0]).SubEntrysInfo[0];
                Assert.True(Wait.Until(() => w.Status("A") == "ok" && value.nr > 0));

                Assert.True(Wait.Until(() => w.Status("A") == "failed" && w.Status("B") == "dependency failed", 20000));
                Assert.True(Wait.Until(() => !w.Host("B").snmp_running));
                int nr = value.nr;
                // 2500 ms covers more than two 1000 ms intervals, so an unchanged value.nr shows
                // that B was not polled.
                Thread.Sleep(2500);
                Assert.Equal(nr, value.nr);

                // Changing A's port at runtime must bring both hosts back and restart B's reads.
                w.Host("A").snmp_port = Make.SnmpPort;
                Assert.True(Wait.Until(() => w.Status("A") == "ok" && w.Status("B") == "ok" && value.nr > nr, 15000));
            }
        }
    }
}
