/*
 * Registers the connector's extended services in a Unity container. Initialize runs a fixed
 * sequence of Register methods, each adding one feature's work handlers, connector modules and
 * helpers. Work handlers and modules are named mappings of IWorkHandler and IConnectorModule, so
 * several implementations coexist under distinct names, while other interfaces get one unnamed
 * mapping. Mappings without a lifetime manager build a new object on each resolve; those given a
 * ContainerControlledLifetimeManager keep one instance per container. Order matters mainly for
 * RegisterWorkTypes, whose polling processor step resolves objects while registering.
 */
using System.Collections.Generic;
using IXVEVO.Fms.Connector.Base;
using IXVEVO.Fms.Common.HttpClient.Clients;
using IXVEVO.Fms.Connector.Ext.Alerts;
using IXVEVO.Fms.Connector.Ext.Alerts.TelemetryServiceClient;
using IXVEVO.Fms.Connector.Ext.AssessAndRemediate;
using IXVEVO.Fms.Connector.Ext.Credentials;
using IXVEVO.Fms.Connector.Ext.DeviceAnnouncementListener;
using IXVEVO.Fms.Connector.Ext.DeviceComm;
using IXVEVO.Fms.Connector.Ext.Discovery;
using IXVEVO.Fms.Connector.Ext.Firmware;
using IXVEVO.Fms.Connector.Ext.Poller;
using IXVEVO.Fms.Connector.Ext.RealTimeEvents;
using IXVEVO.Fms.Connector.Ext.RemoteEws;
using IXVEVO.Fms.Connector.Ext.Certificates;
using IXVEVO.Fms.Connector.Ext.Persist;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Common.Utility.Limiters;
using IXVEVO.IndependentDiscovery;
using IXVEVO.Fms.CommunicationLibrary.Snmp.Composite;
using Unity;
using Unity.Extension;
using Unity.Injection;
using Unity.Lifetime;

namespace IXVEVO.Fms.Connector.Ext.DependencyInjection
{
    public class ExtendedProxyContainerExtension : UnityContainerExtension
    {
        /// <summary>
        /// Unity calls this when the extension is added to a container. RegisterWorkTypes comes
        /// fifth, so the processors it resolves at once can rely only on types registered by the
        /// four calls before it or inside RegisterWorkTypes itself.
        /// </summary>
        protected override void Initialize()
        {
            RegisterDeviceComm();
            RegisterDiscovery();
            RegisterDeviceCache();
            RegisterCredentialStore();
            RegisterWorkTypes();
            RegisterDeviceRestart();
            RegisterJamCredentials();
            RegisterCredentialsSync();
            RegisterFirmwareUpgrade();
            RegisterDeviceAnnouncement();
            RegisterSda();
            RegisterRemoteEws();
            RegisterSmartUX();
            RegisterAssessAndRemediate();
            RegisterRealTimeEventsHandler();
            RegisterDeviceChangeNotification();
        }

        private void RegisterDeviceComm()
        {
            // Only the module is named; the other interfaces get default transient mappings, so
            // each resolve of, say, IDeviceManager builds a fresh DeviceManager.
            Container.RegisterType<IConnectorModule, DeviceMonitorModule>("DeviceMonitor")
                .RegisterType<IDeviceWorkExecutor, DeviceWorkExecutor>()
                .RegisterType<IDeviceListDeviceManager, DeviceListDeviceManager>()
                .RegisterType<IDeviceListDeviceDS, DeviceListDeviceDS>()
                .RegisterType<IDeviceDS, DeviceDS>()
                .RegisterType<IIsvCredManager, IsvCredManager>()
                .RegisterType<IDeviceResultManager, DeviceResultManager>()
                .RegisterType<IDeviceManager, DeviceManager>()
                // ITranslator/Translator: no file describes them beyond this line, and nothing resolves them.
                .RegisterType<IEapDeviceManager, EapDeviceManagerWrapper>()
                .RegisterType<IMcoRequestBuilder, McoRequestBuilder>()
                .RegisterType<IEapDeviceUtility, EapDeviceUtility>()
                .RegisterType<IEapBindingManager, EapBindingManager>();

            // Each singleton gets its own lifetime manager instance, because a Unity lifetime
            // manager belongs to a single registration; IItemRateLimiter and IItemLimiter each
            // yield one shared object for the container.
            using (var lifetime = new ContainerControlledLifetimeManager())
            {
                Container.RegisterType<IItemRateLimiter<DeviceIdentifierMatcher>, DeviceRateLimiter>(lifetime);
            }

            using (var lifetime = new ContainerControlledLifetimeManager())
            {
                Container.RegisterType<IItemLimiter<DeviceIdentifierMatcher>, DeviceLimiter>(lifetime);
            }
        }

        /// <summary>
        /// The handler and module can share the name "RemoteEws" because a registration name is
        /// scoped by its interface. Calling this again re-registers the same keys, and Unity keeps
        /// the last mapping for a type and name.
        /// </summary>
        public void RegisterRemoteEws()
        {
            Container.RegisterType<IWorkHandler, RemoteEwsWorkHandler>("RemoteEws");
            Container.RegisterType<IConnectorModule, RemoteEwsModule>("RemoteEws");
        }

