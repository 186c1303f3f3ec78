/*
 * Serves HTTP on a fixed loopback prefix by wrapping System.Net.HttpListener and routing each
 * request to injected handlers. Start opens the listener and queues ThreadCallback on the thread
 * pool, which loops while listening: it issues BeginGetContext and blocks until that accept
 * completes, so at most one accept is pending at a time. ListenerCallback completes the accept and
 * hands the wrapped context to Dispatcher. Dispatcher runs the first handler whose CanHandle
 * returns true, writes its status and bytes or an XML error, and closes the output stream. A
 * failed Start replaces the listener so Start can be tried again, and Dispose stops and closes it.
 */
#define CODE_ANALYSIS

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading;
using IXVEVO.Fms.Common.Api.Proxy;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Http;
using IXVEVO.Fms.Common.Utility;
using IXVEVO.Fms.Proxy.Common;

namespace IXVEVO.Fms.Proxy.CloudProxyServiceHttpListener
{
    /// <summary>
    /// Adapter class that sits atop <see cref="HttpListener"/> to allow dependency injection and replacement
    /// to facilitate easier testing.
    /// </summary>
    public class HttpListenerAdapter : IHttpListener
    {
        private const string componentName = "IXVEVO.Fms.Proxy.CloudProxyServiceHttpListener";
        /// <summary>
        /// This is the only prefix CreateAndSetupListener registers, so a listener rebuilt after a
        /// failed Start listens here alone and any prefix added earlier through AddPrefix is not
        /// carried over.
        /// </summary>
        private const string listenUrl = "http://127.0.0.1:12349/";
        private static readonly ITracer tracer = InstrumentationFactory.CreateTracer(typeof(HttpListenerAdapter));
        private HttpListener httpListener;
        /// <summary>
        /// The order of this sequence sets precedence in Dispatcher: the first handler that accepts
        /// a request wins, and later handlers are not asked.
        /// </summary>
        private readonly IEnumerable<IHandler> handlers;
        private ICloudProxyAuditLogger log;

        public HttpListenerAdapter(ICloudProxyAuditLogger log, IEnumerable<IHandler> handlers)
        {
            Guard.ArgumentNotNull(log, "log");
            this.log = log;
            Guard.ArgumentNotNull(handlers, "handlers");
            this.handlers = handlers;

            // The listener is created and given its prefix here but not started, so nothing is
            // accepted until Start is called.
            CreateAndSetupListener();
            tracer.DebugMsg("Ctor");
        }

        /// <summary>
        /// Closing the old listener before replacing it releases it and leaves a fresh, unstarted
        /// instance behind. Start's catch blocks rely on this so that a later Start call works on a
        /// new listener.
        /// </summary>
        private void CreateAndSetupListener()
        {
            if (httpListener != null)
            {
                httpListener.Close();
            }
            httpListener = new HttpListener();
            tracer.DebugMsg("Adding HttpListener for URL " + listenUrl);
            httpListener.Prefixes.Add(listenUrl);
        }



        public void Start()
        {
            try
            {
                tracer.DebugMsg("Starting the HttpListener");
                httpListener.Start();
                // This is queued only after httpListener.Start returns, so a failed start never
                // starts a loop. The adapter passes itself as state, and ThreadCallback drives the
                // loop through the adapter's own IHttpListener members.
                ThreadPool.QueueUserWorkItem(ThreadCallback, this);
                log.LogInfo(componentName, "TROUBLESHOOTING PASS - Connector Service - Successfully started http listener on " + listenUrl);
                tracer.DebugMsg("HttpListener started");
            }
            catch (HttpListenerException ex)
            {
                // Swaps in a new listener before logging and rethrowing, so the caller still gets
                // the exception while the adapter stays ready for another Start.
                CreateAndSetupListener();
                log.LogError(componentName, "TROUBLESHOOTING FAIL - Connector Service - Failed to start http listener on " + listenUrl, ex);
                throw;
            }
            catch (ObjectDisposedException ex)
            {
                CreateAndSetupListener();
                log.LogError(componentName, "TROUBLESHOOTING FAIL - Connector Service - Failed to start up listener on " + listenUrl + " because the object is already disposed", ex);
                throw;
            }
        }

