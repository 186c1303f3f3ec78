/*
 * Collects the names under which settings are stored in the configuration file, as string
 * constants used by CloudProxyInfo and ConfigFile; the private constructor prevents instances.
 * Each constant's text becomes an XML property name on disk, so changing a value orphans items
 * already saved under the old name.
 */
namespace IXVEVO.Fms.Proxy.Common
{
    public sealed class ConfigFilePropertyNames
    {
        public const string CloudProxyId = "CloudProxyId";
        public const string AuthorizationKey = "AuthorizationKey";
        public const string FmsLocation = "FmsLocation";
        public const string FmsVersion = "FmsVersion";
        public const string RegistrationKey = "RegistrationKey";
        public const string XmppConfig = "XmppConfig";
        /// <summary>
        /// Stored under the key "Version", not under the constant's own name.
        /// </summary>
        public const string CloudProxyVersion = "Version";
        public const string InstallInfo = "InstallInfo";
        public const string ContactInfo = "ContactInfo";
        public const string UseMockDiscovery = "UseMockDiscovery";
        public const string ValidateCertificates = "ValidateCertificates";
        public const string CheckCertificateRevocations = "CheckCertificateRevocations";
        public const string WebProxyInformation = "WebProxyInformation";
        public const string WebProxyUserName = "WebProxyUserName";
        public const string WebProxyPassword = "WebProxyPassword";
        public const string PrivacyStatement = "PrivacyStatement";
        public const string PersonalDataRightsNotice = "PersonalDataRightsNotice";
        public const string CloudProxyType = "CloudProxyType";
        public const string XmppPingTimeoutSec = "XmppPingTimeoutSec";
        public const string XmppIbbBlockSizeBytes = "XmppIbbBlockSizeBytes";
        public const string XmppIbbTimeoutSec = "XmppIbbTimeoutSec";
        /// <summary>
        /// Internal, so only this assembly can name it; ConfigFile's public get and set ignore this
        /// item and reach it only through private accessors.
        /// </summary>
        internal const string InternalGeneratedEntropy = "InternalGeneratedEntropy";
        public const string TraceXmpp = "TraceXmpp";
        public const string CustomerPin = "CustomerPin";
        public const string MaxJaccCacheSize = "MaxJaccCacheSize";
        public const string CleanupTimerIntervalInDays = "CleanupTimerIntervalInDays";
        public const string TraceOutgoingCommunications = "TraceOutgoingCommunications";
        public const string BoshUri = "BoshUri";

        private ConfigFilePropertyNames()
        {
        }
    }
}
