/*
 * Handles a connector restart request: it checks the request and correlation data, claims the
 * shared restarting flag, saves the operation identifiers to the config file, waits the requested
 * delay and asks the local monitor over HTTP to restart the connector. A result is posted back
 * once per request from the finally block. An InProgress result leaves the flag and the saved
 * items set for the restarted process. Any other result after the flag was claimed clears them
 * both.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Connector.Base.FeatureEnablement;
using IXVEVO.Fms.Connector.Base.ConnectorRestart;

namespace IXVEVO.Fms.Connector.Base.ConnectorRestart
{
    // *RequestHandler ****************************************************
    public class ConnectorRestartWorkHandler : WorkHandler<ConnectorRestartRequest, ConnectorRestartResponse>
    {
        private static readonly ITracer tracer = InstrumentationFactory.CreateTracer(typeof(ConnectorRestartWorkHandler));
        private readonly IFeatureEnablementManager featureEnablement;
        /// <summary>
        /// Holds the RestartCorrelationId, RestartOperationId and RestartDescriptor items, which
        /// outlive this process so the restarted connector can read them.
        /// </summary>
        private readonly IConfigFile configFile;
        private readonly ICloudProxyData cloudProxyData;
        /// <summary>
        /// Shared busy state: this handler claims the restart flag during validation and reads the
        /// upgrading flag to explain why a claim failed.
        /// </summary>
        private readonly IConnectorStateQuery connectorStateQuery;
        /// <summary>
        /// Used only to POST the restart call to the monitor on the loopback address.
        /// </summary>
        private readonly IMonitorHttpClient monitorHttpClient;



        /// <summary>
        /// The responder is passed to the base class before the guards run, so a null responder
        /// reaches the base constructor first.
        /// </summary>
        public ConnectorRestartWorkHandler(IFeatureEnablementManager featureEnablement, IConfigFile configFile, ICloudProxyData cloudProxyData, IMonitorHttpClient monitorHttpClient, IConnectorStateQuery connectorStateQuery, IWorkResultResponder responder)
            : base(responder)
        {
            Guard.ArgumentNotNull(featureEnablement, "featureEnablement");
            Guard.ArgumentNotNull(configFile, "configFile");
            Guard.ArgumentNotNull(cloudProxyData, "cloudProxyData");
            Guard.ArgumentNotNull(monitorHttpClient, "monitorHttpClient");
            Guard.ArgumentNotNull(connectorStateQuery, "connectorStateQuery");
            Guard.ArgumentNotNull(responder, "responder");
            this.featureEnablement = featureEnablement;
            this.configFile = configFile;
            this.cloudProxyData = cloudProxyData;
            this.monitorHttpClient = monitorHttpClient;
            this.connectorStateQuery = connectorStateQuery;
        }

        /// <summary>
        /// The feature check runs on every read of the property, not once at construction.
        /// </summary>
        public override WorkType WorkType
        {
            get
            {
                // When the feature is disabled the handler registers as NoOp, so restart requests
                // are not routed to it.
                if (!this.featureEnablement.IsEnabled("ConnectorRestart"))
                {
                    return WorkType.NoOp;
                }
                else
                {
                    return WorkType.ConnectorRestart;
                }
            }
        }
        // ---------------------------------------------------------
        protected override async Task HandleAsync(IDictionary<string, string> correlationData, ConnectorRestartRequest request, CancellationToken cancelToken)
        {
            ConnectorRestartWorkHandler.tracer.InfoMsg("ConnectorRestartWorkHandler - Enter");
            // ValidateRequestData always returns a response and the catch replaces it on any
            // exception, so response is set by the time the finally block reads it.
            ConnectorRestartResponse response = null;
            bool restartFlagSet = false;

            try
            {
                // Unlike the upgrade handler, null or empty correlation data is checked inside
                // validation, so the indexers below only run after the keys are confirmed.
                response = this.ValidateRequestData(request, correlationData);

                if (response.OperationResult == "InProgress")
                {
                    // Set before the config writes and the monitor call, so if either throws, the
                    // finally block still releases the flag this request claimed.
                    restartFlagSet = true;
                    // The indexer is safe here because validation only returns InProgress after
                    // confirming all three keys.
                    request.CorrelationId = correlationData[CorrelationIdKey];
                    tracer.InfoMsg("ConnectorRestartWorkHandler: request.CorrelationId:{0}", request.CorrelationId);

                    // Persisted so the restarted process can report completion against this
                    // operation.
                    this.configFile.SetConfigItem("RestartCorrelationId", correlationData[CorrelationIdKey]);
                    this.configFile.SetConfigItem("RestartOperationId", correlationData[ConnectorOperationIdKey]);
                    this.configFile.SetConfigItem("RestartDescriptor", correlationData["Descriptor"]);

                    tracer.InfoMsg("ConnectorRestartWorkHandler: requesting monitor to restart connector");
                    await this.StartConnectorRestartAsync(request);
                }
            }
            catch (Exception e)
            {
                // The log keeps the inner exception when there is one, while the response below
                // carries the outer text, the inner text and the stack trace.
                ConnectorRestartWorkHandler.tracer.ErrorMsg("ConnectorRestartWorkHandler: Exception encountered while attempting to restart connector.", e.InnerException ?? e);
                response = new ConnectorRestartResponse
                {
                    OperationResult = "ConnectorRestartNotStarted",
                    Details = new ErrorDetails
                    {
                        Exception = e.ToString(),
                        InnerException = e.InnerException == null ? null : e.InnerException.ToString(),
                        StackTrace = e.StackTrace
                    }
                };
            }
            finally
            {
                tracer.InfoMsg("ConnectorRestartWorkHandler: posting response, operationResult:{0}", response?.OperationResult);
                
                // InProgress is the success state here: the monitor carries out the restart, so
                // the flag and the stored items are kept for the new process.
                if (restartFlagSet && response?.OperationResult != "InProgress")
                {
                    // Reached only when validation succeeded but a later step threw. Resetting the
                    // flag lets the next restart request claim it again.
                    this.connectorStateQuery.IsRestartingConnector = false;
                    this.configFile.SetConfigItem("RestartOperationId", null);
                    this.configFile.SetConfigItem("RestartCorrelationId", null);
                    this.configFile.SetConfigItem("RestartDescriptor", null);
                }

                // Always uses the overload without a descriptor, even though Descriptor is
                // required here. The upgrade handler instead picks the descriptor overload when
                // the key is present.
                this.PostResult(correlationData, response);
                ConnectorRestartWorkHandler.tracer.InfoMsg("ConnectorRestartWorkHandler: Exit");
            }
        }
        // ---------------------------------------------------------
        private const string CorrelationIdKey = "CorrelationId";
        private const string ConnectorOperationIdKey = "ConnectorOperationId";

        /// <summary>
        /// Checks run in order and the first failure decides the result. The restart flag is
        /// claimed last, so a request missing any key never marks the connector as restarting.
        /// </summary>
        private ConnectorRestartResponse ValidateRequestData(ConnectorRestartRequest request, IDictionary<string, string> correlationData)
        {
            // Validate Request Data
            tracer.InfoMsg("ValidateRequestData for ConnectorRestart: entered");
            // Every branch below overwrites this default, so the result always names a specific
            // outcome.
            ConnectorRestartResponse response = new ConnectorRestartResponse
            {
                OperationResult = "Failed",
                Details = null
            };

            // Validate connector ConnectorRestart request
            if (request == null)
            {
                tracer.ErrorMsg("Request missing");
                response.OperationResult = "MissingRequest";
            }
            else if (correlationData == null || correlationData.Count == 0)
            {
                tracer.ErrorMsg("CorrelationData missing");
                response.OperationResult = "MissingCorrelationData";
            }
            else if (!correlationData.ContainsKey(CorrelationIdKey))
            {
                tracer.ErrorMsg("CorrelationData missing CorrelationId");
                response.OperationResult = "MissingCorrelationId";
            }
            else if (!correlationData.ContainsKey(ConnectorOperationIdKey))
            {
                tracer.ErrorMsg("CorrelationData missing ConnectorOperationId");
                response.OperationResult = "MissingConnectorOperationId";
            }
            else if (!correlationData.ContainsKey("Descriptor"))
            {
                tracer.ErrorMsg("CorrelationData missing Descriptor");
                response.OperationResult = "MissingDescriptor";
            }
            else if (!this.connectorStateQuery.TrySetIsRestartingConnector())
            {
                // The claim failed, so the upgrading flag decides the message. Any other reason
                // for the failure is reported as a firmware upgrade.
                if (this.connectorStateQuery.IsUpgradingConnector)
                {
                    tracer.InfoMsg("Connector upgrading");
                    response.OperationResult = "ConnectorUpgradingWillRestartSoon";
                }
                else
                {
                    tracer.InfoMsg("Firmware upgrade in progress");
                    response.OperationResult = "ConnectorBusyUpgradingFirmware";
                }
            }
            else
            {
                response.OperationResult = "InProgress";
                tracer.InfoMsg("ValidateRequestData for ConnectorRestart: valid request");
            }

            return response;
        }
        private async Task StartConnectorRestartAsync(ConnectorRestartRequest request)
        {
            tracer.InfoMsg("StartConnectorRestartAsync - Enter");
            tracer.InfoMsg("ConnectorRestart delay: {0}.", request.Delay);
            
            // This blocks the thread for Delay seconds, not only the task; a large delay holds a
            // worker thread that long.
            System.Threading.Thread.Sleep(TimeSpan.FromSeconds(request.Delay));

            // The monitor listens on the loopback address at its configured port.
            var monitorRestartResponse = await this.monitorHttpClient.Post(
                new Uri(string.Format("http://127.0.0.1:{0}/InternalApi/ConnectorRestart", this.cloudProxyData.MonitorPort)),
                null,
                CancellationToken.None);

            // EnsureSuccessStatusCode throws on a non-success status, which reaches HandleAsync as
            // ConnectorRestartNotStarted; a null response logs false but still counts as
            // InProgress.
            var success = monitorRestartResponse?.EnsureSuccessStatusCode() != null;

            // The flag is only logged and does not change the response, which stays InProgress.
            tracer.InfoMsg("POST response from monitor for connector restart request was successful: " + success.ToString());
        }
    }
}
