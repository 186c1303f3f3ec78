/*
 * Gives callers a new MonitorContainer on each call, so every caller gets its own container with
 * the monitor's default modules behind the factory interface.
 */
using IXVEVO.Fms.Common.DependencyInjection;
using IXVEVO.Fms.Connector.Monitor.DependencyInjection.ContainerModules;

namespace IXVEVO.Fms.Connector.Monitor.DependencyInjection
{
    public class MonitorContainerFactory : IMonitorContainerFactory
    {
        public IContainer CreateMonitorContainer()
        {
            return new MonitorContainer();
        }
    }
}
