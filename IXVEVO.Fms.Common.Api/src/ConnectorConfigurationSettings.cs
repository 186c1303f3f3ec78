namespace IXVEVO.Fms.Common.Api.Proxy
{
    /// <summary>
    /// The settings the cloud holds for a connector (GET /ProxyAPI/Settings/ConnectorConfig).
    /// </summary>
    public class ConnectorConfigurationSettings
    {
        /// <summary>
        /// Intervals, counts, retries and timeouts arrive as text, so parsing and range checks fall
        /// to whatever applies them.
        /// </summary>
        public string AskForWorkInterval { get; set; }

        public string ConnectorId { get; set; }

        public string DiscoveryResultsCount { get; set; }

        public string DiscoveryRouterHops { get; set; }

        public bool DiscoveryUseAD { get; set; }

        public bool DnsPreferred { get; set; }

        public bool EnableDeviceAnnouncement { get; set; }

        public bool EnableTestCert { get; set; }

        public bool ExtendedFmxFlag { get; set; }

        public string JamServicesUri { get; set; }

        /// <summary>
        /// A list of key/value pairs rather than a dictionary, so the same key can appear more than
        /// once.
        /// </summary>
        public ConnectorConfigurationSettingsItem[] MVDeviceOids { get; set; }

        public string PostWorkResultInterval { get; set; }

        public bool RemoteEWSCSRFProtectionFlag { get; set; }

        public bool SdaFlag { get; set; }

        public string SnmpRetry { get; set; }

        public string SnmpTimeout { get; set; }
    }

    /// <summary>
    /// The settings a connector applied, sent back with PUT /ProxyAPI/Settings/UpdateConnectorConfig,
    /// including the values the customer set locally.
    /// </summary>
    public class ConnectorConfigSettingsResults
    {
        public string AskForWorkInterval { get; set; }

        public string PostWorkResultInterval { get; set; }

        public string SnmpRetry { get; set; }

        public string SnmpTimeout { get; set; }

        public string ConnectorId { get; set; }

        public bool EnableDeviceAnnouncement { get; set; }

        public bool DnsPreferred { get; set; }

        public bool SdaFlag { get; set; }

        public bool EnableTestCert { get; set; }

        public string JamServicesUri { get; set; }

        /// <summary>
        /// The CustomerSet values sit beside the applied ones above, so both the applied setting
        /// and the locally chosen one are reported.
        /// </summary>
        public string CustomerSetAskForWorkInterval { get; set; }

        public string CustomerSetPostWorkResultInterval { get; set; }

        public string CustomerSetSnmpRetry { get; set; }

        public string CustomerSetSnmpTimeout { get; set; }
    }

    public class ConnectorConfigurationSettingsItem
    {
        public string key { get; set; }

        public string value { get; set; }
    }
}
