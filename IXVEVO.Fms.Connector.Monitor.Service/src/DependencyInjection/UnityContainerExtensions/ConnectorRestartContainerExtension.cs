/*
 * Unity extension whose Initialize maps IServiceControllerWrapper to ServiceControllerWrapper, so
 * resolving the interface from the container builds a ServiceControllerWrapper.
 */
using IXVEVO.Fms.Connector.Monitor.Web;
using Unity;
using Unity.Extension;

namespace IXVEVO.Fms.Connector.Monitor.DependencyInjection.UnityContainerExtensions
{

    public class ConnectorRestartContainerExtension : UnityContainerExtension
    {

        protected override void Initialize()
        {
            this.Container.RegisterType<IServiceControllerWrapper, ServiceControllerWrapper>();
        }

    }

}
