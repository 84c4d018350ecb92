// Stand-in for the SnmpSharpNet library, which no package registry here serves. It holds only the
// members that HostMonitor's Snmp class calls, written from those callers. It speaks SNMP v1 and
// v2c over UDP: BER-encoded GetRequest and GetNextRequest with the community, and the GetResponse
// decoded. SNMP v3 needs credentials that HostMonitor never gives, so a v3 request gets no answer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SnmpSharpNet
{
    public enum SnmpVersion
    {
        Ver1 = 0,
        Ver2 = 1,
        Ver3 = 3,
    }

    /// <summary>
    /// An object identifier; ToString gives it dotted, without a leading dot.
    /// </summary>
    public class Oid
    {
        internal readonly uint[] ids;

        internal Oid(string dotted)
        {
            ids = dotted.Trim().Trim('.').Split('.').Select(uint.Parse).ToArray();
        }

        internal Oid(uint[] _ids)
        {
            ids = _ids;
        }

        internal bool IsRootOf(Oid other)
        {
            return other.ids.Length > ids.Length && ids.SequenceEqual(other.ids.Take(ids.Length));
        }

        public override string ToString()
        {
            return string.Join(".", ids);
        }
    }

    /// <summary>
    /// A value from a GetResponse, kept as its BER tag and content; ToString gives the value as text.
    /// </summary>
    public class AsnType
    {
        internal const byte Integer = 0x02, OctetString = 0x04, ObjectId = 0x06, IpAddress = 0x40,
            Counter32 = 0x41, Gauge32 = 0x42, TimeTicks = 0x43, Counter64 = 0x46;

        internal readonly byte type;
        readonly byte[] data;

        internal AsnType(byte _type, byte[] _data)
        {
            type = _type;
            data = _data;
        }

        internal static bool IsValue(byte type)
        {
            return type == Integer || type == OctetString || type == ObjectId || (type >= IpAddress && type <= TimeTicks) || type == Counter64;
        }

        public override string ToString()
        {
            switch (type)
            {
                case Integer:
                    long v = data.Length > 0 && data[0] >= 0x80 ? -1 : 0;
                    foreach (byte b in data) v = (v << 8) | b;
                    return v.ToString();
                case OctetString:
                    return Encoding.UTF8.GetString(data);
                case ObjectId:
                    return Ber.DecodeOid(data).ToString();
                case IpAddress:
                    return string.Join(".", data);
                default: // Counter32, Gauge32, TimeTicks, Counter64: unsigned
                    ulong u = 0;
                    foreach (byte b in data) u = (u << 8) | b;
                    return u.ToString();
            }
        }
    }

    /// <summary>
    /// SNMP requests to one agent. Get and Walk give null when no answer comes.
    /// </summary>
    public class SimpleSnmp
    {
        const byte GetRequest = 0xA0, GetNextRequest = 0xA1, GetResponse = 0xA2;

        static int lastRequestId = Environment.TickCount & 0xffff;

        readonly IPEndPoint peer;
        readonly string community;
        readonly int timeout;
        readonly int retry;

        /// <param name="timeout">milliseconds to wait for each answer</param>
        /// <param name="retry">how many times a request is sent again when no answer comes</param>
        public SimpleSnmp(string host, int port, string community, int timeout, int retry)
        {
            IPAddress address;
            if (!IPAddress.TryParse(host, out address))
            {
                address = Dns.GetHostAddresses(host).First(a => a.AddressFamily == AddressFamily.InterNetwork);
            }
            peer = new IPEndPoint(address, port);
            this.community = community ?? "";
            this.timeout = timeout;
            this.retry = retry;
        }

        /// <summary>
        /// Values of the given OIDs; null when no answer comes or the agent answers with an error.
        /// An OID without a value (noSuchObject, noSuchInstance) is left out.
        /// </summary>
        public Dictionary<Oid, AsnType> Get(SnmpVersion version, string[] oids)
        {
            int error;
            List<KeyValuePair<Oid, AsnType>> vbs = Request(version, GetRequest, oids.Select(o => new Oid(o)).ToArray(), out error);
            if (vbs == null || error != 0)
            {
                return null;
            }
            Dictionary<Oid, AsnType> result = new Dictionary<Oid, AsnType>();
            foreach (KeyValuePair<Oid, AsnType> vb in vbs.Where(vb => AsnType.IsValue(vb.Value.type)))
            {
                result.Add(vb.Key, vb.Value);
            }
            return result;
        }

        /// <summary>
        /// Every row under rootOid, by GetNextRequest until the agent leaves the subtree, answers with
        /// an error (the end of a v1 MIB) or with endOfMibView; null when an answer does not come.
        /// </summary>
        public Dictionary<Oid, AsnType> Walk(SnmpVersion version, string rootOid)
        {
            Oid root = new Oid(rootOid);
            Oid current = root;
            Dictionary<Oid, AsnType> result = new Dictionary<Oid, AsnType>();
            while (true)
            {
                int error;
                List<KeyValuePair<Oid, AsnType>> vbs = Request(version, GetNextRequest, new Oid[] { current }, out error);
                if (vbs == null)
                {
                    return null;
                }
                if (error != 0 || vbs.Count == 0 || !root.IsRootOf(vbs[0].Key) || !AsnType.IsValue(vbs[0].Value.type))
                {
                    return result;
                }
                current = vbs[0].Key;
                result[current] = vbs[0].Value;
            }
        }

        // Sends one request, again on each timeout up to retry times, and gives the answer's
        // variable bindings, or null when none comes.
        List<KeyValuePair<Oid, AsnType>> Request(SnmpVersion version, byte pduType, Oid[] oids, out int error)
        {
            error = 0;
            if (version == SnmpVersion.Ver3)
            {
                return null;
            }

            int id = Interlocked.Increment(ref lastRequestId);
            byte[] varbinds = Ber.Tlv(0x30, oids.Select(o => Ber.Tlv(0x30, Ber.Tlv(AsnType.ObjectId, Ber.EncodeOid(o)), Ber.Tlv(0x05))).ToArray());
            byte[] packet = Ber.Tlv(0x30,
                Ber.Tlv(AsnType.Integer, Ber.EncodeInteger((int)version)),
                Ber.Tlv(AsnType.OctetString, Encoding.ASCII.GetBytes(community)),
                Ber.Tlv(pduType, Ber.Tlv(AsnType.Integer, Ber.EncodeInteger(id)), Ber.Tlv(AsnType.Integer, Ber.EncodeInteger(0)), Ber.Tlv(AsnType.Integer, Ber.EncodeInteger(0)), varbinds));

            using (UdpClient client = new UdpClient(peer.AddressFamily))
            {
                client.Client.ReceiveTimeout = timeout;
                for (int attempt = 0; attempt <= retry; attempt++)
                {
                    client.Send(packet, packet.Length, peer);
                    try
                    {
                        while (true)
                        {
                            IPEndPoint from = null;
                            byte[] answer = client.Receive(ref from);
                            // message: version, community, PDU; PDU: request-id, error-status, error-index, varbinds
                            List<KeyValuePair<byte, byte[]>> message = Ber.Children(Ber.Children(answer)[0].Value);
                            if (message[2].Key != GetResponse)
                            {
                                continue;
                            }
                            List<KeyValuePair<byte, byte[]>> pdu = Ber.Children(message[2].Value);
                            if (new AsnType(AsnType.Integer, pdu[0].Value).ToString() != id.ToString())
                            {
                                continue;
                            }
                            error = int.Parse(new AsnType(AsnType.Integer, pdu[1].Value).ToString());
                            return Ber.Children(pdu[3].Value).Select(vb => Ber.Children(vb.Value))
                                .Select(vb => new KeyValuePair<Oid, AsnType>(Ber.DecodeOid(vb[0].Value), new AsnType(vb[1].Key, vb[1].Value))).ToList();
                        }
                    }
                    catch (SocketException)
                    {
                        // no answer in time (or the port refused): send again
                    }
                }
            }
            return null;
        }
    }

    /// <summary>
    /// The parts of BER that SNMP messages use.
    /// </summary>
    static class Ber
    {
        internal static byte[] Tlv(byte tag, params byte[][] content)
        {
            byte[] body = content.SelectMany(c => c).ToArray();
            List<byte> tlv = new List<byte> { tag };
            if (body.Length < 0x80)
            {
                tlv.Add((byte)body.Length);
            }
            else
            {
                byte[] length = BitConverter.GetBytes(body.Length).Reverse().SkipWhile(b => b == 0).ToArray();
                tlv.Add((byte)(0x80 | length.Length));
                tlv.AddRange(length);
            }
            tlv.AddRange(body);
            return tlv.ToArray();
        }

        // The tag and content of each TLV that follows another in data.
        internal static List<KeyValuePair<byte, byte[]>> Children(byte[] data)
        {
            List<KeyValuePair<byte, byte[]>> list = new List<KeyValuePair<byte, byte[]>>();
            int pos = 0;
            while (pos < data.Length)
            {
                byte tag = data[pos++];
                int length = data[pos++];
                if (length >= 0x80)
                {
                    int count = length & 0x7f;
                    length = 0;
                    for (int i = 0; i < count; i++) length = (length << 8) | data[pos++];
                }
                list.Add(new KeyValuePair<byte, byte[]>(tag, data.Skip(pos).Take(length).ToArray()));
                pos += length;
            }
            return list;
        }

        // Two's complement in as few bytes as hold the sign.
        internal static byte[] EncodeInteger(long value)
        {
            List<byte> bytes = new List<byte>();
            do
            {
                bytes.Insert(0, (byte)value);
                value >>= 8;
            } while (!(value == 0 && bytes[0] < 0x80 || value == -1 && bytes[0] >= 0x80));
            return bytes.ToArray();
        }

        internal static byte[] EncodeOid(Oid oid)
        {
            List<byte> bytes = new List<byte>();
            foreach (uint id in new uint[] { oid.ids[0] * 40 + (oid.ids.Length > 1 ? oid.ids[1] : 0) }.Concat(oid.ids.Skip(2)))
            {
                List<byte> sub = new List<byte> { (byte)(id & 0x7f) };
                for (uint rest = id >> 7; rest > 0; rest >>= 7)
                {
                    sub.Insert(0, (byte)(0x80 | (rest & 0x7f)));
                }
                bytes.AddRange(sub);
            }
            return bytes.ToArray();
        }

        internal static Oid DecodeOid(byte[] data)
        {
            List<uint> ids = new List<uint>();
            uint id = 0;
            foreach (byte b in data)
            {
                id = (id << 7) | (uint)(b & 0x7f);
                if (b >= 0x80) continue;
                if (ids.Count == 0)
                {
                    ids.Add(id < 80 ? id / 40 : 2);
                    ids.Add(id < 80 ? id % 40 : id - 80);
                }
                else
                {
                    ids.Add(id);
                }
                id = 0;
            }
            return new Oid(ids.ToArray());
        }
    }
}
