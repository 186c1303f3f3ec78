using IXVEVO.Fms.Common.Http;

namespace IXVEVO.Fms.Proxy.CloudProxyServiceHttpListener
{
    /// <summary>
    /// Wrapper to allow dependency injection &amp; replacement for testing
    /// </summary>
    public interface IContextProvider
    {
        /// <summary>
        /// Read once per request by Dispatcher.
        /// </summary>
        IHttpListenerRequestWrapper Request { get; }
        IHttpListenerResponseWrapper Response { get; }
    }
}
