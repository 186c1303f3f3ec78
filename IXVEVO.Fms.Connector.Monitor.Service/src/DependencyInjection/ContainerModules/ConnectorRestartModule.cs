/*
 * Exposes one ConnectorRestartContainerExtension instance, created with the module, as the Unity
 * extension that this module contributes.
 */
using IXVEVO.Fms.Common.DependencyInjection;
using IXVEVO.Fms.Connector.Monitor.DependencyInjection.UnityContainerExtensions;
using Unity.Extension;

namespace IXVEVO.Fms.Connector.Monitor.DependencyInjection.ContainerModules
{
    public class ConnectorRestartModule : IContainerModule
    {
        public UnityContainerExtension Extension { get; } = new ConnectorRestartContainerExtension();
    }
}
