namespace IXVEVO.Fms.Connector.Base.Web.Filters
{
    using System;
    using System.Net;
    using System.Net.Http;
    using System.Web.Http.Filters;
    using IXVEVO.Fms.Common.Utility;

    /// <summary>
    /// Answers a failed call to the cloud with the status the cloud gave, and a rejected argument
    /// with 400; other exceptions are left to Web API (500).
    /// </summary>
    internal sealed class StatusCodeExceptionFilter : ExceptionFilterAttribute
    {
        public override void OnException(HttpActionExecutedContext actionExecutedContext)
        {
            actionExecutedContext.ArgumentNotNull("actionExecutedContext");

            var exception = actionExecutedContext.Exception;
            var clientException = exception as FmsJsonClientException;
            if (clientException != null)
            {
                actionExecutedContext.Response = actionExecutedContext.Request.CreateResponse(clientException.StatusCode);
            }
            else if (exception is ArgumentException)
            {
                actionExecutedContext.Response = actionExecutedContext.Request.CreateErrorResponse(HttpStatusCode.BadRequest, exception.Message);
            }
        }
    }
}
