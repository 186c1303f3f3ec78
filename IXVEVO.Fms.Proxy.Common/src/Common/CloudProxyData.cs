/*
 * Presents the proxy's configuration and identity as typed properties, mostly backed by string
 * items in an IConfigFile, with contact info and XMPP settings stored there as XML text. The
 * larger getters build outgoing messages from the smaller properties: CloudProxyIdentificationData
 * combines network data, contacts, install info, the registration key and the capability list, and
 * CloudProxyConfigurationData pairs the proxy ID with the authorization key and XMPP settings. The
 * CloudProxyConfigurationData setter stores the key and XmppConfig only when the response's ID
 * matches this proxy's ID. For proxies whose type is RMShim, the registration key and install info
 * come from RMApplianceInfo instead of the config file. Flags read as true only for a
 * case-insensitive "True", and integer settings read as null when they are missing or do not
 * parse.
 */
using System;
using System.Net;
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Utility;
using System.Globalization;

namespace IXVEVO.Fms.Proxy.Common
{
    public class CloudProxyData : ICloudProxyData
    {
        /// <summary>
        /// Stamped onto every deserialized contact and onto NetworkInformation; this is separate
        /// from the "Version" config item that CloudProxyIdentificationData reports.
        /// </summary>
        private const string cloudProxyVersion = "0.1.2";

        private IConfigFile configFile;
        private ICloudProxyInfo proxyInfo;
        private ILocalNetworkInfo localNetworkInfo;
        private ICloudProxyAuditLogger log;
        /// <summary>
        /// Created in the constructor and read only when the proxy type is RMShim, for the customer
        /// PIN and serial number.
        /// </summary>
        private RMApplianceInfo rmaInfo;

        /// <summary>
        /// Lazy cache for TraceOutgoingCommunications: null until the first read, then fixed for
        /// this instance, so later edits to the config item are not seen.
        /// </summary>
        private bool? traceComm = null;
        /// <summary>
        /// Capability list reported to the server inside CloudProxyIdentificationData.
        /// </summary>
        private Capability[] capabilities = new Capability[] {
            Capability.webproxy,
            Capability.config,
            Capability.fms_connect,
            Capability.rm_reachability,
            Capability.sw_upload,
            Capability.time_for_all_upgrade
            };
    
        private const string compName = "IXVEVO.Fms.Proxy.CloudProxyData";

        public CloudProxyData(IConfigFile configFile, ICloudProxyInfo proxyInfo, ILocalNetworkInfo localNetworkInfo, 
                                ICloudProxyAuditLogger log)
        {
            this.configFile = configFile;
            this.proxyInfo = proxyInfo;
            this.localNetworkInfo = localNetworkInfo;
            this.log = log;
            rmaInfo = new RMApplianceInfo();
        }

        public ContactInfo ContactInfo
        {
            get
            {
                // A missing or empty item gives an empty Contact array rather than null, so
                // callers can enumerate the result without a null check.
                string xml = configFile.GetConfigItem("ContactInfo", null, false);
                if (!string.IsNullOrEmpty(xml))
                {
                    ContactInfo result = xml.XmlDeserialize<ContactInfo>();

                    // make sure the correct version is in there
                    foreach (var contact in result.Contact)
                    {
                        // Overwrites any version stored in the XML, so each returned contact
                        // reports cloudProxyVersion.
                        contact.Version = cloudProxyVersion;
                    }

                    return result;
                }

                // return an empty contact
                return new ContactInfo { Contact = new Contact[] { } };
            }
            set
            {
                // A null value is ignored, so this setter cannot clear the stored contacts.
                if (value != null)
                {
                    configFile.SetConfigItem("ContactInfo", value.XmlSerialize());
                }
            }
        }

        public NetworkInformation NetworkInformation
        {
            get
            {
                NetworkInformation networkInfo = new NetworkInformation();

                networkInfo.Hostname = localNetworkInfo.HostName;
                // The array is sized from LocalIPAddresses.Count before the loop, and the loop
                // fills it by position; for example, two addresses land in slots 0 and 1.
                networkInfo.IPAddress = new string[localNetworkInfo.LocalIPAddresses.Count];
                networkInfo.Version = cloudProxyVersion;

                int count = 0;
                foreach (IPAddress address in localNetworkInfo.LocalIPAddresses)
                {
                    networkInfo.IPAddress[count] = address.ToString();
                    ++count;
                }

                // Only the NetworkInformationWebProxy part of the current web proxy settings is
                // copied.
                networkInfo.WebProxy = proxyInfo.WebProxyInformation.NetworkInformationWebProxy;

                return networkInfo;
            }
        }

        public WebProxyInformation WebProxyInformation
        {
            get { return proxyInfo.WebProxyInformation; }
            set { proxyInfo.WebProxyInformation = value; }
        }
        
