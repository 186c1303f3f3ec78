using System.Net;

namespace IXVEVO.Fms.Connector.Base.SDA.Models
{
    /// <summary>
    /// SNMP Http Response message
    /// </summary>
    public class SnmpHttpWorkResponse : WorkResponse
    {
        /// <summary>
        /// Content of the response.
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// HTTP status code
        /// </summary>
        public HttpStatusCode StatusCode { get; set; }
    }
}
