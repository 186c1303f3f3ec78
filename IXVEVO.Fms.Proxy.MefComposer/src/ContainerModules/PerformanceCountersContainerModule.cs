/*
 * Packages the performance-counter Unity extension as a container module, which hands it out
 * through the Extension property to the container the module is added to.
 */
namespace IXVEVO.Fms.Proxy.MefComposer.ContainerModules
{
    using IXVEVO.Fms.Common.DependencyInjection;
    using IXVEVO.Fms.Proxy.MefComposer.UnityContainerExtensions;

    using Unity;
    using Unity.Extension;
    using Unity.Injection;
    using Unity.Lifetime;

    public class PerformanceCountersContainerModule : IContainerModule
    {
        #region Fields
        /// <summary>
        /// One extension is created per module instance.
        /// </summary>
        private readonly UnityContainerExtension extension = new PerformanceCountersContainerExtension();
        #endregion
        #region Properties
        public UnityContainerExtension Extension
        {
            get { return this.extension; }
        }
        #endregion
    }
}
