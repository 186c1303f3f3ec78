using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.Connector.Base
{
    /// <summary>
    /// Public facade for accessing connector config via xml
    /// Some facts about the connector xml config:
    /// - keys are a Tuple(xmlFile, setting)
    /// - keys are unique
    /// - only settings in the hardcoded setting to file map can be stored
    /// </summary>
    public class ConfigHelper
    {
        // xml files 
        private static string primaryConfigFile;
        /// <summary>
        /// These file paths are static, so every ConfigHelper instance shares them, and each
        /// constructor call overwrites them.
        /// </summary>
        private static string eapDeviceLibFile;
        private static string eapNetworkLibFile;
        private static string eapLogConfigFile;
        private static string connectorServiceFile;
        private static string connectorBaseFile;
        private static string monitorServiceFile;
        private static string communicationLibraryFile;

        // Contains a Tuple of <xmlFile, setting> as key, and setting's value  
        private readonly Dictionary<Tuple<string, string>, string> settings;

        // Hardcoded map of setting to configFile
        private Dictionary<string, string> settingToFileMap;

        /// <summary>
        /// Maps a file path, or a placeholder, to whether its in-memory settings differ from what
        /// was last flushed.
        /// </summary>
        private readonly Dictionary<string, bool> needsFlush;

        /// <summary>
        /// Creates a ConfigHelper on <paramref name="configFiles"/>
        /// </summary>
        /// <param name="configFiles">Xml files to manage</param>
        public ConfigHelper(Collection<string> configFiles)
            : this(configFiles, new Dictionary<Tuple<string, string>, string>())
        {
        }

        /// <summary>
        /// Creates a ConfigHelper on <paramref name="configFiles"/> with <paramref name="settings"/>
        /// 
        /// Used by FilterToFile to subdivide a ConfigHelper
        /// </summary>
        /// <param name="configFiles">Xml files to manage</param>
        /// <param name="settings">Initialized settings</param>
        private ConfigHelper(Collection<string> configFiles, Dictionary<Tuple<string, string>, string> settings)
        {
            // At least one file is required. Passing an empty collection or null throws, as
            // decided by Guard.
            Guard.ArgumentListNotNullOrEmpty(configFiles, "configFiles");
            Guard.ArgumentNotNull(settings, "settings");

            // The given dictionary is kept by reference rather than copied, so later changes
            // through this helper land in it.
            this.settings = settings;

            // SingleOrDefault throws InvalidOperationException if two or more of the given paths
            // end with the same suffix, and returns null if none does. The suffix match is
            // ordinal, so it is case-sensitive: "eapdevicelib.dll.config" would not be recognised.
            primaryConfigFile = configFiles.SingleOrDefault(file => file.EndsWith("IXVEVO.JAMC.Config.xml", StringComparison.Ordinal));
            eapDeviceLibFile = configFiles.SingleOrDefault(file => file.EndsWith("EapDeviceLib.dll.config", StringComparison.Ordinal));
            eapNetworkLibFile = configFiles.SingleOrDefault(file => file.EndsWith("EapNetworkLib.dll.config", StringComparison.Ordinal));
            eapLogConfigFile = configFiles.SingleOrDefault(file => file.EndsWith("EapLogConfig.xml", StringComparison.Ordinal));
            connectorServiceFile = configFiles.SingleOrDefault(file => file.EndsWith("IXVEVO.Fms.Connector.Service.exe.config", StringComparison.Ordinal));
            connectorBaseFile = configFiles.SingleOrDefault(file => file.EndsWith("IXVEVO.Fms.Connector.Base.dll.config", StringComparison.Ordinal));
            monitorServiceFile = configFiles.SingleOrDefault(file => file.EndsWith("IXVEVO.Fms.Connector.Monitor.Service.exe.config", StringComparison.Ordinal));
            communicationLibraryFile = configFiles.SingleOrDefault(file => file.EndsWith("IXVEVO.Fms.CommunicationLibrary.dll.config", StringComparison.Ordinal));

            // A Dictionary rejects null keys and duplicate keys. Any file that is not in
            // configFiles would otherwise add null, so each one gets its own distinct placeholder
            // key instead. The primary file has no entry here. The indexer assignments in
            // AddOrUpdateSetting and Remove create its entry the first time one of its settings
            // changes.
            needsFlush = new Dictionary<string, bool>()
                        {
                            { eapDeviceLibFile ?? "unused.1", false },
                            { eapNetworkLibFile ?? "unused.2", false },
                            { eapLogConfigFile ?? "unused.3", false },
                            { connectorServiceFile ?? "unused.4", false },
                            { connectorBaseFile ?? "unused.5", false },
                            { monitorServiceFile ?? "unused.6", false },
                            { communicationLibraryFile ?? "unused.7", false },
                        };

            // Must run after the file fields above are assigned, because the map copies their
            // values at this moment. Any file missing from configFiles is stored as a null file
            // name for all of its settings.
            InitializeSettingToFileMap();
        }

        /// <summary>
        /// Determines if a setting is contained in our config
        /// </summary>
        /// <param name="setting">Setting to retrieve</param>
        /// <returns>if config contains setting</returns>
        public bool ContainsSetting(string setting)
        {
            Tuple<string, string> key = GetKeyForSetting(setting);
            // A null key means the setting is not in the hardcoded map. That case answers false
            // rather than throwing.
            return key != null && settings.ContainsKey(key);
        }

        /// <summary>
        /// Adds a setting to our config, or updates its value if it already exists
        /// </summary>
        /// <param name="setting">Setting to add or update</param>
        /// <param name="value">Value for setting</param>
        /// <returns>if setting was added or updated</returns>
        /// <remarks>config lazily written to file in Flush operation</remarks>
        public bool AddOrUpdateSetting(string setting, string value)
        {
            Tuple<string, string> key = GetKeyForSetting(setting);
            // The caller must pass a setting that is present in the hardcoded map. For any other
            // setting the key is null, and ContainsKey(null) throws ArgumentNullException.
            if (!settings.ContainsKey(key))
            {
                settings.Add(key, value);
                // Flags the owning file, not the setting, so one change marks the whole file for
                // rewriting.
                needsFlush[key.Item1] = true;
                return true;
            }

            // String inequality compares values ordinally. Writing the same value again leaves the
            // file's flush flag untouched and returns false.
            if (settings[key] != value)
            {
                settings[key] = value;
                needsFlush[key.Item1] = true;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Removes a setting from our config
        /// </summary>
        /// <param name="setting">The setting to remove</param>
        /// <remarks>config lazily written to file in Flush operation</remarks>
        public void Remove(string setting)
        {
            // An unmapped setting gives a null key here, and Remove(null) throws
            // ArgumentNullException.
            Tuple<string, string> key = GetKeyForSetting(setting);
            settings.Remove(key);
            // The file is marked dirty even if the setting was not stored, because
            // Dictionary.Remove simply returns false then.
            needsFlush[key.Item1] = true;
        }

        /// <summary>
        /// Builds the __uniqe__ setting value for device settings
        /// </summary>
        /// <param name="name">the device name</param>
        /// <param name="property">the device property name</param>
        /// <returns>__uniqe__ setting value</returns>
        public static string BuildUniqueSetting(string name, string property)
        {
            // Composes the key form used in the setting map. For example,
            // ("McoTranslationAppender", "maximumFileSize") gives
            // "McoTranslationAppender-maximumFileSize". GetXmlFriendlyValue reduces that back to
            // "maximumFileSize".
            return name + "-" + property;
        }

        /// <summary>
        /// Determines if <paramref name="fileName"/> needs to be flushed to file
        /// </summary>
        /// <param name="fileName">File to examine</param>
        /// <returns>value of needsFlush for <paramref name="fileName"/></returns>
        public bool NeedsFlush(string fileName)
        {
            // Unknown file names report false instead of throwing, so callers can ask about any
            // path.
            return needsFlush.ContainsKey(fileName) && needsFlush[fileName];
        }

        /// <summary>
        /// Sets flush value for <paramref name="setting"/> to false
        /// </summary>
        /// <param name="setting">Setting to set flush value</param>
        public void MarkFlushed(string setting)
        {
            // The argument is a file name used as a needsFlush key, despite the parameter name.
            // Unknown names are ignored.
            if (needsFlush.ContainsKey(setting))
            {
                needsFlush[setting] = false;
            }
        }

        /// <summary>
        /// Evaluates if our config contains the setting
        /// </summary>
        /// <param name="setting">Setting to evaluate</param>
        /// <returns>if our hardcoded map (setting to file) contains the setting as a key</returns>
        public bool ConfigSettingExists(string setting)
        {
            // Checks only whether the name is allowed by the map, not whether a value has been
            // stored for it.
            return settingToFileMap.ContainsKey(setting);
        }

        /// <summary>
        /// Value which determines if we are empty
        /// </summary>
        public bool IsEmpty
        {
            // True when no setting is stored, regardless of the flush flags.
            get { return !settings.Any(); }
        }

        /// <summary>
        /// <see cref="ConfigHelper"/> config keys
        /// </summary>
        public Dictionary<Tuple<string, string>, string>.KeyCollection Keys
        {
            // Returns the live key view, so adding or removing settings while enumerating it
            // throws InvalidOperationException.
            get { return settings.Keys; }
        }

        /// <summary>
        /// Retrieves the value of the passed in setting
        /// </summary>
        /// <returns>null if <paramref name="setting"/> not found, else returns value of <paramref name="setting"/></returns>
        public string GetValue(string setting)
        {
            // Returns null for settings outside the hardcoded map and for mapped settings that
            // were never added.
            Tuple<string, string> key = GetKeyForSetting(setting);

            // if null we haven't seen the setting
            if (key == null)
            {
                return null;
            }

            return settings.ContainsKey(key) ? settings[key] : null;
        }

        /// <summary>
        /// Generates a new ConfigHelper based only on settings for <paramref name="fileName"/>
        /// </summary>
        /// <returns><see cref="ConfigHelper"/></returns>
        public ConfigHelper FilterToFile(string fileName)
        {
            Dictionary<Tuple<string, string>, string> newSettings = new Dictionary<Tuple<string, string>, string>();
            foreach (Tuple<string, string> key in settings.Keys)
            {
                // Ordinary string equality, so fileName must match the stored path exactly,
                // including case and directory.
                if (key.Item1 == fileName)
                {
                    newSettings.Add(key, this.settings[key]);
                }
            }

            // The sub-helper holds only this file's settings and reuses the same Tuple key
            // instances. Its constructor runs again with a single file, so it needs the same
            // suffix checks to pass.
            return new ConfigHelper(new Collection<string> { fileName }, newSettings);
        }

        /// <summary>
        /// Converts a setting name to xml friendly name
        /// LiteDB doesnt handle key names with a '-' and neither do xml files
        /// </summary>
        /// <param name="setting">Setting to convert</param>
        /// <returns>xml friendly version of <paramref name="setting"/></returns>
        public static string GetXmlFriendlyValue(string setting)
        {
            if (setting != null && setting.Contains("-"))
            {
                // Only the text after the last '-' is kept.
                // "EapBindingAppender-maxSizeRollBackups" becomes "maxSizeRollBackups", "a-b-c"
                // becomes "c", and a trailing '-' gives an empty string.
                string[] splitArray = setting.Split('-');
                return splitArray.Last();
            }

            return setting;
        }

        /// <summary>
        /// Retrieves a dictionary key for our two part dictionary
        /// </summary>
        /// <param name="setting">Setting to look for</param>
        /// <returns>Tuple(filename, settingname) (null if we did not find the setting)</returns>
        private Tuple<string, string> GetKeyForSetting(string setting)
        {
            string file;
            // TryGetValue throws ArgumentNullException when setting is null.
            if (settingToFileMap.TryGetValue(setting, out file))
            {
                // The key pairs the owning file with the full composite setting name, for example
                // ("…EapLogConfig.xml", "Binding-level").
                return Tuple.Create(file, setting);
            }

            return null;
        }

        /// <summary>
        /// Hardcoded map of config setting to config file
        /// </summary>
        private void InitializeSettingToFileMap()
        {
            // Every storable setting must appear here exactly once, because the collection
            // initializer throws ArgumentException on a duplicate name. Lookups are
            // case-sensitive, so "deviceIdCacheEnabled" and "DeviceIdCacheEnabled" are different
            // settings.
            settingToFileMap = new Dictionary<string, string>
                                   {
                                       { "AskForWorkInterval", primaryConfigFile },
                                       { "AuthorizationKey", primaryConfigFile },
                                       { "CheckCertificateRevocations", primaryConfigFile },
                                       { "CleanupTimerIntervalInDays", primaryConfigFile },
                                       { "CloudProxyType", primaryConfigFile },
                                       { "CloudSignaling", primaryConfigFile },
                                       { "ConnectorGuid", primaryConfigFile },
                                       { "ConnectorId", primaryConfigFile },
                                       { "ContactInfo", primaryConfigFile },
                                       { "CredentialCallbackUri", primaryConfigFile },
                                       { "CustomerSetAskForWorkInterval", primaryConfigFile },
                                       { "CustomerSetPostWorkResultInterval", primaryConfigFile },
                                       { "CustomerSetSnmpRetries", primaryConfigFile },
                                       { "CustomerSetSnmpTimeout", primaryConfigFile },
                                       { "DeviceChangeCallbackUri", primaryConfigFile },
                                       { "DeviceListUri", primaryConfigFile },
                                       { "DeviceResultsUri", primaryConfigFile },
                                       { "DeviceResultsUriInterval", primaryConfigFile },
                                       { "DiscoveryResultsCount", primaryConfigFile },
                                       { "DiscoveryRouterHops", primaryConfigFile },
                                       { "DiscoveryUseAD", primaryConfigFile },
                                       { "EnableDefaultAutoDiscovery", primaryConfigFile },
                                       { "EnableDeviceAnnouncement", primaryConfigFile },
                                       { "EnableSDA", primaryConfigFile },
                                       { "EnableTestCert", primaryConfigFile },
                                       { "FirmwareImageCacheSizeInGB", primaryConfigFile },
                                       { "FirmwareUpgradeMaxConcurrent", primaryConfigFile },
                                       { "FirmwareUpgradeTimeout", primaryConfigFile },
                                       { "FmsLocation", primaryConfigFile },
                                       { "FmsVersion", primaryConfigFile },
                                       { "InstallerVersion", primaryConfigFile },
                                       { "InstallInfo", primaryConfigFile },
                                       { "InternalGeneratedEntropy", primaryConfigFile },
                                       { "IPAddressIsNotExposed", primaryConfigFile },
                                       { "IsvApiKey", primaryConfigFile },
                                       { "JamServicesUri", primaryConfigFile },
                                       { "LogFileDeletionDayInterval255Max", primaryConfigFile },
                                       { "MonitorLongDelay", primaryConfigFile },
                                       { "MonitorPort", primaryConfigFile },
                                       { "MonitorShortDelay", primaryConfigFile },
                                       { "MOPSTrace", primaryConfigFile },
                                       { "MVDeviceOids", primaryConfigFile },
                                       { "PostWorkResultInterval", primaryConfigFile },
                                       { "PostWorkResultRetries", primaryConfigFile },
                                       { "PreferredDns", primaryConfigFile },
                                       { "PrivacyStatement", primaryConfigFile },
                                       { "ProxyApiKey", primaryConfigFile },
                                       { "RealTimeEventsMaxConcurrent", primaryConfigFile },
                                       { "RegistrationKey", primaryConfigFile },
                                       { "RegistrationRetryDelay", primaryConfigFile },
                                       { "RestartCorrelationId", primaryConfigFile },
                                       { "RestartOperationId", primaryConfigFile },
                                       { "RestartDescriptor", primaryConfigFile },
                                       { "SignalingId", primaryConfigFile },
                                       { "SnmpRetries", primaryConfigFile },
                                       { "SnmpTimeout", primaryConfigFile },
                                       { "ThrottleDeviceRequests", primaryConfigFile },
                                       { "ThrottleDeviceRequestThreshold", primaryConfigFile },
                                       { "TraceOutgoingCommunications", primaryConfigFile },
                                       { "TraceXmpp", primaryConfigFile },
                                       { "UdpPort", primaryConfigFile },
                                       { "UpgradeConnectorOperationId", primaryConfigFile },
                                       { "UpgradeCorrelationId", primaryConfigFile },
                                       { "UpgradeDescriptor", primaryConfigFile },
                                       { "UpgradeOriginalVersion", primaryConfigFile },
                                       { "UpgradeTargetVersion", primaryConfigFile },
                                       { "UseMockDiscovery", primaryConfigFile },
                                       { "UsePingToCheckRouteToDevice", primaryConfigFile },
                                       { "ValidateCertificates", primaryConfigFile },
                                       { "WebApiPort", primaryConfigFile },
                                       { "WebProxyInformation", primaryConfigFile },
                                       { "WebProxyPassword", primaryConfigFile },
                                       { "WebProxyUserName", primaryConfigFile },
                                       { "WebUIUrls", primaryConfigFile },
                                       { "XmppIbbBlockSizeBytes", primaryConfigFile },
                                       { "DisableFastCredentialSearch", primaryConfigFile },
                                       { "deviceIdCacheEnabled", eapDeviceLibFile },
                                       { "eapCRLURLTimeout", eapNetworkLibFile },
                                       { "EapDeviceLibAppender-maximumFileSize", eapLogConfigFile },
                                       { "EapDeviceLibAppender-maxSizeRollBackups", eapLogConfigFile },
                                       { "EapBindingAppender-maximumFileSize", eapLogConfigFile },
                                       { "EapBindingAppender-maxSizeRollBackups", eapLogConfigFile },
                                       { "EapResultsAppender-maximumFileSize", eapLogConfigFile },
                                       { "EapResultsAppender-maxSizeRollBackups", eapLogConfigFile },
                                       { "EapNetworkLibAppender-maximumFileSize", eapLogConfigFile },
                                       { "EapNetworkLibAppender-maxSizeRollBackups", eapLogConfigFile },
                                       { "EapMpsBillingAppender-maximumFileSize", eapLogConfigFile },
                                       { "EapMpsBillingAppender-maxSizeRollBackups", eapLogConfigFile },
                                       { "EapWsEventingAppender-maximumFileSize", eapLogConfigFile },
                                       { "EapWsEventingAppender-maxSizeRollBackups", eapLogConfigFile },
                                       { "McoTranslationAppender-maximumFileSize", eapLogConfigFile },
                                       { "McoTranslationAppender-maxSizeRollBackups", eapLogConfigFile },
                                       { "EapDeviceLibrary-level", eapLogConfigFile },
                                       { "Binding-level", eapLogConfigFile },
                                       { "Pipeline-level", eapLogConfigFile },
                                       { "EapNetworkLib-level", eapLogConfigFile },
                                       { "EapMPSBilling-level", eapLogConfigFile },
                                       { "McoTranslation-level", eapLogConfigFile },
                                       { "ServicePerformanceAppender-maximumFileSize", connectorServiceFile },
                                       { "ServicePerformanceAppender-maxSizeRollBackups", connectorServiceFile },
                                       { "ServiceRollingFile-maximumFileSize", connectorServiceFile },
                                       { "ServiceRollingFile-maxSizeRollBackups", connectorServiceFile },
                                       { "ServiceRollingFile-level", connectorServiceFile },
                                       { "BasePerformanceAppender-maximumFileSize", connectorBaseFile },
                                       { "BasePerformanceAppender-maxSizeRollBackups", connectorBaseFile },
                                       { "BaseRollingFile-maximumFileSize", connectorBaseFile },
                                       { "BaseRollingFile-maxSizeRollBackups", connectorBaseFile },
                                       { "BaseRollingFile-level", connectorBaseFile },
                                       { "MonitorRollingFile-maximumFileSize", monitorServiceFile },
                                       { "MonitorRollingFile-maxSizeRollBackups", monitorServiceFile },
                                       { "MonitorRollingFile-level", monitorServiceFile },
                                       { "DefaultTimeoutMilliseconds", communicationLibraryFile },
                                       { "DefaultNumberRetries", communicationLibraryFile },
                                       { "DefaultPingTimeoutMilliseconds", communicationLibraryFile },
                                       { "CommunicationRollingFile-maximumFileSize", communicationLibraryFile },
                                       { "CommunicationRollingFile-maxSizeRollBackups", communicationLibraryFile },
                                       { "CommunicationRollingFile-level", communicationLibraryFile },
                                   };
        }
    }
}
