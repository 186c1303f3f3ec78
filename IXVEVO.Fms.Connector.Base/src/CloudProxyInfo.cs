/*
 * Stores the connector's identity, keys, callback URIs, FMS location, proxy type and web proxy
 * settings as items in the config file, going back to the config file on every property access and
 * keeping no copy in this class. Secrets such as the authorization key, the proxy API key, both
 * callback URIs and the web proxy user name and password go through the encrypted get and set
 * calls, while the other values are plain items. Web proxy settings are saved as serialized XML
 * with the credentials split out into separate encrypted items, and WebProxy turns those settings
 * into an IWebProxy. In Docker, an unset or UseDefault selection is filled from the http_proxy
 * environment variable through SetProxyFromString.
 */
using System;
using System.Linq;
using System.Net;
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.Connector.Base
{
    /// <summary>
    /// This Class encapsulates all of the needed information for a cloud proxy 
    /// instance to communicate with the cloud and manage devices.
    /// </summary>
    public class CloudProxyInfo : ICloudProxyInfo
    {
        /// <summary>
        /// The tracer
        /// </summary>
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer("ConfigFile", typeof(ConfigFile));

        /// <summary>
        /// The configuration file
        /// </summary>
        private readonly IConfigFile configFile;

        /// <summary>
        /// Initializes a new instance of the <see cref="CloudProxyInfo"/> class.
        /// </summary>
        /// <param name="configFile">The configuration file.</param>
        public CloudProxyInfo(IConfigFile configFile)
        {
            // Every member reads or writes through configFile, so it is checked here at
            // construction.
            Guard.ArgumentNotNull(configFile, "configFile");
            this.configFile = configFile;
        }

        /// <summary>
        /// Gets or sets connectorGuid.
        /// </summary>
        /// <value>
        /// The connector unique identifier.
        /// </value>
        public Guid ConnectorGuid
        {
            get
            {
                Guid guid;
                // A missing or unparseable ConnectorGuid makes this getter generate a new GUID and
                // persist it. The first read therefore creates the connector identity, and later
                // reads return that same value.
                if (!Guid.TryParse(this.configFile.GetConfigItem("ConnectorGuid", (string)null), out guid))
                {
                    guid = Guid.NewGuid();
                    this.configFile.SetConfigItem("ConnectorGuid", guid.ToString());
                }

                return guid;
            }

            set
            {
                this.configFile.SetConfigItem("ConnectorGuid", value.ToString());
            }
        }

        /// <summary>
        /// Gets or sets the connectorId.
        /// </summary>
        /// <value>
        /// The connector identifier.
        /// </value>
        public int? ConnectorId
        {
            get
            {
                int id;
                // A missing or non-integer item reads as null rather than zero.
                if (int.TryParse(this.configFile.GetConfigItem("ConnectorId", (string)null), out id))
                {
                    return id;
                }

                return null;
            }

            set
            {
                // For a null int?, ToString gives an empty string, which is stored as is. The
                // getter then fails to parse it and reads it back as null.
                this.configFile.SetConfigItem("ConnectorId", value.ToString());
            }
        }

        /// <summary>
        /// Gets or sets the authorizationKey.
        /// </summary>
        /// <value>
        /// The authorization key.
        /// </value>
        public byte[] AuthorizationKey
        {
            get
            {
                // The key is kept as Base64 text in an encrypted item, so the bytes {1,2,3} are
                // stored as "AQID". Missing or empty text yields null, and
                // CloudProxyData.IsRegistered treats that null as not registered.
                string keyText = configFile.GetDecryptedConfigItem("AuthorizationKey", null, false);
                if (!string.IsNullOrEmpty(keyText))
                {
                    return Convert.FromBase64String(keyText);
                }

                return null;
            }

            set
            {
                string keyText = null;
                if (value != null)
                {
                    // A null value leaves keyText null, which clears the stored key.
                    // UnregisterProxy relies on this.
                    keyText = Convert.ToBase64String(value);
                }
            
                configFile.SetEncryptedConfigItem("AuthorizationKey", keyText);
            }
        }

        /// <summary>
        /// Gets or sets proxyApiKey - API Key for authenticating to FMS
        /// </summary>
        /// <value>
        /// The proxy API key.
        /// </value>
        public string ProxyApiKey
        {
            get
            {
                // Returns the stored text unchanged. The
                // CloudProxyData.CloudProxyConfigurationData setter stores a hashed form of the
                // key here, not the raw key.
                return configFile.GetDecryptedConfigItem("ProxyApiKey", null, false);
            }

            set
            {
                configFile.SetEncryptedConfigItem("ProxyApiKey", value);
            }
        }

        /// <summary>
        /// Gets or sets credentialCallbackUri - URI that FMS can call with credentials.
        /// </summary>
        /// <value>
        /// The credential callback URI.
        /// </value>
        public Uri CredentialCallbackUri
        {
            get
            {
                string uriText = configFile.GetDecryptedConfigItem("CredentialCallbackUri", null, false);
                // A missing item reads as null. Malformed text, including an empty string, is
                // caught below and also returns null, so a corrupt value behaves like an absent
                // one instead of throwing.
                if (uriText == null)
                {
                    return null;
                }

                try
                {
                    return new Uri(uriText);
                }
                catch (UriFormatException ex)
                {
                    Tracer.ErrorMsg("UriFormatException occurred when getting decrypted uri", ex);
                    return null;
                }
            }

            set
            {
                // Setting null clears the encrypted item.
                configFile.SetEncryptedConfigItem("CredentialCallbackUri", value != null ? value.ToString() : null);
            }
        }

        /// <summary>
        /// Gets or sets deviceChangeCallbackUri - URI that FMS can call when a device changes.
        /// </summary>
        /// <value>
        /// The device change callback URI.
        /// </value>
        public Uri DeviceChangeCallbackUri
        {
            get
            {
                string uriText = configFile.GetDecryptedConfigItem("DeviceChangeCallbackUri", null, false);
                // Same handling as CredentialCallbackUri: missing or malformed text returns null
                // and only logs the error.
                if (uriText == null)
                {
                    return null;
                }

                try
                {
                    return new Uri(uriText);
                }
                catch (UriFormatException ex)
                {
                    Tracer.ErrorMsg("UriFormatException occurred when getting decrypted uri", ex);
                    return null;
                }
            }

            set
            {
                configFile.SetEncryptedConfigItem("DeviceChangeCallbackUri", value != null ? value.ToString() : null);
            }
        }

        /// <summary>
        /// Gets or sets the FMS URL location - used for communications between connector and FMS
        /// </summary>
        /// <value>
        /// The FMS location.
        /// </value>
        public string FmsLocation
        {
            get
            {
                return configFile.GetConfigItem("FmsLocation", (string)null);
            }

            set
            {
                configFile.SetConfigItem("FmsLocation", value);
            }
        }

        /// <summary>
        /// Gets the FMS version.
        /// </summary>
        /// <value>
        /// The FMS version.
        /// </value>
        public string FmsVersion
        {
            get
            {
                return configFile.GetConfigItem("FmsVersion", (string)null);
            }
        }

        /// <summary>
        /// Gets Proxy version information from innosetup
        /// </summary>
        /// <value>
        /// The version.
        /// </value>
        public string Version
        {
            get
            {
                // The version comes from the InstallerVersion item, and there is no setter.
                return configFile.GetConfigItem("InstallerVersion", (string)null);
            }
        }

        /// <summary>
        /// Gets or sets the cloud proxy type.
        /// </summary>
        /// <value>
        /// The cloud proxy type.
        /// </value>
        public CloudProxyInformationCloudProxyType? CloudProxyType
        {
            get
            {
                string proxyTypeString = this.configFile.GetConfigItem("CloudProxyType", null, false);
                // Only an exact, case-sensitive enum member name is accepted. Without this check
                // Enum.Parse would also accept numeric strings such as "1", and a differently
                // cased name would fail, so any of these now return null.
                if (!string.IsNullOrEmpty(proxyTypeString) && Enum.GetNames(typeof(CloudProxyInformationCloudProxyType)).Contains(proxyTypeString, StringComparer.Ordinal))
                {
                    return (CloudProxyInformationCloudProxyType)Enum.Parse(typeof(CloudProxyInformationCloudProxyType), proxyTypeString);
                }

                return null;
            }

            set
            {
                // Setting null stores an empty string, which the getter reads back as null.
                configFile.SetConfigItem("CloudProxyType", value.ToString());
            }
        }

        /// <summary>
        /// Gets back a WebProxy object based on configured settings.
        /// </summary>
        public IWebProxy WebProxy
        {
            get
            {
                // Starts from the system proxy, which stays in place for UseDefault and whenever
                // the chosen option lacks usable data.
                IWebProxy proxy = new LocalNetworkInfo().SystemWebProxy;
                string userName = this.configFile.GetDecryptedConfigItem("WebProxyUserName", null, false);
                string password = this.configFile.GetDecryptedConfigItem("WebProxyPassword", null, false);

                WebProxyInformation wpi = WebProxyInformation;
                if (wpi != null)
                {
                    switch (wpi.WebProxySelection)
                    {
                        case WebProxySelection.UseDefault:
                            // Already set
                            break;
                        case WebProxySelection.UseAutoConfigScript:
                            if (wpi.AutoConfigServer != null)
                            {
                                // The AutoConfigServer address is passed to WebProxy as the proxy
                                // URI itself.
                                proxy = new WebProxy(new Uri(wpi.AutoConfigServer));
                            }

                            break;
                        case WebProxySelection.UseUserDefined:
                            // Needs both a non-empty server and a port above zero; otherwise the
                            // system proxy from above is kept.
                            if (!string.IsNullOrEmpty(wpi.UserDefinedServer) && wpi.UserDefinedPort > 0)
                            {
                                proxy = new WebProxy(wpi.UserDefinedServer, wpi.UserDefinedPort);
                            }

                            break;
                    }

                    // Credentials come from the separate encrypted items rather than from wpi,
                    // because the setter strips UserName and Password before serializing. They
                    // apply to whichever proxy was chosen above.
                    if (wpi.UseCredentials)
                    {
                        proxy.Credentials = new NetworkCredential(userName, password);
                    }
                }

                return proxy;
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
            get
            {
                Tracer.VerboseMsg("Start Get for WebProxyInformation...");
                string wpiText = this.configFile.GetConfigItem("WebProxyInformation", null, false);

                // With no stored settings, a default object is returned. In Docker it is first
                // filled from http_proxy, if that variable is set.
                if (string.IsNullOrEmpty(wpiText))
                {
                    WebProxyInformation wpi = new WebProxyInformation();
                    if(OSPlatform.IsDocker())
                    {
                    	string proxy = Environment.GetEnvironmentVariable("http_proxy");
                    	if(!string.IsNullOrEmpty(proxy))
                    	{
                    		Tracer.DebugMsg("Setting proxy from http_proxy");
                    		SetProxyFromString(wpi, proxy);
                	}
                    }
                    else
                    {
                        Tracer.DebugMsg("WebProxyInformation() - Returning new WebProxyInformation object");
                    }
                    return wpi;
                }

                // A deserializer result of null falls back to a default object.
                WebProxyInformation wpiResult = wpiText.XmlDeserialize<WebProxyInformation>() ?? new WebProxyInformation();

                string userName = this.configFile.GetDecryptedConfigItem("WebProxyUserName", null, false);
                string password = this.configFile.GetDecryptedConfigItem("WebProxyPassword", null, false);

                // Only the IsUserStored flag reports stored credentials, and it is true if either
                // item exists. The user name and password themselves are not put back into the
                // returned object.
                if (userName != null || password != null)
                {
                    wpiResult.IsUserStored = true;
                }
                else
                {
                    wpiResult.IsUserStored = false;
                }
                
                // In Docker, http_proxy overrides a stored UseDefault selection. Stored AutoConfig
                // or UserDefined selections are left as they are.
                if(OSPlatform.IsDocker() && wpiResult.WebProxySelection == WebProxySelection.UseDefault)
                {
                    string proxy = Environment.GetEnvironmentVariable("http_proxy");
                    if (!string.IsNullOrEmpty(proxy))
                    {
                        SetProxyFromString(wpiResult, proxy);
                    }
                }

                Tracer.VerboseMsg("Returning value for WebProxyInformation() - UserStored: " + wpiResult.IsUserStored.ToString());
                return wpiResult;
            }

            set
            {
                if (value == null)
                {
                    // A null value is rejected before anything is written.
                    throw new ArgumentException("Null value passed.");
                }

                try
                {
                   
                    // Both credential items are cleared only when UseCredentials is false and both
                    // fields are exactly empty strings, not null. Otherwise each non-null field
                    // overwrites its item and a null field keeps the stored value. For example,
                    // UserName null with Password "x" updates only the password.
                    if (!value.UseCredentials && (value.UserName == String.Empty) && (value.Password == String.Empty))
                    {
                        configFile.SetEncryptedConfigItem("WebProxyUserName", null);
                        configFile.SetEncryptedConfigItem("WebProxyPassword", null);
                    }
                    else
                    {
                        if (value.UserName != null)
                        {
                            configFile.SetEncryptedConfigItem("WebProxyUserName", value.UserName);
                        }
            
                        if (value.Password != null)
                        {
                            configFile.SetEncryptedConfigItem("WebProxyPassword", value.Password);
                        }
                    }
                   // The caller's object is changed here: its credentials are nulled before
                   // serializing, so they are written only to the encrypted items and not into the
                   // plain XML item.
                   value.UserName = null;
                   value.Password = null;
                   this.configFile.SetConfigItem("WebProxyInformation", value.XmlSerialize());
                }
                catch (Exception ex)
                {
                    // Any failure in the block is rethrown as an ArgumentException whose inner
                    // exception is ex.InnerException.
                    throw new ArgumentException("Saving to file failed", ex.InnerException);
                }
            }
        }

        /// <summary>
        /// Sets the WebProxyInformation from a string
        /// </summary>
        /// <param name="wpi">WebProxyInformation object</param>
        /// <param name="proxy">string used to set proxy information</param>
        public static void SetProxyFromString(WebProxyInformation wpi, string proxy)
        {
            // Does nothing when either argument is null or the string is empty.
            if (!string.IsNullOrEmpty(proxy) && wpi != null)
            {
                try
                {
                    Uri p = new Uri(proxy);
                    wpi.WebProxySelection = WebProxySelection.UseUserDefined;
                    wpi.UserDefinedServer = p.Host;
                    wpi.UserDefinedPort = p.Port;
                    wpi.UseCredentials = false;
                    // Credentials are reset before the user info is read, so values from an
                    // earlier call don't carry over.
                    wpi.UserName = null;
                    wpi.Password = null;
                    if (!string.IsNullOrEmpty(p.UserInfo))
                    {
                        if (p.UserInfo.Contains(":"))
                        {
                            string[] userpass = p.UserInfo.Split(new char[] { ':' });
                            // User info has to split into exactly two parts. "a:b:c" gives three,
                            // so the selection reverts to UseDefault, although the host and port
                            // already written stay in the object.
                            if (userpass.Length == 2)
                            {
                                wpi.UseCredentials = true;
                                wpi.UserName = userpass[0];
                                wpi.Password = userpass[1];
                            }
                            else
                            {
                                Tracer.WarningMsg("Cannot parse proxy user info.  Too many colon's");
                                wpi.WebProxySelection = WebProxySelection.UseDefault;
                            }
                        }
                        else
                        {
                            Tracer.WarningMsg("Cannot parse proxy user info.  Missing colon");
                            wpi.WebProxySelection = WebProxySelection.UseDefault;
                        }
                    }
                }
                catch (UriFormatException ufe)
                {
                    Tracer.WarningMsg("Cannot parse proxy string", ufe);
                    // A string that Uri can't parse leaves the selection at UseDefault, so the
                    // system proxy is used.
                    wpi.WebProxySelection = WebProxySelection.UseDefault;
                }
            }
        }

        /// <summary>
        /// Gets a boolean value that determines if a mock discovery
        /// should be used instead of actual discovery. 
        /// </summary>
        public bool UseMockDiscovery
        {
            get
            {
                // We will use mock discovery only if the key exists and is set to true.
                return configFile.GetConfigItem("UseMockDiscovery", bool.FalseString) == bool.TrueString;
            }
        }
        
        /// <summary>
        /// Gets or sets the signaling Id
        /// </summary>
        /// <value>
        /// The signaling Id.
        /// </value>
        public string SignalingId
        {
            get
            {
                // Plain item with no parsing; null when missing.
                return configFile.GetConfigItem("SignalingId", (string)null);
            }

            set
            {
                configFile.SetConfigItem("SignalingId", value);
            }
        }
    }
}
