namespace IXVEVO.Fms.Connector.Base.Web.Filters
{
    using System.Collections;
    using System.Net.Http;
    using System.Web.Http.Filters;
    using IXVEVO.Fms.Common.Utility;

    /// <summary>
    /// Sends a list answer wrapped in a Results property, the envelope the cloud's list answers
    /// use too (EnumerableResults). A dictionary (the UI strings) goes out as it is.
    /// </summary>
    internal sealed class EnumerableFilter : ActionFilterAttribute
    {
        public override void OnActionExecuted(HttpActionExecutedContext actionExecutedContext)
        {
            actionExecutedContext.ArgumentNotNull("actionExecutedContext");

            var content = actionExecutedContext.Response?.Content as ObjectContent;
            if (content?.Value is IEnumerable && !(content.Value is string) && !(content.Value is IDictionary))
            {
                actionExecutedContext.Response.Content = new ObjectContent<EnumerableEnvelope>(
                    new EnumerableEnvelope { Results = (IEnumerable)content.Value },
                    content.Formatter);
            }
        }

        private sealed class EnumerableEnvelope
        {
            public IEnumerable Results { get; set; }
        }
    }
}
