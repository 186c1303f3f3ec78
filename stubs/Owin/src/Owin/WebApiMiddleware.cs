// Stand-in for Web API's OWIN adapter (System.Web.Http.Owin's HttpMessageHandlerAdapter), which no registry serves
// that these parts can take: turns the OWIN request into an HttpRequestMessage for Web API's HttpServer and copies
// status, headers and body back.
namespace Owin
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;
    using Microsoft.Owin;

    internal class WebApiMiddleware
    {
        // Web API sets this request property when no route matched (HttpPropertyKeys.NoRouteMatched).
        private const string NoRouteMatched = "MS_NoRouteMatched";

        private readonly HttpMessageInvoker invoker;

        public WebApiMiddleware(HttpMessageInvoker invoker)
        {
            this.invoker = invoker;
        }

        public async Task Invoke(IOwinContext context, Func<Task> next)
        {
            using (var request = new HttpRequestMessage(new HttpMethod(context.Request.Method), context.Request.Uri))
            {
                request.Content = new StreamContent(context.Request.Body);
                foreach (var header in context.Request.Headers)
                {
                    if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value))
                    {
                        request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                }

                // No cancellation token reaches Web API here, unlike the real adapter, which
                // passes the OWIN call's cancellation token.
                using (var response = await this.invoker.SendAsync(request, CancellationToken.None))
                {
                    if (response.StatusCode == HttpStatusCode.NotFound
                        && request.Properties.TryGetValue(NoRouteMatched, out var noRoute) && noRoute is bool b && b)
                    {
                        await next();
                        return;
                    }

                    context.Response.StatusCode = (int)response.StatusCode;
                    context.Response.ReasonPhrase = response.ReasonPhrase;
                    IEnumerable<KeyValuePair<string, IEnumerable<string>>> headers = response.Headers;
                    if (response.Content != null)
                    {
                        headers = headers.Concat(response.Content.Headers);
                    }

                    foreach (var header in headers)
                    {
                        context.Response.Headers[header.Key] = header.Value.ToArray();
                    }

                    if (response.Content != null)
                    {
                        await response.Content.CopyToAsync(context.Response.Body);
                    }
                }
            }
        }
    }
}
