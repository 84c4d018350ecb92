/*
 * Covers the XmlCom settings code. It saves and loads equipment types locally and reads types and
 * the release version from remote_url. It also downloads a group's hosts over HTTP and checks how
 * a group answers about its hosts, entries and subentries. Served is a small loopback HTTP server
 * that returns whatever text the test puts in Files by path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using Xunit;
using XmlCom;

namespace HostMonitor.Tests
{
    public class XmlComTests
    {
        /// <summary>
        /// One switch type with one port OID, used as the value for each save-and-load check.
        /// </summary>
        static eq_type Types()
        {
            oids o = new oids { type = "switch", counter = true };
            o.EqOidsInfo.Add(new eqoid { name = "port", name_oid = "1.3.6.1.2.1.2.2.1.2", value_oid = "1.3.6.1.2.1.2.2.1.8", method = 1, type = 2 });
            eq_type t = new eq_type();
            t.EqTypeInfo.Add(o);
            return t;
        }

        static void AssertTypes(eq_type t)
        {
            oids o = (oids)t.EqTypeInfo.Cast<oids>().Single();
            eqoid e = (eqoid)o.EqOidsInfo[0];
            Assert.Equal("switch", o.type);
            Assert.True(o.counter);
            Assert.Equal(new object[] { "port", "1.3.6.1.2.1.2.2.1.2", "1.3.6.1.2.1.2.2.1.8", 1, 2 }, new object[] { e.name, e.name_oid, e.value_oid, e.method, e.type });
        }

        static string Xml<T>(T value)
        {
            StringWriter w = new StringWriter();
            new XmlSerializer(typeof(T)).Serialize(w, value);
            // StringWriter declares utf-16, while Served sends UTF-8 bytes, so the declaration is
            // changed to match.
            return w.ToString().Replace("utf-16", "utf-8");
        }

        [Fact]
        public void Equipment_types_are_saved_and_loaded_in_the_working_folder()
        {
            SettingsFunctions f = new SettingsFunctions();
            f.SaveTypes(Types());
            try
            {
                AssertTypes(new SettingsFunctions().LoadTypes());
            }
            finally
            {
                // eq_type.xml is written to the working folder, so it is removed even if the check
                // fails.
                File.Delete("eq_type.xml");
            }
        }

        [Fact]
        public void Remote_types_and_release_are_read_from_remote_url()
        {
            SettingsFunctions f = new SettingsFunctions();
            using (Served web = new Served())
            {
                f.remote_url = web.Url;
                web.Files["/eq_type.xml"] = Xml(Types());
                // The remote file is read from remote_url plus eq_type.xml.
                Assert.True(f.LoadTypesRemote());
                AssertTypes(f._eq);

                web.Files["/version"] = "999.0";
                // 999.0 is above the product version, so it counts as a new release; an equal
                // version does not.
                Assert.True(f.NewRelease());
                web.Files["/version"] = new Version(Application.ProductVersion).ToString();
                Assert.False(f.NewRelease());
            }

            // Once the server is gone, loading fails and _eq is left with no types.
            Assert.False(f.LoadTypesRemote());
            Assert.Empty(f._eq.EqTypeInfo);
        }

        [Fact]
        public void A_group_downloads_its_remote_hosts_and_answers_for_them()
        {
            // The ports are never polled here; only the entries and subentries matter.
            Host withSub = Make.Snmp("a", 161, Make.Entry("1.3", true, Make.Sub("s", "1.3.1", 0, 0)));
            Host withEntry = Make.Snmp("b", 161, Make.Entry("1.3", true));
            Group g = new Group { groupName = "remote" };
            Assert.False(g.hasHosts());

            using (Served web = new Served())
            {
                web.Files["/hosts.xml"] = Xml(new List<Host> { withEntry });
                // downloadGroup only returns the hosts, so the test adds them to the group itself.
                g.HostsInfo.AddRange(g.downloadGroup(web.Url + "hosts.xml"));
            }
            Assert.True(g.hasHosts());
            Assert.True(g.Contains(withEntry));
            // withSub was never downloaded, so the group does not contain it.
            Assert.False(g.Contains(withSub));
            Assert.True(g.hasHostsEntrys());
            Assert.False(g.hasHostsSubEntrys());

            g.HostsInfo.Add(withSub);
            Assert.True(g.hasHostsSubEntrys());
            Host streams = new Host();
            streams.CesboStreams.Add(new cstream());
            // A CESBO stream alone counts as a subentry.
            Assert.True(new Group { HostsInfo = { streams } }.hasHostsSubEntrys());
        }

        /// <summary>
        /// An HTTP server on 127.0.0.1 serving Files by path.
        /// </summary>
        class Served : IDisposable
        {
            public readonly Dictionary<string, string> Files = new Dictionary<string, string>();
            public readonly string Url;
            readonly HttpListener listener = new HttpListener();

            public Served()
            {
                // Binds port 0 to learn a free port, then frees it for the HttpListener.
                TcpListener free = new TcpListener(IPAddress.Loopback, 0);
                free.Start();
                Url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
                free.Stop();
                listener.Prefixes.Add(Url);
                listener.Start();
                new Thread(Serve) { IsBackground = true }.Start();
            }

            void Serve()
            {
                try
                {
                    while (true)
                    {
                        // Blocks until a request arrives; Close in Dispose makes it throw, which
                        // ends the loop.
                        HttpListenerContext c = listener.GetContext();
                        string body;
                        // An unknown path gets 404 with an empty body.
                        c.Response.StatusCode = Files.TryGetValue(c.Request.Url.AbsolutePath, out body) ? 200 : 404;
                        byte[] bytes = Encoding.UTF8.GetBytes(body ?? "");
                        c.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        c.Response.Close();
                    }
                }
                catch (Exception)
                {
                    // the listener was stopped
                }
            }

            public void Dispose()
            {
                listener.Close();
            }
        }
    }
}