        public void Stop()
        {
            try
            {
                tracer.DebugMsg("Stopping the HttpListener");
                // Stopping makes IsListening false, which ends ThreadCallback's loop at its next
                // check. Unlike Start, the failure paths below do not rebuild the listener.
                httpListener.Stop();
                log.LogInfo(componentName, "TROUBLESHOOTING PASS - Connector Service - Successfully stopped http listener on " + listenUrl);
                tracer.DebugMsg("Stop()");
            }
            catch (HttpListenerException ex)
            {
                log.LogError(componentName, "TROUBLESHOOTING FAIL - Connector Service - Failed to stop http listener on " + listenUrl, ex);
                throw;
            }
            catch (ObjectDisposedException ex)
            {
                log.LogError(componentName, "TROUBLESHOOTING FAIL - Connector Service - Failed to stop up listener on " + listenUrl + " because the object is already disposed", ex);
                throw;
            }
        }

        public bool IsListening
        {
            // Read on every pass of ThreadCallback's loop, and it is that loop's only exit other
            // than an exception.
            get { return httpListener.IsListening; }
        }
        public void AddPrefix(string uriPrefix)
        {
            Guard.ArgumentNotNullOrWhiteSpace(uriPrefix, "uriPrefix");
            httpListener.Prefixes.Add(uriPrefix);
        }

        public IContextProvider GetContext()
        {
            // Blocks the caller until a request arrives. The accept loop uses the Begin/End pair
            // instead.
            HttpListenerContext context = httpListener.GetContext();
            return new HttpListenerContextProvider(context);
        }

        public IAsyncResult BeginGetContext(AsyncCallback callback, object state)
        {
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }

            IAsyncResult result = httpListener.BeginGetContext(callback, state);
            return result;
        }

