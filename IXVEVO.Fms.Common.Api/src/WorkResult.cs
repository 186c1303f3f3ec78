using System.Collections.Generic;

namespace IXVEVO.Fms.Common.Api.Proxy
{
    /// <summary>
    /// A result posted to /ProxyAPI/Work: the work type (or descriptor) it answers, the work's
    /// correlation data and the response body.
    /// </summary>
    public class WorkResult
    {
        public WorkResult()
        {
        }

        public WorkResult(WorkType workType)
            : this(workType, null, null)
        {
        }

        public WorkResult(string descriptor, IDictionary<string, string> correlationData, object response)
        {
            WorkType = descriptor;
            CorrelationData = correlationData;
            Response = response;
        }

        public WorkResult(WorkType workType, IDictionary<string, string> correlationData, object response)
            : this(workType.ToString(), correlationData, response)
        {
        }

        public string WorkType { get; set; }

        public IDictionary<string, string> CorrelationData { get; set; }

        public object Response { get; set; }
    }
}
