using System;
using System.Collections.Generic;

using SnmpSharpNet;

namespace HostMonitor
{
    /// <summary>
    /// One row of an SNMP walk.
    /// </summary>
    class walk_oid
    {
        public AsnType value;
    }

    /// <summary>
    /// SNMP GET and WALK on one host, for SnmpChecker.
    /// </summary>
    class Snmp
    {
        // Milliseconds to wait for each answer
        private const int timeout = 2000;

        private SimpleSnmp snmp;
        private SnmpVersion version;
        public bool debug;

        public Snmp(string hostname, int port, string community, SnmpVersion ver, int retry, bool _debug)
        {
            snmp = new SimpleSnmp(hostname, port, community, timeout, retry);
            version = ver;
            debug = _debug;
        }

        /// <summary>
        /// The value of oid, or null when no answer comes, the agent answers with an error or the
        /// OID has no value.
        /// </summary>
        public AsnType SnmpGet(string oid)
        {
            Dictionary<Oid, AsnType> result = snmp.Get(version, new string[] { oid });
            if (result != null)
            {
                foreach (KeyValuePair<Oid, AsnType> row in result)
                {
                    return row.Value;
                }
            }
            _log("SNMP GET " + oid + ": no value");
            return null;
        }

        /// <summary>
        /// Every row under rootOid, keyed by its dotted OID without a leading dot; null when no
        /// answer comes.
        /// </summary>
        public Dictionary<string, walk_oid> SnmpWalk(string rootOid)
        {
            Dictionary<Oid, AsnType> result = snmp.Walk(version, rootOid);
            if (result == null)
            {
                _log("SNMP WALK " + rootOid + ": no answer");
                return null;
            }

            Dictionary<string, walk_oid> rows = new Dictionary<string, walk_oid>();
            foreach (KeyValuePair<Oid, AsnType> row in result)
            {
                rows[row.Key.ToString()] = new walk_oid { value = row.Value };
            }
            return rows;
        }

        // Log message to console
        private void _log(string message)
        {
            if (debug)
            {
                Console.WriteLine(message);
            }
        }
    }
}
