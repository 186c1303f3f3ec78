/*
 * Wraps the composer's Unity extension in a container module that exposes it through the Extension
 * property.
 */
namespace IXVEVO.Fms.Proxy.MefComposer.ContainerModules
{
    using IXVEVO.Fms.Common.DependencyInjection;
    using IXVEVO.Fms.Proxy.MefComposer.UnityContainerExtensions;

    using Unity;
    using Unity.Extension;
    using Unity.Injection;
    using Unity.Lifetime;

    public class ComposerContainerModule : IContainerModule
    {
        #region Fields
        /// <summary>
        /// Built once per module instance, so every read of Extension returns the same extension
        /// object.
        /// </summary>
        private readonly UnityContainerExtension extension = new ComposerContainerExtension();
        #endregion
        #region Properties
        public UnityContainerExtension Extension
        {
            get { return this.extension; }
        }
        #endregion
    }
}
