using System.Net;

namespace IXVEVO.Fms.Common.HttpClient
{
    /// <summary>
    /// The status and body of an HTTP answer.
    /// </summary>
    public class HttpResult
    {
        public HttpStatusCode StatusCode { get; set; }

        public string ResponseString { get; set; }
    }
}
