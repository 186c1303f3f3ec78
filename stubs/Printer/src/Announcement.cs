// Part of the printer stand-in: the device announcement a network printer sends to the Connector's device
// listener (Printer.exe ... --announce <host>:<port>). Over TLS (any server certificate is accepted, as a
// device does with a self-signed listener), one packet: a 12-byte header (version 1, request 0, response 0,
// reserved 0, the CRC-32 of the packet with this field zeroed, the packet size, both little-endian), then one
// field per value (id and length as little-endian 16-bit numbers, UTF-8 text): product name 1017, MAC address
// 1025, IP address 1026 (the agent's address) and serial number 1028, read from the data file. It prints the
// listener's answer (response 0: accepted, 1: refused).
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Text;
using NetToolWorks.Snmp;

namespace Printer
{
    public static class Announcement
    {
        public static void Send(string target, MibData data, IPAddress address)
        {
            var fields = new[]
            {
                Tuple.Create(1017, Text(data, "1.3.6.1.2.1.25.3.2.1.3.1", false)),
                Tuple.Create(1025, Text(data, "1.3.6.1.2.1.2.2.1.6.1", true)),
                Tuple.Create(1026, address.ToString()),
                Tuple.Create(1028, Text(data, "1.3.6.1.2.1.43.5.1.1.17.1", false))
            };
            var packet = Build(fields);
            int colon = target.LastIndexOf(':');
            using (var client = new TcpClient(target.Substring(0, colon), int.Parse(target.Substring(colon + 1))))
            using (var tls = new SslStream(client.GetStream(), false, (sender, certificate, chain, errors) => true))
            {
                tls.AuthenticateAsClient("device-listener", null, SslProtocols.Tls12, false);
                tls.Write(packet);
                var answer = new byte[12];
                int read = 0;
                while (read < answer.Length)
                {
                    int count = tls.Read(answer, read, answer.Length - read);
                    if (count == 0) break;
                    read += count;
                }

                Console.WriteLine(read == answer.Length ? "announced to " + target + ", response " + answer[2] : "announced to " + target + ", no answer");
            }
        }

        private static byte[] Build(Tuple<int, string>[] fields)
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(new byte[] { 1, 0, 0, 0 });
                writer.Write(0u);
                writer.Write(0u);
                foreach (var field in fields)
                {
                    var bytes = Encoding.UTF8.GetBytes(field.Item2);
                    writer.Write((ushort)field.Item1);
                    writer.Write((ushort)bytes.Length);
                    writer.Write(bytes);
                }

                var packet = stream.ToArray();
                BitConverter.GetBytes((uint)packet.Length).CopyTo(packet, 8);
                BitConverter.GetBytes(Crc32(packet)).CopyTo(packet, 4);
                return packet;
            }
        }

        private static uint Crc32(byte[] bytes)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in bytes)
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
                }
            }

            return crc ^ 0xFFFFFFFF;
        }

        private static string Text(MibData data, string oid, bool hex)
        {
            var value = data.Get(oid) as SnmpOctetStringVariable;
            if (value == null) return string.Empty;
            return hex ? string.Concat(value.ValueByteArray.Select(b => b.ToString("X2"))) : Encoding.UTF8.GetString(value.ValueByteArray);
        }
    }
}
