using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.Connector.Base
{
    /// <summary>
    /// This class encapsulates all the miscellaneous stuff in the Cloud Proxy 
    /// (not device management)
    /// </summary>
    public class CloudProxyData : ICloudProxyData
    {
        #region Fields 

        /// <summary>
        /// The configuration file
        /// </summary>
        private readonly IConfigFile configFile;

        /// <summary>
        /// The in-memory representation of cloud proxy data.
        /// </summary>
        private readonly ICloudProxyInfo proxyInfo;

        /// <summary>
        /// The local network info
        /// </summary>
        private readonly ILocalNetworkInfo localNetworkInfo;

        /// <summary>
        /// The log
        /// </summary>
        private readonly ICloudProxyAuditLogger log;

        /// <summary>
        /// The Firmware cache
        /// </summary>
        private readonly IFirmwareCache firmwareCache;
        /// <summary>
        /// Capabilities reported in the identification packet. The list is filled once in the
        /// constructor and is never changed afterwards.
        /// </summary>
        private readonly List<Capability> capabilities = new List<Capability>();

        /// <summary>
        /// The traceComm
        /// </summary>
        private bool? traceComm;

        private const string compName = "IXVEVO.Fms.Proxy.CloudProxyData";

        /// <summary>
        /// The flag and its lock are static, so every CloudProxyData instance in the process reads
        /// and writes the same value.
        /// </summary>
        private static readonly object ExtendedFmxLock = new object();

        private static bool isExtendedFmx;
        private static bool requireRemoteEWSCSRFProtection = false;

        /// <summary>
        /// Reads and writes go through the shared lock, so all threads see one value across
        /// instances.
        /// </summary>
        public bool IsExtendedFmx 
        {
            get
            {
                lock (ExtendedFmxLock)
                {
                   return isExtendedFmx;
                }
            }
            set
            {
                lock (ExtendedFmxLock)
                {
                   isExtendedFmx = value;
                }
            }
        }

        /// <summary>
        /// Device-list mode is on when "DeviceListUri" has any non-whitespace value. The
        /// identification packet uses a slightly different test (IsNullOrEmpty), so a value of only
        /// spaces reports true there and false here.
        /// </summary>
        public bool IsDeviceListUriMode
        {
            get => !string.IsNullOrWhiteSpace(configFile.GetConfigItem("DeviceListUri", (string)null));
        }

        #endregion Fields 

        #region Constructors 

        /// <summary>
        /// Initializes a new instance of the <see cref="CloudProxyData"/> class.
        /// </summary>
        /// <param name="configFile">The configuration file.</param>
        /// <param name="proxyInfo">The proxy information.</param>
        /// <param name="localNetworkInfo">The local network information.</param>
        /// <param name="log">The cloud proxy audit log.</param>
        /// <param name="firmwareCache">The firmware cache.</param>
        public CloudProxyData(IConfigFile configFile, ICloudProxyInfo proxyInfo, ILocalNetworkInfo localNetworkInfo, ICloudProxyAuditLogger log, IFirmwareCache firmwareCache)
        {
            this.configFile = configFile;
            this.proxyInfo = proxyInfo;
            this.localNetworkInfo = localNetworkInfo;
            this.log = log;
            this.firmwareCache = firmwareCache;

            capabilities.Add(Capability.DeviceManagement);
            capabilities.Add(Capability.EWSProxy);
            capabilities.Add(Capability.Discovery);
            capabilities.Add(Capability.Monitoring);
            capabilities.Add(Capability.WebUI);
            capabilities.Add(Capability.RemoteInstall);
            // HTTPProtocol is advertised only when not running in Docker, so the capability array
            // has one fewer entry inside a container.
            if(!OSPlatform.IsDocker())
            {
            capabilities.Add(Capability.HTTPProtocol);
        }
        }

        #endregion Constructors 

        #region Properties 

        /// <summary>
        /// Gets NetworkInformation for this Proxy.
        /// </summary>
        /// <value>
        /// The network information.
        /// </value>
        public NetworkInformation NetworkInformation
        {
            get
            {
                // The IP array is sized from the first read of LocalIPAddresses and then filled by
                // enumerating it again. The collection must keep the same count between the two
                // reads, or the loop overruns or leaves null slots.
                NetworkInformation ni = new NetworkInformation
                {
                    Hostname = localNetworkInfo.HostName,
                    IPAddress = new string[localNetworkInfo.LocalIPAddresses.Count],
                    Version = proxyInfo.Version
                };

                int i = 0;
                foreach (IPAddress address in localNetworkInfo.LocalIPAddresses)
                {
                    ni.IPAddress[i] = address.ToString();
                    i++;
                }

                ni.WebProxy = proxyInfo.WebProxyInformation.NetworkInformationWebProxy;

                return ni;
            }
        }

        /// <summary>
        /// Gets or sets the web proxy information.
        /// </summary>
        /// <value>
        /// The web proxy information.
        /// </value>
        public WebProxyInformation WebProxyInformation
        {
            get => proxyInfo.WebProxyInformation;

            set => proxyInfo.WebProxyInformation = value;
        }

        /// <summary>
        /// Create the id packet starting with the serial
        /// </summary>
        /// <value>
        /// The cloud proxy identification data.
        /// </value>
        public CloudProxyIdentification CloudProxyIdentificationData
        {
            get
            {
                // Every read of this property builds a new packet from current config. Nothing is
                // cached, so later config changes show up on the next registration.
                ITracer tracer = InstrumentationFactory.CreateTracer("CloudProxyData", typeof(CloudProxyData));
                tracer.DebugMsg("Entering CloudProxyIdentificationData get accessor.");
                CloudProxyIdentification clientId = new CloudProxyIdentification
                {
                    CloudProxyID = configFile.GetConfigItem("ConnectorGuid", null, false),
                    RegistrationKey = RegistrationKey,
                    AssociatedCloudProxyID = CloudProxyIdentificationAssociatedCloudProxyID.OoB,
                    Version = proxyInfo.Version
                };

                CloudProxyInformation cpi = new CloudProxyInformation
                {
                    NetworkInformation = NetworkInformation,
                    InstallInfo = InstallInfo,
                    CloudProxyVersion = proxyInfo.Version,
                    LanguageTag = CultureInfo.CurrentCulture.Name,
                    UtcOffsetMinutes = Convert.ToInt32(TimeZoneInfo.Local.BaseUtcOffset.TotalMinutes),
                    DeviceListMode = !string.IsNullOrEmpty(configFile.GetConfigItem("DeviceListUri", (string)null)),
                    DeviceListModeSpecified = true
                };
                tracer.DebugMsg("Created the identification and information.");
                // CloudProxyType is optional on the wire. The Specified flag is set only when a
                // valid enum name is stored in config.
                if (proxyInfo.CloudProxyType.HasValue)
                {
                    cpi.CloudProxyType = proxyInfo.CloudProxyType.Value;
                    cpi.CloudProxyTypeSpecified = true;
                }

                tracer.DebugMsg("Before setting the privacy statement.");
                cpi.PrivacyStatement = configFile.GetConfigItem("PrivacyStatement", null, false);
                cpi.PersonalDataRightsNotice = configFile.GetConfigItem("PersonalDataRightsNotice", null, false);
                cpi.CapabilityInfo = new CapabilityInfo (){ Capability = capabilities.ToArray()};

                clientId.CloudProxyInformation = cpi;
                tracer.DebugMsg("Returning the created CloudProxyIdentification.");

                return clientId;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is registered.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is registered; otherwise, <c>false</c>.
        /// </value>
        public bool IsRegistered
        {
            get
            {
                // Registration state depends only on a stored authorization key. The registration
                // key and API keys are not consulted.
                return proxyInfo.AuthorizationKey != null;
            }
        }

        /// <summary>
        /// Unregisters the proxy.
        /// </summary>
        public void UnregisterProxy()
        {
            // The authorization key is cleared last. IsRegistered therefore stays true until every
            // other credential has been removed.
            proxyInfo.ProxyApiKey = null;
            proxyInfo.CredentialCallbackUri = null;
            proxyInfo.DeviceChangeCallbackUri = null;
            IsvApiKey = null;
            proxyInfo.AuthorizationKey = null;
        }

        /// <summary>
        /// Gets a value indicating whether [trace out going communications].
        /// </summary>
        /// <value>
        /// <c>true</c> if [trace out going communications]; otherwise, <c>false</c>.
        /// </value>
        public bool TraceOutgoingCommunications
        {
            get
            {
                // The flag is read from config once per instance and cached. A later config change
                // takes effect only for a new instance.
                if (!this.traceComm.HasValue)
                {
                    string flag = this.configFile.GetConfigItem("TraceOutgoingCommunications", bool.FalseString);
                    this.traceComm = flag.Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase);
                }

                return this.traceComm.Value;
            }
        }

        /// <summary>
        /// Gets or sets the cloud configuration data.
        /// </summary>
        /// <value>
        /// The cloud proxy configuration data.
        /// </value>
        public CloudProxyConfiguration CloudProxyConfigurationData
        {
            get
            {
                return new CloudProxyConfiguration
                {
                    CloudProxyID = proxyInfo.ConnectorGuid.ToString(),
                    AuthenticationKey = proxyInfo.AuthorizationKey,
                    ProxyApiKey = proxyInfo.ProxyApiKey
                };
            }

            set
            {
                // The setter ignores a null response or one addressed to another connector, and
                // logs it. Nothing is stored in those cases.
                if (value == null)
                {
                    log.LogError(compName, "CloudProxyConfigurationData response was null");
                    return;
                }

                // new Guid throws on a null or malformed CloudProxyID, and that exception escapes
                // the setter.
                if (proxyInfo.ConnectorGuid != new Guid(value.CloudProxyID))
                {
                    log.LogError(compName, "CloudProxyConfigurationData response was not for us: " + value.CloudProxyID);
                    return;
                }

                // The authorization key is stored before the API key. This sets IsRegistered even
                // if the hashing below throws.
                proxyInfo.AuthorizationKey = value.AuthenticationKey;

                // Not all CPS responses will include this information.
                string hashedProxyApiKey = null;
                if (value.ProxyApiKey != null)
                {
                    // The API key is stored only in hashed form, salted with the connector GUID.
                    // Changing the GUID invalidates the stored hash.
                    hashedProxyApiKey = new ProxyApiKey(value.ProxyApiKey).ToHashedString(proxyInfo.ConnectorGuid);
                }

                // When the response has no API key, the stored one is cleared rather than kept.
                proxyInfo.ProxyApiKey = hashedProxyApiKey;
            }
        }

        /// <summary>
        /// Gets or sets the ISV API key.
        /// </summary>
        public string IsvApiKey
        {
            get
            {
                return configFile.GetDecryptedConfigItem("IsvApiKey", null, false);
            }

            set
            {
                configFile.SetEncryptedConfigItem("IsvApiKey", value);
            }
        }

        /// <summary>
        /// Gets the FMS location URI.
        /// </summary>
        public string FmsLocation
        {
            get
            {
                return configFile.GetConfigItem("FmsLocation", (string)null);
            }
        }

        /// <summary>
        /// Specifies whether to fail HTTPS connections that use invalid certificates.
        /// </summary>
        public bool ValidateCertificates
        {
            get
            {
                // Any value other than a case-insensitive "True" disables validation. An absent
                // key defaults to true.
                return this.configFile.GetConfigItem("ValidateCertificates", bool.TrueString).
                    Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase);
            }

            set
            {
                this.configFile.SetConfigItem("ValidateCertificates", value ? bool.TrueString : bool.FalseString);
            }
        }

        /// <summary>
        /// Specifies whether to reject an untrusted certificate because the certificate revocation list could not be checked
        /// </summary>
        public bool CheckCertificateRevocations
        {
            get
            {
                return configFile.GetConfigItem("CheckCertificateRevocations", bool.TrueString).
                    Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase);
            }

            set
            {
                this.configFile.SetConfigItem("CheckCertificateRevocations", value ? bool.TrueString : bool.FalseString);
            }
        }

        /// <summary>
        /// Gets and sets the registration code.
        /// </summary>
        public string RegistrationKey
        {
            get
            {
                return this.configFile.GetConfigItem("RegistrationKey", null, false);
            }

            set
            {
                // Once registered, the key can only be set if none is stored yet. Otherwise the
                // assignment is silently ignored. The non-short-circuit & evaluates IsRegistered
                // twice, with no change in result.
                if (!IsRegistered || (IsRegistered & String.IsNullOrEmpty(RegistrationKey)))
                {
                    configFile.SetConfigItem("RegistrationKey", value);
                }
            }
        }

               /// <summary>
        /// Gets or sets the InstallInfo.
        /// </summary>
        public string InstallInfo
        {
            get
            {
                return this.configFile.GetConfigItem("InstallInfo", null, false);
            }

            set
            {
                this.configFile.SetConfigItem("InstallInfo", value);
            }
        }

       
        /// <summary>
        /// Gets or sets the time interval for inactive devices cleanup.
        /// </summary>
        public int? CleanupTimerIntervalInDays
        {
            get
            {
                return this.GetNullableInt("CleanupTimerIntervalInDays");
            }

            set
            {
                // Assigning null leaves the stored value unchanged instead of removing it.
                if (value.HasValue)
                {
                    this.configFile.SetConfigItem("CleanupTimerIntervalInDays", value.Value.ToString(CultureInfo.InvariantCulture));
                }
            }
        }

        /// <summary>
        /// Gets a flag that indicates whether the IP address of this connector is not exposed.
        /// </summary>
        /// <value>
        /// <c>true</c> if [IP address is not exposed]; otherwise, <c>false</c>.
        /// </value>
        public bool IPAddressIsNotExposed
        {
            get { return this.configFile.GetConfigItem("IPAddressIsNotExposed", bool.FalseString, false).Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase); }
        }

        /// <summary>
        /// Gets the port for the Web Api.
        /// </summary>
        /// <value>
        /// The web API port.
        /// </value>
        public string WebApiPort
        {
            get { return this.configFile.GetConfigItem("WebApiPort", "12351", false); }
        }

        /// <summary>
        /// Gets UDP port for this service.
        /// </summary>
        /// <value>
        /// The port.
        /// </value>
        public string UdpPort
        {
            // The default is a comma-separated list of eight ports, 49001 through 49008. Callers
            // must split it.
            get { return this.configFile.GetConfigItem("UdpPort", "49001,49002,49003,49004,49005,49006,49007,49008", false); }
        }

        /// <summary>
        /// Gets the port for the monitor.
        /// </summary>
        /// <value>
        /// The monitor port.
        /// </value>
        public string MonitorPort
        {
            get { return this.configFile.GetConfigItem("MonitorPort", "12361", false); }
        }

        /// <summary>
        /// Gets the short delay for the monitor.
        /// </summary>
        /// <value>
        /// The monitor short delay.
        /// </value>
        public string MonitorShortDelay
        {
            // These are TimeSpan-style strings (hh:mm:ss), returned unparsed. The defaults are 10
            // minutes and 2 hours.
            get { return this.configFile.GetConfigItem("MonitorShortDelay", "00:10:00", false); }
        }

        /// <summary>
        /// Gets the long delay for the monitor.
        /// </summary>
        /// <value>
        /// The monitor long delay.
        /// </value>
        public string MonitorLongDelay
        {
            get { return this.configFile.GetConfigItem("MonitorLongDelay", "02:00:00", false); }
        }

        /// <summary>
        /// Gets the delay to wait between registration retries.
        /// </summary>
        /// <value>
        /// The registration retry delay.
        /// </value>
        public int RegistrationRetryDelay
        {
            get
            {
                int delay;
                if (!int.TryParse(configFile.GetConfigItem("RegistrationRetryDelay", "30", true), out delay))
                {
                    // Defaults to 30
                    delay = 30;
                }

                return delay;
            }
        }

        /// <summary>
        /// Gets the timeout for firmware upgrade operation in hours
        /// </summary>
        public int FirmwareUpgradeTimeout
        {
            get
            {
                int timeout;
                // Values outside 1 to 168 hours (one week), or values that don't parse, fall back
                // to 12. For example, "200" becomes 12.
                if (int.TryParse(configFile.GetConfigItem("FirmwareUpgradeTimeout", "12", false), out timeout))
                {
                    if (timeout < 1 || timeout > 168)
                    {
                        // Defaults to 12
                        timeout = 12;
                    }
                }
                else
                {
                    // Defaults to 12
                    timeout = 12;
                }

                // The getter writes the normalized value back to config on every read, so an
                // invalid setting is overwritten with 12.
                configFile.SetConfigItem("FirmwareUpgradeTimeout", timeout.ToString(CultureInfo.InvariantCulture));

                return timeout;
            }
        }

        /// <summary>
        /// Gets whether or not the cloud proxy is upgrading the device.
        /// </summary>
        public bool IsUpgradingDevice
        {
            get
            {
                return firmwareCache.IsImageLocked;
            }
        }

        /// <summary>
        /// Gets or sets whether discovery should use AutoDisovery. 
        /// </summary>
        public bool EnableDefaultAutoDiscovery
        {
            get
            {
                bool val;
                // TryParse leaves val false for any unparsable value, so bad input means discovery
                // is disabled.
                bool.TryParse(configFile.GetConfigItem("EnableDefaultAutoDiscovery", bool.FalseString, false), out val);
                return val;
            }

            set
            {
                configFile.SetConfigItem("EnableDefaultAutoDiscovery", value ? bool.TrueString : bool.FalseString);
            }
        }

        /// <summary>
        /// Gets the SNMP retries.
        /// </summary>
        /// <value>
        /// The SNMP retries.
        /// </value>
        public int SnmpRetries
        {
            get
            {
                // Unlike the TryParse-based settings, these int.Parse calls throw on a non-numeric
                // config value.
                return int.Parse(configFile.GetConfigItem("SnmpRetries", "2", false), CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Gets the SNMP timeout in milliseconds
        /// </summary>
        public int SnmpTimeout
        {
            get
            {
                return int.Parse(configFile.GetConfigItem("SnmpTimeout", "2000", false), CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Gets how many seconds to wait between "worker" request cycles
        /// </summary>
        public int AskForWorkInterval
        {
            get
            {
                return int.Parse(configFile.GetConfigItem("AskForWorkInterval", "1", false), CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Gets how many seconds to wait before returning "worker" results when other work is pending.
        /// </summary>
        public int PostWorkResultInterval
        {
            get
            {
                return int.Parse(configFile.GetConfigItem("PostWorkResultInterval", "1", false), CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Gets the connector Id.
        /// </summary>
        public int? ConnectorId
        {
            get
            {
                return this.GetNullableInt("ConnectorId");
            }
        }

        /// <summary>
        /// Gets the Web UI Urls
        /// </summary>
        public IEnumerable<string> WebUIUrls
        {
            get
            {
                var defaultUrls = string.Join(",", new string[] { "http://127.0.0.1:12350", "http://localhost:12350" });
                // The value is split on commas with no trimming, so spaces around entries remain
                // part of each URL.
                var urls = configFile.GetConfigItem("WebUIUrls", defaultUrls, false).Split(',');
                return urls;
            }
        }

        /// <summary>
        /// Gets the discovery router hops.
        /// Default value should be sufficient for most networks.
        /// </summary>
        public int DiscoveryRouterHops
        {
            get
            {
                int defaultValue = 4;
                int hops;
                if (!int.TryParse(configFile.GetConfigItem("DiscoveryRouterHops", defaultValue.ToString(CultureInfo.InvariantCulture)), out hops))
                {
                    return defaultValue;
                }

                return hops;
            }
        }

        /// <summary>
        /// Gets a dictionary mapping device family to the required oids for the corresponding mvdevice info.
        /// </summary>
        public Dictionary<string, string> MVDeviceOids
        {
            get
            {
                var oids = configFile.GetConfigItem("MVDeviceOids", "");
                List<ConnectorConfigurationSettingsItem> settingsItems;
                try
                {
                    // Malformed XML yields an empty dictionary rather than an error.
                    settingsItems = oids.XmlDeserialize<List<ConnectorConfigurationSettingsItem>>();
                }
                catch (Exception)
                {
                    settingsItems = null;
                }

                var result = new Dictionary<string, string>();
                if (settingsItems != null)
                {
                    foreach (var item in settingsItems)
                    {
                        // Add throws on a duplicate family key, and that exception is not caught.
                        result.Add(item.key, item.value);
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Discovery preferences - whether to use AD
        /// </summary>
        public bool DiscoveryUseAD
        {
            get
            {
                return configFile.GetConfigItem("DiscoveryUseAD", "false", false).Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Gets the discovery results count (AD)
        /// </summary>
        public int DiscoveryResultsCount
        {
            get
            {
                int defaultCount = 10;
                int count;
                if (int.TryParse(configFile.GetConfigItem("DiscoveryResultsCount", defaultCount.ToString(CultureInfo.InvariantCulture)), out count))
                {
                    return count;
                }

                return defaultCount;
            }
        }

        public string JamServicesUri
        {
            get
            {
                return configFile.GetConfigItem("JamServicesUri", (string)null);
            }
        }

        /// <summary>
        /// Gets whether to throttle requests to the same device after a given number of consecutive requests.
        /// </summary>
        /// <value>
        /// <c>true</c> if [throttle requests]; otherwise, <c>false</c>.
        /// </value>
        public bool ThrottleDeviceRequests
        {
            get { return configFile.GetConfigItem("ThrottleDeviceRequests", "false", false).Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase); }
        }

        /// <summary>
        /// Gets the device request threshold - This defines how many consecutive requests, after an authentication failure, can be sent to a device.
        /// </summary>
        /// <value>
        /// The device request threshold.
        /// </value>
        public int ThrottleDeviceRequestThreshold
        {
            get
            {
                int threshold;
                if (!int.TryParse(configFile.GetConfigItem("ThrottleDeviceRequestThreshold", "40", false), out threshold))
                {
                    threshold = 40;
                }

                return threshold;
            }
        }

        /// <summary>
        /// Gets whether or not fast credential search should be disabled.
        /// </summary>
        public bool DisableFastCredentialSearch
        {
            get { return configFile.GetConfigItem("DisableFastCredentialSearch", "false", true).Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase); }
        }

        public bool RequireRemoteEWSCSRFProtection {
             // This is backed by a static field, so setting it on one instance affects all
             // instances.
             get => requireRemoteEWSCSRFProtection;
             set => requireRemoteEWSCSRFProtection = value;
        }

        #endregion Properties 

        #region Methods 

        /// <summary>
        /// Gets the nullable int.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>either a nullable int or null</returns>
        private int? GetNullableInt(string key)
        {
            int i;
            // A missing, empty or non-numeric value gives null, never a default number.
            if (!string.IsNullOrEmpty(key) && int.TryParse(this.configFile.GetConfigItem(key, null, false), out i))
            {
                return i;
            }

            return null;
        }
        #endregion Methods 
    }
}
