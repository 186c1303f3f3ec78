/*
 * Abstract base for authorization filter attributes. Its GetPrincipal helper returns
 * Thread.CurrentPrincipal; the action context is only argument-checked, never read.
 */
using System.Security.Principal;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using System.Threading;

using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.Connector.Base.Web
{
    public abstract class AllowAccessFilterAttribute : AuthorizationFilterAttribute
    {
        protected AllowAccessFilterAttribute()
        {
        }

        protected static IPrincipal GetPrincipal(HttpActionContext actionContext)
        {
            actionContext.ArgumentNotNull("actionContext");
            return Thread.CurrentPrincipal;
        }
    }
}
