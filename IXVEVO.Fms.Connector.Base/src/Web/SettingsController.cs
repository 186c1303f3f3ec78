namespace IXVEVO.Fms.Connector.Base.Web
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using IXVEVO.Fms.Common.Api.Proxy;
    using IXVEVO.Fms.Common.Utility;
    using System.Net.Http.Formatting;
    using IXVEVO.Fms.Common.Diagnostic;
    using System.Threading.Tasks;
    using System.Web.Http;
    using System.Net.Http;

    /// <summary>
    /// User interface General settings controller.
    /// </summary>
    [RoutePrefix("api/settings")]
    public class SettingsController : BaseInternalController
    {
        /// <remarks>
        /// Default number of maximum characters that are allowed in a notes string.  Invalid string length
        /// is returned to the user interface as a Bad Request http response status code.
        /// </remarks>
        private const int DefaultNotesLength = 512;

        /// <summary>
        /// Fms Tracer
        /// </summary>
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(SettingsController));

        /// <summary>
        /// Connector proxy that wraps the FMS API
        /// </summary>
        private readonly IConnector cloudProxy;

        /// <summary>
        /// Json client to talk with other FMS servers
        /// </summary>
        private readonly IFmsJsonClient fmsJsonClient;

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsController"/> class.
        /// </summary>
        /// <param name="cloudProxy">connector proxy that wraps FMS API.  The value of this parameter may
        /// not be null and is assigned to a field in this object instance</param>
        /// <param name="fmsJsonClient">json client</param>
        public SettingsController(IConnector cloudProxy, IFmsJsonClient fmsJsonClient)
        {
            // Each dependency is checked before it is stored, so a missing one fails construction
            // with the parameter name instead of failing later inside a request.
            Guard.ArgumentNotNull(cloudProxy, "cloudProxy");
            this.cloudProxy = cloudProxy;

            Guard.ArgumentNotNull(fmsJsonClient, "fmsJsonClient");
            this.fmsJsonClient = fmsJsonClient;
        }

        /// <summary>
        /// Entry point for the user interface for settings
        /// </summary>
        /// <returns>a settings object containing registration key, version and notes</returns>
        [Route("")]
        [AllowAnonymousAccess]
        public Settings Get()
        {
            // get settings information from IConnector and send it back to the caller

            Tracer.DebugMsg("Entering SettingsController Get Method");
            Settings settings = this.GetSettings();
            Tracer.DebugMsg("Exiting SettingsController Get Method");
            return settings;
        }

        /// <summary>
        /// Entry point for the user interface for settings
        /// </summary>
        /// <param name="settings">The settings that have been modified and should be saved</param>
        /// <returns>a settings object indicating the settings which have been set</returns>
        [Route("")]
        [AllowAnonymousAccess]
        public async Task<Settings> Post(Settings settings)
        {
            Guard.ArgumentNotNull(settings, "settings");

            Tracer.DebugMsg("Entering SettingsController Post Method");

            // This route only updates local settings. A request that carries an ISV API key is
            // rejected with 400 before any proxy or configuration change is made, because
            // ThrowHttpException always throws.
            if (settings.IsvApiKey != null)
            {
                // External connector (using IsvApiKey) may only update the Install Info fields, so we can ignore this API key
                Tracer.DebugMsg("settings.IsApiKey is not null.  Throwing HttpException");
                ThrowHttpException(HttpStatusCode.BadRequest, "Error while processing JACC registration: Isv Api Key should not be provided for this request.");
            }

            // build a new proxy web configuration
            try
            {
                // The web proxy is applied before the configuration update, so a 400 raised later
                // for install info does not undo the new proxy settings.
                WebProxyInformation configurationWebProxy = this.BuildWebProxy(settings);
                this.cloudProxy.WebProxyInformation = configurationWebProxy;
            }
            catch (ArgumentException)
            {
                // ValidateUriString and ValidateString report bad input as ArgumentException.
                // Every such case becomes the same generic 400 message.
                ThrowHttpException(HttpStatusCode.BadRequest, "Error in Web Proxy Settings.");
            }

            // build a new proxy configuration
            try
            {
                // When a configuration already exists, BuildConfiguration returns that live
                // object. The registration key and notes are therefore written to it before the
                // server update below is attempted.
                CloudProxyIdentification configuration = this.BuildConfiguration(settings);
                CloudProxyInformation cloudProxyInformation = configuration.CloudProxyInformation;
                // The update reason records which route made the change. The ISV route uses
                // "isv_registration".
                cloudProxyInformation.UpdateReason = "settings_post";

                // Only ArgumentException is caught around this call. Any other exception from the
                // server update reaches the caller unchanged.
                await this.cloudProxy.UpdateConfigurationWithServerUpdateAsync(configuration.RegistrationKey, cloudProxyInformation);

                // The registration key is never traced. A set key shows as asterisks and an empty
                // or null key shows as an empty string.
                Tracer.DebugMsg("Configuration.RegistrationKey = " + (string.IsNullOrEmpty(configuration.RegistrationKey) ? string.Empty : "********"));
                Tracer.DebugMsg("Configuration.Version         = " + configuration.Version);
                Tracer.DebugMsg("Configuration.Notes           = " + configuration.CloudProxyInformation.InstallInfo);
            }
            catch (ArgumentException)
            {
                ThrowHttpException(HttpStatusCode.BadRequest, "Error in Install Info and Contacts.");
            }

            Settings returnSettings = this.GetSettings();
            Tracer.DebugMsg("Exiting SettingsController Post Method");
            return returnSettings;
        }

        /// <summary>
        /// Update the connector configuration from the ISV portal pre cloud enrollment
        /// </summary>
        /// <param name="settings">Object containing the data to save</param>
        /// <returns>Updated settings</returns>
        [Route("isv")]
        [AllowAnonymousAccess]
        public async Task<Settings> PostIsvAsync(Settings settings)
        {
            Guard.ArgumentNotNull(settings, "settings");

            // The two keys must arrive together. Both present means registration; both absent
            // means only proxy and install info are updated. Either one alone is a 400.
            if (settings.IsvApiKey == null && settings.RegistrationKey != null)
            {
                ThrowHttpException(HttpStatusCode.BadRequest, "Error while processing JACC registration: Isv API Key was not provided in request.");
            }

            if (settings.IsvApiKey != null && settings.RegistrationKey == null)
            {
                ThrowHttpException(HttpStatusCode.BadRequest, "Error while processing JACC registration: Registration Key was not provided in request.");
            }

            // build a new proxy web configuration
            try
            {
                // As in Post, the web proxy is stored first and is not rolled back if a later step
                // fails.
                this.cloudProxy.WebProxyInformation = this.BuildWebProxy(settings);
            }
            catch (ArgumentException)
            {
                ThrowHttpException(HttpStatusCode.BadRequest, "Error in Web Proxy Settings.");
            }

            // build a new proxy configuration
            var configuration = new CloudProxyIdentification();
            // The empty instance above satisfies definite assignment. The compiler cannot see that
            // ThrowHttpException never returns.
            try
            {
                configuration = BuildInstallInfoAndContacts(settings);
                // These writes go directly to the live configuration and require it and its
                // CloudProxyInformation to be non-null. Unlike BuildConfiguration, nothing here
                // creates them.
                this.cloudProxy.Configuration.CloudProxyInformation.CloudProxyType = CloudProxyInformationCloudProxyType.IsvCloud;
                this.cloudProxy.Configuration.CloudProxyInformation.CloudProxyTypeSpecified = true;
                this.cloudProxy.Configuration.CloudProxyInformation.InstallInfo = configuration.CloudProxyInformation.InstallInfo;
            }
            catch (ArgumentException)
            {
                ThrowHttpException(HttpStatusCode.BadRequest, "Error in Install Info and Contacts.");
            }

            string proxyApiKey = null;
            // Because of the checks above, both keys are either present here or both null.
            if (settings.RegistrationKey != null && settings.IsvApiKey != null) //External flow = register device
            {
                Tracer.InfoMsg("Registering Connector...");
                try
                {
                    // The key returned by registration is handed back to the caller in ApiKey. It
                    // stays null on the update-only path.
                    proxyApiKey = await this.cloudProxy.RegisterIsvCustomerAsync(settings.RegistrationKey, settings.IsvApiKey, settings.Version);
                    // The local configuration is updated without another server call, and only
                    // after registration returned. If registration throws, this line is skipped.
                    this.cloudProxy.UpdateConfigurationWithoutServerUpdate(settings.RegistrationKey, configuration.CloudProxyInformation);
                }
                catch (InvalidOperationException)
                {
                    // An InvalidOperationException from registration is reported to the user
                    // interface as an already registered connector.
                    ThrowHttpException(HttpStatusCode.BadRequest, "Connector is already registered.");
                }
                catch (FmsJsonClientException ex)
                {
                    // Only a 400 from the service is passed through with its message. Any other
                    // status is rethrown by the bare throw, which keeps the original stack trace.
                    if (ex.StatusCode == HttpStatusCode.BadRequest)
                    {
                        ThrowHttpException(HttpStatusCode.BadRequest, ex.Message);
                    }

                    throw;
                }
            }
            else
            {
                try
                {
                    // On this path the current CloudProxyInformation is sent, including the
                    // IsvCloud type and notes set above.
                    var info = this.cloudProxy.Configuration.CloudProxyInformation;
                    info.UpdateReason = "isv_registration";
                    HttpResponseMessage response = await this.fmsJsonClient.PutAsync<CloudProxyInformation, HttpResponseMessage>("/ProxyAPI/Proxies/CloudProxyInformation", info);

                    // A null or unsuccessful response is only traced. The request still returns
                    // the settings normally.
                    if (response == null || !response.IsSuccessStatusCode)
                    {
                        Tracer.InfoMsg("Attempt to update cloud proxy information returned a null response.");
                    }
                }
                catch (WebException webEx)
                {
                    // Every WebException becomes a 400. The status only selects the message shown
                    // to the user.
                    switch (webEx.Status)
                    {
                        case WebExceptionStatus.NameResolutionFailure:
                            {
                                string message = "Service could not update settings. Check your network connection. Returning fault status: Network unavailable.";
                                Tracer.DebugMsg(message);
                                ThrowHttpException(HttpStatusCode.BadRequest, message);
                                break;
                            }

                        case WebExceptionStatus.ConnectFailure:
                            {
                                string message = "Service could not update settings. Service unavailable. Returning fault status: No server contact.";
                                Tracer.DebugMsg(message);
                                ThrowHttpException(HttpStatusCode.BadRequest, message);
                                break;
                            }

                        default:
                            {
                                string message = "Posted update to FMS cloud did not succeed. Returning fault status: Invalid connector";
                                Tracer.DebugMsg(message);
                                ThrowHttpException(HttpStatusCode.BadRequest, message);
                                break;
                            }
                    }
                }
            }

            Settings returnSettings = this.GetSettings();
            // ApiKey is non-null only after a successful registration.
            returnSettings.ApiKey = proxyApiKey;
            return returnSettings;
        }

        /// <summary>
        /// This always throws. The body is the message serialized as a JSON string, so the user
        /// interface receives a quoted string.
        /// </summary>
        private static void ThrowHttpException(HttpStatusCode status, string message)
        {
            throw new HttpResponseException(new HttpResponseMessage()
            {
                StatusCode = status,
                Content = new ObjectContent<string>(message, new JsonMediaTypeFormatter())
            });
        }

        /// <summary>
        /// Build the web proxy information from the settings
        /// </summary>
        /// <param name="settings">The settings that have been modified and should be saved</param>
        /// <returns>Proxy server information</returns>
        private WebProxyInformation BuildWebProxy(Settings settings)
        {
            // An existing WebProxyInformation is modified in place. Fields not assigned below keep
            // their previous values.
            WebProxyInformation configurationWebProxy = this.cloudProxy.WebProxyInformation
                ?? new WebProxyInformation();

            // update proxy server information
            if (!string.IsNullOrWhiteSpace(settings.ProxyHost) && settings.ProxyPort > 0)
            {
                // When host and port are given, UseProxy only chooses between UseUserDefined and
                // IsDirect. Host and port are stored in both cases.
                configurationWebProxy.WebProxySelection = settings.UseProxy ? WebProxySelection.UseUserDefined : WebProxySelection.IsDirect;
                configurationWebProxy.UserDefinedServer = ValidateUriString(settings.ProxyHost);
                // The check ProxyPort > 0 above is false for null, so this always yields the
                // posted port.
                configurationWebProxy.UserDefinedPort = settings.ProxyPort.GetValueOrDefault();
            }
            else
            {
                // reset proxy server settings back to default
                configurationWebProxy.WebProxySelection = WebProxySelection.UseDefault;
            }

            // update proxy credentials
            if (!string.IsNullOrWhiteSpace(settings.ProxyUserName))
            {
                configurationWebProxy.UseCredentials = settings.UseProxyCredentials;
                configurationWebProxy.IsUserStored = true;
                configurationWebProxy.UserName = ValidateString(settings.ProxyUserName);
                // The password is stored as posted, including null, and is subject only to the
                // 1024-character cap.
                configurationWebProxy.Password = ValidateString(settings.ProxyPassword);
            }
            else
            {
                // reset proxy credentials back to default
                configurationWebProxy.UseCredentials = false;
                // Only the flags are reset here. The previous UserName and Password stay on the
                // object.
                configurationWebProxy.IsUserStored = false;
            }

            return configurationWebProxy;
        }

        /// <summary>
        /// Update the whole configuration from the Settings object
        /// </summary>
        /// <param name="settings">Object containing the data to save</param>
        /// <returns>returns a new configuration</returns>
        private CloudProxyIdentification BuildConfiguration(Settings settings)
        {
            // When a configuration exists, the live object is returned and modified, not a copy.
            CloudProxyIdentification configuration = this.cloudProxy.Configuration;
            if (configuration == null)
            {
                configuration = new CloudProxyIdentification();
            }

            if (configuration.CloudProxyInformation == null)
            {
                configuration.CloudProxyInformation = new CloudProxyInformation();
            }

            // The registration key may be null and is capped at 1024 characters. It is set before
            // the notes are validated, so a notes error leaves the new key already written.
            configuration.RegistrationKey = ValidateString(settings.RegistrationKey);

            // The notes are validated here. Over 512 characters throws ArgumentException, which
            // the callers map to 400.
            CloudProxyIdentification newConfiguration = BuildInstallInfoAndContacts(settings);
            configuration.CloudProxyInformation.InstallInfo = newConfiguration.CloudProxyInformation.InstallInfo;

            return configuration;
        }

        /// <summary>
        /// This method will be changed when Contacts is developed
        /// </summary>
        /// <param name="settings">Object containing the data to save</param>
        /// <returns>returns a new CloudProxyIdentification contacts and install info prepopulated</returns>
        private static CloudProxyIdentification BuildInstallInfoAndContacts(Settings settings)
        {
            var configuration = new CloudProxyIdentification();

            // CloudProxyInformation is created whenever the constructor left it null, so the
            // assignment below always has a target.
            if (configuration.CloudProxyInformation == null)
            {
                configuration.CloudProxyInformation = new CloudProxyInformation();
            }

            // Null and empty notes pass. Only more than DefaultNotesLength characters, for example
            // 513, is rejected.
            configuration.CloudProxyInformation.InstallInfo = ValidateString(settings.Notes, true, DefaultNotesLength);
            return configuration;
        }

        /// <summary>
        /// populate a settings object with configuration information from IConnector
        /// </summary>
        /// <returns>returns a new Settings object with Version, RegistrationKey, and Notes prepopulated</returns>
        private Settings GetSettings()
        {
            Tracer.DebugMsg("Entering GetSettings");
            var settingsObject = new Settings();
            if (this.cloudProxy != null)
            {
                // configuration
                CloudProxyIdentification configuration = this.cloudProxy.Configuration;
                if (configuration != null)
                {
                    settingsObject.RegistrationKey = configuration.RegistrationKey;
                    settingsObject.Version = configuration.Version;
                    settingsObject.ConnectorGuid = configuration.CloudProxyID;
                    // ConnectorId is read from the config file rather than from IConnector, with
                    // "" passed as the default.
                    settingsObject.ConnectorId = ConfigFile.Instance.GetConfigItem("ConnectorId", ""); 

                    CloudProxyInformation cloudProxyInformation = configuration.CloudProxyInformation;

                    if (cloudProxyInformation != null)
                    {
                        settingsObject.Notes = cloudProxyInformation.InstallInfo;
                    }
                }

                // web proxy configuration
                WebProxyInformation webProxy = this.cloudProxy.WebProxyInformation;
                if (webProxy != null)
                {
                    // proxy server settings
                    if (!string.IsNullOrWhiteSpace(webProxy.UserDefinedServer) && webProxy.UserDefinedPort > 0)
                    {
                        // Proxy fields are filled only when both a host and a positive port are
                        // stored. Otherwise they keep the defaults of a new Settings object.
                        settingsObject.UseProxy = webProxy.WebProxySelection == WebProxySelection.UseUserDefined;
                        settingsObject.ProxyHost = webProxy.UserDefinedServer;
                        settingsObject.ProxyPort = webProxy.UserDefinedPort == 0 ? (int?)null : webProxy.UserDefinedPort;
                    }

                    // proxy credentials settings
                    if (webProxy.IsUserStored)
                    {
                        settingsObject.UseProxyCredentials = webProxy.UseCredentials;

                        // obfuscated authentication credentials 
                        settingsObject.ProxyUserName = "********";
                        settingsObject.ProxyPassword = "********";
                    }
                }
            }

            // The key is masked in traces the same way as in Post.
            Tracer.DebugMsg("Settings.RegistrationKey = " + (string.IsNullOrEmpty(settingsObject.RegistrationKey) ? string.Empty : "********"));
            Tracer.DebugMsg("Settings.Version         = " + settingsObject.Version);
            Tracer.DebugMsg("Settings.Notes           = " + settingsObject.Notes);
            Tracer.DebugMsg("Exiting GetSettings");

            return settingsObject;
        }

        /// <summary>
        /// Validation for string objects
        /// </summary>
        /// <param name="input">incoming string object to validate</param>
        /// <param name="validLength">validate the given string value</param>
        /// <param name="length">Maximum number of characters for input.  This is only used if validLength is true.</param>
        /// <returns>returns the input string</returns>
        private static string ValidateString(string input, bool validLength = false, int length = 0)
        {
            if (!string.IsNullOrEmpty(input))
            {
                // Without validLength the cap is 1024; with it, the given length applies. Null and
                // empty input always passes. With validLength true and the default length of 0,
                // any non-empty string is rejected.
                int maxLength = validLength ? length : 1024;

                if (input.Length > maxLength)
                {
                    throw new ArgumentException("string length exceeded " + maxLength + " characters.");
                }
            }

            return input;
        }

        /// <summary>
        /// Validates a string that may be captured from the user interface by the user as a web 
        /// address or a url.  The current implementation only allows for input which contains 
        /// a valid domain or ip address and will not return full urls with scheme and path.
        /// </summary>
        /// <param name="uri">incoming string object to validate</param>
        /// <returns>returns only the stripped host portion of the uri.</returns>
        internal static string ValidateUriString(string uri)
        {
            // valid cases handled in this routine:
            // mailserver.yourcompany.com
            // smtp://mailserver.yourcompany.com
            // smtp://mailserver.yourcompany.com:25
            // 192.168.0.3
            // http://192.168.0.3/
            // 2001:db8:0:0:0:1::42
            // example:computer,21/path/to/file name with space.txt
            // example:computer.mydomain.org/path/to/file.txt
            // invalid case: https://[2001:0db8:85a3:0000:0000:8a2e:0370:7334]:1234/file/path
            // which fails at https://msdn.microsoft.com/en-us/library/system.uri(v=vs.110).aspx
            // and the work around is that we call this method first before things go bad

            string scheme;

            if (!string.IsNullOrEmpty(uri))
            {
                try
                {
                    // this constructor for Uri throws UriFormatException if uri is 
                    // missing scheme and potentially in other scenarios as well
                    Uri passedInUri = new Uri(uri);
                    return passedInUri.Host;
                }
                catch (UriFormatException)
                {
                    // try scheme
                    scheme = Uri.CheckHostName(uri).ToString();

                    // check uri format
                    if (scheme == UriHostNameType.Unknown.ToString())
                    {
                        // Anything CheckHostName reports as Unknown is turned into an
                        // ArgumentException, which the callers map to 400.
                        throw new ArgumentException("invalid uri string");
                    }
                    else
                    {
                        return uri;
                    }
                }
            }
            else
            {
                // Null or empty input is returned as is. BuildWebProxy only calls this method for
                // a non-blank host.
                return uri;
            }
        }
    }
}
