namespace IXVEVO.Fms.Connector.Base.Web
{
    using System.Net.Http;
    using System.Net.Http.Formatting;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Web.Http.Controllers;
    using System.Web.Http.Filters;
    using IXVEVO.Fms.Common.Diagnostic;
    using IXVEVO.Fms.Common.Utility;
    using System;
    using IXVEVO.Fms.Common.Api.Proxy;

    /// <summary>
    /// WebAPI Tracing Filter Class
    /// </summary>
    internal sealed class TraceFailureFilter : ActionFilterAttribute
    {
        /// <summary>
        /// WebAPI Tracer
        /// </summary>
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer("WebAPI", typeof(TraceFailureFilter));

        /// <summary>
        /// Tracing action filter for WebAPI.  It will log a warning if the Response 
        /// Code is an error code (not in the 200 range)
        /// </summary>
        /// <param name="actionExecutedContext">the execution context for the HTTP action</param>
        /// <param name="cancellationToken">the cancellation token</param>
        /// <returns>an asynchronous operation that will log trace output if there was an error</returns>
        public async override Task OnActionExecutedAsync(HttpActionExecutedContext actionExecutedContext, CancellationToken cancellationToken)
        {
            Guard.ArgumentNotNull(actionExecutedContext, "actionExecutedContext");

            var response = actionExecutedContext.Response;
            // A null response, as when the action threw, is not traced here. Only non-2xx
            // responses are traced.
            if (response != null && !response.IsSuccessStatusCode)
            {
                var statusCode = response.StatusCode;
                // Without content, the literal text "null" is traced.
                string content = response.Content != null ? await response.Content.ReadAsStringAsync() : "null";

                // The code is traced both as a number and as a name, for example "statusCode=400
                // BadRequest".
                Tracer.WarningMsg(
                    "Responding with statusCode={0} {1}, content={2}",
                    null,
                    (int)statusCode,
                    statusCode,
                    content);
            }

            // now the baggage
            await base.OnActionExecutedAsync(actionExecutedContext, cancellationToken);
        }
    }
}
