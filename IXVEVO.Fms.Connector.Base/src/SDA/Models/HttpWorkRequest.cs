namespace IXVEVO.Fms.Connector.Base.SDA.Models
{
    /// <summary>
    /// HTTP work request
    /// </summary>
    public class HttpWorkRequest : WorkRequest
    {
        /// <summary>
        /// HTTP request path
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// HTTP request method
        /// </summary>
        public string Method { get; set; }
    }
}
