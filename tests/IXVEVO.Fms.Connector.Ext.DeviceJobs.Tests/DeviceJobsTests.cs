using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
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
        private readonly string home = Path.Combine(Path.GetTempPath(), "connector-device-tests-" + Guid.NewGuid().ToString("N"));
        private readonly CloudServer.CloudService cloud = new CloudServer.CloudService(FreePort(), RegistrationKey, null);
        private readonly UdpClient printer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        private readonly int webUiPort = FreePort();

        public DeviceJobsTests()
        {
            // The config file is a singleton of the process: one read for another test's folder goes.
            Base.ConfigFile.Instance.Dispose();
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
            var configDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "IXVEVO", "JAMC", "config");
            Directory.CreateDirectory(configDirectory);
            File.WriteAllText(
                Path.Combine(configDirectory, "IXVEVO.JAMC.Config.xml"),
                "<fms:configuration xmlns:fms=\"www.hp.com/schemas/fms/proxy/config/2012/03/13\">"
                + Property("FmsLocation", cloud.BaseAddress)
                + Property("RegistrationKey", RegistrationKey)
                + Property("WebUIUrls", "http://127.0.0.1:" + webUiPort)
                + Property("WebApiPort", FreePort().ToString())
                + Property("MonitorPort", FreePort().ToString())
                + "</fms:configuration>");
            cloud.Start();
            var agent = new Printer.Agent(Printer.MibData.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "printer.data")), "public", false);
            new Thread(() => Serve(agent)) { IsBackground = true }.Start();
        }

        [Fact]
        public void DeviceWorkSetsTwoItemsOnThePrinterAndALaterGetReadsThemBack()
        {
            var extension = new ExtServiceExtension();
            Base.ConfigFile.Instance.Dispose(); // the config file singleton of a Connector started before in this process
            extension.ServiceStart(new[] { "/console" });
            try
            {
                Assert.True(SpinWait.SpinUntil(() => State().Contains("\"Connected\""), TimeSpan.FromSeconds(90)));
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
            try
            {
                Directory.Delete(home, true);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>Queues one Device work item for the printer and returns the response posted for it.</summary>
        private JObject Work(string correlationId, string configItems)
        {
            var port = ((IPEndPoint)printer.Client.LocalEndPoint).Port;
            cloud.AddWork("{\"WorkType\":\"Device\",\"CorrelationData\":{\"CorrelationId\":\"" + correlationId + "\"},\"Request\":{\"DeviceIdentifier\":{\"DeviceIdentity\":{\"DeviceId\":101},"
                + "\"Addressing\":{\"HostName\":\"127.0.0.1:" + port + "\",\"UseHostName\":true}},\"ConfigItems\":[" + configItems + "]}}");
            Post("api/workrequestor");
            JToken result = null;
            Assert.True(SpinWait.SpinUntil(() => (result = cloud.Results.FirstOrDefault(r => (string)(r["CorrelationData"] as JObject)?["CorrelationId"] == correlationId)) != null, TimeSpan.FromSeconds(60)));
            return (JObject)result["Response"];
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

        private HttpStatusCode Post(string path)
        {
            using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) })
            {
                try
                {
                    return client.PostAsync("http://127.0.0.1:" + webUiPort + "/" + path, new StringContent(string.Empty, Encoding.UTF8)).Result.StatusCode;
                }
                catch (AggregateException)
                {
                    return 0;
                }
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
