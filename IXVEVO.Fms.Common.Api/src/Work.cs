using System.Collections.Generic;

namespace IXVEVO.Fms.Common.Api.Proxy
{
    /// <summary>
    /// One piece of work from the cloud: its type, the correlation data to send back with the
    /// result, and the request body of that type.
    /// </summary>
    public class Work
    {
        public string WorkType { get; set; }

        public Dictionary<string, string> CorrelationData { get; set; }

        public object Request { get; set; }
    }
}
