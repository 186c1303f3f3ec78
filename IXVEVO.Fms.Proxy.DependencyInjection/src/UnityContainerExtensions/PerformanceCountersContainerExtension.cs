/*
 * Maps IConnectorPerformanceCounterContainer to ConnectorPerformanceCounterContainer in the Unity
 * container.
 */
using Unity;
using Unity.Extension;
using Unity.Injection;
using Unity.Lifetime;

using IXVEVO.Fms.Proxy.Common;

namespace IXVEVO.Fms.Proxy.DependencyInjection.UnityContainerExtensions
{
    public class PerformanceCountersContainerExtension : UnityContainerExtension
    {
        /// <summary>
        /// Initializes UnityContainerExtension adding required mappings to the container.
        /// </summary>
        protected override void Initialize()
        {
            // No lifetime manager is passed, so Unity's default transient lifetime applies and
            // each resolve constructs a new counter container.
            Container.RegisterType<IConnectorPerformanceCounterContainer, ConnectorPerformanceCounterContainer>();
        }
    }
}
