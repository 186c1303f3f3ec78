/*
 * Posts HTTP content through a single static HttpClient shared by all instances, so connections
 * are reused and this class never disposes the client.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace IXVEVO.Fms.Connector.Base
{
    public class MonitorHttpClient : IMonitorHttpClient
    {
        private static readonly HttpClient Client = new HttpClient();

        public async Task<HttpResponseMessage> Post(Uri destination, HttpContent content, System.Threading.CancellationToken token)
        {
            return await Client.PostAsync(destination, content, token);
        }
    }
}
