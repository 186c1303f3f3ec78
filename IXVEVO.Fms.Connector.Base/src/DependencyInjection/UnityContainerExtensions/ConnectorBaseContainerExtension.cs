using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Connector.Base.CheckDns;
using IXVEVO.Fms.Connector.Base.ConnectorConfig;
using IXVEVO.Fms.Connector.Base.ConnectorRestart;
using IXVEVO.Fms.Connector.Base.ConnectorUpgrade;
using IXVEVO.Fms.Connector.Base.Crypto;
using IXVEVO.Fms.Connector.Base.FeatureEnablement;
using IXVEVO.Fms.Connector.Base.GetSettings;
using IXVEVO.Fms.Connector.Base.RetrieveLogFiles;
using IXVEVO.Fms.Connector.Base.SDA;
using IXVEVO.Fms.Connector.Base.Web;
using IXVEVO.Fms.Connector.Base.Web.External;
using Unity;
using Unity.Extension;
using Unity.Injection;
using Unity.Lifetime;

namespace IXVEVO.Fms.Connector.Base.DependencyInjection.UnityContainerExtensions
{
    /// <summary>
    /// Registers the connector base types. What the code shares is one instance (the Connector
    /// as IConnector, ICloudConnector and module; the work result responder; the configs, the
    /// JSON client, the state query and the SDA work streams). Modules, work handlers and
    /// connection diagnostics are named, so that ResolveAll finds them.
    /// </summary>
    public class ConnectorBaseContainerExtension : UnityContainerExtension
    {
        /// <summary>
        /// Unity builds objects only when they are resolved, so the order of these calls does not
        /// matter. Registering the same interface and name a second time replaces the first
        /// mapping.
        /// </summary>
        protected override void Initialize()
        {
            // Configuration and connector data.
            Container.RegisterFactory<IConfigFile>(c => ConfigFile.Instance);
            // Mappings without a lifetime manager are transient: every resolve builds a new
            // object, so state kept in one is not seen by another.
            Container.RegisterType<ICloudProxyInfo, CloudProxyInfo>();
            Container.RegisterType<ICloudProxyData, CloudProxyData>();
            Container.RegisterType<ILocalNetworkInfo, LocalNetworkInfo>();
            // ContainerControlledLifetimeManager keeps one instance for the life of the container,
            // and the container disposes it.
            Container.RegisterType<IFirmwareCache, FirmwareCache>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IConnectorStateQuery, ConnectorStateQuery>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IFeatureEnablementManager, FeatureEnablementManager>();

            // Logging.
            Container.RegisterType<ICloudProxyAuditLogger, CloudProxyAuditLogger>();
            Container.RegisterType<ICommunicationAuditLogger, CommunicationAuditLogger>();

            // Certificates and server validation.
            Container.RegisterType<IValidator, ConnectorValidator>();
            Container.RegisterType<IHttpWebRequestFactory, HttpWebRequestFactory>();
            Container.RegisterType<ISetupCertificateValidation, SetupCertificateValidation>();
            Container.RegisterType<ICertificateValidator, CertificateValidator>();
            Container.RegisterType<IServerCertificateValidator, ServerCertificateValidator>();
            Container.RegisterType<ICertificateStore, CertificateStoreCore>();
            Container.RegisterType<IX509ChainOperations, X509ChainOperationsCore>();
            Container.RegisterType<ICrlCacheManagement, ManualCrlCacheManager>();
            Container.RegisterType<ICertificateExtensions, CertificateExtensionsCore>();
            Container.RegisterType<ICertificateChainWebRequest, CertificateChainWebRequestCore>();
            Container.RegisterType<ICertificateChainValidation, CertificateChainValidationCore>();
            Container.RegisterType<IFileSignatureValidator, FileSignatureValidator>();

            // Diagnostics.
            Container.RegisterType<IConnectorDiagnostics, ConnectorDiagnostics>();
            // Named registrations are what ResolveAll and array injection return; an unnamed
            // diagnostic would be left out of them. Each name must be unique or it replaces an
            // earlier one.
            Container.RegisterType<IConnectionDiagnostic, InternetConnectionDiagnostic>("InternetConnectionDiagnostic");
            Container.RegisterType<IConnectionDiagnostic, WebProxyDiagnostic>("WebProxyDiagnostic");

            // Cloud and monitor clients.
            Container.RegisterType<IFmsJsonClientConfig, FmsJsonClientConfig>();
            // One client is shared by every module that asks for IFmsJsonClient, including
            // WorkRequestor.
            Container.RegisterType<IFmsJsonClient, FmsJsonClient>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IJamServicesClient, JamServicesClient>();
            Container.RegisterType<IMonitorHttpClient, MonitorHttpClient>();
            Container.RegisterType<ISettingsSynchronizer, SettingsSynchronizer>();
            Container.RegisterType<IConnectorUpgradeV2Utility, ConnectorUpgradeV2Utility>();
            Container.RegisterType<IDomainNameResolution, DomainNameResolution>();
            Container.RegisterType<IFile, FileWrapper>();
            Container.RegisterType<IDirectory, DirectoryWrapper>();

            // The connector, one instance under all its names (a type mapping would build its own).
            Container.RegisterType<Connector>(new ContainerControlledLifetimeManager());
            // These factories have no lifetime manager of their own. Each still returns the single
            // Connector, because Resolve<Connector> goes through the container-controlled
            // registration above.
            Container.RegisterFactory<IConnector>(c => c.Resolve<Connector>());
            Container.RegisterFactory<ICloudConnector>(c => c.Resolve<Connector>());
            // The name puts the Connector among the IConnectorModule instances that ResolveAll
            // enumerates.
            Container.RegisterFactory<IConnectorModule>("Connector", c => c.Resolve<Connector>());

            // Work results.
            Container.RegisterType<IWorkResultResponderConfig, WorkResultResponderConfig>();
            Container.RegisterType<WorkResultResponder>(new ContainerControlledLifetimeManager());
            // Same pattern as the Connector: one responder, under its interface and as a named
            // module.
            Container.RegisterFactory<IWorkResultResponder>(c => c.Resolve<WorkResultResponder>());
            Container.RegisterFactory<IConnectorModule>("WorkResultResponder", c => c.Resolve<WorkResultResponder>());

            // Asking for work, handed to the named work handlers below.
            Container.RegisterType<IWorkRequestorConfig, WorkRequestorConfig>();
            // WorkRequestor takes IWorkHandler[]; Unity fills that array with the named handler
            // registrations below.
            Container.RegisterType<IConnectorModule, WorkRequestor>("WorkRequestor");

            // Local web UI and API, and the SDA hub's work streams.
            Container.RegisterType<IWebAppConfig, WebAppConfig>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IWebApiConfig, WebApiConfig>(new ContainerControlledLifetimeManager());
            Container.RegisterType<IWebAppShutdown, WebAppShutdown>();
            Container.RegisterType<IWebApiShutdown, WebApiShutdown>();
            Container.RegisterType<IWorkStreamManager, WorkStreamManager>(new ContainerControlledLifetimeManager());
            // The MainHubClients object is created once, here, and the same object is set on every
            // MainHub the container builds.
            Container.RegisterType<IMainHub, MainHub>(new InjectionProperty("Clients", new MainHubClients()));
            Container.RegisterType<IConnectorModule, WebApp>("WebApp");
            Container.RegisterType<IConnectorModule, WebApi>("WebApi");

            // Cloud work handlers.
            Container.RegisterType<IWorkHandler, CheckDnsWorkHandler>("CheckDns");
            Container.RegisterType<IWorkHandler, GetSettingsWorkHandler>("Settings");
            Container.RegisterType<IWorkHandler, RetrieveSettingsWorkHandler>("RetrieveConnectorSettings");
            Container.RegisterType<IWorkHandler, UpdateSettingsWorkHandler>("UpdateConnectorSettings");
            Container.RegisterType<IWorkHandler, ConnectorRestartWorkHandler>("ConnectorRestart");
            Container.RegisterType<IWorkHandler, ConnectorUpgradeV2WorkHandler>("ConnectorUpgradeV2");
            Container.RegisterType<IWorkHandler, RetrieveLogFilesWorkHandler>("RetrieveLogFiles");
        }
    }
}
