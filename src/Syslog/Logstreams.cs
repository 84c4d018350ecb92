using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;

namespace Syslog
{


    /// <summary>
    /// Transport that receives a fully built syslog frame as bytes.
    /// </summary>
    public abstract class Sender
    {
        internal abstract void SendMessage(byte[] data);
    }


    /// <summary>
    /// Sends each syslog frame as exactly one UDP datagram, with no extra framing.
    /// </summary>
    public class SenderUdp : Sender, IDisposable
    {

        private UdpClient client;

        public IPEndPoint SyslogServer { get; set; }

        /// <summary>
        /// Binds the client to the given local endpoint, for example to fix the source port.
        /// </summary>
        public SenderUdp(IPEndPoint local, IPEndPoint syslogServer)
        {
            client = new UdpClient(local);
            SyslogServer = syslogServer;
        }

        public SenderUdp(IPEndPoint syslogServer)
        {
            client = new UdpClient();
            SyslogServer = syslogServer;
        }

        /// <summary>
        /// Dispose closes the socket; a sender not disposed has it closed when the garbage
        /// collector finalizes it.
        /// </summary>
        ~SenderUdp()
        {
            client.Close();
        }

        public void Dispose()
        {
            client.Close();
            GC.SuppressFinalize(this);
        }


        internal override void SendMessage(byte[] data)
        {
            client.Send(data, data.Length, SyslogServer);
        }

    }


    public class Syslog
    {


        private const string NILVALUE = "-";
        public const int VERSION = 1;

        private Sender transport;

        /// <summary>
        /// The APP-NAME SHOULD identify the device or application that
        /// originated the message.
        /// </summary>
        public string AppName { get; set; }
        /// <summary>
        /// PROCID is a value that is included in the message, having no
        /// interoperable meaning, except that a change in the value indicates
        /// that there has been a discontinuity in syslog reporting. 
        /// </summary>
        public string ProcID { get; set; }

        public Syslog(Sender transport)
        {
            this.transport = transport;
        }

        private byte[] ConstructMessage(Level level, Facility facility, string messageID)
        {
            return ConstructMessage(level, facility, messageID, "");
        }

        private byte[] ConstructMessage(Level level, Facility facility, string messageID, string message)
        {
            // PRI is facility * 8 + level. For example, Local0 (16) with Warning (4) gives 132,
            // written as "<132>".
            int priority = ((int)facility) * 8 + (int)level;
            string header = string.Format("<{0}>", priority);



            // The local UTC offset is attached so the timestamp carries microseconds and a
            // "+hh:mm" style zone.
            DateTimeOffset Timenow = new DateTimeOffset(DateTime.Now, TimeZoneInfo.Local.GetUtcOffset(DateTime.Now));
            string timestamp = Timenow.ToString("yyyy-MM-ddTHH:mm:ss.ffffffzzz");
            // The hostname comes from a DNS lookup of the user domain name on every message. A
            // failed lookup throws out of SendMessage and nothing is sent.
            string hostname = Dns.GetHostEntry(
                Environment.UserDomainName).HostName;

            // An empty ProcID falls back to the current process id.
            string procID = (String.IsNullOrEmpty(ProcID)) ? System.Diagnostics.Process.GetCurrentProcess().Id.ToString() : ProcID;
            messageID = (String.IsNullOrEmpty(messageID)) ? NILVALUE : messageID;
            string appName = (String.IsNullOrEmpty(AppName)) ? NILVALUE : AppName;
            
            // AppName fills the APP-NAME position and messageID the MSGID position, each "-" when
            // empty. Fields are separated by single spaces.
            string preStructuredData = String.Format("{0}{1} {2} {3} {4} {5} {6}",
                                        header,             //Header
                                        VERSION,            //Version
                                        timestamp,
                                        hostname,
                                        appName,            //APP-NAME (NILVALUE = None)
                                        procID,
                                        messageID
                                        );

            // Structured data is always the nil value "-".
            string structuredData = NILVALUE;


            List<byte> fullMessage = new List<byte>();
            // The header is ASCII-encoded, so non-ASCII characters in hostname, AppName or messageID
            // become '?'. Only the free-text message is UTF-8.
            fullMessage.AddRange(Encoding.ASCII.GetBytes(preStructuredData));
            fullMessage.AddRange(Encoding.ASCII.GetBytes(" "));
            fullMessage.AddRange(Encoding.ASCII.GetBytes(structuredData));
            // An empty message ends the frame right after the structured-data "-", with no
            // trailing space.
            if (message != "")
            {
                fullMessage.AddRange(Encoding.ASCII.GetBytes(" "));
                fullMessage.AddRange(Encoding.UTF8.GetBytes(message));
            }


            return fullMessage.ToArray();
        }


