using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using IXVEVO.Fms.Tests;
using Newtonsoft.Json.Linq;
using Xunit;

// Each test class starts a Connector that reads XDG_CONFIG_HOME, which is one for the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IXVEVO.Fms.Connector.Ext.Tests
{
    /// <summary>
    /// Device work taken from the cloud stand-in's queue by the Connector (started through
    /// ExtServiceExtension.ServiceStart) and carried out through the device library stand-in on the
    /// printer stand-in's SNMP agent, both on 127.0.0.1.
    /// </summary>
    public sealed class DeviceJobsTests : IDisposable
    {
        private const string RegistrationKey = "5b0e2c7d-93a1-4f6e-8c2d-1e4f5a6b7c8d";
        private readonly string home;
        private readonly CloudServer.CloudService cloud = new CloudServer.CloudService(ConfigHome.FreePort(), RegistrationKey, null);
        private readonly UdpClient printer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        private readonly int webUiPort = ConfigHome.FreePort();

        public DeviceJobsTests()
        {
            // The config file is a singleton of the process: one read for another test's folder goes.
            Base.ConfigFile.Instance.Dispose();
            home = ConfigHome.Create(
                false,
                "FmsLocation", cloud.BaseAddress,
                "RegistrationKey", RegistrationKey,
                "WebUIUrls", "http://127.0.0.1:" + webUiPort,
                "WebApiPort", ConfigHome.FreePort().ToString(),
                "MonitorPort", ConfigHome.FreePort().ToString());
            cloud.Start();
            var agent = new Printer.Agent(Printer.MibData.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "printer.data")), "public", false);
            PrinterSocket.Serve(printer, agent);
        }

        [Fact]
        public void DeviceWorkSetsTwoItemsOnThePrinterAndALaterGetReadsThemBack()
        {
            var extension = new ExtServiceExtension();
            Base.ConfigFile.Instance.Dispose(); // the config file singleton of a Connector started before in this process
            extension.ServiceStart(new[] { "/console" });
            try
            {
                Assert.True(SpinWait.SpinUntil(() => ConfigHome.Get("http://127.0.0.1:" + webUiPort + "/api/state").Contains("\"Connected\""), TimeSpan.FromSeconds(90)));
                JObject set = Work("set", "{\"Name\":\"DeviceName\",\"Operation\":\"Set\",\"Value\":\"printer-renamed\"},{\"Name\":\"DeviceContact\",\"Operation\":\"Set\",\"Value\":\"ops@example.test\"}");
                JObject get = Work("get", "{\"Name\":\"DeviceName\",\"Operation\":\"Get\"},{\"Name\":\"DeviceContact\",\"Operation\":\"Get\"},{\"Name\":\"NoSuchItem\",\"Operation\":\"Get\"}");

                Assert.True((string)set["State"]["Reason"] == "AllConfigItemOperationsSucceeded", set.ToString());
                Assert.Equal(new[] { "printer-renamed", "ops@example.test", null }, get["ConfigItems"].Select(c => (string)c["Value"]));
                Assert.Equal(new[] { "Success", "Success", "NotSupported" }, get["ConfigItems"].Select(c => (string)c["State"]["Result"]));
            }
            finally
            {
                extension.ServiceStop();
            }
        }

        public void Dispose()
        {
            Base.ConfigFile.Instance.Dispose();
            printer.Close();
            cloud.Dispose();
            ConfigHome.Delete(home);
        }

        /// <summary>Queues one Device work item for the printer and returns the response posted for it.</summary>
        private JObject Work(string correlationId, string configItems)
        {
            var port = ((IPEndPoint)printer.Client.LocalEndPoint).Port;
            cloud.AddWork("{\"WorkType\":\"Device\",\"CorrelationData\":{\"CorrelationId\":\"" + correlationId + "\"},\"Request\":{\"DeviceIdentifier\":{\"DeviceIdentity\":{\"DeviceId\":101},"
                + "\"Addressing\":{\"HostName\":\"127.0.0.1:" + port + "\",\"UseHostName\":true}},\"ConfigItems\":[" + configItems + "]}}");
            ConfigHome.Post("http://127.0.0.1:" + webUiPort + "/api/workrequestor", string.Empty);
            JToken result = null;
            Assert.True(SpinWait.SpinUntil(() => (result = cloud.Results.FirstOrDefault(r => (string)(r["CorrelationData"] as JObject)?["CorrelationId"] == correlationId)) != null, TimeSpan.FromSeconds(60)));
            return (JObject)result["Response"];
        }
    }
}
