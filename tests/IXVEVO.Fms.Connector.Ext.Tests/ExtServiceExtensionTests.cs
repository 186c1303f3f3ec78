using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace IXVEVO.Fms.Connector.Ext.Tests
{
    /// <summary>
    /// The Connector as the service host starts it (ExtServiceExtension.ServiceStart with the
    /// extended container), against the cloud stand-in on 127.0.0.1, in a data folder of its own.
    /// </summary>
    public sealed class ExtServiceExtensionTests : IDisposable
    {
        private const string RegistrationKey = "7d1c9e4b-2a3f-4b5c-8d6e-0f1a2b3c4d5e";
        private readonly string home = Path.Combine(Path.GetTempPath(), "connector-ext-tests-" + Guid.NewGuid().ToString("N"));
        private readonly CloudServer.CloudService cloud = new CloudServer.CloudService(FreePort(), RegistrationKey, null);
        private readonly int webUiPort = FreePort();

        public ExtServiceExtensionTests()
        {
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
                + "</fms:configuration>");
            cloud.Start();
        }

        [Fact]
        public void ServiceStartRegistersAndConnectsAndServiceStopStopsTheModules()
        {
            var extension = new ExtServiceExtension();
            Base.ConfigFile.Instance.Dispose(); // the config file singleton of a Connector started before in this process
            extension.ServiceStart(new[] { "/console" });
            try
            {
                Assert.True(SpinWait.SpinUntil(() => State().Contains("\"Connected\""), TimeSpan.FromSeconds(90)), State());
                Assert.Contains(cloud.Received, r => r.Path == "/ProxyAPI/Proxies" && r.Status == 201);
            }
            finally
            {
                extension.ServiceStop();
            }

            Assert.Equal(string.Empty, State());
        }

        public void Dispose()
        {
            cloud.Dispose();
            try
            {
                Directory.Delete(home, true);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// The connector's state from its local web UI API; empty when nothing answers.
        /// </summary>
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
