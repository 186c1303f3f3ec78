// Stand-in for a network printer: an SNMP agent on 127.0.0.1 that answers get, get-next and set
// requests (SNMP v1 and v2c) from a data file of "OID TYPE VALUE" lines; a set changes the lines
// marked "writable" (in memory, until the agent stops).
//   mono Printer.exe <port> [data file] [--community <name>] [--v1-only] [--reboot-seconds <n>] [--address <127.0.0.x>] [--pjl] [--web <port>] [--announce <host>:<port>]
// --address binds it to another loopback address; --pjl takes firmware jobs on TCP 9100 there (Firmware.cs);
// --web serves the device's web page on that port (WebPage.cs); --announce sends one announcement packet (Announcement.cs).
// It prints "listening on 127.0.0.1:<port>" once ready and runs until stopped (Ctrl+C).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using NetToolWorks.Snmp;

namespace Printer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var positional = new List<string>();
            string community = "public";
            bool v1Only = false;
            var address = IPAddress.Loopback;
            bool pjl = false;
            int webPort = 0;
            string announce = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--community" && i + 1 < args.Length) community = args[++i];
                else if (args[i] == "--v1-only") v1Only = true;
                else if (args[i] == "--address" && i + 1 < args.Length) address = IPAddress.Parse(args[++i]);
                else if (args[i] == "--pjl") pjl = true;
                else if (args[i] == "--web" && i + 1 < args.Length) webPort = int.Parse(args[++i], CultureInfo.InvariantCulture);
                else if (args[i] == "--reboot-seconds" && i + 1 < args.Length) Reboot.Duration = TimeSpan.FromSeconds(int.Parse(args[++i], CultureInfo.InvariantCulture));
                else if (args[i] == "--announce" && i + 1 < args.Length) announce = args[++i];
                else positional.Add(args[i]);
            }
            int port;
            if (positional.Count == 0 || !int.TryParse(positional[0], out port))
            {
                Console.Error.WriteLine("usage: Printer.exe <port> [data file] [--community <name>] [--v1-only] [--reboot-seconds <n>] [--address <127.0.0.x>] [--pjl] [--web <port>] [--announce <host>:<port>]");
                return 2;
            }
            var dataFile = positional.Count > 1 ? positional[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "printer.data");
            var data = MibData.Load(dataFile);
            var agent = new Agent(data, community, v1Only);
            if (pjl) Firmware.Listen(address, data);
            if (webPort > 0) WebPage.Serve(address, webPort, data);
            using (var udp = new UdpClient(new IPEndPoint(address, port)))
            {
                Console.WriteLine("listening on " + address + ":" + port);
                if (announce != null) Announcement.Send(announce, data, address);
                while (true)
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    byte[] request;
                    try
                    {
                        request = udp.Receive(ref from);
                    }
                    catch (SocketException)
                    {
                        continue;
                    }
                    var response = agent.Answer(request);
                    if (response != null)
                    {
                        udp.Send(response, response.Length, from);
                    }
                }
            }
        }
    }

    /// <summary>The device's values, sorted by OID.</summary>
    public class MibData
    {
        private readonly List<KeyValuePair<uint[], SnmpVariable>> entries;
        private readonly HashSet<string> writable;

        private MibData(IEnumerable<SnmpVariable> variables, IEnumerable<string> writable)
        {
            entries = variables.Select(v => new KeyValuePair<uint[], SnmpVariable>(Arcs(v.ObjectIdentifier), v)).ToList();
            entries.Sort((a, b) => Compare(a.Key, b.Key));
            this.writable = new HashSet<string>(writable.Select(Normal));
        }

        public static MibData Load(string path)
        {
            var variables = new List<SnmpVariable>();
            var writable = new List<string>();
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal)) continue;
                bool isWritable = line.StartsWith("writable ", StringComparison.Ordinal);
                if (isWritable) line = line.Substring(9).TrimStart();
                var parts = line.Split(new[] { ' ', '\t' }, 3, StringSplitOptions.RemoveEmptyEntries);
                var value = parts.Length > 2 ? parts[2] : string.Empty;
                variables.Add(Parse(parts[0].TrimStart('.'), parts[1], value));
                if (isWritable) writable.Add(parts[0]);
            }
            return new MibData(variables, writable);
        }

        public bool IsWritable(string oid)
        {
            return writable.Contains(Normal(oid));
        }

        /// <summary>Replaces the value at the variable's OID.</summary>
        public void Set(SnmpVariable variable)
        {
            var arcs = Arcs(variable.ObjectIdentifier);
            int index = entries.FindIndex(e => Compare(e.Key, arcs) == 0);
            entries[index] = new KeyValuePair<uint[], SnmpVariable>(arcs, variable);
        }

        public SnmpVariable Get(string oid)
        {
            var arcs = Arcs(oid);
            return entries.Where(e => Compare(e.Key, arcs) == 0).Select(e => e.Value).FirstOrDefault();
        }

        public SnmpVariable GetNext(string oid)
        {
            var arcs = Arcs(oid);
            return entries.Where(e => Compare(e.Key, arcs) > 0).Select(e => e.Value).FirstOrDefault();
        }

        private static SnmpVariable Parse(string oid, string type, string value)
        {
            switch (type)
            {
                case "OctetString": return new SnmpOctetStringVariable(oid, Encoding.UTF8.GetBytes(value));
                case "Hex": return new SnmpOctetStringVariable(oid, Enumerable.Range(0, value.Length / 2).Select(i => byte.Parse(value.Substring(i * 2, 2), NumberStyles.HexNumber)).ToArray());
                case "Integer": return new SnmpIntegerVariable(oid, int.Parse(value, CultureInfo.InvariantCulture));
                case "ObjectIdentifier": return new SnmpObjectIdentifierVariable(oid, value);
                case "TimeTicks": return new SnmpTimeTicksVariable(oid, uint.Parse(value, CultureInfo.InvariantCulture));
                case "Counter32": return new SnmpCounter32Variable(oid, uint.Parse(value, CultureInfo.InvariantCulture));
                case "Gauge32": return new SnmpGauge32Variable(oid, uint.Parse(value, CultureInfo.InvariantCulture));
                case "Counter64": return new SnmpCounter64Variable(oid, ulong.Parse(value, CultureInfo.InvariantCulture));
                case "IpAddress": return new SnmpIPAddressVariable(oid, value);
                default: throw new FormatException("Unknown type " + type + " for " + oid);
            }
        }

        private static string Normal(string oid)
        {
            return string.Join(".", Arcs(oid));
        }

        private static uint[] Arcs(string oid)
        {
            return oid.Trim('.').Split('.').Select(a => uint.Parse(a, CultureInfo.InvariantCulture)).ToArray();
        }

        private static int Compare(uint[] a, uint[] b)
        {
            for (int i = 0; i < Math.Min(a.Length, b.Length); i++)
            {
                if (a[i] != b[i]) return a[i].CompareTo(b[i]);
            }
            return a.Length.CompareTo(b.Length);
        }
    }

    /// <summary>Answers one request datagram; returns null for a request the device drops.</summary>
    public class Agent
    {
        private readonly MibData data;
        private readonly string community;
        private readonly bool v1Only;

        public Agent(MibData data, string community, bool v1Only)
        {
            this.data = data;
            this.community = community;
            this.v1Only = v1Only;
        }

        public byte[] Answer(byte[] datagram)
        {
            if (Reboot.IsDown) return null;
            SnmpMessage request;
            try
            {
                var version = SnmpMessage.PeekVersion(datagram);
                if (version == 0) request = new SnmpVersion1();
                else if (version == 1 && !v1Only) request = new SnmpVersion2C();
                else return null;
                request.Decode(datagram);
            }
            catch (Exception e) when (e is SnmpException || e is OverflowException || e is FormatException)
            {
                return null;
            }
            // A wrong community is dropped without an answer, as agents do.
            if (request.Community != community) return null;

            bool v1 = request is SnmpVersion1;
            if (request.PDU.Type == PduType.Set)
            {
                return Set(request, v1);
            }
            var pdu = new ResponsePdu { RequestID = request.PDU.RequestID };
            int index = 0;
            foreach (var variable in request.PDU.Variables)
            {
                index++;
                SnmpVariable found;
                if (request.PDU.Type == PduType.Get)
                {
                    found = data.Get(variable.ObjectIdentifier) ?? (v1 ? null : new SnmpNoSuchInstanceExceptionVariable(variable.ObjectIdentifier));
                }
                else if (request.PDU.Type == PduType.GetNext)
                {
                    found = data.GetNext(variable.ObjectIdentifier) ?? (v1 ? null : new SnmpEndOfMibViewExceptionVariable(variable.ObjectIdentifier));
                }
                else
                {
                    // Any other request type, GetBulk included, gets genErr here, whereas an RFC
                    // 3416 v2c agent answers GetBulk.
                    return Error(request, SnmpErrorStatus.GeneralError, index);
                }
                if (found == null)
                {
                    return Error(request, SnmpErrorStatus.NoSuchName, index);
                }
                pdu.Variables.Add(found);
            }
            var response = v1 ? (SnmpMessage)new SnmpVersion1() : new SnmpVersion2C();
            response.Community = request.Community;
            response.PDU = pdu;
            return response.Encode();
        }

        /// <summary>
        /// Sets every variable or none: a variable that is missing or not writable gets notWritable
        /// (noSuchName in v1), one of another type wrongType (badValue in v1).
        /// </summary>
        private byte[] Set(SnmpMessage request, bool v1)
        {
            int index = 0;
            foreach (var variable in request.PDU.Variables)
            {
                index++;
                var current = data.Get(variable.ObjectIdentifier);
                if (current == null || !data.IsWritable(variable.ObjectIdentifier))
                {
                    return Error(request, v1 ? SnmpErrorStatus.NoSuchName : SnmpErrorStatus.NotWritable, index);
                }
                if (current.Type != variable.Type)
                {
                    return Error(request, v1 ? SnmpErrorStatus.BadValue : SnmpErrorStatus.WrongType, index);
                }
            }
            foreach (var variable in request.PDU.Variables)
            {
                data.Set(variable);
            }
            Reboot.AfterSet(data);
            var response = v1 ? (SnmpMessage)new SnmpVersion1() : new SnmpVersion2C();
            response.Community = request.Community;
            response.PDU = new ResponsePdu { RequestID = request.PDU.RequestID, Variables = request.PDU.Variables };
            return response.Encode();
        }

        private static byte[] Error(SnmpMessage request, SnmpErrorStatus status, int index)
        {
            var response = request is SnmpVersion1 ? (SnmpMessage)new SnmpVersion1() : new SnmpVersion2C();
            response.Community = request.Community;
            response.PDU = new ResponsePdu { RequestID = request.PDU.RequestID, ErrorStatus = status, ErrorIndex = index, Variables = request.PDU.Variables };
            return response.Encode();
        }
    }
}
