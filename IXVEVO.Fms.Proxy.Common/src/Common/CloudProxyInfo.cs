/*
 * Exposes the cloud proxy's identity, authorization key, FMS location and version, proxy type and
 * outbound web proxy settings as typed properties over an IConfigFile. Each access reads or writes
 * the store directly, with no local caching. Secrets such as the authorization key and the proxy
 * user name and password go through the store's encrypted get and set, while other values are
 * plain strings. WebProxyInformation yields either the stored description or one built from RMA
 * appliance data, and WebProxy turns that description into an IWebProxy, falling back to the
 * system proxy. Change notifications from the store are re-raised as this object's Changed event.
 */
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Utility;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Net;

namespace IXVEVO.Fms.Proxy.Common
{
    public class CloudProxyInfo : ICloudProxyInfo
    {
        /// <summary>
        /// Passed as the default by Version; the two-argument GetConfigItem writes it into the
        /// store on the first read when no version is stored.
        /// </summary>
        const string defaultCloudProxyVersion = "0.1.2";

        readonly IConfigFile configFile;

        /// <summary>
        /// Created once in the constructor and consulted by WebProxyInformation only when
        /// CloudProxyType is RMA.
        /// </summary>
        private RMApplianceInfo rmaInfo;
        public CloudProxyInfo(IConfigFile configFile)
        {
            Guard.ArgumentNotNull(configFile, "configFile");

            this.configFile = configFile;
            // Subscribes before any property is read, so every Changed raised by the store reaches
            // OnChanged and is re-raised to this object's subscribers.
            this.configFile.Changed += (new EventHandler(this.OnChanged));
            this.rmaInfo = new RMApplianceInfo();
        }

        public event EventHandler Changed;

        /// <summary>
        /// Re-raises the store's event with this object as sender and the original event arguments
        /// unchanged.
        /// </summary>
        protected virtual void OnChanged(object sender, EventArgs e)
        {
            if (this.Changed != null)
            {
                this.Changed(this, e);
            }
        }

        public Guid ProxyId
        {
            get
            {
                Guid proxyId;
                // Reads without writing a default; a missing item returns Guid.Empty and nothing
                // is persisted.
                string value = this.configFile.GetConfigItem(ConfigFilePropertyNames.CloudProxyId, null);
                if (value != null)
                {
                    // The Guid constructor throws FormatException if the stored text is not a
                    // GUID.
                    proxyId = new Guid(value);
                    // A stored all-zero GUID is replaced by a fresh GUID that is written back, so
                    // later reads return that same new id.
                    if (proxyId == Guid.Empty)
                    {
                        proxyId = Guid.NewGuid();
                        this.configFile.SetConfigItem(ConfigFilePropertyNames.CloudProxyId, proxyId.ToString());
                    }
                }
                else
                {
                    proxyId = Guid.Empty;
                }
                return proxyId;
            }
            set
            {
                this.configFile.SetConfigItem(ConfigFilePropertyNames.CloudProxyId, value.ToString());
            }
        }

        public byte[] AuthorizationKey
        {
            get
            {
                // The key is kept as encrypted Base64 text; null or empty decrypted text yields
                // null rather than an empty array.
                string authzKeyAsString = this.configFile.GetDecryptedConfigItem(ConfigFilePropertyNames.AuthorizationKey, null, false);

                if (string.IsNullOrEmpty(authzKeyAsString))
                {
                    return null;
                }

                return Convert.FromBase64String(authzKeyAsString);
            }
            set
            {
                string valueStr = null;
                if (value != null)
                {
                    valueStr = Convert.ToBase64String(value);
                }

                // A null key is forwarded as null, which in ConfigFile removes the item from the
                // file.
                this.configFile.SetEncryptedConfigItem(ConfigFilePropertyNames.AuthorizationKey, valueStr);
            }
        }

        public string FmsLocation
        {
            get
            {
                // No default is written, so an absent location returns null.
                return this.configFile.GetConfigItem(ConfigFilePropertyNames.FmsLocation, null);
            }
            set
            {
                this.configFile.SetConfigItem(ConfigFilePropertyNames.FmsLocation, value);
            }
        }

