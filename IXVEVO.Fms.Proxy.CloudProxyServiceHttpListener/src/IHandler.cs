using IXVEVO.Fms.Common.Http;

namespace IXVEVO.Fms.Proxy.CloudProxyServiceHttpListener
{
    /// <summary>
    /// Types that implement this must interface must be registered with the dependency injection container so that they can be
    /// created by the IoC and then resolved by the <see cref="HttpListenerAdapter"/>. Currently the listener does not look
    /// for classes that might handle the request, it uses the resolved types set.
    /// </summary>
    public interface IHandler
    {
        /// <summary>
        /// Called on each handler in order until one returns true. Only that handler's Handle runs.
        /// </summary>
        bool CanHandle(IHttpListenerRequestWrapper httpRequest);
        /// <summary>
        /// Returning null produces a 500 XML error reply.
        /// </summary>
        HttpHandlerResult Handle(IHttpListenerRequestWrapper httpRequest);
    }
}
