/*
 * Runs a CESBO-type host against the node script stubs/cesbo/cesbo.js, which listens on a free
 * loopback port and sends stream events read from a temp file 300 ms apart. The Streamer helper
 * starts the script and waits for its "listening" line, and the test only then opens the window,
 * so the checker never connects before the port is open. The test checks that each event updates
 * only its own channel and that failures for channel one climb on zero bitrate and reset when
 * bitrate returns. It also checks that the checker reconnects after the script restarts, and that
 * it opens no socket once the window is closed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;
using XmlCom;

namespace HostMonitor.Tests
{
    public class CesboTests
    {
        static string Event(string channel, int bitrate, string cc = "0")
        {
            // Builds one JSON event line with every value quoted; for example Event("one", 0)
            // gives bitrate "0" and cc_error "0".
            return "{\"channel_id\":\"" + channel + "\",\"stream_event\":\"1\",\"bitrate\":\"" + bitrate + "\",\"cc_error\":\"" + cc + "\",\"pes_error\":\"0\",\"scrambled\":\"false\"}";
        }

        /// <summary>
        /// The streamer stand-in of stubs/cesbo on port, sending events 300 ms apart; Output holds what it prints.
        /// </summary>
        class Streamer : IDisposable
        {
            public readonly List<string> Output = new List<string>();
            readonly Process node;

            public Streamer(int port, params string[] events)
            {
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(dir, "stubs", "cesbo", "cesbo.js"))) dir = Path.GetDirectoryName(dir.TrimEnd('/'));
                string file = Path.GetTempFileName();
                File.WriteAllLines(file, events);
                // The script takes the port, the file with one event per line, and the 300 ms
                // spacing.
                node = Process.Start(new ProcessStartInfo("node", Path.Combine(dir, "stubs", "cesbo", "cesbo.js") + " " + port + " " + file + " 300") { UseShellExecute = false, RedirectStandardOutput = true });
                // Output is filled on the process reader thread, so it shares its lock with
                // Printed.
                node.OutputDataReceived += (s, e) => { lock (Output) Output.Add(e.Data); };
                node.BeginOutputReadLine();
                Assert.True(Wait.Until(() => Printed("listening " + port)));
            }

            public bool Printed(string line)
            {
                lock (Output) return Output.Contains(line);
            }

            public void Dispose()
            {
                // Kills the script only if it is still running; WaitForExit lets the port be
                // released before the next script binds it.
                if (!node.HasExited) node.Kill();
                node.WaitForExit();
            }
        }

        [Fact]
        public void Stream_events_update_their_channels_and_the_checker_reconnects()
        {
            // Binds port 0 to learn a free port, then frees it for the script to listen on.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();

            Host streamer = new Host { hostname = "127.0.0.1", description = "streamer", type = "CESBO", cesboPort = port.ToString(), bitrate_alarm = true, cc_alarm = true, pes_alarm = true };
            streamer.CesboStreams.Add(new cstream { id = "one", name = "one" });
            streamer.CesboStreams.Add(new cstream { id = "two", name = "two" });
            Settings s = Make.Settings(60000, streamer);
            s.ping_interval = 2000;

            Window w;
            cstream one, two;
            using (Streamer stand_in = new Streamer(port, Event("two", 3000), Event("one", 0), Event("one", 0),
                Event("two", 0, "[5]"), Event("one", 0), Event("one", 4000)))
            using (w = new Window(s))
            {
                one = (cstream)w.Host("streamer").streams["one"];
                two = (cstream)w.Host("streamer").streams["two"];
                List<int> failures = new List<int> { one.failures };
                Assert.True(Wait.Until(() =>
                {
                    // Records each distinct value that one.failures passes through, so the whole
                    // sequence can be checked afterwards.
                    if (failures.Last() != one.failures) failures.Add(one.failures);
                    return one.bitrate == 4000 && one.failures == 0;
                }, 15000));

                // Three zero-bitrate events for one raise failures from 0 to 3, and the 4000 event
                // resets it to 0; events for two leave it alone.
                Assert.Equal(new[] { 0, 1, 2, 3, 0 }, failures);
                Assert.Equal(4, one.nr);
                Assert.Equal(new[] { 1, 3000, 0, 0 }, new[] { two.nr, two.bitrate, two.cc_error, two.failures });
                // The checker's authentication shows up as two messages that the script prints as
                // received.
                Assert.True(stand_in.Printed("received {\"scope\":\"auth\",\"cmd\":\"key\"}"));
                Assert.True(stand_in.Printed("received {\"scope\":\"auth\"}"));

                stand_in.Dispose();
                // A new script on the same port must deliver bitrate 5000, which only happens if
                // the checker reconnects.
                using (new Streamer(port, Event("one", 5000)))
                {
                    Assert.True(Wait.Until(() => one.bitrate == 5000, 15000), "no reconnect");
                }
                // the window closes while the checker waits ping_interval to reconnect
                Thread.Sleep(500);
            }
            Assert.Empty(w.Host("streamer").streams);
            using (Streamer after = new Streamer(port))
            {
                // Waits 3000 ms, longer than the 2000 ms ping_interval, to show that no connection
                // follows the window closing.
                Thread.Sleep(3000);
                Assert.False(after.Printed("connected"), "a socket opened after Stop");
            }
        }
    }
}
