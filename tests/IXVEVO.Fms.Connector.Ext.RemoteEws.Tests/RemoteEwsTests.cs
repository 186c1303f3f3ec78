using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using IXVEVO.Fms.Tests;
using Newtonsoft.Json.Linq;
using Xunit;

namespace IXVEVO.Fms.Connector.Ext.Tests
{
    /// <summary>
    /// A RemoteEws work item taken by the Connector (started through ExtServiceExtension.ServiceStart) from the cloud
    /// stand-in: the Connector checks the device (the printer stand-in, on SNMP's port 161 of a loopback address of its
    /// own), connects to the cloud's remote EWS connection, and relays a request from it to the device's web page.
    /// The telemetry callback is served on the same Connector's external API.
    /// </summary>
    public sealed class RemoteEwsTests : IDisposable
    {
        private const string RegistrationKey = "3f9a1c5e-7b2d-4e8f-a6c4-d2e0b8f6a4c2";
        private readonly string home;
        private readonly CloudServer.CloudService cloud = new CloudServer.CloudService(ConfigHome.FreePort(), RegistrationKey, null);
        private readonly IPAddress address = IPAddress.Parse("127.0.3." + new Random().Next(100, 250));
        private readonly UdpClient printer;
        private readonly int webUiPort = ConfigHome.FreePort();
        private readonly int webApiPort = ConfigHome.FreePort();
        private readonly int webPagePort = ConfigHome.FreePort();

        public RemoteEwsTests()
        {
            home = ConfigHome.Create(
                true,
                "FmsLocation", cloud.BaseAddress,
                "RegistrationKey", RegistrationKey,
                "WebUIUrls", "http://127.0.0.1:" + webUiPort,
                "WebApiPort", webApiPort.ToString(),
                "MonitorPort", ConfigHome.FreePort().ToString());
            cloud.Start();
            var data = Printer.MibData.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "printer.data"));
            var agent = new Printer.Agent(data, "public", false);
            printer = new UdpClient(new IPEndPoint(address, 161));
            Printer.WebPage.Serve(address, webPagePort, data);
            PrinterSocket.Serve(printer, agent);
        }

        [Fact]
        public void RemoteEwsRelaysTheCloudsRequestToTheDevicesWebPageAndTheTelemetryCallbackChecksItsToken()
        {
            ConfigHome.Post(cloud.BaseAddress + "Tester/DeviceCache", "[{\"DeviceIdentity\":{\"ModelName\":\"Example Printer 400\",\"SerialNumber\":\"EXA1234567\",\"DeviceId\":501},"
                + "\"Addressing\":{\"HostName\":\"" + address + "\",\"IPAddress\":\"" + address + "\",\"UseHostName\":false},"
                + "\"Manufacturer\":\"Example\",\"MacAddress\":\"0200C0A80164\",\"IsActiveDevice\":true}]");
            var extension = new ExtServiceExtension();
            Base.ConfigFile.Instance.Dispose(); // the config file singleton of a Connector started before in this process
            extension.ServiceStart(new[] { "/console" });
            try
            {
                Assert.True(SpinWait.SpinUntil(() => ConfigHome.Get("http://127.0.0.1:" + webUiPort + "/api/state").Contains("\"Connected\""), TimeSpan.FromSeconds(90)));
                Assert.Equal(HttpStatusCode.NoContent, ConfigHome.Post("http://127.0.0.1:" + webUiPort + "/api/devices/refresh", string.Empty));
                cloud.AddWork("{\"WorkType\":\"RemoteEws\",\"CorrelationData\":{\"CorrelationId\":\"rews\"},\"Request\":{\"DeviceId\":501,\"RemoteEwsHost\":\"" + cloud.RemoteEwsUrl + "\"}}");
                ConfigHome.Post("http://127.0.0.1:" + webUiPort + "/api/workrequestor", string.Empty);

                object answer = null;
                string request = "{\"DeviceId\":\"501\",\"Method\":\"GET\",\"BaseAddress\":\"http://" + address + ":" + webPagePort + "\",\"Query\":\"/\"}";
                Assert.True(SpinWait.SpinUntil(() => cloud.RelayRemoteEws(request, out answer) == 200, TimeSpan.FromSeconds(60)), answer?.ToString());
                var response = (JObject)answer;
                Assert.Equal(200, (int)response["StatusCode"]);
                Assert.Contains("Serial number: EXA1234567", Encoding.UTF8.GetString(Convert.FromBase64String((string)response["Body"])));

                // The telemetry callback, on the same Connector: a token it doesn't hold, and no notification.
                string callback = "http://127.0.0.1:" + webApiPort + "/jamc/api/eventsink";
                Assert.Equal(HttpStatusCode.Unauthorized, ConfigHome.Post(callback, "{\"SubscriptionId\":\"s1\",\"Token\":\"JAMSubscription:501\",\"EventType\":\"Alerts\",\"Events\":[{\"SequenceNumber\":1}]}"));
                Assert.Equal(HttpStatusCode.BadRequest, ConfigHome.Post(callback, "null"));
            }
            finally
            {
                extension.ServiceStop();
            }
        }

        public void Dispose()
        {
            printer.Close();
            cloud.Dispose();
            ConfigHome.Delete(home);
        }
    }
}
