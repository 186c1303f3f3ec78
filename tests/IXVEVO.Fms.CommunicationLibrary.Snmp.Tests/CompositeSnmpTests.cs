using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using IXVEVO.Fms.CommunicationLibrary;
using IXVEVO.Fms.CommunicationLibrary.Snmp;
using IXVEVO.Fms.CommunicationLibrary.Snmp.Composite;
using IXVEVO.Fms.Proxy.Snmp;
using Xunit;

namespace IXVEVO.Fms.CommunicationLibrary.Snmp.Tests
{
    public class CompositeSnmpTests
    {
        private const string SysName = "1.3.6.1.2.1.1.5.0";
        private const string Model = "1.3.6.1.2.1.25.3.2.1.3.1";
        private const string SerialNumber = "1.3.6.1.2.1.43.5.1.1.17.1";
        private const string Missing = "1.3.6.1.2.1.1.9.0";
        private const string SuppliesTable = "1.3.6.1.2.1.43.11.1.1";

        /// <summary>stubs/Printer, run on a free port of 127.0.0.1 for one test.</summary>
        private sealed class Printer : IDisposable
        {
            private readonly Process process;

            public Printer(string options = "")
            {
                var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Printer.exe");
                // Under Mono the executable is started through the mono launcher, with its path as
                // the first argument.
                bool mono = Type.GetType("Mono.Runtime") != null;
                var arguments = FreePort() + " " + options;
                process = Process.Start(new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\" " + arguments : arguments)
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                });
                // Blocks until the printer writes its first line, and takes that line's last word
                // as the host address.
                var ready = process.StandardOutput.ReadLine();
                Address = new DeviceAddress { HostAddress = ready.Substring(ready.LastIndexOf(' ') + 1) };
            }

            public DeviceAddress Address { get; }

            public void Dispose()
            {
                process.Kill();
                process.Dispose();
            }
        }

        /// <summary>
        /// Port 0 lets the system pick an unused UDP port. The socket closes on return so the
        /// printer process can bind that port.
        /// </summary>
        private static int FreePort()
        {
            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                return ((IPEndPoint)udp.Client.LocalEndPoint).Port;
            }
        }

        private static SnmpGetRequest[] Requests(params string[] oids)
        {
            return oids.Select(oid => new SnmpGetRequest { ObjectIdentifier = oid }).ToArray();
        }

        private static string Text(SnmpGetResponse response)
        {
            return Encoding.UTF8.GetString((byte[])response.SnmpVariable.Value);
        }

        [Fact]
        public void ReadsValuesAndWalksTableOfPrinter()
        {
            using (var printer = new Printer())
            {
                var snmp = new CompositeSnmp();

                // The missing object comes back in its place as NoSuchInstance instead of failing
                // the whole request, so the answers keep the order of the requests.
                var values = snmp.GetVariableBindingValues(printer.Address, new SnmpCredentials { Community = "public" }, Requests(SysName, Model, SerialNumber, Missing)).ToList();

                Assert.Equal(new[] { "printer-400", "Example Printer 400", "EXA1234567" }, values.Take(3).Select(Text));
                Assert.Equal(SnmpOidType.NoSuchInstanceException, values[3].ObjectIdentifierType);
                Assert.Equal(Missing, values[3].SnmpVariable.ObjectIdentifier);

                var table = snmp.GetTableValues(printer.Address, null, new[] { new SnmpTableGetRequest { TableObjectId = SuppliesTable } }, 1000, 1).Single();

                var rows = table.SnmpGetResponses.ToList();
                Assert.Equal(6, rows.Count);
                Assert.Equal("Black Toner Cartridge", Text(rows[0]));
                // The sixth row lies in column 9 of the table, so the walk goes on past the first
                // column.
                Assert.Equal(SuppliesTable + ".9.1.2", rows[5].SnmpVariable.ObjectIdentifier);
                Assert.Equal(12, rows[5].SnmpVariable.Value);
            }
        }

        [Fact]
        public void TableWalkStopsAtSiblingColumnWithSameLeadingDigits()
        {
            const string Column = "1.3.6.1.2.1.43.5.1.1.1";
            var data = Path.GetTempFileName();
            // The column's text is a string prefix of the next entry's, "...43.5.1.1.1" against
            // "...43.5.1.1.16.1". The walk must compare whole arcs to stop after row .1.
            File.WriteAllLines(data, new[] { Column + ".1 Integer 7", "1.3.6.1.2.1.43.5.1.1.16.1 OctetString Example Printer 400", SerialNumber + " OctetString EXA1234567" });
            try
            {
                using (var printer = new Printer("\"" + data + "\""))
                {
                    var table = new CompositeSnmp().GetTableValues(printer.Address, null, new[] { new SnmpTableGetRequest { TableObjectId = Column } }, 1000, 0).Single();

                    Assert.Equal(new[] { Column + ".1" }, table.SnmpGetResponses.Select(r => r.SnmpVariable.ObjectIdentifier));
                }
            }
            finally
            {
                File.Delete(data);
            }
        }

        [Fact]
        public void FallsBackToVersion1WhenDeviceAnswersOnlyVersion1()
        {
            using (var printer = new Printer("--v1-only"))
            {
                var values = new CompositeSnmp().GetVariableBindingValues(printer.Address, null, Requests(SysName, Missing), 300, 0).ToList();

                Assert.Equal("printer-400", Text(values[0]));
                Assert.Equal(SnmpOidType.NoSuchInstanceException, values[1].ObjectIdentifierType);
            }
        }

        [Fact]
        public void TimesOutWhenNoAgentAnswers()
        {
            // FreePort has already closed this port and nothing binds it, so no answer comes.
            var device = new DeviceAddress { HostAddress = "127.0.0.1:" + FreePort() };

            Assert.Throws<DeviceTimeoutException>(() => new CompositeSnmp().GetVariableBindingValues(device, null, Requests(SysName), 200, 0).ToList());
        }
    }
}
