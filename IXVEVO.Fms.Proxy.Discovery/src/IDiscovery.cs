/*
 * Handles one discovery request body, given as a stream, and returns an HttpHandlerResult.
 */
using IXVEVO.Fms.Common.Http;
using System.IO;

namespace IXVEVO.Fms.Proxy.Discovery
{
    public interface IDiscovery
    {
        HttpHandlerResult ProcessRequest(Stream inputStream);
    }
}
