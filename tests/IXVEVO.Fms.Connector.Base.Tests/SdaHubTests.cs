using System;
using System.IO;
using System.Net;
using System.Net.Http;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Connector.Base.SDA;
using SdaAgent;
using Xunit;
using static IXVEVO.Fms.Connector.Base.Tests.ConnectorRegistrationTests;

namespace IXVEVO.Fms.Connector.Base.Tests
{
    /// <summary>
    /// The SDA agent stand-in on the external API's MainHub (SignalR over long polling), as the WebApi module maps it.
    /// </summary>
    [Collection(CloudCollection.Name)]
    public class SdaHubTests
    {
        private readonly CloudFixture cloud;

        public SdaHubTests(CloudFixture cloud)
        {
            this.cloud = cloud;
        }

        [Fact]
        public void AnAgentOnMainHubWithAWrongDeviceIdIsDisconnected()
        {
            // An empty Local.txt in the dynamic config directory is what lets the hub be reached
            // over plain http here. The finally deletes it, so the later tests of the collection
            // run without it.
            File.WriteAllText(DirectoryFinder.GetDynamicConfigDirectory("Local.txt"), string.Empty);
            try
            {
                using (var run = new ConnectorRun(cloud, null))
                using (var http = new HttpClient())
                {
                    string external = "http://127.0.0.1:" + run.Config.GetConfigItem("WebApiPort", null);
                    // Listening is false until the WebApi port accepts connections and the ping
                    // route answers OK, so the agent is only started once the hub is up.
                    Assert.True(WaitUntil(() => Listening(http, external + "/signalr/ping")));
                    var streams = (IWorkStreamManager)run.Container.Resolve(typeof(IWorkStreamManager));

                    using (var agent = new Agent(external, Path.GetTempPath(), TextWriter.Null))
                    {
                        // The device id "short" is the wrong one. The hub has to close the
                        // connection within 30 s without having created any work stream.
                        agent.ConnectAsync("short").Wait();
                        Assert.True(agent.Closed.Wait(TimeSpan.FromSeconds(30)));
                        Assert.Equal(0, streams.WorkStreamCount);
                    }
                }
            }
            finally
            {
                File.Delete(DirectoryFinder.GetDynamicConfigDirectory("Local.txt"));
            }
        }

        private static bool Listening(HttpClient http, string url)
        {
            try
            {
                // .Result wraps a refused connection in an AggregateException, which is read as
                // "not listening yet".
                return http.GetAsync(url).Result.StatusCode == HttpStatusCode.OK;
            }
            catch (AggregateException)
            {
                return false;
            }
        }
    }
}