        public CloudProxyIdentification CloudProxyIdentificationData
        {
            get
            {
                CloudProxyIdentification cloudProxyIdentification = new CloudProxyIdentification();
                cloudProxyIdentification.CloudProxyID = configFile.GetConfigItem("CloudProxyId", null, false);
                // Goes through the RegistrationKey property, so an RMShim proxy reports a
                // generated key, not the stored one.
                cloudProxyIdentification.RegistrationKey = RegistrationKey;
                cloudProxyIdentification.AssociatedCloudProxyID = CloudProxyIdentificationAssociatedCloudProxyID.None;
                // The same "Version" item also fills CloudProxyVersion below.
                cloudProxyIdentification.Version = configFile.GetConfigItem("Version", null, false);

                CloudProxyInformation cloudProxyInformation = new CloudProxyInformation();
                cloudProxyInformation.NetworkInformation = NetworkInformation;
                cloudProxyInformation.ContactInfo = ContactInfo.Contact;
                cloudProxyInformation.InstallInfo = InstallInfo;
                cloudProxyInformation.CloudProxyVersion = configFile.GetConfigItem("Version", null, false);
                // The Specified flag is set only together with a value, so a proxy with no type
                // leaves the field marked unspecified.
                if (proxyInfo.CloudProxyType != null)
                {
                    cloudProxyInformation.CloudProxyType = proxyInfo.CloudProxyType.Value;
                    cloudProxyInformation.CloudProxyTypeSpecified = true;
                }
                cloudProxyInformation.PrivacyStatement = configFile.GetConfigItem("PrivacyStatement", null, false);
                cloudProxyInformation.PersonalDataRightsNotice = configFile.GetConfigItem("PersonalDataRightsNotice", null, false);
                
                cloudProxyInformation.CapabilityInfo = new CapabilityInfo();
                cloudProxyInformation.CapabilityInfo.Capability = capabilities;
                
                cloudProxyIdentification.CloudProxyInformation = cloudProxyInformation;
                

                return cloudProxyIdentification;
            }
        }

        public bool IsRegistered
        {
            get
            {
                // Registration depends only on whether an authorization key exists; the
                // CloudProxyConfigurationData setter stores that key.
                return proxyInfo.AuthorizationKey != null;
            }
        }


        public bool TraceXmpp
        {
            get
            {
                // Read fresh on each access and defaults to "false"; any text other than "True"
                // (ignoring case) means false.
                string val = configFile.GetConfigItem("TraceXmpp", "false", false);
                return val.Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase);
            }
        }

