// Stand-in for the discovery core's SNMP resolver (IXVEVO.Imaging.Wjp.Discovery.Client): asks one
// address over SNMP v2c, through the NetToolWorks.Snmp stand-in, for the standard MIB values a
// device node holds. The agent port is the core's setting "ISnmp.Port" (default 161).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;
using NetToolWorks.Snmp;
using NetToolWorks.Snmp.Management;

namespace IXVEVO.Imaging.Wjp.Discovery.Client
{
    public class SnmpResolver
    {
        private const string SysDescr = "1.3.6.1.2.1.1.1.0";
        private const string SysUpTime = "1.3.6.1.2.1.1.3.0";
        private const string SysName = "1.3.6.1.2.1.1.5.0";
        private const string IfPhysAddress = "1.3.6.1.2.1.2.2.1.6.1";
        private const string HrDeviceType = "1.3.6.1.2.1.25.3.2.1.2.1";
        private const string HrDeviceDescr = "1.3.6.1.2.1.25.3.2.1.3.1";
        private const string PrtGeneralSerialNumber = "1.3.6.1.2.1.43.5.1.1.17.1";
        private const string EntPhysicalFirmwareRev = "1.3.6.1.2.1.47.1.1.1.1.9.1";
        private const string Ieee1284DeviceId = "1.3.6.1.4.1.2699.1.2.1.2.1.1.3.1";
        private const string HrDevicePrinter = "1.3.6.1.2.1.25.3.1.5";
        private const int Timeout = 1000;
        private static readonly string[] NodeOids = { SysDescr, SysUpTime, SysName, IfPhysAddress, HrDeviceType, HrDeviceDescr, PrtGeneralSerialNumber, EntPhysicalFirmwareRev, Ieee1284DeviceId };
        private static readonly ManagerFactory factory = new ManagerFactory();

        public bool IsOneWattCheckNeeded { get; set; }

        /// <summary>
        /// Tries each read community of the list ("public" when it has none); null when no agent
        /// answers. The caller's extra OIDs that answer go into ResolvedOids.
        /// </summary>
        internal DeviceNode Resolve(IPAddress address, Guid discoveryId, CredentialList credentials, IDictionary<string, OidType> oids)
        {
            int port = int.Parse(ConfigurationHelper.Instance.GetValue("ISnmp.Port") ?? "161");
            List<string> communities = (credentials ?? new CredentialList()).OfType<SnmpV1GetCredential>().Select(c => c.Community).ToList();
            if (communities.Count == 0)
            {
                communities.Add("public");
            }
            string[] extraOids = oids == null ? new string[0] : oids.Keys.ToArray();
            foreach (string community in communities)
            {
                Dictionary<string, string> values = Get(address, port, community, NodeOids.Concat(extraOids).ToArray());
                if (values != null)
                {
                    return CreateNode(address, port, discoveryId, values, extraOids);
                }
            }
            return null;
        }

        private static Dictionary<string, string> Get(IPAddress address, int port, string community, string[] oids)
        {
            try
            {
                using (IManager manager = factory.GetVersion2CManager(community, new IPEndPoint(IPAddress.Any, 0)))
                {
                    var values = new Dictionary<string, string>();
                    foreach (SnmpVariable variable in manager.Get(address + ":" + port, oids, Timeout))
                    {
                        string text = ToText(variable);
                        if (text != null)
                        {
                            values[variable.ObjectIdentifier] = text;
                        }
                    }
                    return values;
                }
            }
            catch (SnmpManagementException)
            {
                return null;
            }
            catch (SocketException)
            {
                // e.g. a subnet broadcast address of the range, which a plain socket may not send to
                return null;
            }
        }

        private static DeviceNode CreateNode(IPAddress address, int port, Guid discoveryId, Dictionary<string, string> values, string[] extraOids)
        {
            string deviceId = Value(values, Ieee1284DeviceId);
            var node = new DeviceNode
            {
                AddressIpv4 = address,
                GuidDiscovery = discoveryId,
                SnmpPort = port,
                SysDesc = Value(values, SysDescr),
                SysUpTime = Value(values, SysUpTime),
                SysName = Value(values, SysName),
                AddressMac = Value(values, IfPhysAddress),
                DeviceType = Value(values, HrDeviceType) == HrDevicePrinter ? "PRINTER" : Value(values, HrDeviceType),
                DeviceModel = Value(values, HrDeviceDescr),
                SerialNum = Value(values, PrtGeneralSerialNumber),
                StdPrinterMib = values.ContainsKey(PrtGeneralSerialNumber),
                PrinterFirmwareVersion = Value(values, EntPhysicalFirmwareRev),
                BitronicsId = deviceId,
                DeviceManufacturer = DeviceIdField(deviceId, "MFG|MANUFACTURER"),
                DeviceClass = DeviceIdField(deviceId, "CLS|CLASS"),
                ResolvedOids = extraOids.Where(values.ContainsKey).ToDictionary(o => o, o => values[o])
            };
            try
            {
                node.Hostname = Dns.GetHostEntry(address).HostName;
            }
            catch (SocketException)
            {
            }
            return node;
        }

        private static string Value(Dictionary<string, string> values, string oid)
        {
            string value;
            return values.TryGetValue(oid, out value) ? value : null;
        }

        /// <summary>A field of an IEEE 1284 device id such as "MFG:Maker;MDL:Model;CLS:PRINTER;".</summary>
        private static string DeviceIdField(string deviceId, string keys)
        {
            Match match = Regex.Match(deviceId ?? string.Empty, "(?:^|;)\\s*(?:" + keys + "):([^;]*)");
            return match.Success ? match.Groups[1].Value : null;
        }

        /// <summary>The value as text; octets that are not printable become hex; null for the no-such-object kinds.</summary>
        private static string ToText(SnmpVariable variable)
        {
            switch (variable)
            {
                case SnmpOctetStringVariable octets:
                    byte[] bytes = octets.ValueByteArray;
                    return bytes.All(b => b >= 0x20 && b < 0x7F || b == '\r' || b == '\n' || b == '\t')
                        ? Encoding.ASCII.GetString(bytes)
                        : string.Concat(bytes.Select(b => b.ToString("X2")));
                case SnmpIntegerVariable integer: return integer.Value.ToString();
                case SnmpUnsigned32Variable unsigned: return unsigned.Value.ToString();
                case SnmpCounter64Variable counter: return counter.Value.ToString();
                case SnmpObjectIdentifierVariable oid: return oid.Value;
                case SnmpIPAddressVariable ip: return ip.Value;
                default: return null;
            }
        }
    }
}
