/*
 * Posts HTTP content to a destination Uri asynchronously, can be cancelled by token, and returns
 * the raw response.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace IXVEVO.Fms.Connector.Base
{
    public interface IMonitorHttpClient
    {
        Task<HttpResponseMessage> Post(Uri destination, HttpContent content, CancellationToken token);
    }
}
