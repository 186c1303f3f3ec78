/*
 * Web API action filter that runs after each action and sets the response's Cache-Control header
 * to no-cache.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http.Filters;
using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.Connector.Base.Web
{
    sealed class CacheControlActionFilter : ActionFilterAttribute
    {
        public override void OnActionExecuted(HttpActionExecutedContext actionExecutedContext)
        {
            actionExecutedContext.ArgumentNotNull("actionExecutedContext");

            HttpResponseMessage response = actionExecutedContext.Response;
            // A null Response, as when no response message was produced, leaves headers untouched
            // instead of throwing, and the base handler still runs.
            HttpResponseHeaders responseHeaders = response != null ? response.Headers : null;

            if (responseHeaders != null)
            {
                responseHeaders.CacheControl = new CacheControlHeaderValue
                {
                    NoCache = true
                };
            }

            base.OnActionExecuted(actionExecutedContext);
        }
    }
}
