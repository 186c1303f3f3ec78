using Unity;
using Unity.Extension;
using Unity.Injection;
using Unity.Lifetime;

using IXVEVO.Fms.Proxy.DependencyInjection.UnityContainerExtensions;

namespace IXVEVO.Fms.Proxy.DependencyInjection.ContainerModules
{
    /// <summary>
    /// Resolve discoveryFacade objects
    /// </summary>
    public class DiscoveryContainerModule : IXVEVO.Fms.Common.DependencyInjection.IContainerModule
    {
        /// <summary>
        /// The extension registers IDiscoveryFacade only off Mono, so under Mono this module adds
        /// no mapping at all.
        /// </summary>
        private UnityContainerExtension extension = new DiscoveryContainerExtension();

        /// <summary>Gets the Unity extension used for registering the DiscoveryContainerExtension Module.</summary>       
        public UnityContainerExtension Extension { get { return extension; } }
    }
}
