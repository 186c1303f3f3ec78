using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Fms.Tests;
using SdaAgent;
using Xunit;

namespace IXVEVO.Fms.Connector.Ext.Tests
{
    /// <summary>
    /// The Connector as its service host starts it (023 /console, building the extended container) against the cloud
    /// stand-in, with the SDA agent stand-in on its external API (WebApi) and the internal SDA routes on its WebApp.
    /// It runs in a process of its own: its config file is a process-wide singleton, held by the first start.
    /// </summary>
    public sealed class SdaRoutesTests : IDisposable
    {
        private const string RegistrationKey = "5b0e2c7d-9a41-4e36-b8f2-6d3c1a7e9f16";
        private readonly string home;
        private readonly CloudServer.CloudService cloud = new CloudServer.CloudService(ConfigHome.FreePort(), RegistrationKey, null);
        private readonly string webApp;
        private readonly string webApi;
        /// <summary>
        /// The service is found under the solution root in its Debug output, so it must be built
        /// before these tests run.
        /// </summary>
        private readonly string program = Path.Combine(RepositoryRoot(), "IXVEVO.Fms.Connector.Service", "bin", "Debug", "IXVEVO.Fms.Connector.Service.exe");
        private readonly Process connector;
        private readonly HttpClient http = new HttpClient();

        public SdaRoutesTests()
        {
            int webUiPort = ConfigHome.FreePort(), webApiPort = ConfigHome.FreePort();
            webApp = "http://127.0.0.1:" + webUiPort;
            webApi = "http://127.0.0.1:" + webApiPort;
            home = ConfigHome.Create(
                true,
                "FmsLocation", cloud.BaseAddress,
                "RegistrationKey", RegistrationKey,
                "WebUIUrls", webApp + ",http://localhost:" + webUiPort,
                "WebApiPort", webApiPort.ToString(),
                "EnableDeviceAnnouncement", "True");
            // Announcements enabled in the file and by the cloud alike: the settings sync changes nothing, so the device
            // listener (fixed TCP port 3329, which another Connector on this machine may hold) is not started again.
            cloud.ChangeSettings("{\"EnableDeviceAnnouncement\":true}");
            cloud.Start();
            // Standard output is redirected and collected, so a failed start can report what the
            // service printed.
            var start = new ProcessStartInfo("mono", "\"" + program + "\" /console") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardInput = true };
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = home;
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            connector = Process.Start(start);
            var output = new System.Text.StringBuilder();
            connector.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            connector.BeginOutputReadLine();
            // Get returns an empty string on refusal or error, so an instance not yet listening
            // just keeps the wait going. A constructor that throws gets no Dispose call, so the
            // process is killed here before failing.
            if (!SpinWait.SpinUntil(() => Get(webApp + "/api/state").Contains("\"Connected\"") && Get(webApi + "/signalr/ping") != string.Empty, TimeSpan.FromSeconds(90)))
            {
                Dispose();
                Assert.Fail(output.ToString());
            }
        }

        [Fact]
        public void AnnouncedAgentIsToldOfWorkAndServesTheRelayedRequests()
        {
            string files = Path.Combine(home, "agent");
            Directory.CreateDirectory(Path.Combine(files, "DevMgmt"));
            File.WriteAllText(Path.Combine(files, "DevMgmt", "ProductConfigDyn.xml"), "<ProductConfig/>");
            using (var agent = new Agent(webApi, files, TextWriter.Null))
            {
                string deviceId = agent.AnnounceAsync("IXVEVO", "IXVEVO USB Printer", "USB0000001").Result;
                // The agent is given a 16-character device id.
                Assert.Equal(16, deviceId.Length);
                Assert.Equal("{\"deviceId\":\"" + deviceId + "\",\"model\":\"IXVEVO USB Printer\",\"managementContractId\":null,\"protocols\":[\"HTTP\"]}", Get(webApp + "/usb/" + deviceId + "/resolutionInformation"));
                // NoContent means no relayed request is waiting for this device yet.
                Assert.Equal(HttpStatusCode.NoContent, http.GetAsync(webApi + "/usb/" + deviceId + "/workItems").Result.StatusCode);

                string resource = webApp + "/usb/" + deviceId + "/http?resourcePath=DevMgmt/ProductConfigDyn.xml";
                // The GET is left pending on purpose. Only while it waits does workItems answer
                // OK, and it completes only once the agent has connected and served the file.
                Task<HttpResponseMessage> waiting = http.GetAsync(resource);
                Assert.True(SpinWait.SpinUntil(() => http.GetAsync(webApi + "/usb/" + deviceId + "/workItems").Result.StatusCode == HttpStatusCode.OK, TimeSpan.FromSeconds(5)));
                agent.ConnectAsync(deviceId).Wait();
                Assert.Equal("<ProductConfig/>", waiting.Result.Content.ReadAsStringAsync().Result);

                // The resource path may start with a slash. The PUT body is written into the
                // agent's folder, and a missing file comes back as NotFound.
                Assert.Equal(HttpStatusCode.OK, http.PutAsync(webApp + "/usb/" + deviceId + "/http?resourcePath=/DevMgmt/Settings.xml", new StringContent("<Settings/>")).Result.StatusCode);
                Assert.Equal("<Settings/>", File.ReadAllText(Path.Combine(files, "DevMgmt", "Settings.xml")));
                Assert.Equal(HttpStatusCode.NotFound, http.DeleteAsync(webApp + "/usb/" + deviceId + "/http?resourcePath=/DevMgmt/Missing.xml").Result.StatusCode);
            }
        }