        public void RegisterSmartUX()
        {
            // SmartUXWorkHandler: no file describes it beyond this line; left out.
        }

        public void RegisterAssessAndRemediate()
        {
            Container.RegisterType<IWorkHandler, AssessAndRemediateWorkHandler>("AssessAndRemediate");
        }

        public void RegisterDeviceChangeNotification()
        {
            Container.RegisterType<IWorkHandler, DeviceChangeNotificationWorkHandler>("DeviceChangeNotification");
        }

        public void RegisterRealTimeEventsHandler()
        {
            using (var lifetime = new ContainerControlledLifetimeManager())
            {
                // Every resolve of IEventNotification in this container receives the same
                // EventNotification object.
                Container.RegisterType<IEventNotification, EventNotification>(lifetime);
            }
            // RealTimeEventsWorkHandler: no file describes it beyond this line; left out.
            Container.RegisterType<IWorkHandler, InvalidDeviceNotificationWorkHandler>("InvalidDeviceNotificationWorkHandler");

            // The receiver of the devices' event callbacks (jamc/api/eventsink) keeps its subscriptions' state.
            Container.RegisterType<IHttpClient, JsonHttpClient>()
                .RegisterType<ITelemetryUriHelper, TelemetryUriHelper>()
                .RegisterType<ITelemetryClientFactory, TelemetryClientFactory>()
                .RegisterType<IAlertNotificationPump, AlertNotificationPump>()
                .RegisterType<ISubscriptionRepository, SubscriptionRepository>(new ContainerControlledLifetimeManager())
                .RegisterType<Alerts.TelemetryEventReceiver.ITelemetryEventReceiverLogic, Alerts.TelemetryEventReceiver.TelemetryEventReceiverLogic>(new ContainerControlledLifetimeManager());
        }

        private void RegisterCredentialStore()
        {
            Container.RegisterType<ICredentialStore, CredentialStore>().RegisterType<ICredentialsDS, CredentialsDS>();
        }

        private void RegisterDiscovery()
        {
            // Discovery adds four named work handlers and two named modules. IDiscoveryManager
            // alone is a singleton here, so CancelDiscoveryWorkHandler gets the same manager
            // object as any other resolve in the container.
            Container
                .RegisterType<IWorkHandler, DiscoveryWorkHandler>("Discovery")
                .RegisterType<IWorkHandler, CancelDiscoveryWorkHandler>("CancelDiscovery")
                .RegisterType<IWorkHandler, HostNameDiscoveryWorkHandler>("HostNameDiscovery")
                .RegisterType<IWorkHandler, ImportDeviceResolutionWorkHandler>("ImportDeviceResolution")
                .RegisterType<IDiscoveryWorkExecutor, DiscoveryWorkExecutor>()
                .RegisterType<IDeviceListFileFactory, DeviceListFileFactory>()
                .RegisterType<IDiscoveryFacade, DiscoveryFacade>()
                .RegisterType<IDiscoveryScheduleManager, DiscoveryScheduleManager>()
                .RegisterType<IScheduledDiscoveryDS, ScheduledDiscoveryDS>()
                .RegisterType<IDiscoveryManager, DiscoveryManager>(new ContainerControlledLifetimeManager())
                .RegisterType<IConnectorModule, DiscoveryConnectorModule>("Discovery")
                .RegisterType<IConnectorModule, DiscoveryScheduleModule>("ScheduleDiscovery")
            ;
        }

        private void RegisterDeviceAnnouncement()
        {
            Container.RegisterType<ITcpListener, TcpListenerWrapper>()
                .RegisterType<IPacketReader, PacketReader>()
                .RegisterType<IConnectorModule, DeviceListenerModule>("DeviceListener");

        }

        private void RegisterDeviceCache()
        {
            // DeviceCache is one shared instance, while the synchronizer module and the work
            // handler are transient and looked up by the lowercase names given here.
            Container.RegisterType<IDeviceCache, DeviceCache>(new ContainerControlledLifetimeManager())
                .RegisterType<IConnectorModule, DeviceCacheSynchronizer>("deviceCacheSynchronizer")
                .RegisterType<IWorkHandler, DeviceCacheWorkHandler>("deviceCache");
        }

        private void RegisterDeviceRestart()
        {
            Container
                .RegisterType<IWorkHandler, DeviceRestartWorkHandler>("DeviceRestart");
        }

        private void RegisterJamCredentials()
        {
            Container
                .RegisterType<IWorkHandler, JamCredentialsWorkHandler>("JamCredentials");
        }

        private void RegisterCredentialsSync()
        {
            Container
                .RegisterType<IWorkHandler, CredentialsSyncWorkHandler>("CredentialSync");
        }

