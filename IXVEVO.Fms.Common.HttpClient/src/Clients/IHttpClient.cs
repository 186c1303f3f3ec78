using System.Threading;
using System.Threading.Tasks;

namespace IXVEVO.Fms.Common.HttpClient.Clients
{
    /// <summary>
    /// JSON over HTTP: each call answers with the HTTP result and its body read as T.
    /// </summary>
    public interface IHttpClient
    {
        Task<DeserializedHttpResult<T>> GetAsync<T>(Destination destination, CancellationToken cancelToken);

        Task<DeserializedHttpResult<T>> PostAsync<T>(Destination destination, object content, CancellationToken cancelToken);

        Task<DeserializedHttpResult<T>> DeleteAsync<T>(Destination destination, CancellationToken cancelToken);
    }
}