        public IContextProvider EndGetContext(IAsyncResult result)
        {
            if (result == null)
            {
                throw new ArgumentNullException("result");
            }

            HttpListenerContext context = httpListener.EndGetContext(result);
            var contextAdapter = new HttpListenerContextProvider(context);
            return contextAdapter;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Can't let background threads throw unhandled exceptions")]
        internal void ThreadCallback(object state)
        {
            try
            {
                var listener = state as IHttpListener;
                if (listener != null)
                {
                    while (listener.IsListening)
                    {
                        try
                        {
                            IAsyncResult result = listener.BeginGetContext(ListenerCallback, listener);
                            // Blocks this pool thread until the accept completes. The callback
                            // dispatches the request, so a dispatch may still be running when the
                            // next BeginGetContext is issued.
                            result.AsyncWaitHandle.WaitOne();
                            tracer.DebugMsg("HttpListener received request.");
                        }
                        catch (HttpListenerException ex)
                        {
                            tracer.DebugMsg("HttpListener caught an exception", ex);
                            // Code 995 is traced and the loop goes back to its IsListening check.
                            // Any other listener error is rethrown to the outer catch, which ends
                            // the loop.
                            if (995 != ex.ErrorCode)
                            {
                                throw; // This is an unexpected filter or rule violation. Stop the thread
                            }
                        }
                        catch (ObjectDisposedException ex)
                        {
                            log.LogError(componentName, "TROUBLESHOOTING FAIL - Connector Service - Failed to BeginGetContext listener on " + listenUrl + " because the object is already disposed", ex);
                            throw;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // No request is accepted after this until Start is called again and queues a new
                // loop. Catching everything keeps the exception off the pool thread.
                tracer.CriticalMsg("CloudProxyServiceHttpListener.ThreadCallback caught an unhandled exception and will not accept future requests.", ex);
                if (log != null)
                {
                    log.LogError(componentName, ex.Message, ex);
                }
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Threading Exception handling")]
        private void ListenerCallback(IAsyncResult result)
        {
            try
            {
                var listener = result.AsyncState as IHttpListener;
                if (listener != null)
                {
                    // EndGetContext can throw, for example once the listener has stopped. Such
                    // errors, and any raised by Dispatcher before its own try block, are only
                    // traced below.
                    IContextProvider context = listener.EndGetContext(result);
                    tracer.DebugMsg("HttpListener dispatching request");
                    Dispatcher(context);
                }
            }
            catch (Exception ex)
            {
                tracer.DebugMsg("CloudProxyServiceHttpListener.ListenerCallback caught unexpected Exception", ex);
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Need to return error responses when possible")]
        internal void Dispatcher(IContextProvider context)
        {
            IHttpListenerRequestWrapper request = context.Request;
            IHttpListenerResponseWrapper response = context.Response;
            // Taken before the try so the finally block can close it whatever happens. If reading
            // Request, Response or this stream throws, the exception reaches ListenerCallback
            // instead.
            Stream responseStream = response.OutputStream;

            HttpHandlerResult result = null;
            bool handled = false;

            try
            {
                // A null handler set is treated like no match, so the request falls through to the
                // BadRequestFormat error.
                if (handlers != null)
                {
                    // Evaluate each handler until one returns 'true' in CanHandle()
                    foreach (IHandler handler in handlers)
                    {
                        if (handler.CanHandle(request))
                        {
                            // handled is set even when Handle returns null, which selects the
                            // InternalError branch rather than the no-handler one.
                            result = handler.Handle(request);
                            handled = true;
                            break;
                        }
                    }
                }

                if (!handled)
                {
                    // Unable to locate a handler. Issue 'Bad Request' response
                    tracer.ErrorMsg("Dispatcher couldn't find a request handler. Returning BadRequestFormat");
                    TryWriteErrorResponse(response, FmsCommError.BadRequestFormat, "No request handler found.");
                }
                else if (result == null)
                {
                    // Handler failed. 'Internal Server Error' unless indicated otherwise in the result
                    tracer.ErrorMsg("Dispatcher() result==null. Returning InternalError");
                    TryWriteErrorResponse(response, FmsCommError.InternalError, "Handler returned null result.");
                }
                else
                {
                    response.StatusCode = Convert.ToInt32(result.StatusCode, CultureInfo.InvariantCulture);

                    // ContentLength64 is set from the array before writing. For example, 512
                    // response bytes give a length of 512 and one Write of 512 bytes, while a null
                    // array sends an empty body with length 0.
                    if (result.ResponseBytes != null)
                    {
                        response.ContentLength64 = result.ResponseBytes.Length;
                        responseStream.Write(result.ResponseBytes, 0, result.ResponseBytes.Length);
                    }
                    else
                    {
                        response.ContentLength64 = 0;
                    }
                    tracer.DebugMsg("Dispatcher() processed request. Returning status code: " + response.StatusCode);
                }
            }
            catch (Exception ex)
            {
                tracer.DebugMsg("Dispatcher() caught an unhandled exception.", ex);
                // Exceptions from a handler or from writing its result become an InternalError
                // response that carries the exception message as details.
                TryWriteErrorResponse(response, FmsCommError.InternalError, ex.Message);
            }
            finally
            {
                if (responseStream != null)
                {
                    tracer.VerboseMsg("Closing response stream to send response.");
                    // Closing the output stream is what sends the response, so it runs on success,
                    // on every error path and after a failed error write alike.
                    responseStream.Close();
                }
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Used by exception handling code")]
        private static void TryWriteErrorResponse(IHttpListenerResponseWrapper response, FmsCommError error, string details)
        {
            try
            {
                var errorObj = new CommErrorResponse();
                errorObj.Error = error;
                errorObj.Source = FmsCommSource.Agent;
                errorObj.Details = details;

                string errorXml = errorObj.XmlSerialize();
                var errorBytes = System.Text.Encoding.UTF8.GetBytes(errorXml);

                // Every error kind, BadRequestFormat included, is sent with status 500. The
                // specific error travels only in the XML body, and its UTF-8 byte count sets
                // ContentLength64.
                response.StatusCode = Convert.ToInt32(HttpStatusCode.InternalServerError, CultureInfo.InvariantCulture);
                response.StatusDescription = "500 Internal Server Error";
                response.ContentLength64 = errorBytes.Length;
                response.OutputStream.Write(errorBytes, 0, errorBytes.Length);
            }
            catch (Exception)
            {
                // Failures are swallowed so this can be called from Dispatcher's catch block
                // without throwing again, and the caller's finally still closes the stream.
                tracer.ErrorMsg("Unable to send an error response. Request will be swallowed.");
            }
        }

        #region IDisposable support
        /// <summary>
        /// Implement IDisposable Pattern, See http://msdn.microsoft.com/en-us/library/b1yfkh5e(v=vs.110).aspx
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Stop is called only while listening, and Close then runs in every disposing
                // case. Nothing is released when disposing is false.
                if (IsListening)
                {
                    httpListener.Stop();
                }
                httpListener.Close();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