        private void RegisterFirmwareUpgrade()
        {
            // All firmware types are transient; only the handler is named, as
            // "FirmwareWorkHandler".
            Container.RegisterType<IFirmwareUpgradeUtility, FirmwareUpgradeUtility>()
                .RegisterType<IFirmwareUpgrade, PrinterFirmwareUpgrader>()
                .RegisterType<IFirmwareDownload, FirmwareDownload>()
                .RegisterType<IZipFile, ZipFileWrapper>()
                .RegisterType<IWorkHandler, FirmwareWorkHandler>("FirmwareWorkHandler");
        }

        private void RegisterSda()
        {
            // UdpListener/SdaListenerModule ("SdaListener"): no file describes them beyond these names; left out.

            if (!OSPlatform.IsMono())
            {
                // Reached only when OSPlatform.IsMono() returns false, so on Mono the CSR result
                // handler and the certificate check module are absent from the container.
                Container.RegisterType<IWorkHandler, CsrResultWorkHandler>("CsrResultWorkHandler");
                Container.RegisterType<IConnectorModule, CheckCertificateModule>("CheckCertificate");
            }
        }

        private void RegisterPollingWorkProcessor()
        {
            Container.RegisterType<IPollingWorkProcessorUtility, PollingWorkProcessorUtility>();
            // The three processors are named, so ResolveAll below finds every one of them.
            Container.RegisterType<IPollingWorkProcessor, RealTimeEventingPollingWorkProcessor>("RealTimeEventingPollingWorkProcessor");
            Container.RegisterType<IPollingWorkProcessor, DevicePollingWorkProcessor>("DevicePollingWorkProcessor");
            Container.RegisterType<IPollingWorkProcessor, MVDevicePollingWorkProcessor>("MVDevicePollingWorkProcessor");
            // ResolveAll runs now rather than at later resolve time, so the three processors are
            // built here and the List is constructed from those instances; a processor registered
            // after this line would not be in the list.
            Container.RegisterType<IEnumerable<IPollingWorkProcessor>, List<IPollingWorkProcessor>>(
                new InjectionConstructor(
                    Container.ResolveAll<IPollingWorkProcessor>()));
        }

        /// <summary>
        /// CompositeSnmp is registered before the device and polling types and the processors,
        /// since the eager ResolveAll at the end can only build objects from types already
        /// registered.
        /// </summary>
        private void RegisterWorkTypes()
        {
            // The public constructor: the other one takes an ICompositeSnmp, which would resolve itself.
            Container.RegisterType<ICompositeSnmp, CompositeSnmp>(new InjectionConstructor());
            RegisterDeviceWorkTypes();
            RegisterPollingWorkTypes();
            RegisterDeviceAnnouncements();
            RegisterPollingWorkProcessor();
        }

        private void RegisterPollingWorkTypes()
        {
            // PollingSettingsSynchronizer is mapped twice, as the default
            // IPollingSettingsSynchronizer and as the named module below; both mappings are
            // transient, so each resolve builds its own object.
            Container.RegisterType<IPollingSettingsSynchronizer, PollingSettingsSynchronizer>();
            
            Container.RegisterType<IConnectorModule, DeviceListUriModule>("deviceListUri")
                .RegisterType<IConnectorModule, DeviceListResultsUriModule>("deviceListResultsUri")
                .RegisterType<IConnectorModule, DevicePoller>("devicePoller")
                .RegisterType<IDevicePollerConfig,DevicePollerConfig>()
                .RegisterType<IWorkHandler, PollingWorkHandler>("polling")
                .RegisterType<IConnectorModule, PollingSettingsSynchronizer>("pollingSettingsSynchronizer")
                .RegisterType<IDevicePollingWorkManager, DevicePollingWorkManager>();

            // SignalChecker, SignalingConnector ("signaling") and SignalingDiagnostic: no file describes
            // them beyond these names; left out.

            using (var lifetime = new ContainerControlledLifetimeManager())
            {
                // Each of the three repositories is a container singleton with its own lifetime
                // manager, so every consumer of, for example, IPollingWorkRepository shares one
                // PollingWorkCache.
                Container.RegisterType<IPollingWorkRepository, PollingWorkCache>(lifetime);
            }

            using (var lifetime = new ContainerControlledLifetimeManager())
            {
                Container.RegisterType<IDevicePollingWorkRepository, DevicePollingWorkCache>(lifetime);
            }

            using (var lifetime = new ContainerControlledLifetimeManager())
            {
                Container.RegisterType<IDevicePollingStateRepository, DevicePollingStateCache>(lifetime);
            }
        }

        private void RegisterDeviceWorkTypes()
        {
            // Registration names are compared exactly, so a lookup must use the lowercase "device"
            // and "mvdevice".
            Container.RegisterType<IWorkHandler, DeviceWorkHandler>("device")
                .RegisterType<IWorkHandler, MVDeviceWorkHandler>("mvdevice");
        }

        private void RegisterDeviceAnnouncements()
        {
            // This helper mapping differs from RegisterDeviceAnnouncement, which wires the TCP
            // listener and its module.
            Container.RegisterType<IDeviceAnnouncementUtility, DeviceAnnouncementUtility>();
        }
    }
}
