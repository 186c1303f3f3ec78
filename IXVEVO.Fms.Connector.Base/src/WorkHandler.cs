using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Code;
using IXVEVO.Fms.Common.Utility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IXVEVO.Fms.Connector.Base
{
    /// <summary>
    /// Base of the handlers for one work type: reads the work's request as TRequest, hands it with
    /// the work's correlation data to HandleAsync, and posts TResponse results through the
    /// work result responder under the handler's work type (or the work's descriptor).
    /// </summary>
    public abstract class WorkHandler<TRequest, TResponse> : IWorkHandler
    {
        private readonly IWorkResultResponder responder;

        protected WorkHandler(IWorkResultResponder responder)
        {
            Guard.ArgumentNotNull(responder, "responder");
            this.responder = responder;
        }

        public abstract WorkType WorkType { get; }

        public Task HandleAsync(Work work, CancellationToken cancelToken)
        {
            Guard.ArgumentNotNull(work, "work");

            var correlationData = work.CorrelationData ?? new Dictionary<string, string>();
            return HandleAsync(correlationData, ReadRequest(work.Request), cancelToken);
        }

        /// <summary>
        /// A handler without its own logic takes the work and answers nothing.
        /// </summary>
        protected virtual Task HandleAsync(IDictionary<string, string> correlationData, TRequest request, CancellationToken cancelToken)
        {
            return CompletedTask.Create();
        }

        protected void PostResult(IDictionary<string, string> correlationData, TResponse response)
        {
            responder.PostResult(new WorkResult(WorkType, correlationData, response));
        }

        protected void PostResult(string descriptor, IDictionary<string, string> correlationData, TResponse response)
        {
            responder.PostResult(new WorkResult(descriptor, correlationData, response));
        }

        private static TRequest ReadRequest(object request)
        {
            if (request == null || request is TRequest)
            {
                return (TRequest)request;
            }

            var text = request as string;
            if (text != null)
            {
                return JsonConvert.DeserializeObject<TRequest>(text);
            }

            return JToken.FromObject(request).ToObject<TRequest>();
        }

        /// <summary>
        /// Posts a log message about this work to the cloud.
        /// </summary>
        protected void PostServerLog(IDictionary<string, string> correlationData, ServerLogMessageResponse message)
        {
            responder.PostResult(new WorkResult(WorkType.ServerLogMessage, correlationData, message));
        }
    }
}
