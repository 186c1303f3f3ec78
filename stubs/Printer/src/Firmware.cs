// Part of the printer stand-in: the PJL firmware job on the raw print port (TCP 9100 of the printer's address),
// as a device takes a remote firmware upgrade. A job that carries "@PJL COMMENT VERSION=<v>" and "@PJL UPGRADE"
// sets the device's firmware version (entity MIB revision) to <v>; the device then power-cycles (Reboot.cs): it
// answers nothing for the reboot time and comes back with the new version.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using NetToolWorks.Snmp;

namespace Printer
{
    public static class Firmware
    {
        public const string FirmwareOid = "1.3.6.1.2.1.47.1.1.1.1.9.1";
        /// <summary>Takes PJL jobs on TCP 9100 of the address until the listener returned is stopped.</summary>
        public static TcpListener Listen(IPAddress address, MibData data)
        {
            var listener = new TcpListener(address, 9100);
            listener.Start();
            Console.WriteLine("PJL on " + address + ":9100");
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient accepted;
                    try
                    {
                        accepted = listener.AcceptTcpClient();
                    }
                    catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException || ex is InvalidOperationException)
                    {
                        return;
                    }

                    using (var client = accepted)
                    using (var job = new MemoryStream())
                    {
                        // The device takes the job's header, starts the upgrade (it stops answering) and reads the rest.
                        var stream = client.GetStream();
                        var buffer = new byte[64 * 1024];
                        string version = null;
                        int read;
                        while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            job.Write(buffer, 0, read);
                            if (version == null && (version = Apply(job.ToArray(), data)) != null)
                            {
                                Console.WriteLine("firmware " + version + " taken, rebooting");
                                data.Set(new SnmpIntegerVariable(Reboot.GeneralResetOid, 4));
                                Reboot.AfterSet(data);
                            }
                        }

                        Console.WriteLine("PJL job of " + job.Length + " bytes" + (version == null ? " without a firmware upgrade" : string.Empty));
                    }
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        /// <summary>The version of a firmware upgrade job, set as the device's firmware; null for another job.</summary>
        public static string Apply(byte[] job, MibData data)
        {
            string text = Encoding.ASCII.GetString(job, 0, Math.Min(job.Length, 4096));
            const string VersionComment = "@PJL COMMENT VERSION=";
            int start = text.IndexOf(VersionComment, StringComparison.Ordinal);
            int end = start < 0 ? -1 : text.IndexOfAny(new[] { '\r', '\n' }, start);
            if (end < 0 || !text.Contains("@PJL UPGRADE"))
            {
                return null;
            }

            string version = text.Substring(start + VersionComment.Length, end - start - VersionComment.Length);
            data.Set(new SnmpOctetStringVariable(FirmwareOid, Encoding.UTF8.GetBytes(version)));
            return version;
        }
    }
}
