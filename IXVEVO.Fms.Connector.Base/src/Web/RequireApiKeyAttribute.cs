namespace IXVEVO.Fms.Connector.Base.Web
{
    using System;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Web.Http.Controllers;
    using IXVEVO.Fms.Common.Utility;

    /// <summary>
    /// Lets a request through only when its "ApiKey" header holds a key that ValidateApiKey (set
    /// by the web app) accepts; otherwise answers 401. Actions marked AllowAnonymousAccess skip
    /// the check.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public sealed class RequireApiKeyAttribute : AllowAccessFilterAttribute
    {
        public const string HeaderName = "ApiKey";

        public static Func<string, bool> ValidateApiKey { get; set; }

        public override void OnAuthorization(HttpActionContext actionContext)
        {
            actionContext.ArgumentNotNull("actionContext");

            if (actionContext.ActionDescriptor.GetCustomAttributes<AllowAnonymousAccessAttribute>().Any())
            {
                return;
            }

            var validate = ValidateApiKey;
            string apiKey = actionContext.Request.Headers.Contains(HeaderName)
                ? actionContext.Request.Headers.GetValues(HeaderName).FirstOrDefault()
                : null;

            if (string.IsNullOrEmpty(apiKey) || validate == null || !validate(apiKey))
            {
                actionContext.Response = actionContext.Request.CreateResponse(HttpStatusCode.Unauthorized);
            }
        }
    }
}
