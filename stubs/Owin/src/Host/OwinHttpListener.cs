// Stand-in for Microsoft.Owin.Host.HttpListener's OwinHttpListener (the Microsoft.Owin.Host.HttpListener library,
// which no registry serves that these parts can take): accepts requests on a System.Net.HttpListener, runs each through
// the pipeline and writes the gathered response. maxAccepts is the number of accepts kept waiting at once, maxRequests
// the number of requests handled at once; a request that finds the queue of requests waiting for a slot at its limit
// is answered 503, as HTTP.sys does.
namespace Microsoft.Owin.Host.HttpListener
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;

    public sealed class OwinHttpListener : IDisposable
    {
        private readonly System.Net.HttpListener listener = new System.Net.HttpListener();
        private int maxAccepts = 5 * Environment.ProcessorCount;
        private int maxRequests = int.MaxValue;
        private long requestQueueLimit = 1000;
        private long queued;
        private SemaphoreSlim requestSlots;
        private Func<IOwinContext, Task> app;

        public void SetRequestProcessingLimits(int maxAccepts, int maxRequests)
        {
            this.maxAccepts = maxAccepts;
            this.maxRequests = maxRequests;
        }

        /// <summary>
        /// In this stub the limit only counts requests waiting here for a request slot and is read
        /// on every request, so a change takes effect at once. The library instead passes the limit
        /// to the HTTP.sys request queue, which answers 503 itself.
        /// </summary>
        public void SetRequestQueueLimit(long limit)
        {
            this.requestQueueLimit = limit;
        }

        internal void Start(IEnumerable<string> urls, Func<IOwinContext, Task> app)
        {
            this.app = app;
            foreach (var url in urls)
            {
                this.listener.Prefixes.Add(url.EndsWith("/", StringComparison.Ordinal) ? url : url + "/");
            }

            this.listener.Start();
            this.requestSlots = new SemaphoreSlim(this.maxRequests);
            for (int i = 0; i < this.maxAccepts; i++)
            {
                Task.Run(this.AcceptLoop);
            }
        }

        public void Dispose()
        {
            if (this.listener.IsListening)
            {
                this.listener.Stop();
            }

            this.listener.Close();
        }

        private async Task AcceptLoop()
        {
            while (this.listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await this.listener.GetContextAsync();
                }
                catch (Exception ex) when (ex is ObjectDisposedException || ex is HttpListenerException || ex is InvalidOperationException)
                {
                    return;
                }

                if (Interlocked.Increment(ref this.queued) > Interlocked.Read(ref this.requestQueueLimit))
                {
                    Interlocked.Decrement(ref this.queued);
                    context.Response.StatusCode = 503;
                    context.Response.Close();
                    continue;
                }

                var ignored = this.requestSlots.WaitAsync()
                    .ContinueWith(t => { Interlocked.Decrement(ref this.queued); return this.ProcessAsync(context); })
                    .Unwrap()
                    .ContinueWith(t => this.requestSlots.Release());
            }
        }

        private async Task ProcessAsync(HttpListenerContext listenerContext)
        {
            var response = listenerContext.Response;
            try
            {
                var context = new OwinContext(listenerContext.Request);
                try
                {
                    await this.app(context);
                }
                catch (Exception)
                {
                    context = new OwinContext(listenerContext.Request);
                    context.Response.StatusCode = 500;
                }

                response.StatusCode = context.Response.StatusCode;
                if (!string.IsNullOrEmpty(context.Response.ReasonPhrase))
                {
                    response.StatusDescription = context.Response.ReasonPhrase;
                }

                foreach (var header in context.Response.Headers)
                {
                    SetHeader(response, header.Key, header.Value);
                }

                // A HEAD answer has no body; it tells the length a GET would get where the pipeline set it.
                var body = context.Response.Body;
                bool isHead = listenerContext.Request.HttpMethod == "HEAD";
                response.ContentLength64 = isHead && context.Response.Headers.TryGetValue("Content-Length", out var length)
                    ? long.Parse(length[0], CultureInfo.InvariantCulture)
                    : body.Length;
                if (!isHead && body.Length > 0)
                {
                    body.Position = 0;
                    await body.CopyToAsync(response.OutputStream);
                }

                response.Close();
            }
            catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException || ex is System.IO.IOException)
            {
                // The client went away.
                response.Abort();
            }
        }

        private static void SetHeader(HttpListenerResponse response, string name, string[] values)
        {
            switch (name.ToLowerInvariant())
            {
                case "content-length":
                case "transfer-encoding":
                    return; // the listener writes these from the body
                case "content-type":
                    response.ContentType = string.Join(", ", values);
                    return;
                case "keep-alive":
                    return;
                case "connection":
                    response.KeepAlive = !string.Join(",", values).Equals("close", StringComparison.OrdinalIgnoreCase);
                    return;
            }

            foreach (var value in values)
            {
                response.Headers.Add(name, value);
            }
        }
    }
}
