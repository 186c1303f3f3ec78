using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.Connector.Base.GetSettings
{
    /// <summary>
    ///     Work handler for getting connector settings from the cloud and updating the local configuration.
    /// </summary>
    public class GetSettingsWorkHandler : WorkHandler<ConnectorSettingsRequest, ConnectorSettingsResponse>
    {
        /// <summary>
        ///     instrumentation tracer object
        /// </summary>
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(typeof(GetSettingsWorkHandler));

        /// <summary>
        ///     Synchronizer for connector settings.
        /// </summary>
        private readonly ISettingsSynchronizer settingsSynchronizer;

        /// <summary>
        ///     Initializes a new instance of the <see cref="GetSettingsWorkHandler" /> class.
        /// </summary>
        /// <param name="responder">
        ///     Work result responder
        /// </param>
        /// <param name="settingsSynchronizer">
        ///     Synchronizer for connector settings
        /// </param>
        public GetSettingsWorkHandler(IWorkResultResponder responder, ISettingsSynchronizer settingsSynchronizer) : base(responder)
        {
            // Fails at construction time, so HandleAsync can use the synchronizer without a null
            // check.
            Guard.ArgumentNotNull(settingsSynchronizer, nameof(settingsSynchronizer));

            this.settingsSynchronizer = settingsSynchronizer;
        }

        /// <summary>
        ///     Gets the Work Type that this work handler is designed to process
        /// </summary>
        public override WorkType WorkType => WorkType.Settings;

        /// <summary>
        ///     Performs actual synchronization of connector settings between the cloud and this component.
        /// </summary>
        /// <param name="correlationData">
        ///     The correlation Data.
        /// </param>
        /// <param name="request">
        ///     The request.
        /// </param>
        /// <param name="cancelToken">
        ///     The cancel Token.
        /// </param>
        protected override async Task HandleAsync(
            IDictionary<string, string> correlationData,
            ConnectorSettingsRequest request,
            CancellationToken cancelToken)
        {
            // A null request throws from the guard and posts no result, unlike an invalid one,
            // which only logs.
            Guard.ArgumentNotNull(request, nameof(request));

            // An invalid request gets no posted result at all, only a debug trace.
            if (IsRequestValid(request))
            {
                // Every valid request posts exactly one response, because the retrieve method
                // below turns every outcome, including exceptions, into a State.
                PostResult(correlationData, await RetrieveConnectorConfigurationSettingsAsync(request.RequestUrl));
            }
            else
            {
                Tracer.DebugMsg("Received invalid work request");
            }
        }

        /// <summary>
        ///     Sync settings with the cloud.
        /// </summary>
        private async Task<ConnectorSettingsResponse> RetrieveConnectorConfigurationSettingsAsync(
            string address)
        {
            var getSettingsResponse = new ConnectorSettingsResponse();

            try
            {
                Tracer.DebugMsg("Synchronizing configuration settings...");

                // False covers an unregistered proxy, a null settings fetch, a null result from
                // the config file and a failed send back to the cloud, so the Reason cannot tell
                // these apart.
                if (await this.settingsSynchronizer.SyncSettingsAsync(address))
                {
                    Tracer.InfoMsg("Configuration settings successfully synchronized");
                    getSettingsResponse.State = new State
                    {
                        Result = "Success",
                        Reason = "None"
                    };
                }
                else
                {
                    Tracer.ErrorMsg("Failed to synchronize configuration settings");
                    getSettingsResponse.State = new State
                    {
                        Result = "Failure",
                        Reason = "Unable To Retrieve Settings"
                    };
                }
            }
            catch (Exception ex)
            {
                // Swallowed so the caller still posts a Failure result instead of the handler
                // faulting.
                Tracer.ErrorMsg(
                    "Unexpected exception found when trying to synchronize configuration settings",
                    ex);

                getSettingsResponse.State = new State
                {
                    Result = "Failure",
                    Reason = "Exception Occurred"
                };
            }

            return getSettingsResponse;
        }

        /// <summary>
        ///     Check if the given request is valid
        /// </summary>
        private static bool IsRequestValid(ConnectorSettingsRequest request)
        {
            // Only null is rejected. An empty or malformed URL passes and goes to the
            // synchronizer.
            return request.RequestUrl != null;
        }
    }
}
