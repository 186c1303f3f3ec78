using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using IXVEVO.Fms.Tests;
using Newtonsoft.Json.Linq;
using NetToolWorks.Snmp;
using Xunit;

namespace IXVEVO.Fms.Connector.Ext.Tests
{
    /// <summary>
    /// A FirmwareUpgrade work item taken by the Connector (started through ExtServiceExtension.ServiceStart) from the
    /// cloud stand-in: the image is downloaded from the cloud's files, PJL-wrapped and sent to the printer stand-in's
    /// port 9100, and the reboot monitor posts the original and final versions. The code sends to port 9100 and SNMP's
    /// 161 of the device's address, so the printer takes a loopback address of its own.
    /// </summary>
    public sealed class FirmwareUpgradeTests : IDisposable
    {
        private const string RegistrationKey = "0c4e8a2f-61d7-4b3a-9e5f-7a8b9c0d1e2f";
        private readonly string home;
        private readonly CloudServer.CloudService cloud = new CloudServer.CloudService(ConfigHome.FreePort(), RegistrationKey, null);
        private readonly IPAddress address = IPAddress.Parse("127.0.3." + new Random().Next(100, 250));
        private readonly UdpClient printer;
        private readonly TcpListener rawPort;
        private readonly Printer.MibData data = Printer.MibData.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "printer.data"));
        private readonly int webUiPort = ConfigHome.FreePort();

        public FirmwareUpgradeTests()
        {
            home = ConfigHome.Create(
                false,
                "FmsLocation", cloud.BaseAddress,
                "RegistrationKey", RegistrationKey,
                "WebUIUrls", "http://127.0.0.1:" + webUiPort,
                "WebApiPort", ConfigHome.FreePort().ToString(),
                "MonitorPort", ConfigHome.FreePort().ToString());
            cloud.Start();

            // A device already in recovery mode: the upgrade goes on without the two-minute wait of the mode change.
            data.Set(new SnmpOctetStringVariable("1.3.6.1.4.1.99999.2.3.0", Encoding.UTF8.GetBytes("Recovery")));
            var agent = new Printer.Agent(data, "public", false);
            printer = new UdpClient(new IPEndPoint(address, 161));
            rawPort = Printer.Firmware.Listen(address, data);
            PrinterSocket.Serve(printer, agent);
        }

        [Fact]
        public void FirmwareUpgradeSendsTheImageToTheDeviceAndPostsTheVersionsAfterItsReboot()
        {
            cloud.AddFile("printer400_2.5.0.bdl", Encoding.ASCII.GetBytes(new string('x', 50000)));
            var extension = new ExtServiceExtension();
            Base.ConfigFile.Instance.Dispose(); // the config file singleton of a Connector started before in this process
            extension.ServiceStart(new[] { "/console" });
            try
            {
                Assert.True(SpinWait.SpinUntil(() => ConfigHome.Get("http://127.0.0.1:" + webUiPort + "/api/state").Contains("\"Connected\""), TimeSpan.FromSeconds(90)));
                cloud.AddWork("{\"WorkType\":\"FirmwareUpgrade\",\"CorrelationData\":{\"CorrelationId\":\"fw\"},\"Request\":{"
                    + "\"DeviceIdentifier\":{\"DeviceIdentity\":{\"ModelName\":\"Example Printer 400\",\"SerialNumber\":\"EXA1234567\",\"DeviceId\":501},"
                    + "\"Addressing\":{\"HostName\":\"" + address + "\",\"IPAddress\":\"" + address + "\",\"UseHostName\":false}},"
                    + "\"FirmwareInfo\":{\"ImageFileName\":\"printer400_2.5.0.bdl\",\"Size\":50000,\"SourceUrl\":\"" + cloud.BaseAddress + "Tester/Files/printer400_2.5.0.bdl\",\"Version\":\"2.5.0\"}}}");
                ConfigHome.Post("http://127.0.0.1:" + webUiPort + "/api/workrequestor", string.Empty);

                JToken result = null;
                Assert.True(
                    SpinWait.SpinUntil(() => (result = cloud.Results.FirstOrDefault(r => (string)r["WorkType"] == "DeviceFirmwareUpgrade")) != null, TimeSpan.FromSeconds(200)),
                    string.Join("\n", cloud.Results.Select(r => r.ToString())));
                Assert.Equal("2.4.1", (string)result["Response"]["OriginalFWVersion"]);
                Assert.Equal("2.5.0", (string)result["Response"]["FinalFWVersion"]);
                Assert.Equal("fw", (string)result["CorrelationData"]["CorrelationId"]);
            }
            finally
            {
                extension.ServiceStop();
            }
        }

        public void Dispose()
        {
            rawPort.Stop();
            printer.Close();
            cloud.Dispose();
            ConfigHome.Delete(home);
        }
    }
}
