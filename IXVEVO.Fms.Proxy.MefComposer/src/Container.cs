/*
 * Supplies a dependency-injection container whose default setup adds the composer module, and with
 * it the composer's Unity registrations.
 */
namespace IXVEVO.Fms.Proxy.MefComposer
{
    using IXVEVO.Fms.Common.DependencyInjection;
    using IXVEVO.Fms.Proxy.MefComposer.ContainerModules;

    public class Container : BaseContainer
    {
        #region Methods
        public override void AddDefaultModules()
        {
            this.AddModule(new ComposerContainerModule());
        }
        #endregion
    }
}
