/*
 * Gathers the connector's settings in one place: identification and configuration, FMS location,
 * network and web proxy data, certificate checks, keys, SNMP and work timing, discovery, WebApi,
 * monitor and throttling options. Most members are get-only; configuration, web proxy, certificate
 * flags, keys, install info, extended mode, default discovery and CSRF protection can be set.
 */
using System.Collections.Generic;
using System.Security;

using IXVEVO.Fms.Common.Api.Proxy;
using LiteDB;

namespace IXVEVO.Fms.Connector.Base
{
    public interface ICloudProxyData
    {
        CloudProxyIdentification CloudProxyIdentificationData { get; }

        CloudProxyConfiguration CloudProxyConfigurationData { get; set; }

        string FmsLocation { get; }

        NetworkInformation NetworkInformation { get; }

        WebProxyInformation WebProxyInformation { get; set; }

        bool ValidateCertificates { get; set; }
        bool CheckCertificateRevocations { get; set; }

        string IsvApiKey { get; set; }

        string RegistrationKey { get; set; }

        string InstallInfo { get; set; }

        bool IsRegistered { get; }

        bool TraceOutgoingCommunications { get; }

        /// <summary>
        /// This is the only method in the interface; IsRegistered has no setter, so unregistering
        /// goes through this call.
        /// </summary>
        void UnregisterProxy();

        // Snmp Configuration Settings
        int SnmpRetries { get; }

        int SnmpTimeout { get; }

        // Connector Configuration Settings
        int AskForWorkInterval { get; }

        int PostWorkResultInterval { get; }

        /// <summary>
        /// Nullable, so callers must handle the case where no id is present.
        /// </summary>
        int? ConnectorId { get; }

        // WebApi Configuration Settings
        bool IsExtendedFmx { get; set; }

        IEnumerable<string> WebUIUrls { get; } // ;-delimited

        int DiscoveryRouterHops { get; }

        /// <summary>
        /// The property is get-only, but the returned Dictionary can still be changed through the
        /// reference.
        /// </summary>
        Dictionary<string, string> MVDeviceOids { get; }

        bool DiscoveryUseAD { get; }

        int DiscoveryResultsCount { get; }

        bool EnableDefaultAutoDiscovery { get; set; }

        bool IsDeviceListUriMode { get; }

        bool IPAddressIsNotExposed { get; }

        /// <summary>
        /// Ports and monitor delays are exposed as strings, so each reader parses them itself.
        /// </summary>
        string WebApiPort { get; }

        int FirmwareUpgradeTimeout { get; }

        string UdpPort { get; } // The port by which SSDP requests are received

        bool IsUpgradingDevice { get; } // The connector is restricting connections while a device is upgrading

        string MonitorPort { get; }

        string MonitorShortDelay { get; } //Delay after a new printer is added

        string MonitorLongDelay { get; } //Delay for refreshing printers already being monitored

        int RegistrationRetryDelay { get; }

        string JamServicesUri { get; }

        bool RequireRemoteEWSCSRFProtection { get; set; }
        bool ThrottleDeviceRequests { get; }
        int ThrottleDeviceRequestThreshold { get; }
        bool DisableFastCredentialSearch { get; }
    }
}
