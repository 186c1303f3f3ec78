using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Text;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Connector.Base.SDA;
using IXVEVO.Fms.Connector.Base.SDA.Models;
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
        public void AgentOnMainHubAnswersARelayedRequestAndAWrongDeviceIdIsDisconnected()
        {
            const string DeviceId = "0123456789abcdef";
            string files = Path.Combine(Path.GetTempPath(), "sda-files-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(files, "DevMgmt"));
            File.WriteAllText(Path.Combine(files, "DevMgmt", "ProductConfigDyn.xml"), "<ProductConfig/>");
            File.WriteAllText(DirectoryFinder.GetDynamicConfigDirectory("Local.txt"), string.Empty);
            try
            {
                using (var run = new ConnectorRun(cloud, null))
                using (var http = new HttpClient())
                {
                    string external = "http://127.0.0.1:" + run.Config.GetConfigItem("WebApiPort", null);
                    Assert.True(WaitUntil(() => Listening(http, external + "/signalr/ping")));
                    var streams = (IWorkStreamManager)run.Container.Resolve(typeof(IWorkStreamManager));
                    var mainHub = (IMainHub)run.Container.Resolve(typeof(IMainHub));

                    using (var agent = new Agent(external, files, TextWriter.Null))
                    {
                        agent.ConnectAsync(DeviceId).Wait();
                        Assert.True(WaitUntil(() => streams.GetWorkStream(DeviceId) != null));
                        Assert.Equal(agent.ConnectionId, streams.GetWorkStream(DeviceId).ClientId);

                        Assert.Equal("200 <ProductConfig/>", Relay(streams, mainHub, DeviceId, "/DevMgmt/ProductConfigDyn.xml"));
                        Assert.Equal("404 ", Relay(streams, mainHub, DeviceId, "/DevMgmt/Missing.xml"));
                    }

                    Assert.True(WaitUntil(() => streams.GetWorkStream(DeviceId) == null));

                    using (var agent = new Agent(external, files, TextWriter.Null))
                    {
                        agent.ConnectAsync("short").Wait();
                        Assert.True(agent.Closed.Wait(TimeSpan.FromSeconds(30)));
                        Assert.Equal(0, streams.WorkStreamCount);
                    }
                }
            }
            finally
            {
                File.Delete(DirectoryFinder.GetDynamicConfigDirectory("Local.txt"));
                Directory.Delete(files, true);
            }
        }

        /// <summary>Relays a GET to the agent as the internal SDA route does; returns the status and content of its answer.</summary>
        private static string Relay(IWorkStreamManager streams, IMainHub mainHub, string deviceId, string path)
        {
            var request = new HttpWorkRequest { Method = "GET", Path = path, WorkItemId = Guid.NewGuid().ToString("N") };
            var work = streams.CreateTaskWork(request.WorkItemId);
            mainHub.Clients.Client(streams.GetWorkStream(deviceId).ClientId).http(request);
            Assert.True(work.Task.Wait(TimeSpan.FromSeconds(30)));
            var response = (HttpWorkResponse)work.Task.Result;
            var compressed = Convert.FromBase64String(response.Content);
            using (var deflate = new DeflateStream(new MemoryStream(compressed, 4, compressed.Length - 4), CompressionMode.Decompress))
            using (var reader = new StreamReader(deflate, Encoding.UTF8))
            {
                return (int)response.StatusCode + " " + reader.ReadToEnd();
            }
        }

        private static bool Listening(HttpClient http, string url)
        {
            try
            {
                return http.GetAsync(url).Result.StatusCode == HttpStatusCode.OK;
            }
            catch (AggregateException)
            {
                return false;
            }
        }
    }
}
