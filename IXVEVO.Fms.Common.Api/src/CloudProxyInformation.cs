namespace IXVEVO.Fms.Common.Api.Proxy
{
    /// <summary>
    /// What a connector reports about itself on registration and on each information update.
    /// </summary>
    public class CloudProxyInformation
    {
        public NetworkInformation NetworkInformation { get; set; }

        public string InstallInfo { get; set; }

        public string CloudProxyVersion { get; set; }

        public string LanguageTag { get; set; }

        public int UtcOffsetMinutes { get; set; }

        public bool DeviceListMode { get; set; }

        /// <summary>
        /// A bool cannot be absent, so this flag is what says whether DeviceListMode carries a
        /// value; false alone means nothing.
        /// </summary>
        public bool DeviceListModeSpecified { get; set; }

        public CloudProxyInformationCloudProxyType CloudProxyType { get; set; }

        /// <summary>
        /// CloudProxyType reads as HPJam, the zero member, when unset; only this flag tells a real
        /// HPJam from no value.
        /// </summary>
        public bool CloudProxyTypeSpecified { get; set; }

        public string PrivacyStatement { get; set; }

        public string PersonalDataRightsNotice { get; set; }

        public CapabilityInfo CapabilityInfo { get; set; }

        public string UpdateReason { get; set; }

        public Contact[] ContactInfo { get; set; }
    }

    public enum CloudProxyInformationCloudProxyType
    {
        HPJam,
        IsvCloud,
        CloudProxy,
        Appliance,
        RMA,
        RMShim
    }

    public class CapabilityInfo
    {
        public Capability[] Capability { get; set; }
    }

    public enum Capability
    {
        DeviceManagement,
        Discovery,
        EWSProxy,
        HTTPProtocol,
        Monitoring,
        RemoteInstall,
        WebUI,
        webproxy,
        config,
        fms_connect,
        rm_reachability,
        sw_upload,
        time_for_all_upgrade
    }
}
