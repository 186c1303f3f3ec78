using IXVEVO.Fms.Connector.Monitor.Web;
using Microsoft.Practices.Unity;

namespace IXVEVO.Fms.Connector.Monitor.DependencyInjection.UnityContainerExtensions
{
    /// <summary>
    /// Registers the web host types; the config is kept as one instance for the container's
    /// lifetime, while the web app gets a new instance on each resolve.
    /// </summary>
    public class WebContainerExtension : UnityContainerExtension
    {
        protected override void Initialize()
        {
            using (var containerControlledLifetimeManager = new ContainerControlledLifetimeManager())
            {
                Container.RegisterType<IWebAppConfig, WebAppConfig>(containerControlledLifetimeManager);
            }

            Container.RegisterType<IJamcMonitorWebApp, JamcMonitorWebApp>();
        }
    }
}
