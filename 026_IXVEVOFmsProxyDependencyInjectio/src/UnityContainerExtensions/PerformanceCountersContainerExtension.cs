using Microsoft.Practices.Unity;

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
            Container.RegisterType<IConnectorPerformanceCounterContainer, ConnectorPerformanceCounterContainer>();
        }
    }
}
