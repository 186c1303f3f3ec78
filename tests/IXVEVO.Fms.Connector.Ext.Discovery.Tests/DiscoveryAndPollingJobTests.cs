using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using IXVEVO.Fms.Tests;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;
using Newtonsoft.Json.Linq;
using Xunit;

// Each Connector start sets process-wide state (XDG_CONFIG_HOME, the connector context), so the
// test classes of this assembly run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IXVEVO.Fms.Connector.Ext.Tests
{
    /// <summary>
    /// One Connector, started through ExtServiceExtension.ServiceStart against the cloud stand-in, and a
    /// printer stand-in on 127.0.0.1 at a free port, which the discovery core asks (its ISnmp.Port setting).
    /// </summary>
    public class ConnectorWithPrinter : IDisposable
    {
        public const string RegistrationKey = "7d1c9e4b-2a3f-4b5c-8d6e-0f1a2b3c4d5e";
        private readonly string home;
        private readonly ExtServiceExtension extension = new ExtServiceExtension();
        private readonly Process printer;

        public ConnectorWithPrinter()
        {
            Cloud = new CloudServer.CloudService(ConfigHome.FreePort(), RegistrationKey, null);
            WebUi = "http://127.0.0.1:" + ConfigHome.FreePort();
            PrinterPort = FreeUdpPort();
            printer = StartPrinter(PrinterPort.ToString());
            ConfigurationHelper.Instance.SetConfigurationItem(new ConfigurationItemString("ISnmp.Port", null) { StringValue = PrinterPort.ToString() });

            home = ConfigHome.Create(
                true,
                "FmsLocation", Cloud.BaseAddress,
                "RegistrationKey", RegistrationKey,
                "WebUIUrls", WebUi,
                "WebApiPort", ConfigHome.FreePort().ToString(),
                "MonitorPort", ConfigHome.FreePort().ToString());
            Cloud.ChangeSettings("{\"EnableDeviceAnnouncement\":true}");
            Cloud.Start();
            extension.ServiceStart(new[] { "/console" });
            if (!SpinWait.SpinUntil(() => Get("api/state").Contains("\"Connected\""), TimeSpan.FromSeconds(90)))
            {
                Dispose();
                throw new InvalidOperationException("The Connector did not reach Connected.");
            }
        }

        public CloudServer.CloudService Cloud { get; }

        public string WebUi { get; }

        public int PrinterPort { get; }

        /// <summary>The results posted back under this correlation id, oldest first.</summary>
        public JObject[] Results(string correlationId)
        {
            return Cloud.Results.OfType<JObject>().Where(r => (string)(r["CorrelationData"] as JObject)?["CorrelationId"] == correlationId).ToArray();
        }

        public bool WaitFor(Func<bool> condition, int seconds = 60)
        {
            return SpinWait.SpinUntil(condition, TimeSpan.FromSeconds(seconds));
        }

        public string Get(string path)
        {
            return Send(HttpMethod.Get, path, null, out _);
        }

        public string Send(HttpMethod method, string path, string json, out HttpStatusCode status)
        {
            using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) })
            using (var request = new HttpRequestMessage(method, WebUi + "/" + path))
            {
                request.Content = json == null ? new ByteArrayContent(new byte[0]) : new StringContent(json, Encoding.UTF8, "application/json");
                try
                {
                    using (var response = client.SendAsync(request).Result)
                    {
                        status = response.StatusCode;
                        return response.Content.ReadAsStringAsync().Result;
                    }
                }
                catch (AggregateException)
                {
                    status = 0;
                    return string.Empty;
                }
            }
        }

        public static Process StartPrinter(string arguments)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Printer.exe");
            bool mono = Type.GetType("Mono.Runtime") != null;
            var process = Process.Start(new ProcessStartInfo(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : "") + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            Assert.StartsWith("listening", process.StandardOutput.ReadLine());
            return process;
        }

        public void Dispose()
        {
            try
            {
                extension.ServiceStop();
            }
            finally
            {
                printer.Kill();
                printer.WaitForExit();
                Cloud.Dispose();
            }

            ConfigHome.Delete(home);
        }

        internal static int FreeUdpPort()
        {
            using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                return ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            }
        }
    }

    /// <summary>
    /// The discovery, polling and announcement jobs, each run from the cloud's work queue or the local web API
    /// of one Connector.
    /// </summary>
    public partial class DiscoveryAndPollingJobTests : IClassFixture<ConnectorWithPrinter>
    {
        private readonly ConnectorWithPrinter connector;

        public DiscoveryAndPollingJobTests(ConnectorWithPrinter connector)
        {
            this.connector = connector;
        }

        [Fact]
        public void CloudRangeAndHostNameDiscoveriesPostThePrinterAndComplete()
        {
            connector.Cloud.AddWork("[{\"WorkType\":\"ResolverDiscover\",\"CorrelationData\":{\"CorrelationId\":\"range\"},\"Request\":{\"JobId\":41,\"Ranges\":[{\"StartIP\":\"127.0.0.1\",\"EndIP\":\"127.0.0.3\"}],\"DevicesPerResult\":1}},"
                + "{\"WorkType\":\"ResolverHostNameDiscover\",\"CorrelationData\":{\"CorrelationId\":\"names\"},\"Request\":{\"JobId\":42,\"HostNames\":[\"127.0.0.1\"]}},"
                + "{\"WorkType\":\"ResolverHostNameDiscover\",\"CorrelationData\":{\"CorrelationId\":\"blank\"},\"Request\":{\"JobId\":43,\"HostNames\":[\"127.0.0.1\",\"\"]}}]");

            Assert.True(connector.WaitFor(() => connector.Results("range").Any(r => (string)r["Response"]["Status"] == "Completed")
                && connector.Results("names").Any(r => (string)r["Response"]["Status"] == "Completed")
                && connector.Results("blank").Any()));
            var found = connector.Results("range").Single(r => (string)r["Response"]["Status"] == "InProcess");
            Assert.Equal("EXA1234567", (string)found["Response"]["Devices"][0]["SerialNumber"]);
            Assert.Contains(connector.Results("names"), r => r.ToString().Contains("EXA1234567"));
            Assert.Equal("Failed", (string)connector.Results("blank").Single()["Response"]["Status"]);
        }

        [Fact]
        public void HostNameDiscoveryOfTwoNamesForOneAddressPostsThePrinterAndCompletes()
        {
            connector.Cloud.AddWork("{\"WorkType\":\"ResolverHostNameDiscover\",\"CorrelationData\":{\"CorrelationId\":\"same\"},\"Request\":{\"JobId\":45,\"HostNames\":[\"127.0.0.1\",\"127.0.0.1\"]}}");

            Assert.True(connector.WaitFor(() => connector.Results("same").Any(r => (string)r["Response"]["Status"] == "Completed")));
            Assert.Contains(connector.Results("same"), r => r.ToString().Contains("EXA1234567"));
        }

        [Fact]
        public void CancelDiscoveryStopsARunningCloudJob()
        {
            // A cloud job is not among the local jobs of api/devicediscovery; the discovery core traces each run's start
            // (with its address count) and its end, Stopped when it was cancelled.
            var traced = new StringWriter();
            var listener = new TextWriterTraceListener(TextWriter.Synchronized(traced));
            Func<string> trace = () => { lock (listener.Writer) return traced.ToString(); };
            Trace.Listeners.Add(listener);
            try
            {
                connector.Cloud.AddWork("{\"WorkType\":\"ResolverDiscover\",\"CorrelationData\":{\"CorrelationId\":\"long\"},\"Request\":{\"JobId\":44,\"Ranges\":[{\"StartIP\":\"127.0.0.1\",\"EndIP\":\"127.0.0.120\"}],\"DevicesPerResult\":1}}");
                Assert.True(connector.WaitFor(() => connector.Results("long").Any()));
                string run = System.Text.RegularExpressions.Regex.Match(trace(), @"StartDiscovery\(\) - (\S+): 120 addresses").Groups[1].Value;
                Assert.True(run.Length > 0, trace());
                connector.Cloud.AddWork("{\"WorkType\":\"CancelDiscovery\",\"CorrelationData\":{\"CorrelationId\":\"cancel\"},\"Request\":{\"JobId\":44}}");

                Assert.True(connector.WaitFor(() => trace().Contains("Run() - " + run + " ended: Stopped")), trace());
                Assert.DoesNotContain(connector.Results("long"), r => r["Response"] is JObject response && (string)response["Status"] != "InProcess");
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
        }

        [Fact]
        public void ImportDeviceResolutionPostsUnderItsDescriptor()
        {
            connector.Cloud.AddWork("[{\"WorkType\":\"ImportDeviceResolutionResponse\",\"CorrelationData\":{\"CorrelationId\":\"import\",\"Descriptor\":\"imported\"},\"Request\":{\"IP\":\"127.0.0.1\"}},"
                + "{\"WorkType\":\"ImportDeviceResolutionResponse\",\"CorrelationData\":{\"CorrelationId\":\"unresolved\",\"Descriptor\":\"imported\"},\"Request\":{\"Hostname\":\"no-such-host.invalid\"}}]");

            Assert.True(connector.WaitFor(() => connector.Results("import").Any(r => (string)r["Response"]["DiscoveryResponse"]["Status"] == "Completed")
                && connector.Results("unresolved").Any()));
            Assert.All(connector.Results("import"), r => Assert.Equal("imported", (string)r["WorkType"]));
            Assert.Contains(connector.Results("import"), r => r.ToString().Contains("EXA1234567"));
            Assert.True((bool)connector.Results("unresolved").Single()["Response"]["HostnameResolutionFailed"]);
        }

        [Fact]
        public void LocalDiscoveryIsListedUntilCancelledAndRefusesARecurrence()
        {
            string started = connector.Send(HttpMethod.Post, "api/devicediscovery", "{\"DiscoveryType\":\"Specified\",\"Recurrence\":\"Once\",\"AddressRanges\":[{\"StartAddress\":\"127.0.0.1\",\"EndAddress\":\"127.0.0.30\"}]}", out HttpStatusCode status);
            Assert.True(status == HttpStatusCode.OK, status + " " + started);
            string id = (string)JObject.Parse(started)["discoveryId"];
            Assert.Contains(id, connector.Get("api/devicediscovery"));

            connector.Send(HttpMethod.Put, "api/devicediscovery/" + id, null, out HttpStatusCode cancelled);
            Assert.Equal(HttpStatusCode.NoContent, cancelled);
            Assert.DoesNotContain(id, connector.Get("api/devicediscovery"));

            connector.Send(HttpMethod.Post, "api/devicediscovery", "{\"DiscoveryType\":\"Specified\",\"Recurrence\":\"Daily\",\"AddressRanges\":[{\"StartAddress\":\"127.0.0.1\",\"EndAddress\":\"127.0.0.1\"}]}", out HttpStatusCode refused);
            Assert.Equal(HttpStatusCode.BadRequest, refused);
        }

        [Fact]
        public void ScheduledDiscoveryIsCreatedListedAndDeleted()
        {
            connector.Send(HttpMethod.Post, "api/scheduleddiscovery", "{\"DiscoveryType\":\"Specified\",\"Recurrence\":\"Once\",\"AddressRanges\":[{\"StartAddress\":\"127.0.0.1\",\"EndAddress\":\"127.0.0.1\"}]}", out HttpStatusCode refused);
            Assert.Equal(HttpStatusCode.BadRequest, refused);
            string created = connector.Send(HttpMethod.Post, "api/scheduleddiscovery", "{\"DiscoveryType\":\"Specified\",\"Recurrence\":\"Weekly\",\"AddressRanges\":[{\"StartAddress\":\"127.0.0.1\",\"EndAddress\":\"127.0.0.1\"}]}", out _);
            int id = (int)JObject.Parse(created)["scheduleId"];
            Assert.Contains(JObject.Parse(connector.Get("api/scheduleddiscovery"))["results"], s => (int)s["scheduleId"] == id);

            connector.Send(HttpMethod.Delete, "api/scheduleddiscovery/" + id, null, out HttpStatusCode deleted);
            connector.Send(HttpMethod.Delete, "api/scheduleddiscovery/" + id, null, out HttpStatusCode again);
            Assert.Equal(HttpStatusCode.NoContent, deleted);
            Assert.Equal(HttpStatusCode.NotFound, again);
        }

        [Fact]
        public void ASchedulePostedAfterTheSchedulesCouldNotBeReadOnceStillRuns()
        {
            // The data file, held without sharing for longer than one poll of the schedules (a minute), cannot be read.
            FileStream held = null;
            Assert.True(connector.WaitFor(() =>
            {
                try
                {
                    held = new FileStream(Persist.ScheduledDiscoveryDS.ConnectionString, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                    return true;
                }
                catch (IOException)
                {
                    return false;
                }
            }));
            using (held)
            {
                Thread.Sleep(TimeSpan.FromSeconds(65));
            }

            string created = connector.Send(HttpMethod.Post, "api/scheduleddiscovery", "{\"DiscoveryType\":\"Specified\",\"Recurrence\":\"Weekly\",\"AddressRanges\":[{\"StartAddress\":\"127.0.0.1\",\"EndAddress\":\"127.0.0.1\"}]}", out _);
            int id = (int)JObject.Parse(created)["scheduleId"];
            try
            {
                Assert.True(connector.WaitFor(() => JObject.Parse(connector.Get("api/scheduleddiscovery"))["results"].Any(s => (int)s["scheduleId"] == id && s["info"]["lastRun"].Type != JTokenType.Null), 150));
            }
            finally
            {
                connector.Send(HttpMethod.Delete, "api/scheduleddiscovery/" + id, null, out _);
            }
        }

        [Fact]
        public void ACachedDeviceWithoutAnAddressIsPolledAgainAtItsInterval()
        {
            // The Connector answers the polling of a device it has no address for at once, as a failure.
            ConfigHome.Post(connector.Cloud.BaseAddress + "Tester/DeviceCache", "[{\"DeviceIdentity\":{\"ModelName\":\"Example Printer 400\",\"SerialNumber\":\"EXA0000602\",\"DeviceId\":602},"
                + "\"Addressing\":{},\"Manufacturer\":\"Example\",\"MacAddress\":\"0200C0A80602\",\"IsActiveDevice\":true}]");
            connector.Send(HttpMethod.Post, "api/devices/refresh", null, out _);
            connector.Cloud.SetPollingInstructions("[{\"PollingInstructionType\":\"DevicePolling\",\"IntervalInSeconds\":20,\"CorrelationData\":{\"PollingRef\":\"no-address\"},\"PollingData\":{\"DevicePollingWorkId\":9,\"DeviceIds\":[602],\"ConfigItems\":[{\"Name\":\"DeviceContact\",\"Operation\":\"Get\"}]}}]");
            connector.Cloud.AddWork("{\"WorkType\":\"Polling\",\"CorrelationData\":{\"CorrelationId\":\"poll9\"},\"Request\":{\"WorkType\":\"GetPollingInstructions\",\"Settings\":{\"ResetState\":true}}}");
            connector.Send(HttpMethod.Post, "api/workrequestor", null, out _);

            Func<JObject[]> polled = () => connector.Cloud.Results.OfType<JObject>()
                .Where(r => (string)r["WorkType"] == "DevicePolling" && (string)(r["CorrelationData"] as JObject)?["PollingRef"] == "no-address").ToArray();
            Assert.True(connector.WaitFor(() => polled().Length >= 2, 120), polled().Length + " polling results");
        }

        [Fact]
        public void PollingInstructionsForUnknownDevicesPostTheMissingDevices()
        {
            connector.Cloud.SetPollingInstructions("[{\"PollingInstructionType\":\"DevicePolling\",\"IntervalInSeconds\":60,\"CorrelationData\":{\"PollingRef\":\"p7\"},\"PollingData\":{\"DevicePollingWorkId\":7,\"DeviceIds\":[901,902],\"ConfigItems\":[{\"Name\":\"DeviceContact\",\"Operation\":\"Get\"}]}}]");
            connector.Cloud.AddWork("{\"WorkType\":\"Polling\",\"CorrelationData\":{\"CorrelationId\":\"poll\"},\"Request\":{\"WorkType\":\"GetPollingInstructions\",\"Settings\":{\"ResetState\":true}}}");

            Func<JObject[]> missing = () => connector.Cloud.Results.OfType<JObject>().Where(r => (string)r["WorkType"] == "DeviceCacheMissingDevice").ToArray();
            Assert.True(connector.WaitFor(() => missing().Length >= 2, 90));
            Assert.Equal(new long[] { 901, 902 }, missing().Select(r => (long)r["Response"]["DeviceId"]).OrderBy(i => i));
        }

        [Fact]
        public void AnnouncedDeviceNotInTheCacheIsDiscoveredAndABadPacketIsRefused()
        {
            // The announcing device gives another serial number than any cached device; its address, 127.0.0.1,
            // is discovered at the core's SNMP port, where the fixture's printer answers.
            string data = Path.GetTempFileName();
            File.WriteAllText(data, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "printer.data")).Replace("EXA1234567", "EXN0000001"));
            Func<int> discovered = () => connector.Cloud.Results.OfType<JObject>().Count(r => r["CorrelationData"].Type == JTokenType.Null && r.ToString().Contains("EXA1234567"));
            int before = discovered();
            var announcer = ConnectorWithPrinter.StartPrinter(ConnectorWithPrinter.FreeUdpPort() + " \"" + data + "\" --address 127.0.0.1 --announce 127.0.0.1:3329");
            try
            {
                Assert.Equal("announced to 127.0.0.1:3329, response 0", announcer.StandardOutput.ReadLine());
                Assert.True(connector.WaitFor(() => discovered() > before));
            }
            finally
            {
                if (!announcer.HasExited)
                {
                    announcer.Kill();
                }

                File.Delete(data);
            }

            using (var client = new TcpClient("127.0.0.1", 3329))
            using (var tls = new System.Net.Security.SslStream(client.GetStream(), false, (a, b, c, d) => true))
            {
                tls.AuthenticateAsClient("device-listener");
                var packet = new byte[] { 1, 0, 0, 0, 0xEF, 0xBE, 0xAD, 0xDE, 16, 0, 0, 0, 0xFA, 0x03, 0, 0 };
                tls.Write(packet);
                var answer = new byte[12];
                int read = 0;
                while (read < answer.Length)
                {
                    read += tls.Read(answer, read, answer.Length - read);
                }

                Assert.Equal(1, answer[2]);
            }
        }
    }
}
