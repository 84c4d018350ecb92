/*
 * Checks that logged lines reach a UDP syslog server as RFC 5424 messages, and that nothing is
 * sent when use_syslog is off. Each case opens a fresh loopback UDP server and reads one datagram
 * from it.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;
using XmlCom;

namespace HostMonitor.Tests
{
    public class SyslogTests
    {
        // What a UDP server on 127.0.0.1 receives in one datagram while send runs with its endpoint; null if nothing comes.
        static string Received(System.Action<IPEndPoint> send)
        {
            using (UdpClient server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // After 2000 ms Receive throws a SocketException, which turns into null for
                // "nothing sent".
                server.Client.ReceiveTimeout = 2000;
                send((IPEndPoint)server.Client.LocalEndPoint);
                try
                {
                    IPEndPoint from = null;
                    return Encoding.UTF8.GetString(server.Receive(ref from));
                }
                catch (SocketException)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Opens a window pointed at that server and logs "disk full" on the window's thread,
        /// marked as important or not.
        /// </summary>
        static string Logged(bool use_syslog, bool important)
        {
            return Received(server =>
            {
                Settings s = Make.Settings(60000);
                s.use_syslog = use_syslog;
                s.syslog_ip = "127.0.0.1";
                s.syslog_port = server.Port.ToString();

                using (Window w = new Window(s))
                {
                    w.On(() => w.Form.log("disk full", important));
                }
            });
        }

        [Fact]
        public void A_logged_line_goes_to_syslog_as_one_datagram()
        {
            // Local0 (16) * 8 + Error (3), then Information (6)
            Assert.Matches(@"^<131>1 \d{4}-\d\d-\d\dT\d\d:\d\d:\d\d\.\d{6}[+-]\d\d:\d\d \S+ (\S+) \d+ \1 - disk full$", Logged(true, true));
            // Local0 gives 16 * 8 = 128, plus Information 6, which gives 134.
            Assert.StartsWith("<134>1 ", Logged(true, false));
        }

        [Fact]
        public void The_app_name_and_the_message_id_fill_their_own_fields()
        {
            // 16 * 8 + Warning 4 gives 132; the app name and the message id fill the fourth and
            // sixth fields.
            Assert.Matches(@"^<132>1 \S+ \S+ app \d+ id - text$", Received(server =>
                new Syslog.Syslog(new Syslog.SenderUdp(server)) { AppName = "app" }.SendMessage(Syslog.Level.Warning, Syslog.Facility.Local0, "id", "text")));
        }

        [Fact]
        public void Nothing_goes_to_syslog_without_use_syslog()
        {
            // With use_syslog off, the receive times out and returns null.
            Assert.Null(Logged(false, true));
        }
    }
}
