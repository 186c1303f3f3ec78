/*
 * Builds the monitor service's dependency container. AddDefaultModules adds seven registration
 * modules, in the order listed: file, web, monitor, X509, certificate, upgrade and connector
 * restart.
 */
using IXVEVO.Fms.Common.DependencyInjection;
using IXVEVO.Fms.Connector.Monitor.DependencyInjection.ContainerModules;

namespace IXVEVO.Fms.Connector.Monitor.DependencyInjection
{
    public class MonitorContainer : BaseContainer
    {
        public override void AddDefaultModules()
        {
            AddModule(new FileContainerModule());
            AddModule(new WebContainerModule());
            AddModule(new MonitorContainerModule());
            AddModule(new X509ContainerModule());
            AddModule(new CertificateContainerModule());
            AddModule(new UpgradeContainerModule());
            AddModule(new ConnectorRestartModule());
        }
    }
}
