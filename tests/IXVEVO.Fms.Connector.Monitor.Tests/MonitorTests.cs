using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.DependencyInjection;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Common.Utility.FeatureEnablement;
using IXVEVO.Fms.Connector.Base;
using IXVEVO.Fms.Connector.Base.DependencyInjection.ContainerModules;
using IXVEVO.Fms.Connector.Base.Web;
using IXVEVO.Fms.Connector.Monitor.DependencyInjection;
using IXVEVO.Fms.Connector.Monitor.Web;
using IXVEVO.Fms.Tests;
using LiteDB;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Pkcs;
using Xunit;

namespace IXVEVO.Fms.Connector.Monitor.Tests
{
    /// <summary>
    /// The Monitor as MonitorService builds it (its container, web app config and web app) on a free port of
    /// 127.0.0.1, and the Connector's restart and upgrade work reaching it through the cloud stand-in.
    /// </summary>
    public class MonitorTests : IClassFixture<MonitorTests.MonitorFixture>
    {
        private const string AcceptedKey = "5b8e2f1c-3d4a-4e6f-9a0b-1c2d3e4f5a6b";
        private readonly MonitorFixture fixture;

        public MonitorTests(MonitorFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void CertificateCheckAnswersACsrAndRefusesARequestWithoutCorrelationData()
        {
            using (var http = new HttpClient())
            {
                // An empty body is refused before any CSR is made.
                var refused = http.PostAsync(fixture.MonitorAddress + "api/certificateCheck", new StringContent(string.Empty)).Result;
                Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
                Assert.Contains("Request missing correlation data", refused.Content.ReadAsStringAsync().Result);

                // An upper-case id must come back in the answer unchanged.
                string correlationId = Guid.NewGuid().ToString().ToUpperInvariant();
                var answer = http.PostAsync(fixture.MonitorAddress + "api/certificateCheck", Json(new { correlationId })).Result;

                // No certificate is installed here, so the Monitor asks for one.
                Assert.Equal(HttpStatusCode.Created, answer.StatusCode);
                var csrData = JObject.Parse(answer.Content.ReadAsStringAsync().Result);
                Assert.Equal(correlationId, (string)csrData["correlationId"]);
                // Verify checks the request's signature against the public key it carries.
                var csr = new Pkcs10CertificationRequest(Convert.FromBase64String((string)csrData["csr"]));
                Assert.True(csr.Verify());
                Assert.Contains("OU=IXVEVO Jetadvantage Management Connector", csr.GetCertificationRequestInfo().Subject.ToString());
            }
        }

        /// <summary>
        /// Cases: a failure status without a certificate is accepted; an unparsable certificate is
        /// refused; a braced, non-GUID correlation id is refused; an empty upgrade body is refused.
        /// </summary>
        [Theory]
        [InlineData("api/certificate", "{'CorrelationId':'3f2504e0-4f89-11d3-9a0c-0305e82c3301','Status':'failure'}", HttpStatusCode.Accepted)]
        [InlineData("api/certificate", "{'Certificate':'-----BEGIN CERTIFICATE-----AAAA-----END CERTIFICATE-----','CorrelationId':'3f2504e0-4f89-11d3-9a0c-0305e82c3301','Status':'success'}", HttpStatusCode.BadRequest)]
        [InlineData("api/certificate", "{'Certificate':'x','CorrelationId':'{3f2504e0}','Status':'success'}", HttpStatusCode.BadRequest)]
        [InlineData("InternalApi/ScheduledTask/ConnectorUpgrade", "", HttpStatusCode.BadRequest)]
        public void RequestsAreCheckedBeforeTheirJob(string route, string body, HttpStatusCode expected)
        {
            using (var http = new HttpClient())
            {
                // Single quotes keep the InlineData readable and are turned into JSON double
                // quotes here.
                var content = new StringContent(body.Replace('\'', '"'), Encoding.UTF8, "application/json");
                Assert.Equal(expected, http.PostAsync(fixture.MonitorAddress + route, content).Result.StatusCode);
            }
        }

        [Theory]
        [InlineData("ConnectorRestart", "{'Delay':0}", "ConnectorRestartNotStarted", "500 (Internal Server Error)")]
        [InlineData("ConnectorUpgradeV2", "{'InstallerArguments':'/quiet','InstallerLocation':'{cloud}Tester/Files/setup.exe'}", "ConnectorUpgradeNotStarted", "Monitor result: {\"Result\":\"Task at")]
        public void ConnectorWorkGetsTheMonitorsAnswer(string workType, string request, string operationResult, string monitorAnswer)
        {
            string correlationId = Guid.NewGuid().ToString();
            var work = JObject.FromObject(new
            {
                WorkType = workType,
                CorrelationData = new Dictionary<string, string>
                {
                    { "CorrelationId", correlationId },
                    { "ConnectorOperationId", "op-1" },
                    { "Descriptor", workType },
                    { "TargetVersion", "4.1.100000" }
                },
                Request = JToken.Parse(request)
            });

            var container = new ConnectorContainer();
            // ConfigFile.Instance is one object per process, so both Theory cases write into the
            // same config.
            var config = ConfigFile.Instance;
            config.SetConfigItem("FmsLocation", fixture.Cloud.BaseAddress);
            config.SetConfigItem("RegistrationKey", AcceptedKey);
            // Counting what the cloud has already received limits the run_startup search to
            // requests from this start.
            int earlier = fixture.Cloud.Received.Count;
            var data = new ContainerResolution().ResolveContainerModules(new[] { "/console" }, container);
            try
            {
                // The start reports a restart or upgrade it finds stored after its update to the cloud: the work waits for that.
                var connector = container.Resolve<IConnector>();
                Assert.True(WaitUntil(() => connector.ConnectorStatus == ConnectorStatus.Connected), "status " + connector.ConnectorStatus);
                Assert.True(WaitUntil(() => fixture.Cloud.Received.Skip(earlier).Any(r => r.Body != null && r.Body.Contains("run_startup"))));
                fixture.Cloud.AddWork(JsonConvert.SerializeObject(new[] { work }).Replace("{cloud}", fixture.Cloud.BaseAddress));
                // Asks the Connector to fetch work now rather than at its next interval.
                ConnectorContext.EventRouter.PublishEvent(new RequestWorkEvent("test"));

                Func<JToken> result = () => fixture.Cloud.Results.FirstOrDefault(r => (string)r["CorrelationData"]["CorrelationId"] == correlationId);
                Assert.True(WaitUntil(() => result() != null));
                Assert.Equal(operationResult, (string)result()["Response"]["OperationResult"]);
                Assert.Contains(monitorAnswer, (string)result()["Response"]["Details"]["Exception"]);
            }
            finally
            {
                // The running task is awaited before the modules are stopped and the container is
                // disposed.
                data.RunningTask.Wait();
                data.Modules.ToList().ForEach(module => module.Stop());
                container.Dispose();
            }
        }

        private static StringContent Json(object body)
        {
            return new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
        }

        /// <summary>
        /// Polls every 100 ms for up to 60 seconds. It returns false instead of throwing, so
        /// callers can attach a message to their assert.
        /// </summary>
        private static bool WaitUntil(Func<bool> condition)
        {
            var deadline = DateTime.UtcNow.AddSeconds(60);
            while (!condition())
            {
                if (DateTime.UtcNow > deadline)
                {
                    return false;
                }

                Thread.Sleep(100);
            }

            return true;
        }

        private sealed class ConnectorContainer : BaseContainer
        {
            public override void AddDefaultModules()
            {
                AddModule(new ConnectorBaseContainerModule());
            }
        }

        /// <summary>
        /// A temporary home for the Connector's and the Monitor's files, free ports for the Connector's web hosts and
        /// the Monitor, the cloud stand-in with an unsigned installer to download, the restart feature on, NoSigs so
        /// that the upgrade goes on to the Monitor under Mono, and the Monitor started as MonitorService starts it.
        /// </summary>
        public sealed class MonitorFixture : IDisposable
        {
            private readonly string home = Path.Combine(Path.GetTempPath(), "monitor-tests-" + Guid.NewGuid().ToString("N"));
            private readonly IContainer monitorContainer;
            private readonly IJamcMonitorWebApp monitor;

            public MonitorFixture()
            {
                // Set before any file is written, so the dynamic config directory, the feature
                // database and the Monitor's files all lie under the temporary home.
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(home, "config"));
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(home, "data"));
                int monitorPort = ConfigHome.FreePort();
                // MonitorPort is the port the Monitor listens on. MonitorAddress is built from the
                // same value below.
                System.IO.File.WriteAllText(
                    DirectoryFinder.GetDynamicConfigDirectory("IXVEVO.JAMC.Config.xml"),
                    ConfigHome.Config("WebUIUrls", "http://127.0.0.1:" + ConfigHome.FreePort(), "WebApiPort", ConfigHome.FreePort().ToString(), "MonitorPort", monitorPort.ToString()));
                System.IO.File.WriteAllText(DirectoryFinder.GetDynamicConfigDirectory("NoSigs.txt.hpc"), string.Empty);
                using (var db = new LiteDatabase(DirectoryFinder.GetDynamicConfigDirectory("ConnectorData.db")))
                {
                    // The restart feature is stored before any Connector reads its feature
                    // settings.
                    db.GetCollection<FeatureSetting>("featureEnablement").Insert(new FeatureSetting("ConnectorRestart", true));
                }

                Cloud = new CloudServer.CloudService(ConfigHome.FreePort(), AcceptedKey, null);
                Cloud.Start();
                // Served to the upgrade work as Tester/Files/setup.exe. The bytes carry no
                // signature.
                Cloud.AddFile("setup.exe", Encoding.ASCII.GetBytes("MZ unsigned installer"));

                monitorContainer = new MonitorContainerFactory().CreateMonitorContainer();
                monitorContainer.AddDefaultModules();
                // The web app config gets its container before the web app is resolved from it.
                monitorContainer.Resolve<IWebAppConfig>().Container = monitorContainer;
                monitor = monitorContainer.Resolve<IJamcMonitorWebApp>();
                monitor.Start();
                MonitorAddress = "http://127.0.0.1:" + monitorPort + "/";
            }

            public CloudServer.CloudService Cloud { get; }

            public string MonitorAddress { get; }

            public void Dispose()
            {
                // The Monitor is stopped before its container is disposed, and the home folder is
                // deleted last.
                monitor.Stop();
                monitorContainer.Dispose();
                Cloud.Dispose();
                Directory.Delete(home, true);
            }
        }
    }
}
