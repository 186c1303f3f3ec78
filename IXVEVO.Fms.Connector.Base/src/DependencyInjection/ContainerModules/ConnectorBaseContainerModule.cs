using IXVEVO.Fms.Common.DependencyInjection;
using IXVEVO.Fms.Connector.Base.DependencyInjection.UnityContainerExtensions;
using Unity.Extension;

namespace IXVEVO.Fms.Connector.Base.DependencyInjection.ContainerModules
{
    public class ConnectorBaseContainerModule : IContainerModule
    {
        /// <summary>
        /// Exposes the connector base extension; one instance per module object.
        /// </summary>
        public UnityContainerExtension Extension { get; } = new ConnectorBaseContainerExtension();
    }
}
