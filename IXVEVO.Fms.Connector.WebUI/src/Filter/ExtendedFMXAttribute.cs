using System;
using System.Net;
using System.Net.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

namespace IXVEVO.Fms.Connector.WebUI.Filter
{
    /// <summary>
    /// Lets a request through only while the connector allows customer settings
    /// (CustomerSettingAccess, set by the web app); otherwise answers 403.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public sealed class ExtendedFMXAttribute : AuthorizationFilterAttribute
    {
        public static Func<bool> CustomerSettingAccess { get; set; }

        public override void OnAuthorization(HttpActionContext actionContext)
        {
            var access = CustomerSettingAccess;
            if (access == null || !access())
            {
                actionContext.Response = actionContext.Request.CreateResponse(HttpStatusCode.Forbidden);
            }
        }
    }
}
