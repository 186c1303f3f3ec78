/*
 * Registers the monitor web app and the services it uses. The web app config is shared within the
 * container, the config file always comes from the static ConfigFile.Instance, and every other
 * mapping is transient.
 */
using IXVEVO.Fms.Connector.Base;
using IXVEVO.Fms.Connector.Base.Web;
using IXVEVO.Fms.Connector.Monitor.Web;
using Unity;
using Unity.Extension;
using Unity.Lifetime;

namespace IXVEVO.Fms.Connector.Monitor.DependencyInjection.UnityContainerExtensions
{
    public class WebContainerExtension : UnityContainerExtension
    {
        protected override void Initialize()
        {
            // With a container-controlled lifetime, the container creates WebAppConfig once and
            // returns that same instance on every later resolution.
            using (var containerControlledLifetimeManager = new ContainerControlledLifetimeManager())
            {
                Container.RegisterType<IWebAppConfig, WebAppConfig>(containerControlledLifetimeManager);
            }

            Container.RegisterType<IJamcMonitorWebApp, JamcMonitorWebApp>();

            // The web app config and the Monitor's port come from the Connector's configuration.
            Container.RegisterFactory<IConfigFile>(c => ConfigFile.Instance);
            Container.RegisterType<ICloudProxyInfo, CloudProxyInfo>();
            Container.RegisterType<ILocalNetworkInfo, LocalNetworkInfo>();
            Container.RegisterType<ICloudProxyAuditLogger, CloudProxyAuditLogger>();
            Container.RegisterType<IFirmwareCache, FirmwareCache>();
            Container.RegisterType<ICloudProxyData, CloudProxyData>();
        }
    }
}
