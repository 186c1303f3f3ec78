using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Common.Utility.FeatureEnablement;
using IXVEVO.Fms.Tests;
using LiteDB;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace IXVEVO.Fms.Connector.Base.Tests
{
    /// <summary>
    /// Cloud work queued at the CloudServer stand-in, asked for by the connector's work requestor,
    /// handled by the registered work handlers, and their results posted back to the stand-in.
    /// </summary>
    [Collection(ConnectorRegistrationTests.CloudCollection.Name)]
    public class WorkRequestorTests
    {
        private readonly ConnectorRegistrationTests.CloudFixture cloud;

        public WorkRequestorTests(ConnectorRegistrationTests.CloudFixture cloud)
        {
            this.cloud = cloud;

            // An unsigned installer to download, no Monitor on the Monitor's port, and the restart
            // feature on (the restart handler takes no work without it).
            cloud.Service.AddFile("setup.exe", Encoding.ASCII.GetBytes("MZ unsigned installer"));
            ConfigFile.Instance.SetConfigItem("MonitorPort", ConfigHome.FreePort().ToString());
            using (var db = new LiteDatabase(DirectoryFinder.GetDynamicConfigDirectory("ConnectorData.db")))
            {
                var features = db.GetCollection<FeatureSetting>("featureEnablement");
                if (features.Count() == 0)
                {
                    features.Insert(new FeatureSetting("ConnectorRestart", true));
                }
            }
        }

        [Theory]
        [InlineData("CheckDns", "{}", "State.Result", "Success", null)]
        [InlineData("Settings", "{'RequestUrl':'/ProxyAPI/Settings/ConnectorConfig'}", "State.Result", "Success", "/ProxyAPI/Settings/UpdateConnectorConfig")]
        [InlineData("ConnectorRestart", "{'Delay':0}", "OperationResult", "ConnectorRestartNotStarted", null)]
        [InlineData("ConnectorUpgradeV2", "{'InstallerArguments':'/quiet','InstallerLocation':'{cloud}Tester/Files/setup.exe'}", "Details.Parameters.CertificateStatus", "CryptographicException", "/Tester/Files/setup.exe")]
        [InlineData("ConnectorUpgradeV2", "{'InstallerArguments':'/quiet','InstallerLocation':'{cloud}Tester/Files/none.exe'}", "OperationResult", "ConnectorUpgradeNotStarted", "/Tester/Files/none.exe")]
        [InlineData("RetrieveLogFiles", "{'CustomerId':'c1','Date':'','Files':['IXVEVO\\\\JAMC\\\\config\\\\IXVEVO.JAMC.Config.xml'],'PutLogFileUrl':'{cloud}ProxyAPI/ConnectorLogFile'}", "State.Result", "Success", "/ProxyAPI/ConnectorLogFile")]
        public void HandlesTheWorkAndPostsItsResult(string workType, string request, string field, string expected, string expectedCall)
        {
            int earlier = cloud.Service.Received.Count;
            var work = Work(workType, request);
            var results = Run(work, work);

            Assert.Equal(workType, (string)results[0]["WorkType"]);
            Assert.Equal(expected, (string)results[0]["Response"].SelectToken(field));
            if (expectedCall != null)
            {
                Assert.Contains(cloud.Service.Received.Skip(earlier), r => r.Path == expectedCall);
            }
        }

        [Fact]
        public void UnknownAndAnswerlessWorkPostsNothingAndTheNextWorkIsHandled()
        {
            var unanswered = new[]
            {
                Work("NoSuchWork", "{}"),
                Work("RetrieveConnectorSettings", "{}"),
                Work("UpdateConnectorSettings", "{}"),
                // The handler throws on a date in another form and posts no result.
                Work("RetrieveLogFiles", "{'Date':'13.12.2026','Files':['x.log']}")
            };
            var last = Work("CheckDns", "{}");

            var results = Run(last, unanswered.Concat(new[] { last }).ToArray());

            Assert.Equal(new[] { "CheckDns" }, results.Select(r => (string)r["WorkType"]));
        }

        private static JObject Work(string workType, string request)
        {
            return JObject.FromObject(new
            {
                WorkType = workType,
                CorrelationData = new Dictionary<string, string>
                {
                    { "CorrelationId", Guid.NewGuid().ToString() },
                    { "ConnectorOperationId", "op-1" },
                    { "Descriptor", workType },
                    { "TargetVersion", "4.1.100000" }
                },
                Request = JToken.Parse(request)
            });
        }

        /// <summary>
        /// Starts the connector, queues the work at the stand-in, asks for work at once and gives
        /// the results posted for the queued work when the one awaited has come back.
        /// </summary>
        private IList<JToken> Run(JObject awaited, params JObject[] work)
        {
            Func<JToken, string> correlationId = w => (string)w["CorrelationData"]["CorrelationId"];
            var ids = work.Select(correlationId).ToList();
            Func<IList<JToken>> results = () => cloud.Service.Results.Where(r => ids.Contains(correlationId(r))).ToList();

            int earlier = cloud.Service.Received.Count;
            using (var run = new ConnectorRegistrationTests.ConnectorRun(cloud, ConnectorRegistrationTests.AcceptedKey))
            {
                // Connected comes before the start's update to the cloud, after which the start
                // reports a restart it finds stored: the work waits for that update.
                Assert.True(run.WaitFor(ConnectorStatus.Connected), "status " + run.Connector.ConnectorStatus);
                Assert.True(ConnectorRegistrationTests.WaitUntil(() => cloud.Service.Received.Skip(earlier).Any(r => r.Body != null && r.Body.Contains("run_startup"))));
                cloud.Service.AddWork(JsonConvert.SerializeObject(work).Replace("{cloud}", cloud.Service.BaseAddress));
                ConnectorContext.EventRouter.PublishEvent(new RequestWorkEvent("test"));

                Assert.True(ConnectorRegistrationTests.WaitUntil(() => results().Any(r => correlationId(r) == correlationId(awaited))));
                return results();
            }
        }
    }
}
