/*
 * Declares a JSON client that calls FMS by sub-path, and the config it needs: a base Uri, an id,
 * an auth key and a web proxy. Post and Put each come in two forms, one returning the raw
 * HttpResponseMessage and one returning a typed TResponse.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Threading.Tasks;

using IXVEVO.Fms.Common.Http;
using IXVEVO.Fms.Common.Utility;

using Newtonsoft.Json.Linq;

namespace IXVEVO.Fms.Connector.Base
{
    public interface IFmsJsonClient : IDisposable
    {
        Task<T> GetAsync<T>(string subpath);

        /// <summary>
        /// This is the only member that returns raw bytes rather than a typed or HTTP response.
        /// </summary>
        Task<byte[]> GetBytesFromJamApiAsync(string subpath);

        Task<HttpResponseMessage> PostAsync<T>(string subpath, T content);

        Task<TResponse> PostAsync<TRequest, TResponse>(string subpath, TRequest content);

        Task<HttpResponseMessage> PutAsync<T>(string subpath, T content);

        Task<TResponse> PutAsync<TRequest, TResponse>(string subpath, TRequest content);
    }

    public interface IFmsJsonClientConfig
    {
        Uri FmsLocation { get; }

        string Id { get; }

        string AuthKey { get; }

        IWebProxy WebProxy { get; }
    }
}
