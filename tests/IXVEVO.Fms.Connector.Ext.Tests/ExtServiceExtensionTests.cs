using System;
using System.Threading;
using IXVEVO.Fms.Tests;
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
        private readonly string home;
        private readonly CloudServer.CloudService cloud = new CloudServer.CloudService(ConfigHome.FreePort(), RegistrationKey, null);
        private readonly int webUiPort = ConfigHome.FreePort();

        public ExtServiceExtensionTests()
        {
            home = ConfigHome.Create(
                false,
                "FmsLocation", cloud.BaseAddress,
                "RegistrationKey", RegistrationKey,
                "WebUIUrls", "http://127.0.0.1:" + webUiPort,
                "WebApiPort", ConfigHome.FreePort().ToString());
            cloud.Start();
        }

        [Fact]
        public void ServiceStopStopsTheModulesOfAConnectedConnector()
        {
            var extension = new ExtServiceExtension();
            Base.ConfigFile.Instance.Dispose(); // the config file singleton of a Connector started before in this process
            extension.ServiceStart(new[] { "/console" });
            try
            {
                Assert.True(SpinWait.SpinUntil(() => State().Contains("\"Connected\""), TimeSpan.FromSeconds(90)), State());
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
            ConfigHome.Delete(home);
        }

        /// <summary>The connector's state from its local web UI API; empty when nothing answers.</summary>
        private string State()
        {
            return ConfigHome.Get("http://127.0.0.1:" + webUiPort + "/api/state");
        }
    }
}
