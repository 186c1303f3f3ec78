using Unity;
using Unity.Extension;
using Unity.Injection;
using Unity.Lifetime;

using IXVEVO.Fms.Proxy.DependencyInjection.UnityContainerExtensions;

namespace IXVEVO.Fms.Proxy.DependencyInjection.ContainerModules
{
    /// <summary>
    /// Exposes CompositeSnmpContainerExtension so that ICompositeSnmp is registered before
    /// ProxyContainerModule resolves the handlers that take it.
    /// </summary>
    public class CompositeSnmpContainerModule : IXVEVO.Fms.Common.DependencyInjection.IContainerModule
    {
        /// <summary>
        /// A Unity extension used for registering the CompositeSnmpContainerModule.
        /// </summary>
        private UnityContainerExtension extension = new CompositeSnmpContainerExtension();
        /// <summary>Gets the Unity extension used for registering the CompositeSnmpContainer.</summary>
        public UnityContainerExtension Extension { get { return extension; } }
    }
}
