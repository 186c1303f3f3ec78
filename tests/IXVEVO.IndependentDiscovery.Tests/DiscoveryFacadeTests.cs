using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;
using IXVEVO.IndependentDiscovery;
using Xunit;

namespace IXVEVO.IndependentDiscovery.Tests
{
    public class DiscoveryFacadeTests : IDisposable
    {
        private sealed class Receiver : IDiscoveryObject
        {
            public readonly List<PrinterIdentificationTicket> Tickets = new List<PrinterIdentificationTicket>();
            public readonly ManualResetEventSlim Completed = new ManualResetEventSlim();
            public DiscoveryResult Result;
            public int TotalCount;

            public void NodesDiscovered(PrinterIdentificationTicketCollection tickets)
            {
                // Nodes may arrive on another thread. The test reads the list under the same lock.
                lock (Tickets) Tickets.AddRange(tickets);
            }

            public void DiscoveryComplete(Guid discoveryId, DiscoveryResult result, int totalCount)
            {
                Result = result;
                TotalCount = totalCount;
                // Set is called last, so Result and TotalCount are written before the waiting test
                // wakes.
                Completed.Set();
            }
        }

        private readonly Process printer;

        // Starts the printer stand-in on a free port and points the core's SNMP port setting at it.
        public DiscoveryFacadeTests()
        {
            int port;
            // Port 0 lets the system pick a free port. The probe is closed before the printer
            // binds it.
            using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            }
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Printer.exe");
            bool mono = Type.GetType("Mono.Runtime") != null;
            printer = Process.Start(new ProcessStartInfo(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : "") + port)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // Blocks until the printer reports it is listening.
            Assert.StartsWith("listening", printer.StandardOutput.ReadLine());
            ConfigurationHelper.Instance.SetConfigurationItem(new ConfigurationItemString("ISnmp.Port", null) { StringValue = port.ToString() });
        }

        public void Dispose()
        {
            printer.Kill();
            printer.WaitForExit();
        }

        private static Receiver Start(IDiscoveryFacade facade, Guid id, string start, string end)
        {
            var receiver = new Receiver();
            // A single OID to read from each node found, typed as status.
            var oids = new Dictionary<string, OidType> { { "1.3.6.1.2.1.43.10.2.1.4.1.1", OidType.Status } };
            facade.StartDiscovery(id, new IPRangeCollection { new IPRange(start, end) },
                new DiscoveryCredentials { snmpV1credentials = new[] { "public" } }, receiver, oids, null);
            return receiver;
        }

        [Fact]
        public void AnotherFacadeCancelsARunningDiscovery()
        {
            var id = Guid.NewGuid();
            // The range is 65,535 addresses, so the scan cannot end on its own within the test.
            Receiver receiver = Start(new DiscoveryFacade { NotificationSlice = 1 }, id, "127.0.0.1", "127.0.255.255");
            // The printer's ticket shows the discovery is running; the rest of the range would take minutes.
            Assert.True(SpinWait.SpinUntil(() => { lock (receiver.Tickets) return receiver.Tickets.Count == 1; }, 20000));

            // A new facade cancels by id, so cancelling does not need the instance that started
            // the scan.
            new DiscoveryFacade().CancelDiscovery(id);

            Assert.True(receiver.Completed.Wait(20000));
            // The result must be Cancelled, not a normal completion.
            Assert.Equal(DiscoveryResult.Cancelled, receiver.Result);
        }
    }
}
