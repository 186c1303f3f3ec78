/*
 * Receives data collection notifications over HTTP on port 9876 of the local machine, logs each
 * request body as text and answers with an empty 200 response. The constructor starts the listener
 * and arms the first asynchronous receive. Each callback re-arms the next receive before handling
 * its own request, so requests keep being accepted in a chain. Dispose stops and closes the
 * listener, which ends that chain.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net;
using IXVEVO.Fms.Common.Diagnostic;

namespace IXVEVO.Fms.Proxy.Service
{
    /// <summary>
    /// Data collection results listenere. Client should create only one instance of this class.
    /// </summary>
    public class DataCollectionResultListener : IDisposable
    {
        HttpListener httpListener;
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public DataCollectionResultListener()
        {
            try
            {
                httpListener = new HttpListener();
                httpListener.IgnoreWriteExceptions = true;
                // Both the host name and the loopback address are registered, so clients using
                // either form of the URL reach the same listener.
                httpListener.Prefixes.Add("http://localhost:9876/");
                httpListener.Prefixes.Add("http://127.0.0.1:9876/");
                httpListener.Start();
                httpListener.BeginGetContext(ListenerCallback, httpListener); // asynchronously listen for client requests
            }
            catch (Exception e)
            {
                // Start-up failures are logged, not thrown, so the object can exist without a
                // running listener.
                tracer.InfoMsg("ObjectDisposedException in StartListener", e);
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        static void ListenerCallback(IAsyncResult result)
        {
            tracer.DebugMsg("SSAD:  Received data collection results.");
            try
            {
                HttpListener requestListener = (HttpListener)result.AsyncState;
                // After Stop or Close, this call or IsListening ends the chain: an exception is
                // caught below, and a stopped listener gets no re-arm or response.
                HttpListenerContext context = requestListener.EndGetContext(result);
                if (requestListener.IsListening)
                {
                    // keep listening for further notifications, before this request's body is read
                    requestListener.BeginGetContext(ListenerCallback, requestListener);
                    HttpListenerRequest request = context.Request;
                    HttpListenerResponse response = context.Response;
                    // The whole body is read as one string with the reader's default encoding.
                    StreamReader sr = new StreamReader(request.InputStream);
                    string resultContent = sr.ReadToEnd();
                    tracer.InfoMsg("Response: " + resultContent);
                    // Construct a response for this data collection notification
                    response.StatusCode = (int)HttpStatusCode.OK;
                    // Zero length with Close sends a bodyless 200 that only acknowledges receipt.
                    response.ContentLength64 = 0;
                    response.Close();
                }
            }
            catch (Exception e) // this thread must not die, so catch any/all exceptions here
            {
                tracer.ErrorMsg("SSAD:  Exception occurred in ListenerCallback:", e);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Stop ends pending receives, which triggers a final callback that is handled by
                // the catch.
                httpListener.Stop();
                httpListener.Close();
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        /// <summary>
        /// Shared by the static callback and the instance code.
        /// </summary>
        static ITracer tracer = InstrumentationFactory.CreateTracer(typeof(DataCollectionResultListener));
    }
}
