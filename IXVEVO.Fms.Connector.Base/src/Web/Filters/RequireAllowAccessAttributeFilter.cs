namespace IXVEVO.Fms.Connector.Base.Web.Filters
{
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Web.Http.Controllers;
    using System.Web.Http.Filters;
    using IXVEVO.Fms.Common.Utility;

    /// <summary>
    /// Refuses (403) every action that neither it nor its controller marks with an access
    /// attribute (AllowAccessFilterAttribute: AllowAnonymousAccess, RequireApiKey), so no route
    /// is open by omission.
    /// </summary>
    internal sealed class RequireAllowAccessAttributeFilter : AuthorizationFilterAttribute
    {
        public override void OnAuthorization(HttpActionContext actionContext)
        {
            actionContext.ArgumentNotNull("actionContext");

            if (!actionContext.ActionDescriptor.GetCustomAttributes<AllowAccessFilterAttribute>(true).Any()
                && !actionContext.ControllerContext.ControllerDescriptor.GetCustomAttributes<AllowAccessFilterAttribute>(true).Any())
            {
                actionContext.Response = actionContext.Request.CreateResponse(HttpStatusCode.Forbidden);
            }
        }
    }
}