        public void SendMessage(Level level, Facility facility, string messageId)
        {
            SendMessage(level, facility, messageId, "");
        }

        public void SendMessage(Level level, Facility facility, string messageId, string message)
        {
            transport.SendMessage(ConstructMessage(level, facility, messageId, message));
        }

    }

    /// <summary>
    /// Values are the numeric facility codes that are multiplied by 8 into PRI, so they must not be
    /// renumbered.
    /// </summary>
    public enum Facility
    {
        /// <summary>
        /// kernel messages
        /// </summary>
        Kernel = 0,
        /// <summary>
        /// user-level messages
        /// </summary>
        User = 1,
        /// <summary>
        /// mail system
        /// </summary>
        Mail = 2,
        /// <summary>
        /// system daemons
        /// </summary>
        Daemon = 3,
        /// <summary>
        /// security/authorization messages
        /// </summary>
        Auth = 4,
        /// <summary>
        /// messages generated internally by syslogd
        /// </summary>
        Syslog = 5,
        /// <summary>
        /// line printer subsystem
        /// </summary>
        Lpr = 6,
        /// <summary>
        /// network news subsystem
        /// </summary>
        News = 7,
        /// <summary>
        /// UUCP subsystem
        /// </summary>
        UUCP = 8,
        /// <summary>
        /// clock daemon
        /// </summary>
        Clock = 9,
        /// <summary>
        /// security/authorization messages 
        /// </summary>
        Auth2 = 10,
        /// <summary>
        /// FTP daemon
        /// </summary>
        FTP = 11,
        /// <summary>
        /// NTP subsystem
        /// </summary>
        NTP = 12,
        /// <summary>
        /// log audit
        /// </summary>
        LogAudit = 13,
        /// <summary>
        /// log alert
        /// </summary>
        LogAlert = 14,
        /// <summary>
        /// clock daemon (note 2)
        /// </summary>
        Clock2 = 15,
        /// <summary>
        /// local use 0  (local0)
        /// </summary>
        Local0 = 16,
        /// <summary>
        /// local use 1  (local1)
        /// </summary>
        Local1 = 17,
        /// <summary>
        /// local use 2  (local2)
        /// </summary>
        Local2 = 18,
        /// <summary>
        /// local use 3  (local3)
        /// </summary>
        Local3 = 19,
        /// <summary>
        /// local use 4  (local4)
        /// </summary>
        Local4 = 20,
        /// <summary>
        /// local use 5  (local5)
        /// </summary>
        Local5 = 21,
        /// <summary>
        /// local use 6  (local6)
        /// </summary>
        Local6 = 22,
        /// <summary>
        /// local use 7  (local7)
        /// </summary>
        Local7 = 23
    }

    /// <summary>
    /// Severity codes 0 to 7 are added to PRI; a lower value means more severe.
    /// </summary>
    public enum Level
    {
        /// <summary>
        /// Zero - Emergency: system is unusable
        /// </summary>
        Emergency = 0,
        /// <summary>
        /// One - Alert: action must be taken immediately
        /// </summary>
        Alert = 1,
        /// <summary>
        /// Two - Critical: critical conditions
        /// </summary>
        Critical = 2,
        /// <summary>
        /// Three - Error: error conditions
        /// </summary>
        Error = 3,
        /// <summary>
        /// Four - Warning: warning conditions
        /// </summary>
        Warning = 4,
        /// <summary>
        /// Five - Normal: normal but significant condition
        /// </summary>
        Notice = 5,
        /// <summary>
        /// Six - Informational: informational messages
        /// </summary>
        Information = 6,
        // Seven - Debug: debug-level messages
        Debug = 7,
    }
}