        [Fact]
        public void SerialNumberIsReadFromASnmpResponseWithATwoByteMessageLength()
        {
            // A v2c GetResponse of 272 bytes (a 220-character community): SEQUENCE 82 01 0C, version 1, community, then
            // the PDU with one varbind, prtGeneralSerialNumber.1, whose value's first two characters the Connector drops.
            byte[] head = { 0x30, 0x82, 0x01, 0x0C, 0x02, 0x01, 0x01, 0x04, 0x81, 0xDC };
            byte[] pdu = { 0xA2, 0x28, 0x02, 0x01, 0x01, 0x02, 0x01, 0x00, 0x02, 0x01, 0x00, 0x30, 0x1D, 0x30, 0x1B, 0x06, 0x0B, 0x2B, 0x06, 0x01, 0x02, 0x01, 0x2B, 0x05, 0x01, 0x01, 0x11, 0x01, 0x04, 0x0C };
            // The value after the PDU is the 12-character string "..USB0000002". Once its first
            // two characters are dropped, the serial number is USB0000002.
            byte[] message = head.Concat(Encoding.ASCII.GetBytes(new string('c', 220))).Concat(pdu).Concat(Encoding.ASCII.GetBytes("..USB0000002")).ToArray();
            string announcement = "{\"manufacturer\":\"IXVEVO\",\"model\":\"IXVEVO USB Printer\",\"supportedProtocols\":[\"HTTP\"],\"hostName\":\"host\",\"serialNumberSnmpPdu\":\"" + Convert.ToBase64String(message) + "\"}";

            var response = http.PostAsync(webApi + "/usb/deviceAnnouncement", new StringContent(announcement, Encoding.UTF8, "application/json")).Result;
            Assert.Equal(HttpStatusCode.Created, response.StatusCode);
            string deviceId = (string)Newtonsoft.Json.Linq.JObject.Parse(response.Content.ReadAsStringAsync().Result)["deviceId"];
            using (var agent = new Agent(webApi, home, TextWriter.Null))
            {
                // Announcing serial USB0000002 again yields the same device id, which shows that
                // the serial was read from the SNMP PDU.
                Assert.Equal(deviceId, agent.AnnounceAsync("IXVEVO", "IXVEVO USB Printer", "USB0000002").Result);
            }
        }

        [Fact]
        public void AgentSoftwareAndItsVersionComeFromTheMsiBesideTheProgramFolder()
        {
            // With no MSI beside the program folder, the version is "1.0" and the software route
            // has no content.
            Assert.Equal("\"1.0\"", Get(webApi + "/v2/software/version"));
            Assert.Equal(HttpStatusCode.NoContent, http.GetAsync(webApi + "/v2/software").Result.StatusCode);

            // Going up from bin/Debug, this is bin/IXVEVO Smart Device Agent/v2.
            string folder = Path.Combine(Path.GetDirectoryName(program), "..", "IXVEVO Smart Device Agent", "v2");
            Directory.CreateDirectory(folder);
            string msi = Path.Combine(folder, "HPSmartDeviceAgentUpgrade.msi");
            // A tab-separated Property table in msibuild's .idt layout: column names, column
            // types, table name, then ProductVersion 3.2.1, which the version route should report.
            File.WriteAllText(Path.Combine(home, "Property.idt"), "Property\tValue\ns72\tl0\nProperty\tProperty\nProductVersion\t3.2.1\n");
            using (var msibuild = Process.Start(new ProcessStartInfo("msibuild", "\"" + msi + "\" -i Property.idt") { WorkingDirectory = home, UseShellExecute = false }))
            {
                msibuild.WaitForExit();
            }

            try
            {
                Assert.Equal("\"3.2.1\"", Get(webApi + "/v2/software/version"));
                Assert.Equal(File.ReadAllBytes(msi), http.GetByteArrayAsync(webApi + "/v2/software").Result);
            }
            finally
            {
                // The parent folder is removed so that no MSI is left behind for other tests.
                Directory.Delete(Path.GetDirectoryName(folder), true);
            }
        }

        public void Dispose()
        {
            // The process is waited out after Kill before its home folder is deleted.
            connector.Kill();
            connector.WaitForExit();
            http.Dispose();
            cloud.Dispose();
            ConfigHome.Delete(home);
        }

        /// <summary>The body of a GET; empty when nothing answers or the answer is not a success.</summary>
        private string Get(string url)
        {
            try
            {
                var response = http.GetAsync(url).Result;
                return response.IsSuccessStatusCode ? response.Content.ReadAsStringAsync().Result : string.Empty;
            }
            catch (AggregateException)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Walks up from the test binaries' folder to the folder that holds IXVEVO.sln.
        /// </summary>
        private static string RepositoryRoot()
        {
            var directory = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(directory.FullName, "IXVEVO.sln")))
            {
                directory = directory.Parent;
            }

            return directory.FullName;
        }
    }
}
