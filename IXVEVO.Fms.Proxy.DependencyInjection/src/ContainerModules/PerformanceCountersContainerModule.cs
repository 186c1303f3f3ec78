using Unity;
using Unity.Extension;
using Unity.Injection;
using Unity.Lifetime;

using IXVEVO.Fms.Proxy.DependencyInjection.UnityContainerExtensions;

namespace IXVEVO.Fms.Proxy.DependencyInjection.ContainerModules
{
    /// <summary>
    /// Resolve PerformanceCounter objects
    /// </summary>
    public class PerformanceCountersContainerModule : IXVEVO.Fms.Common.DependencyInjection.IContainerModule
    {
        private UnityContainerExtension extension = new PerformanceCountersContainerExtension();

        /// <summary>
        /// Gets the Unity extension used for registering the PerformanceCounterContainer Module.
        /// </summary>
        public UnityContainerExtension Extension { get { return extension; } }
    }
}
