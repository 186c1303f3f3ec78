using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Fms.CommunicationLibrary;
using IXVEVO.Fms.CommunicationLibrary.Snmp;
using IXVEVO.Fms.CommunicationLibrary.Snmp.Composite;
using IXVEVO.Fms.Proxy.Snmp;
using Xunit;
using Ntw = NetToolWorks.Snmp;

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
                bool mono = Type.GetType("Mono.Runtime") != null;
                var arguments = FreePort() + " " + options;
                process = Process.Start(new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\" " + arguments : arguments)
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                });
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
        /// Passes datagrams between the client and a printer through a port of its own, losing the
        /// requests whose numbers (counted from 1) are given.
        /// </summary>
        private sealed class LossyLink : IDisposable
        {
            private readonly UdpClient front = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            private readonly UdpClient back = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));

            public LossyLink(DeviceAddress printer, params int[] lost)
            {
                var agent = printer.HostAddress.Split(':');
                back.Connect(agent[0], int.Parse(agent[1]));
                new Thread(() =>
                {
                    try
                    {
                        for (int count = 1; ; count++)
                        {
                            var client = new IPEndPoint(IPAddress.Any, 0);
                            var request = front.Receive(ref client);
                            if (lost.Contains(count)) continue;
                            back.Send(request, request.Length);
                            var from = new IPEndPoint(IPAddress.Any, 0);
                            var answer = back.Receive(ref from);
                            front.Send(answer, answer.Length, client);
                        }
                    }
                    catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
                    {
                    }
                }) { IsBackground = true }.Start();
                Address = new DeviceAddress { HostAddress = "127.0.0.1:" + ((IPEndPoint)front.Client.LocalEndPoint).Port };
            }

            public DeviceAddress Address { get; }

            public void Dispose()
            {
                front.Close();
                back.Close();
            }
        }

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

                var values = snmp.GetVariableBindingValues(printer.Address, new SnmpCredentials { Community = "public" }, Requests(SysName, Model, SerialNumber, Missing)).ToList();

                Assert.Equal(new[] { "printer-400", "Example Printer 400", "EXA1234567" }, values.Take(3).Select(Text));
                Assert.Equal(SnmpOidType.NoSuchInstanceException, values[3].ObjectIdentifierType);
                Assert.Equal(Missing, values[3].SnmpVariable.ObjectIdentifier);

                var table = snmp.GetTableValues(printer.Address, null, new[] { new SnmpTableGetRequest { TableObjectId = SuppliesTable } }, 1000, 1).Single();

                var rows = table.SnmpGetResponses.ToList();
                Assert.Equal(6, rows.Count);
                Assert.Equal("Black Toner Cartridge", Text(rows[0]));
                Assert.Equal(SuppliesTable + ".9.1.2", rows[5].SnmpVariable.ObjectIdentifier);
                Assert.Equal(12, rows[5].SnmpVariable.Value);
            }
        }

        [Fact]
        public void TableWalkStopsAtSiblingColumnWithSameLeadingDigits()
        {
            const string Column = "1.3.6.1.2.1.43.5.1.1.1";
            var data = Path.GetTempFileName();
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
        public void TableWalkOfManyRowsKeepsItsTimeout()
        {
            using (var printer = new Printer())
            {
                var table = new CompositeSnmp().GetTableValues(printer.Address, null, new[] { new SnmpTableGetRequest { TableObjectId = "1.3.6.1.2.1" } }, 1000, 0).Single();

                Assert.Equal(31, table.SnmpGetResponses.Count());
            }
        }

        [Fact]
        public void TableWalkRetryGoesOnFromTheLastRowRead()
        {
            using (var printer = new Printer())
            using (var link = new LossyLink(printer.Address, 3, 4))
            {
                var table = new CompositeSnmp().GetTableValues(link.Address, null, new[] { new SnmpTableGetRequest { TableObjectId = SuppliesTable } }, 300, 1).Single();

                var oids = table.SnmpGetResponses.Select(r => r.SnmpVariable.ObjectIdentifier).ToList();
                Assert.Equal(6, oids.Count);
                Assert.Equal(oids.Distinct(), oids);
            }
        }

        [Theory]
        [InlineData(false, SnmpErrorStatus.NoSuchName)]
        [InlineData(true, SnmpErrorStatus.NotWritable)]
        public void DecodedResponseKeepsTheAgentsErrorStatusAndIndex(bool v2c, SnmpErrorStatus status)
        {
            using (var printer = new Printer())
            using (var udp = new UdpClient())
            {
                // A set of the model, which the printer doesn't let change.
                var request = v2c ? (Ntw.SnmpMessage)new Ntw.SnmpVersion2C() : new Ntw.SnmpVersion1();
                request.PDU = new Ntw.SetPdu { RequestID = 1 };
                request.PDU.Variables.Add(new Ntw.SnmpOctetStringVariable(Model, Encoding.UTF8.GetBytes("Other")));
                var bytes = request.Encode();
                var agent = printer.Address.HostAddress.Split(':');
                udp.Client.ReceiveTimeout = 5000;
                udp.Send(bytes, bytes.Length, agent[0], int.Parse(agent[1]));
                var from = new IPEndPoint(IPAddress.Any, 0);

                var response = new SnmpV1V2MessageClient().MessageFactory.CreateResponse(udp.Receive(ref from));

                Assert.Equal(status, response.Error.Status);
                Assert.Equal(1, response.Error.Index);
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
        public void TableWalkEndsAtTheEndOfTheMibOfVersion1Device()
        {
            using (var printer = new Printer("--v1-only"))
            {
                var walk = Task.Run(() => new CompositeSnmp().GetTableValues(printer.Address, null, new[] { new SnmpTableGetRequest { TableObjectId = "1.3.6.1.4.1.99999.2" } }, 300, 0).Single());

                Assert.True(walk.Wait(10000), "The walk did not end.");
                Assert.Equal(3, walk.Result.SnmpGetResponses.Count());
            }
        }

        [Fact]
        public void TimesOutWhenNoAgentAnswers()
        {
            var device = new DeviceAddress { HostAddress = "127.0.0.1:" + FreePort() };

            Assert.Throws<DeviceTimeoutException>(() => new CompositeSnmp().GetVariableBindingValues(device, null, Requests(SysName), 200, 0).ToList());
        }
    }
}
