using Unity;
using Unity.Extension;
using Unity.Injection;
using Unity.Lifetime;

using IXVEVO.Fms.Proxy.DependencyInjection.UnityContainerExtensions;

namespace IXVEVO.Fms.Proxy.DependencyInjection.ContainerModules
{
    /// <summary>
    /// All registrations related to the Proxy.Core module
    /// </summary>
    public class ProxyContainerModule : IXVEVO.Fms.Common.DependencyInjection.IContainerModule
    {
        /// <summary>
        /// A Unity extension used for registering the ProxyContainer Module.
        /// </summary>
        private UnityContainerExtension extension = new ProxyContainerExtension();
        /// <summary>Gets the Unity extension used for registering the ProxyContainer Module.</summary>
        public UnityContainerExtension Extension { get { return extension; } }
    }
}
