using IXVEVO.Fms.Common.DependencyInjection;
using IXVEVO.Fms.Connector.Base.DependencyInjection.ContainerModules;
using IXVEVO.Fms.Connector.Ext.DependencyInjection.ContainerModules;

namespace IXVEVO.Fms.Connector.Ext.DependencyInjection
{
    /// <summary>
    /// The connector service's container: the base registrations first, then the extension's,
    /// which resolve base services while they register.
    /// </summary>
    public class ExtendedContainer : BaseContainer
    {
        public override void AddDefaultModules()
        {
            AddModule(new ConnectorBaseContainerModule());
            AddModule(new ExtendedProxyContainerModule());
        }
    }
}
