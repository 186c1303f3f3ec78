using Unity;
using Unity.Extension;
using Unity.Injection;
using Unity.Lifetime;

using IXVEVO.Fms.Proxy.DependencyInjection.UnityContainerExtensions;

namespace IXVEVO.Fms.Proxy.DependencyInjection.ContainerModules
{
    /// <summary>
    /// Allows Unit Tests to resolve mocked instances of objects
    /// </summary>
    public class MockDiscoveryContainerModule : IXVEVO.Fms.Common.DependencyInjection.IContainerModule
    {
        /// <summary>
        /// Registers IDiscoveryFacade as DiscoveryContainerModule does. Its extension falls back to
        /// the real DiscoveryFacade when the mock assembly cannot be loaded.
        /// </summary>
        private UnityContainerExtension extension = new MockDiscoveryContainerExtension();

        /// <summary>Gets the Unity extension used for registering the MockDiscoveryContainerExtension Module.</summary>       
        public UnityContainerExtension Extension { get { return extension; } }
    }
}
