using System.Net;

namespace IXVEVO.Fms.Connector.Base.SDA.Models
{
    /// <summary>
    /// HTTP Response message
    /// </summary>
    public class HttpWorkResponse : WorkResponse
    {
        /// <summary>
        /// Content of the HTTP response
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// Status Code
        /// </summary>
        public HttpStatusCode StatusCode { get; set; }
    }
}
