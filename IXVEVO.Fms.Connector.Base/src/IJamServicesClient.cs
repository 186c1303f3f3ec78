/*
 * Posts JSON to, and gets typed results from, the Jam services by sub-path, asynchronously.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace IXVEVO.Fms.Connector.Base
{
    public interface IJamServicesClient
    {
        Task PostJsonAsync<T>(string subpath, T content);

        Task<T> GetAsync<T>(string subpath);
    }
}
