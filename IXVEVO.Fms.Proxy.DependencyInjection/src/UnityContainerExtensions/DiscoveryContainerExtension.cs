/*
 * Registers the discovery facade for IDiscoveryFacade, but only when the process is not running on
 * Mono.
 */
using Unity;
using Unity.Extension;
using Unity.Injection;
using Unity.Lifetime;

using IXVEVO.Fms.Proxy.Common;
using IXVEVO.IndependentDiscovery;

namespace IXVEVO.Fms.Proxy.DependencyInjection.UnityContainerExtensions
{
    public class DiscoveryContainerExtension : UnityContainerExtension
    {
        /// <summary>
        /// Initializes UnityContainerExtension adding required mappings to the container.
        /// </summary>
        protected override void Initialize()
        {
            // On Mono this extension adds no mapping, leaving IDiscoveryFacade unregistered by it.
            if (!CloudProxyEnvironment.RunningMono)
            {
                Container.RegisterType<IDiscoveryFacade, DiscoveryFacade>();
            }
        }
    }
}