        public string FmsVersion
        {
            get
            {
                return this.configFile.GetConfigItem(ConfigFilePropertyNames.FmsVersion, null);
            }
        }

        public string Version
        {
            get
            {
                // Uses the overload that adds defaults, so reading Version on a store without it
                // persists "0.1.2".
                return this.configFile.GetConfigItem(ConfigFilePropertyNames.CloudProxyVersion, defaultCloudProxyVersion);
            }
            set
            {
                this.configFile.SetConfigItem(ConfigFilePropertyNames.CloudProxyVersion, value);
            }
        }

        public CloudProxyInformationCloudProxyType? CloudProxyType
        {
            get
            {
                string cloudProxyType = this.configFile.GetConfigItem(ConfigFilePropertyNames.CloudProxyType, null, false);
                // Only an exact, case-sensitive match to an enum member name is parsed, so numeric
                // text, different casing or unknown names return null instead of reaching
                // Enum.Parse.
                if (!string.IsNullOrEmpty(cloudProxyType) && Enum.GetNames(typeof(CloudProxyInformationCloudProxyType)).Contains(cloudProxyType, StringComparer.Ordinal))
                {
                    return (CloudProxyInformationCloudProxyType)Enum.Parse(typeof(CloudProxyInformationCloudProxyType), cloudProxyType);
                }
                return null;
            }
            set
            {
                // A null value is stored as an empty string via Nullable.ToString, which the
                // getter then reads back as null.
                this.configFile.SetConfigItem(ConfigFilePropertyNames.CloudProxyType, value.ToString());
            }
        }

        public IWebProxy WebProxy
        {
            get
            {
                // if configured, set the network proxy to the webproxy
                // the user will need to configure this if they need to use a proxy to go outside of their networks

                IWebProxy webproxy = new LocalNetworkInfo().SystemWebProxy;
                // Credentials come from the encrypted store items, not from WebProxyInformation's
                // UserName and Password; either may be null.
                string username = this.configFile.GetDecryptedConfigItem(ConfigFilePropertyNames.WebProxyUserName, null, false);
                string password = this.configFile.GetDecryptedConfigItem(ConfigFilePropertyNames.WebProxyPassword, null, false);
                WebProxyInformation webproxyConfig = this.WebProxyInformation;
                // WebProxyInformation returns a default object rather than null when nothing is
                // stored, so this block runs whenever its getter completes.
                if (webproxyConfig != null)
                {
                    switch (webproxyConfig.WebProxySelection)
                    {
                        case WebProxySelection.UseDefault:
                            // webproxy already exists
                            break;

                        case WebProxySelection.UseAutoConfigScript:
                            if (webproxyConfig.AutoConfigServer != null)
                            {
                                // The auto-config server string is parsed as a Uri and used as the
                                // proxy address; the Uri constructor throws on malformed text.
                                webproxy = new WebProxy(new Uri(webproxyConfig.AutoConfigServer));
                            }
                            break;

                        case WebProxySelection.UseUserDefined:
                            // Both a non-empty server and a positive port are required; otherwise
                            // the system proxy from above is kept, for example when the port is 0.
                            if (!string.IsNullOrEmpty(webproxyConfig.UserDefinedServer) &&
                                webproxyConfig.UserDefinedPort > 0)
                            {
                                webproxy = new WebProxy(webproxyConfig.UserDefinedServer, webproxyConfig.UserDefinedPort);
                            }
                            break;

                        default:
                            break;
                    }
                    if (webproxyConfig.UseCredentials)
                    {
                        // Credentials are set on whichever proxy was chosen, including the system
                        // proxy for UseDefault.
                        webproxy.Credentials = new NetworkCredential(username, password);
                    }
                }
                return webproxy;
            }
        }

