/*
 * Fetches connector configuration settings from the cloud through the JSON client, applies them to
 * the cloud proxy data and the local config file, and sends the config file's result back with a
 * PUT. SyncSettingsAsync is the only entry point. It returns false with no network call when the
 * proxy is not registered, and false when the GET yields null, when the config step yields null,
 * or when any step throws. Outcomes go both to the static tracer and to the audit logger under one
 * fixed component name.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.Connector.Base.GetSettings
{
    /// <summary>
    ///     Handles synchronization of settings between the cloud and printer configuration
    /// </summary>
    public class SettingsSynchronizer : ISettingsSynchronizer
    {
        /// <summary>
        ///     instrumentation tracer object
        /// </summary>
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(SettingsSynchronizer));

        /// <summary>
        ///     Server Rest communicator
        /// </summary>
        private readonly IFmsJsonClient fmsJsonClient;

        /// <summary>
        /// The cloud proxy data.
        /// </summary>
        private readonly ICloudProxyData cloudProxyData;

        /// <summary>
        /// The config file.
        /// </summary>
        private readonly IConfigFile configFile;


        /// <summary>
        /// The log.
        /// </summary>
        private readonly ICloudProxyAuditLogger log;

        /// <summary>
        /// The component name.
        /// </summary>
        private const string componentName = "IXVEVO.Fms.Connector.Base.SettingsSynchronizer";

        /// <summary>
        ///     Initializes a new instance of the <see cref="SettingsSynchronizer" /> class.
        /// </summary>
        /// <param name="jsonClient">
        ///     Server rest communication
        /// </param>
        /// <param name="cloudProxyData">
        /// The cloud Proxy Data.
        /// </param>
        /// <param name="configFile">
        /// The config File.
        /// </param>
        /// <param name="log"> The log.  </param>
        public SettingsSynchronizer(
            IFmsJsonClient jsonClient,
            ICloudProxyData cloudProxyData,
            IConfigFile configFile,
            ICloudProxyAuditLogger log)
        {
            // The jsonClient check reports its failure under a name that differs from the
            // parameter name.
            Guard.ArgumentNotNull(jsonClient, "serverRestComm");
            Guard.ArgumentNotNull(cloudProxyData, nameof(cloudProxyData));
            Guard.ArgumentNotNull(configFile, nameof(configFile));
            Guard.ArgumentNotNull(log, nameof(log));

            this.fmsJsonClient = jsonClient;
            this.cloudProxyData = cloudProxyData;
            this.configFile = configFile;
            this.log = log;
        }

        /// <summary>
        ///     Performs actual syncrhonization of the settings.
        /// </summary>
        /// <param name="address">
        /// The Relative URL of the resources to get the settings from
        /// </param>
        /// <returns>
        /// whether the sync is successful or nor
        /// </returns>
        public async Task<bool> SyncSettingsAsync(string address)
        {
            // Nothing is logged on this path, so an unregistered proxy and a failed sync look the
            // same to the caller.
            if (!this.cloudProxyData.IsRegistered)
            {
                return false;
            }

            try
            {
                Tracer.DebugMsg("Getting configuration settings...");


                ConnectorConfigurationSettings connectorConfigurationSettings = null;

                // Only null falls back to the default relative path; an empty string is passed
                // through to the GET unchanged.
                address = address ?? "/ProxyAPI/Settings/ConnectorConfig";

                var retrieveSettings =
                    await this.fmsJsonClient.GetAsync<ConnectorConfigurationSettings>(address);

                // A null GET result leaves connectorConfigurationSettings null, so the else branch
                // of the next check runs exactly when this one fails.
                if (retrieveSettings != null)
                {
                    this.log.LogAction(componentName, "ConnectorConfigurationSettings retrieved");
                    connectorConfigurationSettings = retrieveSettings;
                }
                else
                {
                    this.log.LogError(componentName, "Unable to retrieve ConnectorConfigurationSettings due to null response");
                }

                if (connectorConfigurationSettings != null)
                {
                    Tracer.InfoMsg("Configuration settings successfully retrieved");

                    // The cloud proxy data has to be updated even if not written to file
                    this.cloudProxyData.IsExtendedFmx = connectorConfigurationSettings.ExtendedFmxFlag;
                    this.cloudProxyData.RequireRemoteEWSCSRFProtection = connectorConfigurationSettings.RemoteEWSCSRFProtectionFlag;

                    // A null result skips the upload and ends in false at the final return. The
                    // two cloudProxyData flags have already changed by then.
                    var configResults = this.configFile.SetConnectorConfigurationSettings(connectorConfigurationSettings);

                    if (configResults != null)
                    {
                        try
                        {
                            Tracer.DebugMsg("Sending configuration settings back to cloud...");

                            // The PUT has its own try block, so an exception while uploading is
                            // logged separately and does not reach the outer retrieval catch.
                            var modifiedConfigResponse =
                                await this.fmsJsonClient.PutAsync(
                                    "/ProxyAPI/Settings/UpdateConnectorConfig",
                                    configResults);

                            if (modifiedConfigResponse != null)
                            {
                                // Only an OK status is logged as an action; any other status is
                                // logged as an error, but the method still goes on to return true.
                                if (modifiedConfigResponse.StatusCode == System.Net.HttpStatusCode.OK)
                                {
                                    this.log.LogAction(
                                        componentName,
                                        "ConnectorConfigurationSettings retrieved");
                                }
                                else
                                {
                                    this.log.LogError(
                                        componentName,
                                        "Unable to retrieve ConnectorConfigurationSettings");
                                }
                            }
                            else
                            {
                                this.log.LogError(
                                    componentName,
                                    "Unable to update ConnectorConfigurationSettins due to null response");
                            }


                            // The message and the true result follow whenever the PUT returns
                            // without throwing, whether the status was OK, something else, or
                            // null. Only the audit log records the difference.
                            Tracer.InfoMsg("Configuration settings successfully sent to cloud");

                            return true;
                        }
                        catch (Exception ex)
                        {
                            // After this catch, control falls through to the final return false.
                            // The cloud proxy data and the config file keep the new settings.
                            Tracer.ErrorMsg(
                                "Unexpected exception found when trying to send configuration settings to cloud",
                                ex);
                        }
                    }
                }
                else
                {
                    // This branch is reached only when the GET returned null.
                    Tracer.InfoMsg("Failed to retrieve configuration settings");
                }
            }
            catch (Exception ex)
            {
                // Catches exceptions from the GET and from SetConnectorConfigurationSettings.
                // Upload exceptions are already handled by the inner catch.
                Tracer.ErrorMsg(
                    "Unexpected exception found when trying to retrieve configuration settings",
                    ex);
            }

            // Every path that does not reach the successful upload return ends here.
            return false;
        }
    }
}
