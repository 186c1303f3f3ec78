/*
 * Declares synchronous HTTP calls that send a request with a given method to an address and return
 * a response wrapper, with overloads adding a text payload, content type, encoding or compression.
 */
using System.Text;
using IXVEVO.Fms.Common.Http;

namespace IXVEVO.Fms.Proxy.ServerComm
{
    public interface IServerHttpRequest
    {
        IHttpWebResponseWrapper SendRequest(string address, string method);

        IHttpWebResponseWrapper SendRequest(string address, string payload, string contentType, string method);

        IHttpWebResponseWrapper SendRequest(string address, string payload, string contentType, Encoding encoding, string method);

        IHttpWebResponseWrapper SendRequestCompressed(string address, string payload, string contentType, Encoding encoding, string method);

        /// <summary>
        /// Overload that also carries a user name and password along with the payload, content
        /// type, encoding and method.
        /// </summary>
        IHttpWebResponseWrapper SendRequest(string address, string payload, string contentType, Encoding encoding, string method, string user, string password);
    }
}
