using System.Collections.Generic;

namespace IXVEVO.Fms.Connector.Base.SDA.Models
{
    /// <summary>
    /// Http Post work request
    /// </summary>
    public class HttpPostWorkRequest : WorkRequest
    {
        /// <summary>
        /// HTTP Request Path
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// HTTP Content
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// Request Headers
        /// </summary>
        public Dictionary<string, string> RequestHeaders { get; set; }

        /// <summary>
        /// Content Headers
        /// </summary>
        public Dictionary<string, string> ContentHeaders { get; set; }
    }
}
