/*
 * Maps each certificate service interface to its implementation with Unity's default transient
 * lifetime, so each resolution builds new objects. CertificateStore and CertificateValidator also
 * need the X509 factories registered by X509ContainerExtension.
 */
using IXVEVO.Fms.Connector.Monitor.Certificate;
using Unity;
using Unity.Extension;

namespace IXVEVO.Fms.Connector.Monitor.DependencyInjection.UnityContainerExtensions
{ 
    public class CertificateContainerExtension : UnityContainerExtension
    {
        protected override void Initialize()
        {
            // Because CertificateValidator is transient, the common name it reads in its
            // constructor is resolved again for every new validator.
            Container.RegisterType<ICertificateValidator, CertificateValidator>()
                .RegisterType<ISubjectAlternativeNamesResolver, NetworkSubjectAlternativeNamesResolver>()
                .RegisterType<ICommonNameResolver, NetworkCommonNameResolver>()
                .RegisterType<ICertificateRequestor, CertificateRequestor>()
                .RegisterType<ICertificateInstaller, CertificateInstaller>()
                .RegisterType<ICertificateSigningRequestBuilder, CertificateSigningRequestBuilder>()
                .RegisterType<IKeyProvider, BouncyKeyProvider>()
                .RegisterType<IKeyRepository, KeyRepository>()
                .RegisterType<ICertificateStore, CertificateStore>();
        }
    }
}