        [SuppressMessage("Microsoft.Performance", "CA1820:TestForEmptyStringsUsingStringLength")]
        public WebProxyInformation WebProxyInformation
        {
            get
            {
                // An RMA proxy type with both host and port present in the RMA appliance info
                // takes precedence over the stored settings entirely.
                if (this.CloudProxyType != null &&
                    this.CloudProxyType == CloudProxyInformationCloudProxyType.RMA &&
                    !string.IsNullOrEmpty(rmaInfo.ProxyHost) &&
                    !string.IsNullOrEmpty(rmaInfo.ProxyPort))
                {
                    WebProxyInformation webproxy = new WebProxyInformation
                    {
                        WebProxySelection = WebProxySelection.UseUserDefined,
                        UserDefinedServer = rmaInfo.ProxyHost,
                        UserDefinedPort = int.Parse(rmaInfo.ProxyPort, CultureInfo.CurrentCulture)
                    };

                    if (!string.IsNullOrEmpty(rmaInfo.ProxyUser))
                    {
                        webproxy.UserName = rmaInfo.ProxyUser;
                    }
                    if (!string.IsNullOrEmpty(rmaInfo.ProxyPass))
                    {
                        webproxy.Password = rmaInfo.ProxyPass;
                    }
                    return webproxy;
                }

                // The stored XML holds no credentials, since the setter strips them before
                // serializing.
                string webproxyStr = this.configFile.GetConfigItem(ConfigFilePropertyNames.WebProxyInformation, null, false);
                if (string.IsNullOrEmpty(webproxyStr))
                {
                    return new WebProxyInformation();
                }

                // A deserializer result of null is replaced below, so callers always get an
                // object.
                WebProxyInformation webProxy = webproxyStr.XmlDeserialize<WebProxyInformation>();

                if (webProxy == null)
                {
                    webProxy = new WebProxyInformation();
                }
                string username = this.configFile.GetDecryptedConfigItem(ConfigFilePropertyNames.WebProxyUserName, null, false);
                string password = this.configFile.GetDecryptedConfigItem(ConfigFilePropertyNames.WebProxyPassword, null, false);
                // IsUserStored only reports that at least one encrypted credential item exists;
                // the values themselves are not copied into the returned object.
                if (username != null || password != null)
                {
                    webProxy.IsUserStored = true;
                }
                else
                {
                    webProxy.IsUserStored = false;
                }
                return webProxy;
            }
            set
            {
                if (value != null)
                {
                    try
                    {
                        // Credentials are removed only when UseCredentials is off and both strings
                        // are exactly empty; a null UserName or Password falls to the else branch
                        // and leaves that stored item untouched.
                        if (!value.UseCredentials && value.UserName == string.Empty && value.Password == string.Empty)
                        {
                            this.configFile.SetEncryptedConfigItem(ConfigFilePropertyNames.WebProxyUserName, null);
                            this.configFile.SetEncryptedConfigItem(ConfigFilePropertyNames.WebProxyPassword, null);
                        }
                        else
                        {
                            if (value.UserName != null)
                            {
                                this.configFile.SetEncryptedConfigItem(ConfigFilePropertyNames.WebProxyUserName, value.UserName);
                            }
                            if (value.Password != null)
                            {
                                this.configFile.SetEncryptedConfigItem(ConfigFilePropertyNames.WebProxyPassword, value.Password);
                            }
                        }
                        // Blanking the caller's object before serializing keeps credentials out of
                        // the plain XML; the caller sees its UserName and Password set to null
                        // afterwards.
                        value.UserName = null;
                        value.Password = null;
                        this.configFile.SetConfigItem(ConfigFilePropertyNames.WebProxyInformation, value.XmlSerialize());
                    }
                    catch (Exception e)
                    {
                        // Any failure while encrypting, storing or serializing surfaces to the
                        // caller as an ArgumentException.
                        throw new ArgumentException("Saving to file failed", e.InnerException);
                    }
                }
                else
                {
                    // Null is rejected rather than treated as clearing the settings.
                    throw new ArgumentException("Null value passed.");
                }
            }
        }
    }
}
