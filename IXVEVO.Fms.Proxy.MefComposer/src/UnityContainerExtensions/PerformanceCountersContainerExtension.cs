/*
 * Maps the connector performance-counter interface to the do-nothing counter container when Unity
 * initializes this extension.
 */
namespace IXVEVO.Fms.Proxy.MefComposer.UnityContainerExtensions
{
    using IXVEVO.Fms.Proxy.Common;

    using Unity;
    using Unity.Extension;
    using Unity.Injection;
    using Unity.Lifetime;

    public class PerformanceCountersContainerExtension : UnityContainerExtension
    {
        #region Methods
        protected override void Initialize()
        {
            // No lifetime manager is given, so each resolve gets a new empty instance.
            this.Container.RegisterType<IConnectorPerformanceCounterContainer, EmptyPerformanceCounterContainer>();
        }
        #endregion
    }
}
