/*
 * Maps the certificate and chain factory interfaces to their implementations with transient
 * lifetime; CertificateStore and CertificateValidator are resolved with these.
 */
using Unity;
using Unity.Extension;
using IXVEVO.Fms.Connector.Monitor.Certificate.X509;

namespace IXVEVO.Fms.Connector.Monitor.DependencyInjection.UnityContainerExtensions
{ 
    public class X509ContainerExtension : UnityContainerExtension
    {
        protected override void Initialize()
        {
            Container.RegisterType<IX509CertificateFactory, X509CertificateFactory>()
                .RegisterType<IX509ChainFactory, X509ChainFactory>();
        }
    }
}
