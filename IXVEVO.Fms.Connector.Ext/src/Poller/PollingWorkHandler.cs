/*
 * Handles Polling work items. For a GetPollingInstructions request it reads optional settings to
 * decide whether polling states are reset, then has the settings synchronizer fetch instructions
 * from the server and save them. A cancelled token, a null request or any other polling work type
 * ends the call without doing anything.
 */
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Api.Proxy.Poller;
using IXVEVO.Fms.Common.Code;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Connector.Base;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace IXVEVO.Fms.Connector.Ext.Poller
{
    /// <summary>
    /// Handles "Polling" workTypes.
    /// </summary>
    public class PollingWorkHandler : WorkHandler<PollingRequest, PollingResponse>
    {
        // Tracer
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer(
            "PollingWorkHandler",
            typeof (PollingWorkHandler));

        // Data
        private readonly IPollingSettingsSynchronizer settingsSynchronizer;

        /// <summary>
        /// Initializes a new instance of the <see cref="PollingWorkHandler"/> class.
        /// </summary>
        /// <param name="settingsSynchronizer">The settings synchronizer.</param>
        /// <param name="workResultResponder">The work result responder.</param>
        public PollingWorkHandler(IPollingSettingsSynchronizer settingsSynchronizer, IWorkResultResponder workResultResponder)
            : base(workResultResponder)
        {
            // A null synchronizer is rejected here, so HandleAsync can call it without checking.
            Guard.ArgumentNotNull(settingsSynchronizer, "settingsSynchronizer");

            this.settingsSynchronizer = settingsSynchronizer;
        }

        /// <summary>
        /// The WorkType handled by this instance of the IWorkHandler.
        /// </summary>
        public override WorkType WorkType
        {
            get
            {
                return WorkType.Polling;
            }
        }

        protected override async Task HandleAsync(IDictionary<string, string> correlationData, PollingRequest request, CancellationToken cancelToken)
        {
            // The token is checked only once, here; the synchronizer call below is not given it.
            if (cancelToken.IsCancellationRequested)
            {
                Tracer.InfoMsg("Cancellation was requested - returning");
                await CompletedTask.Create();
                return;
            }

            // Process the request.
            if (request != null)
            {
                switch (request.WorkType)
                {
                    case PollingWorkType.GetPollingInstructions:
                        Tracer.DebugMsg("GetPollingInstructions");
                        // Stays false when Settings is missing or does not deserialize, so the
                        // save keeps existing states instead of forcing them to pending.
                        var doResetState = false;
                        var settings =
                            GenericDeserializationUtility.DeserializeAs<PollingInstructionSettings>(request.Settings);
                        if (settings != null)
                        {
                            doResetState = settings.ResetState;
                            Tracer.DebugMsg("GetPollingInstructions resetState={0}", null, doResetState);
                        }
                        // The synchronizer does nothing unless the connector is registered and not
                        // upgrading. The "serverRequest" source is sent as the reason query
                        // parameter. Its mutex keeps this call from overlapping a startup or
                        // event-driven sync.
                        await this.settingsSynchronizer.SynchronizePollingSettingsAsync(doResetState, "serverRequest");
                        break;
                }
            }
        }
    }
}
