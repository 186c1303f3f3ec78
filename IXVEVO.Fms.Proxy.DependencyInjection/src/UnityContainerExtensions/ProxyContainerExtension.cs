using Unity;
using Unity.Extension;
using Unity.Injection;
using Unity.Lifetime;

using IXVEVO.Fms.Proxy.CloudProxyServiceHttpListener;
using IXVEVO.Fms.Proxy;
using IXVEVO.Fms.Proxy.Common;
using IXVEVO.Fms.Proxy.Common.Crypto;
using IXVEVO.Fms.Proxy.Common.Logging;
using IXVEVO.Fms.Proxy.Discovery;

using IXVEVO.Fms.Proxy.Plugins;
using IXVEVO.Fms.Proxy.ServerComm;
using IXVEVO.Fms.Proxy.Snmp;

using System.Collections.Generic;

namespace IXVEVO.Fms.Proxy.DependencyInjection.UnityContainerExtensions
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling",
    Justification = "Many types are needed for CloudProxy construction.")]
    public class ProxyContainerExtension : UnityContainerExtension
    {
        /// <summary>
        /// Initializes UnityContainerExtension adding required mappings to the container.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
        protected override void Initialize()
        {
            //Common and CloudProxy Types
            Container.RegisterType<IValidator, ConnectorValidator>()
                .RegisterType<ILocalNetworkInfo, LocalNetworkInfo>()
                .RegisterType<ICloudProxyInfo, CloudProxyInfo>()
                .RegisterInstance<IConfigFile>(ConfigFile.Instance)
                .RegisterType<ICloudProxyData, CloudProxyData>()

                // CloudProxy - ServerComm
                .RegisterType<IServerRestComm, ServerRestComm>()
                .RegisterType<IServerHttpRequest, ServerHttpRequest>()
                .RegisterType<IHttpWebRequestFactory, HttpWebRequestFactory>()

                // CloudProxy - Snmp
                .RegisterType<ISnmp, SnmpClient>(new InjectionConstructor())
                .RegisterType<IUdpClientFactory, UdpClientFactory>()
                .RegisterType<IIcmp, IcmpClient>()
                .RegisterType<ISnmpClientFactory, SnmpClientFactory>();

            //Proxy.Core caution: The code may not work as well as before because of the issue of
            // IDisposable in Unity 3, but we can only change the way for now
            // convert from using to using new
            using (var diagnosticsLifetimeManager = new ContainerControlledLifetimeManager())
            {
                // Container-controlled lifetime: one ConnectorDiagnostics is created and shared by
                // everything resolved from this container, unlike the transient registrations
                // around it.
                Container.RegisterType<IConnectorDiagnostics, ConnectorDiagnostics>(diagnosticsLifetimeManager);
            }

            // CloudProxy
            Container.RegisterType<ICloudProxy, CloudProxy>()

                // IO wrappers for better unit testing
                .RegisterType<IDirectory, DirectoryWrapper>()
                .RegisterType<IFile, FileWrapper>()
                .RegisterType<IDirectoryInfoFactory, DirectoryInfoFactory>();

            // Plugin Services
            Container.RegisterType<IPluginCache, PluginCache>()
                .RegisterInstance<IPluginManager>(PluginManager.Instance);

            // Register all of the needed Logging types
            RegisterLoggers();

            // Register all of the certificate validation types
            RegisterCrypto();

            // Register validation types
            RegisterValidators();

            // Register all HTTP request handling
            RegisterHandlers();
        }

        /// <summary>
        /// Registers the logging types into the unity container.
        /// </summary>
        private void RegisterLoggers()
        {
            // Default transient lifetime: each resolve creates a new audit logger.
            Container.RegisterType<ICloudProxyAuditLogger, CloudProxyAuditLogger>()
                .RegisterType<ICommunicationAuditLogger, CommunicationAuditLogger>();
        }

        /// <summary>
        /// Registers the cryptographic types that are used for server certificate
        /// authentication and file signature checking.
        /// </summary>
        private void RegisterCrypto()
        {
            // All transient, so none of these instances is shared between the objects that receive
            // them.
            Container.RegisterType<ISetupCertificateValidation, SetupCertificateValidation>()
                .RegisterType<IXmppServerCertificateValidator, XmppServerCertificateValidator>()
                .RegisterType<IXmppCertificateValidationWrapper, XmppCertificateValidationWrapper>()
                .RegisterType<ICrlCacheManagement, ManualCrlCacheManager>()
                .RegisterType<ICertificateStore, CertificateStoreCore>()
                .RegisterType<ICertificateExtensions, CertificateExtensionsCore>()
                .RegisterType<ICertificateChainWebRequest, CertificateChainWebRequestCore>()
                .RegisterType<ICertificateChainValidation, CertificateChainValidationCore>()
                .RegisterType<IX509ChainOperations, X509ChainOperationsCore>()
                .RegisterType<IFileSignatureValidator, FileSignatureValidator>();
        }

        /// <summary>
        /// Register the Certificate Validator. If Running Mono,
        /// register the mono-specific No-op certificate validator.
        /// </summary>
        private void RegisterValidators()
        {
            // Both interfaces are registered on either runtime and only the implementation pair
            // changes, so types that depend on them resolve under Mono too.
            if (CloudProxyEnvironment.RunningMono)
            {
                Container.RegisterType<IServerCertificateValidator, NoOpServerCertificateValidator>()
                    .RegisterType<ICertificateValidator, NoOpCertificateValidator>();
            }
            else // .NET
            {
                Container.RegisterType<IServerCertificateValidator, ServerCertificateValidator>()
                    .RegisterType<ICertificateValidator, CertificateValidator>();
            }
        }

        /// <summary>
        /// Registers all of the handlers needed for Cloud Proxy functionality.
        /// </summary>
        private void RegisterHandlers()
        {
            // RegisterHandlers must run last in Initialize. The ResolveAll at its end builds every
            // handler at once, so all they depend on, here and in earlier modules, must already be
            // registered.
            Container.RegisterType<IHttpListener, HttpListenerAdapter>();

            // Register all of the IHandler types for the HttpListener object.
            // If there is a new handler type, simply add it here. The EnumerableIHandler
            // Class will take these in, and the HttpListenerAdapter will use them.
            if (!CloudProxyEnvironment.RunningMono)
            {
                // DiscoveryContainerExtension registers IDiscoveryFacade only off Mono, and this
                // handler is left out under the same condition.
                Container.RegisterType<IHandler, DiscoveryHandler>("Discovery");
            }

            // ResolveAll returns only named registrations, so each handler needs a name. Reusing a
            // name replaces the earlier handler instead of adding one.
            Container.RegisterType<IHandler, SnmpHandler>("Snmp");
            Container.RegisterType<IHandler, CompositeSnmpHandler>("CompositeSnmp");
            Container.RegisterType<IHandler, StatusHandler>("ConnectorStatus");
            // A handler registered after the list line below never appears in it, because the list
            // is filled once here rather than on each resolve. Every IEnumerable<IHandler> gets
            // these same handler objects.
            Container.RegisterType<IHandler, PluginHandler>("Mef");

            // Register the enumerable list of IHandlers.
            Container.RegisterType<IEnumerable<IHandler>, List<IHandler>>(new InjectionConstructor(Container.ResolveAll<IHandler>()));
        }
    }
}
