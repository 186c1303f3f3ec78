using System;
using System.IO;
using System.Linq;
using System.Threading;
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.DependencyInjection;
using IXVEVO.Fms.Connector.Base;
using IXVEVO.Fms.Connector.Base.DependencyInjection.ContainerModules;
using IXVEVO.Fms.Tests;
using Xunit;

namespace IXVEVO.Fms.Connector.Base.Tests
{
    /// <summary>
    /// The Connector's registration with the cloud, through the container and ContainerResolution,
    /// against the CloudServer stand-in on 127.0.0.1.
    /// </summary>
    [Collection(CloudCollection.Name)]
    public class ConnectorRegistrationTests
    {
        internal const string AcceptedKey = "5b8e2f1c-3d4a-4e6f-9a0b-1c2d3e4f5a6b";
        private readonly CloudFixture cloud;

        public ConnectorRegistrationTests(CloudFixture cloud)
        {
            this.cloud = cloud;
        }

        [Fact]
        public void RegistersSyncsSettingsAndConnects()
        {
            int earlier = cloud.Service.Received.Count;
            cloud.Service.ChangeSettings("{'EnableDeviceAnnouncement':true}");
            using (var run = new ConnectorRun(cloud, AcceptedKey))
            {
                Assert.True(run.WaitFor(ConnectorStatus.Connected), "status " + run.Connector.ConnectorStatus);
                Assert.True(WaitUntil(() => cloud.Service.Received.Skip(earlier).Any(r => r.Path == "/ProxyAPI/Proxies/CloudProxyInformation")));

                var calls = cloud.Service.Received.Skip(earlier).Where(r => r.Path.StartsWith("/ProxyAPI", StringComparison.Ordinal) && r.Path != "/ProxyAPI/Work")
                    .Select(r => r.Method + " " + r.Path + " " + r.Status).ToList();
                Assert.Equal(
                    new[]
                    {
                        "POST /ProxyAPI/Proxies 201",
                        "GET /ProxyAPI/Settings/ConnectorConfig 200",
                        "PUT /ProxyAPI/Settings/UpdateConnectorConfig 200",
                        "PUT /ProxyAPI/Proxies/CloudProxyInformation 204"
                    },
                    calls.Take(4));
                Assert.Matches("^[0-9]+$", run.Config.GetConfigItem("ConnectorId", null));
                Assert.Equal("True", run.Config.GetConfigItem("EnableDeviceAnnouncement", null));
            }

            cloud.Service.ChangeSettings("{'EnableDeviceAnnouncement':false}");
        }

        [Fact]
        public void RefusedKeyGivesInvalidKeyAndAChangedKeyRegistersAgain()
        {
            using (var run = new ConnectorRun(cloud, "0f0e0d0c-0b0a-0908-0706-050403020100"))
            {
                Assert.True(run.WaitFor(ConnectorStatus.InvalidKey), "status " + run.Connector.ConnectorStatus);
                Assert.True(WaitUntil(() => run.Config.GetConfigItem("RegistrationKey", null) == string.Empty));
                Assert.Equal(400, cloud.Service.Received.Last(r => r.Path == "/ProxyAPI/Proxies").Status);

                run.Config.SetConfigItem("RegistrationKey", AcceptedKey);

                Assert.True(run.WaitFor(ConnectorStatus.Connected), "status " + run.Connector.ConnectorStatus);
                Assert.Equal(201, cloud.Service.Received.Last(r => r.Path == "/ProxyAPI/Proxies").Status);
            }
        }

        [Fact]
        public void AMalformedSecondaryConfigFileLeavesThePrimaryFileItsSettings()
        {
            string webUiUrls = ConfigFile.Instance.GetConfigItem("WebUIUrls", null);
            string eapLogConfig = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EapLogConfig.xml");
            File.WriteAllText(eapLogConfig, "<log4net><appender name=\"broken\">");
            ConfigFile.Instance.Dispose();
            try
            {
                // The config is loaded anew, as the connector's container gets it.
                string primary = File.ReadAllText(ConfigFile.Instance.FullPrimaryFileName);
                Assert.Contains(webUiUrls, primary);
            }
            finally
            {
                File.Delete(eapLogConfig);
                ConfigFile.Instance.Dispose();
            }
        }

        /// <summary>
        /// Long enough for the connector's start: its network check pings the DNS server, which under Mono can
        /// block for about 30 s before the other modules start.
        /// </summary>
        internal static bool WaitUntil(Func<bool> condition)
        {
            return SpinWait.SpinUntil(condition, TimeSpan.FromSeconds(60));
        }

        /// <summary>
        /// Starts the connector's modules as the service does, unregistered, with the given key,
        /// and stops them at the end.
        /// </summary>
        internal sealed class ConnectorRun : IDisposable
        {
            private readonly BaseContainer container = new ConnectorContainer();
            private readonly IContainerResolutionData data;

            public ConnectorRun(CloudFixture cloud, string registrationKey)
            {
                Config = ConfigFile.Instance;
                Config.SetConfigItem("FmsLocation", cloud.Service.BaseAddress);
                Config.SetEncryptedConfigItem("AuthorizationKey", null);
                Config.SetConfigItem("ConnectorId", null);
                Config.SetConfigItem("RegistrationKey", registrationKey);

                data = new ContainerResolution().ResolveContainerModules(new[] { "/console" }, container);
                Connector = container.Resolve<IConnector>();
            }

            public IConfigFile Config { get; }

            public IConnector Connector { get; }

            public IContainer Container => container;

            public bool WaitFor(ConnectorStatus status)
            {
                return WaitUntil(() => Connector.ConnectorStatus == status);
            }

            public void Dispose()
            {
                data.RunningTask.Wait();
                foreach (var module in data.Modules)
                {
                    module.Stop();
                }

                container.Dispose();
            }
        }

        private sealed class ConnectorContainer : BaseContainer
        {
            public override void AddDefaultModules()
            {
                AddModule(new ConnectorBaseContainerModule());
            }
        }

        /// <summary>
        /// One cloud fixture for all the connector tests: the config file and the data folder it points at
        /// are the process's own, so the test classes share them and run one after another.
        /// </summary>
        [CollectionDefinition(Name)]
        public sealed class CloudCollection : ICollectionFixture<CloudFixture>
        {
            public const string Name = "Connector with the cloud stand-in";
        }

        /// <summary>
        /// Points the connector's data folder at a new temporary folder, gives the local web UI and
        /// API free ports in its config file, and runs the cloud stand-in.
        /// </summary>
        public sealed class CloudFixture : IDisposable
        {
            private readonly string home;

            public CloudFixture()
            {
                home = ConfigHome.Create(false, "WebUIUrls", "http://127.0.0.1:" + ConfigHome.FreePort(), "WebApiPort", ConfigHome.FreePort().ToString());

                Service = new CloudServer.CloudService(ConfigHome.FreePort(), AcceptedKey, null);
                Service.Start();
            }

            public CloudServer.CloudService Service { get; }

            public void Dispose()
            {
                Service.Dispose();
                Directory.Delete(home, true);
            }
        }
    }
}
