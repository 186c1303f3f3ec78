/*
 * Declares the listener surface that HttpListenerAdapter implements. It mirrors HttpListener's
 * start and stop, prefix and accept members, but returns IContextProvider so that substitutes can
 * drive request handling. Because it extends IDisposable, an implementer owns the lifetime of its
 * underlying listener.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace IXVEVO.Fms.Proxy.CloudProxyServiceHttpListener
{
    /// <summary>
    /// Adapter providing methods and properties for interacting with <see cref="System.Net.HttpListener"/> class.
    /// </summary>
    public interface IHttpListener : IDisposable
    {
        void Start();
        [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Stop", Justification = "No requirement to support other languages.")]
        void Stop();
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "Matches signature of underlying Microsoft method.")]
        IContextProvider GetContext();
        /// <summary>
        /// ThreadCallback passes the listener itself as state, and ListenerCallback casts
        /// AsyncState back to this interface to call EndGetContext.
        /// </summary>
        IAsyncResult BeginGetContext(AsyncCallback callback, object state);
        IContextProvider EndGetContext(IAsyncResult result);
        bool IsListening { get; }
        [SuppressMessage("Microsoft.Design", "CA1054:UriParametersShouldNotBeStrings", MessageId = "0#", Justification = "The parameter name matches the .Net HttpListener parameter name.")]
        void AddPrefix(string uriPrefix);
    }
}
