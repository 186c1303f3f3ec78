using IXVEVO.Fms.Common.DependencyInjection;
using Unity.Extension;

namespace IXVEVO.Fms.Connector.Ext.DependencyInjection.ContainerModules
{
    /// <summary>
    /// All registrations of the connector extension (device communication, discovery, polling,
    /// credentials, firmware, remote EWS).
    /// </summary>
    public class ExtendedProxyContainerModule : IContainerModule
    {
        /// <summary>
        /// Exposes the extension's registrations; one instance per module object.
        /// </summary>
        public UnityContainerExtension Extension { get; } = new ExtendedProxyContainerExtension();
    }
}
