/*
 * Authorization filter for single action methods that adds no check of its own: after the argument
 * check it defers to the base AuthorizationFilterAttribute handling.
 */
using System.Net.Http;
using System.Web.Http.Controllers;
using System.Web.Http;

using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.Connector.Base.Web
{
    [System.AttributeUsage(System.AttributeTargets.Method)]
    public sealed class AllowAnonymousAccessAttribute : AllowAccessFilterAttribute
    {
        public override void OnAuthorization(HttpActionContext actionContext)
        {
            actionContext.ArgumentNotNull("actionContext");

            base.OnAuthorization(actionContext);
        }
    }
}
