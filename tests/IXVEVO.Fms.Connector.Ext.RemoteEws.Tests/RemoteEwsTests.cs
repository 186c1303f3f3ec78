using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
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
        private readonly string home = Path.Combine(Path.GetTempPath(), "connector-rews-tests-" + Guid.NewGuid().ToString("N"));
        private readonly CloudServer.CloudService cloud = new CloudServer.CloudService(FreePort(), RegistrationKey, null);
        private readonly IPAddress address = IPAddress.Parse("127.0.3." + new Random().Next(100, 250));
        private readonly UdpClient printer;
        private readonly int webUiPort = FreePort();
        private readonly int webApiPort = FreePort();
        private readonly int webPagePort = FreePort();

        public RemoteEwsTests()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
            var configDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "IXVEVO", "JAMC", "config");
            Directory.CreateDirectory(configDirectory);
            File.WriteAllText(Path.Combine(configDirectory, "Local.txt"), string.Empty);
            File.WriteAllText(
                Path.Combine(configDirectory, "IXVEVO.JAMC.Config.xml"),
                "<fms:configuration xmlns:fms=\"www.hp.com/schemas/fms/proxy/config/2012/03/13\">"
                + Property("FmsLocation", cloud.BaseAddress)
                + Property("RegistrationKey", RegistrationKey)
                + Property("WebUIUrls", "http://127.0.0.1:" + webUiPort)
                + Property("WebApiPort", webApiPort.ToString())
                + Property("MonitorPort", FreePort().ToString())
                + "</fms:configuration>");
            cloud.Start();
            var data = Printer.MibData.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "printer.data"));
            var agent = new Printer.Agent(data, "public", false);
            printer = new UdpClient(new IPEndPoint(address, 161));
            Printer.WebPage.Serve(address, webPagePort, data);
            new Thread(() => Serve(agent)) { IsBackground = true }.Start();
        }

        [Fact]
        public void RemoteEwsRelaysTheCloudsRequestToTheDevicesWebPageAndTheTelemetryCallbackChecksItsToken()
        {
            Post(cloud.BaseAddress + "Tester/DeviceCache", "[{\"DeviceIdentity\":{\"ModelName\":\"Example Printer 400\",\"SerialNumber\":\"EXA1234567\",\"DeviceId\":501},"
                + "\"Addressing\":{\"HostName\":\"" + address + "\",\"IPAddress\":\"" + address + "\",\"UseHostName\":false},"
                + "\"Manufacturer\":\"Example\",\"MacAddress\":\"0200C0A80164\",\"IsActiveDevice\":true}]");
            var extension = new ExtServiceExtension();
            Base.ConfigFile.Instance.Dispose(); // the config file singleton of a Connector started before in this process
            extension.ServiceStart(new[] { "/console" });
            try
            {
                Assert.True(SpinWait.SpinUntil(() => State().Contains("\"Connected\""), TimeSpan.FromSeconds(90)));
                Assert.Equal(HttpStatusCode.NoContent, Post("http://127.0.0.1:" + webUiPort + "/api/devices/refresh", string.Empty));
                cloud.AddWork("{\"WorkType\":\"RemoteEws\",\"CorrelationData\":{\"CorrelationId\":\"rews\"},\"Request\":{\"DeviceId\":501,\"RemoteEwsHost\":\"" + cloud.RemoteEwsUrl + "\"}}");
                Post("http://127.0.0.1:" + webUiPort + "/api/workrequestor", string.Empty);

                object answer = null;
                string request = "{\"DeviceId\":\"501\",\"Method\":\"GET\",\"BaseAddress\":\"http://" + address + ":" + webPagePort + "\",\"Query\":\"/\"}";
                Assert.True(SpinWait.SpinUntil(() => cloud.RelayRemoteEws(request, out answer) == 200, TimeSpan.FromSeconds(60)), answer?.ToString());
                var response = (JObject)answer;
                Assert.Equal(200, (int)response["StatusCode"]);
                Assert.Contains("Serial number: EXA1234567", Encoding.UTF8.GetString(Convert.FromBase64String((string)response["Body"])));

                // The telemetry callback, on the same Connector: a token it doesn't hold, and no notification.
                string callback = "http://127.0.0.1:" + webApiPort + "/jamc/api/eventsink";
                Assert.Equal(HttpStatusCode.Unauthorized, Post(callback, "{\"SubscriptionId\":\"s1\",\"Token\":\"JAMSubscription:501\",\"EventType\":\"Alerts\",\"Events\":[{\"SequenceNumber\":1}]}"));
                Assert.Equal(HttpStatusCode.BadRequest, Post(callback, "null"));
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
            try
            {
                Directory.Delete(home, true);
            }
            catch (IOException)
            {
            }
        }

        private void Serve(Printer.Agent agent)
        {
            try
            {
                while (true)
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    var answer = agent.Answer(printer.Receive(ref from));
                    if (answer != null)
                    {
                        printer.Send(answer, answer.Length, from);
                    }
                }
            }
            catch (ObjectDisposedException)
            {
            }
            catch (SocketException)
            {
            }
        }

        private string State()
        {
            using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) })
            {
                try
                {
                    return client.GetStringAsync("http://127.0.0.1:" + webUiPort + "/api/state").Result;
                }
                catch (AggregateException)
                {
                    return string.Empty;
                }
            }
        }

        private static HttpStatusCode Post(string url, string json)
        {
            using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) })
            {
                return client.PostAsync(url, new StringContent(json, Encoding.UTF8, "application/json")).Result.StatusCode;
            }
        }

        private static string Property(string name, string value)
        {
            return "<property name=\"" + name + "\"><type>String</type><value>" + value + "</value></property>";
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