        public bool TraceOutgoingCommunications
        {
            get
            {
                // The first access reads the config file; later accesses return the cached result.
                if (!traceComm.HasValue)
                {
                    string val = configFile.GetConfigItem("TraceOutgoingCommunications", bool.FalseString);
                    traceComm = val.Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase);
                }
                return traceComm.Value;
            }
        }

        public string CustomerPin
        {
            get
            {
                return configFile.GetConfigItem("CustomerPin", "", false);
            }
            set
            {
                configFile.SetConfigItem("CustomerPin", value);
            }
        }

        public Uri BoshUri
        {
            get
            {
                // Requires a stored XmppConfig, because its ServerHostname builds the default of
                // port 80 and path /http-bind.
                string host = XmppConfig.ServerHostname;
                string defaultValue = string.Format(CultureInfo.InvariantCulture, "http://{0}:80/http-bind", host);
                
                // A stored value overrides the default; the Uri constructor throws if the stored
                // text is not a valid absolute URI.
                Uri result = new Uri(configFile.GetConfigItem("BoshUri", defaultValue, true));
                return result;
            }
            set
            {
                if (value != null)
                {
                    configFile.SetConfigItem("BoshUri", value.ToString());
                }
            }
        }

        public CloudProxyConfiguration CloudProxyConfigurationData
        {
            get
            {
                CloudProxyConfiguration cloudProxyConfigurationData = new CloudProxyConfiguration();

                // The Guid's string form is what the setter later parses back with new Guid to
                // compare IDs.
                cloudProxyConfigurationData.CloudProxyID = proxyInfo.ProxyId.ToString();
                cloudProxyConfigurationData.AuthenticationKey = proxyInfo.AuthorizationKey;
                cloudProxyConfigurationData.XmppConfig = XmppConfig;
                return cloudProxyConfigurationData;
            }
            set
            {
                if (value == null)
                {
                    log.LogError(compName, "CloudProxyConfigurationData response was null");
                    return;
                }

                // Only a response addressed to this proxy changes state; a mismatch is logged and
                // dropped, and new Guid throws if CloudProxyID is null or not a GUID.
                if (proxyInfo.ProxyId != new Guid(value.CloudProxyID))
                {
                    log.LogError(compName, "CloudProxyConfigurationData response was not for us: " + value.CloudProxyID);
                    return;
                }

                // The key is stored before the XMPP settings; a response whose XmppConfig is null
                // passes null to SetConfigItem through the XmppConfig setter.
                proxyInfo.AuthorizationKey = value.AuthenticationKey;

                XmppConfig = value.XmppConfig;
            }
        }

        public string FmsLocation
        {
            get { return configFile.GetConfigItem("FmsLocation", null); }
        }

        public XmppConfig XmppConfig
        {
            get
            {
                // A missing or empty item gives null, which CloudProxyConfigurationData passes on
                // as is.
                string value = configFile.GetConfigItem("XmppConfig", null);
                if (string.IsNullOrEmpty(value))
                {
                    return null;
                }
                return value.XmlDeserialize<XmppConfig>();

            }
            set
            {
                // A null value is written as a null item instead of serialized XML.
                string xml = (value != null) ? value.XmlSerialize() : null;
                configFile.SetConfigItem("XmppConfig", xml);
            }
        }

        public bool ValidateCertificates
        {
            get {
                // Defaults to true when the item is absent; only "True" (ignoring case) reads as
                // true.
                string val = configFile.GetConfigItem("ValidateCertificates", bool.TrueString);
                return val.Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase);
            }
            set
            {
                configFile.SetConfigItem("ValidateCertificates", value ? bool.TrueString : bool.FalseString);
            }
        }

        public bool CheckCertificateRevocations
        {
            get
            {
                // Same parsing and default as ValidateCertificates.
                string val = configFile.GetConfigItem("CheckCertificateRevocations", bool.TrueString);
                return val.Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase);
            }
            set
            {
                configFile.SetConfigItem("CheckCertificateRevocations", value ? bool.TrueString : bool.FalseString);
            }
        }

        public string RegistrationKey
        {
            get
            {
                // An RMShim proxy derives its key from the appliance PIN and serial number; values
                // written through the setter are then never read back.
                if(proxyInfo.CloudProxyType != null)
                {
                    if(proxyInfo.CloudProxyType.Value == CloudProxyInformationCloudProxyType.RMShim)
                    {
                        return RegistrationKeyUtility.GenerateRegistrationKey(rmaInfo.CustomerPin, rmaInfo.SerialNumber);
                    }
                }
                return configFile.GetConfigItem("RegistrationKey", null, false);
            }
            set
            {
                configFile.SetConfigItem("RegistrationKey", value);
            }
        }

        public string InstallInfo
        {
            get
            {
                if (proxyInfo.CloudProxyType != null)
                {
                    if (proxyInfo.CloudProxyType.Value == CloudProxyInformationCloudProxyType.RMShim)
                    {
                        // For RMShim the result is the text "Serial Number: " followed by the
                        // appliance serial number, and any stored InstallInfo is ignored.
                        return "Serial Number: " + rmaInfo.SerialNumber;
                    }
                }
                return configFile.GetConfigItem("InstallInfo", null, false);
            }
            set
            {
                configFile.SetConfigItem("InstallInfo", value);
            }
        }

        public int? CleanupTimerIntervalInDays
        {
            get
            {
                // Null when the item is missing or not an integer.
                return GetNullableInt("CleanupTimerIntervalInDays");
            }
            set
            {
                // Only non-null values are written, so assigning null keeps the stored number; the
                // invariant culture keeps the text parseable on read.
                if (value.HasValue && value.HasValue)
                {
                    this.configFile.SetConfigItem("CleanupTimerIntervalInDays", value.Value.ToString(CultureInfo.InvariantCulture));
                }
            }
        }

        public int? XmppPingTimeoutSec
        {
            get
            {
                return GetNullableInt("XmppPingTimeoutSec");
            }
            set
            {
                if (value.HasValue && value.HasValue)
                {
                    this.configFile.SetConfigItem("XmppPingTimeoutSec", value.Value.ToString(CultureInfo.InvariantCulture));
                }
            }
        }

        public int? XmppIbbBlockSizeBytes
        {
            get
            {
                return GetNullableInt("XmppIbbBlockSizeBytes");
            }
            set
            {
                if (value.HasValue && value.HasValue)
                {
                    this.configFile.SetConfigItem("XmppIbbBlockSizeBytes", value.Value.ToString(CultureInfo.InvariantCulture));
                }
            }
        }

        public int? XmppIbbTimeoutSec
        {
            get
            {
                return GetNullableInt("XmppIbbTimeoutSec");
            }
            set
            {
                if (value.HasValue && value.HasValue)
                {
                    this.configFile.SetConfigItem("XmppIbbTimeoutSec", value.Value.ToString(CultureInfo.InvariantCulture));
                }
            }
        }

        private int? GetNullableInt(string key)
        {
            // A null or empty key returns null without reading the config file.
            if(!string.IsNullOrEmpty(key))
            {
                int result;
                var text = this.configFile.GetConfigItem(key, null, false);
                // TryParse returns false for null or non-numeric text, so "30" gives 30 while a
                // missing item or "abc" gives null.
                if (int.TryParse(text, out result))
                {
                    return result;
                }
            }
            return null;
        }
    }
}
