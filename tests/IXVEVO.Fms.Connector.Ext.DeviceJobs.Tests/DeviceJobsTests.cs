using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using IXVEVO.Fms.Tests;
using NetToolWorks.Snmp;
using Newtonsoft.Json.Linq;
using Xunit;

// Each test class starts a Connector that reads XDG_CONFIG_HOME, which is one for the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IXVEVO.Fms.Connector.Ext.Tests
{
    /// <summary>
    /// One Connector, started through ExtServiceExtension.ServiceStart and registered through its ISV route with the
    /// cloud stand-in, whose device cache holds printer stand-ins (SNMP agents on 127.0.0.1, each with a serial number
    /// of its own) that the device library stand-in reaches, and whose config names a device-list file.
    /// </summary>
    public sealed class ConnectorWithPrinters : IDisposable
    {
        public const string RegistrationKey = "5b0e2c7d-93a1-4f6e-8c2d-1e4f5a6b7c8d";
        public const string IsvApiKey = "isv-key-31";
        private readonly string home;
        private readonly ExtServiceExtension extension = new ExtServiceExtension();
        private readonly List<UdpClient> printers = new List<UdpClient>();

        public ConnectorWithPrinters()
        {
            // The config file is a singleton of the process: one read for another test's folder goes.
            Base.ConfigFile.Instance.Dispose();
            Cloud = new CloudServer.CloudService(ConfigHome.FreePort(), RegistrationKey, null);
            WebUi = "http://127.0.0.1:" + ConfigHome.FreePort() + "/";
            DeviceListFile = Path.Combine(Path.GetTempPath(), "ixvevo-devicelist-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(DeviceListFile, "127.0.0.1\nnot an address\n127.0.0.2\n");
            Cloud.Start();
            Cloud.ChangeSettings("{\"EnableDeviceAnnouncement\":false}");
            CacheDevices = CacheDevice(102, "EXA0000102", StartPrinter("EXA0000102", "public")) + "," + CacheDevice(103, "EXA0000103", StartPrinter("EXA0000103", "public"));
            ConfigHome.Post(Cloud.BaseAddress + "Tester/DeviceCache", "[" + CacheDevices + "," + CacheDevice(107, "EXA0000107", 16107) + "]");
            home = ConfigHome.Create(
                false,
                "FmsLocation", Cloud.BaseAddress,
                "WebUIUrls", WebUi.TrimEnd('/'),
                "WebApiPort", ConfigHome.FreePort().ToString(),
                "MonitorPort", ConfigHome.FreePort().ToString(),
                "DeviceListUri", DeviceListFile);
            extension.ServiceStart(new[] { "/console" });
            try
            {
                // The ISV's registration of the connector gives the key its callback routes ask for.
                Assert.True(SpinWait.SpinUntil(() => ConfigHome.Get(WebUi + "api/state").Contains("\"NilRegistration\""), TimeSpan.FromSeconds(90)));
                string registered = Send(HttpMethod.Post, "api/settings/isv", "{\"registrationKey\":\"" + RegistrationKey + "\",\"isvApiKey\":\"" + IsvApiKey + "\"}", null, out HttpStatusCode status);
                Assert.True(status == HttpStatusCode.OK, status + " " + registered);
                ApiKey = (string)JObject.Parse(registered)["apiKey"];
                Assert.True(SpinWait.SpinUntil(() => ConfigHome.Get(WebUi + "api/state").Contains("\"Connected\""), TimeSpan.FromSeconds(90)));
                Assert.True(SpinWait.SpinUntil(() => ConfigHome.Get(WebUi + "api/devices").Contains("127.0.0.1:16107"), TimeSpan.FromSeconds(90)));
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        public CloudServer.CloudService Cloud { get; }

        public string WebUi { get; }

        public string ApiKey { get; }

        public string DeviceListFile { get; }

        /// <summary>The cloud's device cache at the start, but for 107: 102 and 103, each on a printer of its own.</summary>
        public string CacheDevices { get; }

        /// <summary>A printer stand-in with this serial number behind this read/write community, on a free port.</summary>
        public int StartPrinter(string serialNumber, string community)
        {
            var data = Printer.MibData.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "printer.data"));
            data.Set(new SnmpOctetStringVariable("1.3.6.1.2.1.43.5.1.1.17.1", Encoding.ASCII.GetBytes(serialNumber)));
            var printer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            lock (printers)
            {
                printers.Add(printer);
            }

            PrinterSocket.Serve(printer, new Printer.Agent(data, community, false));
            return ((IPEndPoint)printer.Client.LocalEndPoint).Port;
        }

        /// <summary>An entry of the cloud's device cache for the printer at this port (a three-digit id; the cache keys this maker's devices by MAC address).</summary>
        public static string CacheDevice(int deviceId, string serialNumber, int port)
        {
            return "{\"DeviceIdentity\":{\"DeviceId\":" + deviceId + ",\"ModelName\":\"EXAMPLE PRINTER 400\",\"SerialNumber\":\"" + serialNumber + "\"},"
                + "\"Addressing\":{\"HostName\":\"127.0.0.1:" + port + "\",\"UseHostName\":true},\"Manufacturer\":\"Example\",\"MacAddress\":\"0200C0A80" + deviceId + "\",\"IsActiveDevice\":true}";
        }

        /// <summary>Queues this work, asks the Connector for work, and returns the first result posted under the correlation id.</summary>
        public JObject Work(string workType, string correlationData, string request, string correlationId, int seconds = 90)
        {
            Cloud.AddWork("{\"WorkType\":\"" + workType + "\",\"CorrelationData\":" + correlationData + ",\"Request\":" + request + "}");
            ConfigHome.Post(WebUi + "api/workrequestor", string.Empty);
            return correlationId == null ? null : Result(r => (string)(r["CorrelationData"] as JObject)?["CorrelationId"] == correlationId, seconds);
        }

        /// <summary>The first result that matches, waited for.</summary>
        public JObject Result(Func<JObject, bool> match, int seconds = 90)
        {
            JObject result = null;
            Assert.True(
                SpinWait.SpinUntil(() => (result = Cloud.Results.OfType<JObject>().FirstOrDefault(match)) != null, TimeSpan.FromSeconds(seconds)),
                string.Join("\n", Cloud.Results.Select(r => r.ToString())));
            return result;
        }

        public string Send(HttpMethod method, string path, string json, string apiKey, out HttpStatusCode status)
        {
            using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) })
            using (var request = new HttpRequestMessage(method, WebUi + path))
            {
                request.Content = new StringContent(json ?? string.Empty, Encoding.UTF8, "application/json");
                if (apiKey != null)
                {
                    request.Headers.Add("ApiKey", apiKey);
                }

                using (var response = client.SendAsync(request).Result)
                {
                    status = response.StatusCode;
                    return response.Content.ReadAsStringAsync().Result;
                }
            }
        }

        public void Dispose()
        {
            try
            {
                extension.ServiceStop();
            }
            finally
            {
                Base.ConfigFile.Instance.Dispose();
                printers.ForEach(p => p.Close());
                Cloud.Dispose();
                File.Delete(DeviceListFile);
                ConfigHome.Delete(home);
            }
        }
    }

    /// <summary>
    /// Device work taken from the cloud stand-in's queue by one Connector and carried out through the device library
    /// stand-in on printer stand-ins, and the device cache and device-list file jobs of the same Connector.
    /// </summary>
    public sealed class DeviceJobsTests : IClassFixture<ConnectorWithPrinters>
    {
        private readonly ConnectorWithPrinters connector;

        public DeviceJobsTests(ConnectorWithPrinters connector)
        {
            this.connector = connector;
        }

        [Fact]
        public void DeviceWorkSetsTwoItemsOnThePrinterAndALaterGetReadsThemBack()
        {
            int port = connector.StartPrinter("EXA1234567", "public");
            JObject set = Device("set", port, "{\"Name\":\"DeviceName\",\"Operation\":\"Set\",\"Value\":\"printer-renamed\"},{\"Name\":\"DeviceContact\",\"Operation\":\"Set\",\"Value\":\"ops@example.test\"}");
            JObject get = Device("get", port, "{\"Name\":\"DeviceName\",\"Operation\":\"Get\"},{\"Name\":\"DeviceContact\",\"Operation\":\"Get\"},{\"Name\":\"NoSuchItem\",\"Operation\":\"Get\"}");

            Assert.True((string)set["State"]["Reason"] == "AllConfigItemOperationsSucceeded", set.ToString());
            Assert.Equal(new[] { "printer-renamed", "ops@example.test", null }, get["ConfigItems"].Select(c => (string)c["Value"]));
            Assert.Equal(new[] { "Success", "Success", "NotSupported" }, get["ConfigItems"].Select(c => (string)c["State"]["Result"]));
        }

        [Fact]
        public void DeviceWorkOnAPrinterThatDoesNotAnswerReportsItsItemsAsAFailedConnection()
        {
            JObject get = Device("silent", ConfigHome.FreePort(), "{\"Name\":\"DeviceContact\",\"Operation\":\"Get\"}");

            Assert.True((string)get["State"]["Reason"] == "TargetNotOnline", get.ToString());
            Assert.Equal("FailedConnection", (string)get["ConfigItems"][0]["State"]["Reason"]);
        }

        [Fact]
        public void ADeviceResponseOfSuccessWithTheDeviceCreatedIsCompleted()
        {
            var reply = new McoTranslation.Message.McoDeviceResponse { DeviceResultCode = EapDeviceLib.DeviceResultCode.SuccessWithDeviceCreated };
            reply.McoResponses[new McoCommonLib.MCObjectModel.Mco { Name = "DeviceContact" }] = new McoTranslation.Message.McoResponseResult();

            var resolved = DeviceComm.ConvertDeviceResponse.CreateResolvedDeviceResult(new DeviceComm.EapMcoDeviceResponse(reply));

            Assert.Equal(Common.Plugins.DeviceResultStatus.Completed, resolved.DeviceResultState.Status);
        }

        [Fact]
        public void DeviceRestartRebootsThePrinterAndTheRebootMonitorPostsSuccessOnceItIsBack()
        {
            // The printer stand-in answers nothing for 30 s after the reset; the monitor checks a minute apart.
            JObject pending = connector.Work("DeviceRestart", "{\"CorrelationId\":\"restart\"}", "{\"DeviceId\":103,\"CustomerId\":7}", "restart");
            Assert.Equal("PendingPass", (string)pending["Response"]["State"]["Result"]);
            Assert.True(Printer.Reboot.IsDown);

            JObject done = connector.Result(r => (string)(r["CorrelationData"] as JObject)?["CorrelationId"] == "restart" && (string)r["Response"]["State"]["Result"] != "PendingPass", 300);
            Assert.Equal("DeviceRestart", (string)done["WorkType"]);
            Assert.True((string)done["Response"]["State"]["Result"] == "SUCCESS", done.ToString());
            Assert.Equal(7, (int)done["Response"]["CustomerId"]);
        }

        [Fact]
        public void AssessAndRemediateSetsTheItemOutOfComplianceAndLeavesTheCompliantOne()
        {
            JObject result = connector.Work(
                "AssessAndRemediate",
                "{\"CorrelationId\":\"ar\",\"OperationType\":\"AssessAndRemediate\",\"Descriptor\":\"ar.result\"}",
                "{\"DeviceIdentifier\":{\"DeviceIdentity\":{\"DeviceId\":102}},\"ConfigItems\":[{\"Name\":\"DeviceLocation\",\"Value\":\"Floor 3\"},{\"Name\":\"DeviceContact\",\"Value\":\"admin@example.test\"}],\"SetOnlyConfigItems\":[]}",
                "ar");

            Assert.Equal("ar.result", (string)result["WorkType"]);
            var items = result["Response"]["DevResponse"]["ConfigItems"];
            Assert.True(new[] { "Remediated", "Compliant" }.SequenceEqual(items.Select(c => (string)c["ComplianceDetails"]["ComplianceStatus"])), result.ToString());
            Assert.Equal("Floor 2, copy room", (string)items[0]["ComplianceDetails"]["PreviousValue"]);
            Assert.Equal("Success", (string)items[0]["ComplianceDetails"]["RemediationState"]["Result"]);
        }

        [Fact]
        public void SyncedCredentialsReachAPrinterBehindTheirCommunity()
        {
            int port = connector.StartPrinter("EXA0000104", "synced-secret");
            connector.Work("CredentialsSync", "{\"CorrelationId\":\"sync-set\"}", "{\"SyncRequest\":\"Set\",\"Credentials\":{\"-2\":{\"SnmpV1V2Read\":{\"Password\":\"synced-secret\"}}}}", null);
            int gets = 0;
            JObject synced = null;
            Assert.True(SpinWait.SpinUntil(
                () => (synced = connector.Work("CredentialsSync", "{\"CorrelationId\":\"sync-get" + ++gets + "\"}", "{\"SyncRequest\":\"Get\"}", "sync-get" + gets)).ToString().Contains("synced-secret"),
                TimeSpan.FromSeconds(60)), synced?.ToString());

            JObject get = Device("synced", port, "{\"Name\":\"DeviceContact\",\"Operation\":\"Get\"}");
            Assert.True((string)get["ConfigItems"][0]["Value"] == "admin@example.test", get.ToString());
        }

        [Fact]
        public void TheIsvCredentialsCallbackGivesTheCredentialsOfAPrinterBehindItsCommunity()
        {
            int port = connector.StartPrinter("EXA0000105", "isv-secret");
            ConfigHome.Post(connector.Cloud.BaseAddress + "Tester/IsvCredentials", "{\"ApiKey\":\"" + ConnectorWithPrinters.IsvApiKey + "\",\"Credentials\":{\"SnmpV1V2Read\":{\"Password\":\"isv-secret\"}}}");
            connector.Send(HttpMethod.Post, "api/credentialsCallback", "{\"Port\":" + new Uri(connector.Cloud.BaseAddress).Port + ",\"Path\":\"/Tester/Callback/creds\"}", connector.ApiKey, out HttpStatusCode status);
            Assert.Equal(HttpStatusCode.NoContent, status);

            JObject get = Device("isv", port, "{\"Name\":\"DeviceContact\",\"Operation\":\"Get\"}");
            Assert.True((string)get["ConfigItems"][0]["Value"] == "admin@example.test", get.ToString());
            Assert.Contains(JArray.Parse(ConfigHome.Get(connector.Cloud.BaseAddress + "Tester/Callbacks")), c => (string)c["Path"] == "/Tester/Callback/creds" && (string)c["ApiKey"] == ConnectorWithPrinters.IsvApiKey);
        }

        [Fact]
        public void FlushAndReplaceReadsTheCloudsCacheAndDeviceListChangedMovesADevice()
        {
            string device = ConnectorWithPrinters.CacheDevice(106, "EXA0000106", 16106);
            ConfigHome.Post(connector.Cloud.BaseAddress + "Tester/DeviceCache", "[" + connector.CacheDevices + "," + device + "]");
            connector.Work("MgmtDeviceCache", "{\"CorrelationId\":\"flush\"}", "{\"FlushAndReplaceIsRequested\":true}", null);
            Assert.True(SpinWait.SpinUntil(() => ConfigHome.Get(connector.WebUi + "api/devices") is string devices && devices.Contains("127.0.0.1:16106") && !devices.Contains("127.0.0.1:16107"), TimeSpan.FromSeconds(180)), ConfigHome.Get(connector.WebUi + "api/devices"));

            connector.Work("DeviceListChanged", "{\"CorrelationId\":\"moved\"}", "{\"DeviceList\":[{\"CacheDevice\":" + device.Replace("16106", "16206") + ",\"IsNotified\":true}]}", null);
            Assert.True(SpinWait.SpinUntil(() => ConfigHome.Get(connector.WebUi + "api/devices") is string devices && devices.Contains("127.0.0.1:16206") && !devices.Contains("127.0.0.1:16106"), TimeSpan.FromSeconds(60)), ConfigHome.Get(connector.WebUi + "api/devices"));
        }

        [Fact]
        public void TheDeviceListFileSchedulesADailyDiscoveryOfItsAddressesAgainWhenItChanges()
        {
            Assert.Equal("{\"isDeviceListUriEnabled\":true}", ConfigHome.Get(connector.WebUi + "api/devicelisturi"));
            Assert.Equal("Daily: 127.0.0.1 127.0.0.2", ScheduledAddresses());

            File.WriteAllText(connector.DeviceListFile, "127.0.0.3\n");
            Assert.True(SpinWait.SpinUntil(() => ScheduledAddresses() == "Daily: 127.0.0.3", TimeSpan.FromSeconds(60)), ScheduledAddresses());
        }

        /// <summary>Each scheduled discovery as its recurrence and its ranges' start addresses (each range is one address).</summary>
        private string ScheduledAddresses()
        {
            string schedules = ConfigHome.Get(connector.WebUi + "api/scheduleddiscovery");
            return schedules.Length == 0 ? string.Empty : string.Join("; ", JObject.Parse(schedules)["results"].Select(
                s => (Discovery.DiscoveryRecurrence)(int)s["settings"]["recurrence"] + ": " + string.Join(" ", s["settings"]["addressRanges"].Select(r => (string)r["startAddress"]))));
        }

        /// <summary>Queues one Device work item for the printer at this port and returns the response posted for it.</summary>
        private JObject Device(string correlationId, int port, string configItems)
        {
            return (JObject)connector.Work("Device", "{\"CorrelationId\":\"" + correlationId + "\"}", "{\"DeviceIdentifier\":{\"DeviceIdentity\":{\"DeviceId\":101},"
                + "\"Addressing\":{\"HostName\":\"127.0.0.1:" + port + "\",\"UseHostName\":true}},\"ConfigItems\":[" + configItems + "]}", correlationId)["Response"];
        }
    }
}
