/*
 * Turns the EAP library's event-driven MCO device requests into awaitable tasks. SubmitAsync
 * builds an McoDeviceRequest, stores a per-request context keyed by the MCO request id in
 * ActiveEapDeviceRequestTable, subscribes OnDeviceRequestCompleted on the request's handler,
 * starts GetResponseAsync and returns the context's TaskCompletionSource task. When the completion
 * event fires, the handler removes the context by id, builds the API response through
 * ResponseBuilder, adds performance metrics and completes the task. It then unsubscribes and, if
 * MOPSTrace is enabled, posts a log message. Build failures return an already-completed error
 * response instead.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EapDeviceLib;
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Plugins;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Connector.Base;
using McoTranslation.Message;
using McoTranslation.RequestHandler;
using DeviceResultReason = IXVEVO.Fms.Common.Plugins.DeviceResultReason;

namespace IXVEVO.Fms.Connector.Ext.DeviceComm
{
    /// <summary>
    ///     Wrapper around EapDeviceLib's DeviceManager. The new EapDeviceLib's Device Request API uses Events and Blocking
    ///     IOperations. This EapDeviceManagerWrapper class was created to provide a single threaded async interface to
    ///     MopsEap.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class EapDeviceManagerWrapper : IEapDeviceManager
    {
        /// <summary>
        /// Read once from the MOPSTrace config item; when true, each completed request posts an
        /// EapLogMessage work result.
        /// </summary>
        private readonly bool mopsTrace;
        private readonly IMcoRequestBuilder mcoRequestBuilder;
        /// <summary>
        /// Holds the contexts of submitted requests until their completion event removes them; the
        /// event handler finds its context only through this table.
        /// </summary>
        private readonly ActiveEapDeviceRequestTable activeRequests;
        private readonly ConfigFile configFile = ConfigFile.Instance;
        private readonly IWorkResultResponder responder;

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="mcoRequestBuilder"></param>
        /// <param name="resultsResponder"></param>
        public EapDeviceManagerWrapper(IMcoRequestBuilder mcoRequestBuilder, IWorkResultResponder resultsResponder)
        {
            Guard.ArgumentNotNull(mcoRequestBuilder, nameof(mcoRequestBuilder));
            Guard.ArgumentNotNull(resultsResponder, nameof(resultsResponder));

            this.responder = resultsResponder;
            this.mcoRequestBuilder = mcoRequestBuilder;

            // Runs before the request table is created, so the EAP directories are set before any
            // request can be submitted.
            InitializeEapEnvironment();

            this.activeRequests = new ActiveEapDeviceRequestTable();

            // A missing item defaults to "false"; a value that is not a boolean also leaves
            // tracing off.
            if (!bool.TryParse(configFile.GetConfigItem("MOPSTrace", "false", true), out mopsTrace))
            {
                mopsTrace = false;
            }
        }

        /// <summary>
        ///     Takes a DeviceRequestInfo as a parameter and builds a Mco DeviceRequest and sends it to EAP.
        /// </summary>
        /// <param name="request">A wrapper around DeviceRequest that includes additional information need to optimize EAP's performance</param>
        /// <param name="performDeviceVerification">Flag to instruct EAP syncer to reverify device</param>
        /// <param name="cancelToken">The object used to receive aynchonous cancellation notifications</param>
        /// <returns>Task<DeviceResponse> that the caller can 'await' for the device's response</returns>
        public Task<InternalDeviceResponse> SubmitAsync(InternalDeviceRequest request, bool performDeviceVerification, CancellationToken cancelToken)
        {
            // Each nested part that is dereferenced later is checked, so a missing identifier,
            // addressing or item list fails here rather than inside the EAP library.
            Guard.ArgumentNotNull(request, nameof(request));
            Guard.ArgumentNotNull(request.DeviceRequest, "request.DeviceRequest");
            Guard.ArgumentNotNull(request.DeviceRequest.DeviceIdentifier, "request.DeviceIdentifier");
            Guard.ArgumentNotNull(request.DeviceRequest.DeviceIdentifier.Addressing,
                "request.DeviceIdentifier.Addressing");
            Guard.ArgumentNotNull(request.DeviceRequest.ConfigItems, "request.ConfigItems");

            McoDeviceRequest mcoRequest;

            try
            {
                mcoRequest = this.mcoRequestBuilder.BuildMcoDeviceRequest(request.DeviceRequest, performDeviceVerification);
            }
            catch (EapDeviceException)
            {
                // no valid protocols found to match with MCO device's
                Tracer.ErrorMsg("Failed to build MCO device request");
                // A build that throws EapDeviceException is reported as a completed Error response
                // with MonitorError and UnsupportedItem on every requested item. It is not thrown.
                return CompletedTask(CreateFailedResponse(request, DeviceResultReason.MonitorError, ConfigItemResultReason.UnsupportedItem));
            }

            if (mcoRequest == null)
            {
                Tracer.ErrorMsg("Failed to build MCO device request");
                // A null build result is reported the same way, but with EapError and
                // EndpointCommunicationError.
                return CompletedTask(CreateFailedResponse(request, DeviceResultReason.EapError,
                    ConfigItemResultReason.EndpointCommunicationError));
            }

            // The stopwatch starts here, so reported elapsed times cover the time from submission
            // to completion handling.
            var taskContext = new EapDeviceRequestTaskContext()
            {
                Tcs = new TaskCompletionSource<InternalDeviceResponse>(),
                DeviceRequest = request,
                McoDeviceRequest = mcoRequest,
                StopWatch = Stopwatch.StartNew()
            };

            // The context is stored before the event is hooked and before the request is started,
            // so a completion raised by GetResponseAsync can already find it. If the id were
            // already present, TryAdd would leave the existing entry in place.
            this.activeRequests.TryAddEapDeviceRequest(mcoRequest.Id, taskContext);

            mcoRequest.DeviceRequestHandler.McoDeviceRequestCompleted += OnDeviceRequestCompleted;

            Tracer.InfoMsg("SubmitAsync, submitting mcoRequestId={0}", null, mcoRequest.Id);

            // The token reaches only GetResponseAsync; the returned task is completed by
            // OnDeviceRequestCompleted, through TrySetResult or TrySetException.
            var eapTask = mcoRequest.GetResponseAsync(cancelToken);
            taskContext.EapTask = eapTask;
            // AddOrUpdate sets EapTask on the stored entry when the id is present, and adds this
            // context when it is absent.
            this.activeRequests.AttachEapTask(mcoRequest.Id, taskContext, eapTask);

            return taskContext.Tcs.Task;
        }

        /// <summary>
        /// Wraps a plain DeviceRequest with its OCV status. Note that this overload takes the token
        /// before the verification flag, while the overload it calls takes the flag first.
        /// </summary>
        public Task<InternalDeviceResponse> SubmitAsync(DeviceRequest request, OcvStatus ocvStatus, CancellationToken cancelToken, bool performDeviceVerification)
        {
            var internalDeviceRequest = new InternalDeviceRequest()
            {
                DeviceRequest = request,
                OcvStatus = ocvStatus

            };
            return SubmitAsync(internalDeviceRequest, performDeviceVerification, cancelToken);
        }

        #region Private members

        /// <summary>
        ///     Handler for completed MCO device requests. Builds the final response for the pending request and
        ///     completes its task.
        /// </summary>
        /// <param name="sender">the request handler raising the event</param>
        /// <param name="args">details about the completed request</param>
        internal void OnDeviceRequestCompleted(object sender, McoDeviceRequestHandler.McoDeviceRequestCompletedEventArgs args)
        {
            // These are declared outside the try so the finally block can unhook the event and
            // report whatever was reached before a failure.
            EapDeviceRequestTaskContext taskContext = null;
            McoDeviceResponse mcoResponse = null;
            InternalDeviceResponse internalDeviceResponse = null;

            try
            {
                var requestId = args.McoDeviceRequestId;

                Tracer.InfoMsg("OnDeviceRequestCompleted, processing mcoRequestId={0}", null, requestId);

                // Removing the context both retrieves it and ensures that a second event for the
                // same id finds nothing and completes no task twice.
                taskContext = this.TryRemove(requestId);

                if (taskContext == null)
                {
                    // An event with no stored context is reported as a MissingTask log result. The
                    // finally block then runs with a null context, so no unhook and no MOPS
                    // message follow.
                    PostMissingTaskMessage(args.McoDeviceRequestId);
                    Tracer.ErrorMsg("OnDeviceRequestCompleted, no task context for mcoRequestId={0}", null, requestId);
                    return;
                }

                // fyi, really no problem if args.DeviceResponse==null
                mcoResponse = taskContext.McoDeviceRequest.GetRequestedMcoDeviceResponse();

                // build the final API response
                internalDeviceResponse = new ResponseBuilder(mcoResponse, taskContext).Build();

                // trace if enabled
                TraceMetrics(taskContext, internalDeviceResponse.Response);

                // signal with the api response
                taskContext.Tcs.TrySetResult(internalDeviceResponse);
            }
            catch (Exception ex)
            {
                Tracer.ErrorMsg("OnDeviceRequestCompleted, failed to build response for mcoRequestId={0}: {1}", null, args.McoDeviceRequestId, ex.Message);
                // A failure while building the response faults the caller's task with the same
                // exception, so awaiters see it. If no context was found, there is no task to
                // fault.
                taskContext?.Tcs.TrySetException(ex);
            }
            finally
            {
                // unhook the event or leak memory, even if loose notes around here and there
                if (taskContext?.McoDeviceRequest != null)
                {
                    taskContext.McoDeviceRequest.DeviceRequestHandler.McoDeviceRequestCompleted -= OnDeviceRequestCompleted;
                }

                // Elapsed is the time on the context's stopwatch when this log is built, after the
                // response was built and the task completed.
                if (mopsTrace && taskContext != null)
                {
                    var msg = ServerLogMessageResponseBuilder.CreateServerLogMessageResponse("MOPS", "McoDeviceRequestCompleted");
                    msg.Elapsed = taskContext.StopWatch.Elapsed;

                    if (mcoResponse != null)
                    {
                        msg.DevStatus = mcoResponse.DeviceResultCode.ToString();
                        msg.DevReason = mcoResponse.DeviceResultReason.ToString();
                        msg.Status = mcoResponse.ResponseResultCode.ToString();
                        msg.Result = mcoResponse.ResponseResultReason.ToString();
                    }
                    else
                    {
                        msg.AddCustomData("mcoDeviceResponse", "null (very bad)");
                    }


                    // Item names are joined with semicolons; for example, items "A" and "B" give
                    // "A;B".
                    if (internalDeviceResponse?.ConfigItems != null)
                    {
                        msg.DeviceId = internalDeviceResponse.DeviceIdentifier.DeviceIdentity.DeviceId;
                        msg.ConfigItem = string.Join(";", internalDeviceResponse.ConfigItems.Select(ci => ci.Name));
                    }
                    else
                    {
                        msg.ConfigItem = "null (very bad)";
                    }

                    responder.PostResult(new WorkResult(WorkType.EapLogMessage, null, msg));
                }

                // The IP address is preferred; HostName is used when the IP is null or empty. The
                // result is null when no context was found.
                string deviceAddress =
                    string.IsNullOrEmpty(taskContext?.DeviceRequest.DeviceIdentifier.Addressing.IPAddress)
                        ? taskContext?.DeviceRequest.DeviceIdentifier.Addressing.HostName
                        : taskContext?.DeviceRequest.DeviceIdentifier.Addressing.IPAddress;

                Tracer.InfoMsg("OnDeviceRequestCompleted, finished processing mcoRequestId={0}, device={1}", null, args.McoDeviceRequestId, deviceAddress);
            }
        }

        /// <summary>
        /// Returns null when the id is not in the table.
        /// </summary>
        private EapDeviceRequestTaskContext TryRemove(Guid id)
        {
            var taskContext = this.activeRequests.TryRemove(id);

            return taskContext;
        }

        private static string GetLogFileDirectory()
        {
            var tracer = InstrumentationFactory.CreateFileTracer(typeof(EapDeviceManagerWrapper));
            return tracer.FileDirectoryPath;
        }

        /// <summary>
        /// The file tracer's directory becomes the third argument with a trailing slash, for
        /// example "logs" becomes "logs/". When that directory is null, no EAP directories are
        /// initialized.
        /// </summary>
        private static void InitializeEapEnvironment()
        {
            var ctsPath = GetLogFileDirectory();
            if (ctsPath != null)
            {
                EapDeviceManager.InitializeDirectories(null, null, ctsPath + "/");
            }
        }

        /// <summary>
        /// Posted with empty correlation data, since no request context exists to correlate with.
        /// </summary>
        private void PostMissingTaskMessage(Guid mcoDeviceRequestId)
        {
            var msg = new ServerLogMessageResponse()
            {
                ET = "EAPDeviceMgr",
                Status = "MissingTask"
            };

            msg.CustomData.Add("mcoDeviceRequestId", mcoDeviceRequestId.ToString());

            var logResult = new WorkResult()
            {
                CorrelationData = new Dictionary<string, string>(),
                Response = msg,
                WorkType = WorkType.EapLogMessage.ToString()
            };

            responder.PostResult(logResult);
        }

        /// <summary>
        /// Returns an already-completed task, so early failures have the same awaitable shape as
        /// real submissions.
        /// </summary>
        private static Task<InternalDeviceResponse> CompletedTask(InternalDeviceResponse response)
        {
            var taskResult = new TaskCompletionSource<InternalDeviceResponse>();
            taskResult.TrySetResult(response);
            return taskResult.Task;
        }

        /// <summary>
        /// Builds a response whose device state is Error with deviceReason, plus one Error entry
        /// per requested item with configItemReason, an empty value and the item's own ValueType
        /// and Operation. For example, item "X" with the defaults gives device Error/EapError and X
        /// Error/EndpointCommunicationError.
        /// </summary>
        private static InternalDeviceResponse CreateFailedResponse(InternalDeviceRequest request,
             DeviceResultReason deviceReason = DeviceResultReason.EapError,
             ConfigItemResultReason configItemReason = ConfigItemResultReason.EndpointCommunicationError)
        {
            // Select is deferred, so the item responses are created each time ConfigItems is
            // enumerated.
            var items = request.ConfigItems.Select(ci => new ConfigItemResponse
            {
                Name = ci.Name,
                State = new State
                {
                    Result = ConfigItemResultStatus.Error.ToString(),
                    Reason = configItemReason.ToString()
                },
                Value = string.Empty,
                ValueType = ci.ValueType,
                Operation = ci.Operation
            });

            var configItems = items;

            var response = new DeviceResponse
            {
                DeviceIdentifier = request.DeviceIdentifier,
                ConfigItems = configItems,
                PerformanceMetrics = new List<string>(),
                State = new State
                {
                    Result = DeviceResultStatus.Error.ToString(),
                    Reason = deviceReason.ToString()
                }
            };

            return new InternalDeviceResponse { Response = response };
        }

        /// <summary>
        /// Traces metrics per ConfigItem from the device response.
        /// </summary>
        /// <param name="taskContext">the task context</param>
        /// <param name="deviceResponse">the final device response</param>
        private static void TraceMetrics(EapDeviceRequestTaskContext taskContext, DeviceResponse deviceResponse)
        {
            // check for null
            if (taskContext == null || deviceResponse?.ConfigItems == null)
            {
                return;
            }

            // Similar code in MopsEap, ConfigurationContextCommandHandler, need to find the first
            //  configItem that is not .None, but, .None configItems end up returning an error
            //  to DeviceManger. So, the error conditions sneak through and break the hell
            //  out of this call. For now, hand hold the HTC by getting the first configItem.
            var configItem = deviceResponse.ConfigItems.FirstOrDefault();


            // make sure it is not null, lower chance of exception
            if (configItem?.State == null)
            {
                return;
            }

            // The model name of the requested device is used as the product name in each
            // diagnostic line.
            var eapProductName = taskContext.DeviceRequest?.DeviceIdentifier?.DeviceIdentity?.ModelName;

            // build the interpolations manually to get latest c#6 goodness
            var cache = new List<string>();

            // add the standard trace data, R1
            var data = string.Format(CultureInfo.InvariantCulture,
                "C2, configitem={0}, configitem_count={1}, dev_status={2}, dev_reason={3}, result={4}, result_reason={5}, elapsed={6:F3}",
                configItem.Name,
                deviceResponse.ConfigItems.Count(),
                deviceResponse.State.Result,
                deviceResponse.State.Reason,
                configItem.State.Result,
                configItem.State.Reason,
                taskContext.StopWatch.Elapsed.TotalSeconds);
            cache.Add(data);

            // additional trace for config items with EAP diag data, R2
            foreach (var ci in deviceResponse.ConfigItems)
            {
                // Only items carrying EAP diagnostic data get an extra C99 line.
                if (ci.Diagnostic == null)
                {
                    continue;
                }

                var diag = string.Format(CultureInfo.InvariantCulture,
                    "C99, {0}, {1}, eap_code={2}, eap_reason={3}",
                    TraceData.Model(eapProductName),
                    TraceData.ConfigItem(ci.Name),
                    ci.Diagnostic.EapResultCode,
                    ci.Diagnostic.EapResultReason);

                cache.Add(diag);
            }

            // cheating the no set rule
            deviceResponse.PerformanceMetrics = new List<string>(cache);
        }

        #endregion

        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer("EapDeviceManagerWrapper", typeof(EapDeviceManagerWrapper));
    }

    /// <summary>
    /// NOT THREAD SAFE BUT AS LONG AS YOU CHECK IT IS ONLY WITHIN A TASK'S SCOPE (ie a single-threaded async method) 
    /// ONLY ONE THREAD WILL HAVE ACCESS AT A TIME!
    /// </summary>
    internal class ActiveEapDeviceRequestTable
    {
        private readonly ConcurrentDictionary<Guid, EapDeviceRequestTaskContext> taskContexts;

        public ActiveEapDeviceRequestTable()
        {
            this.taskContexts = new ConcurrentDictionary<Guid, EapDeviceRequestTaskContext>();
        }

        /// <summary>
        /// Returns false and keeps the existing entry when the id is already present.
        /// </summary>
        internal bool TryAddEapDeviceRequest(Guid id, EapDeviceRequestTaskContext context)
        {
            return this.taskContexts.TryAdd(id, context);
        }

        public void AttachEapTask(Guid id, EapDeviceRequestTaskContext context, Task eapTask)
        {
            this.taskContexts.AddOrUpdate(id, context, (existingKey, currentValue) =>
            {
                currentValue.EapTask = eapTask;

                return currentValue;
            });
        }

        /// <summary>
        /// Returns null when the id is absent; a removed id returns null on later calls.
        /// </summary>
        public EapDeviceRequestTaskContext TryRemove(Guid id)
        {
            EapDeviceRequestTaskContext context;

            this.taskContexts.TryRemove(id, out context);

            return context;
        }
    }

    

    /// <summary>
    /// Per-request state shared between SubmitAsync and the completion handler: the task to
    /// complete, the original request, the MCO request used to fetch the response and to unhook the
    /// event, the EAP task, and the stopwatch started at submission.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal class EapDeviceRequestTaskContext
    {
        public TaskCompletionSource<InternalDeviceResponse> Tcs { get; set; }

        public InternalDeviceRequest DeviceRequest { get; set; }

        public McoDeviceRequest McoDeviceRequest { get; set; }

        public Task EapTask { get; set; }

        public Stopwatch StopWatch { get; set; }
    }

    /// <summary>
    /// Turns an MCO response into the API response, using the original request and the MCO
    /// request's operation type.
    /// </summary>
    internal class ResponseBuilder
    {
        private readonly McoDeviceResponse mcoResponse;

        private readonly EapDeviceRequestTaskContext context;

        public ResponseBuilder(McoDeviceResponse response, EapDeviceRequestTaskContext context)
        {
            this.mcoResponse = response;
            this.context = context;
        }

        public InternalDeviceResponse Build()
        {
            // Returns null when there is no context or MCO request, because the operation type
            // comes from the MCO request.
            if (context == null || context.McoDeviceRequest == null)
            {
                return null;
            }

            var operation = context.McoDeviceRequest.RequestOperationType;

            return DeviceResponseBuilder.BuildDeviceResponse(mcoResponse, context.DeviceRequest, operation);
        }
    }
}
