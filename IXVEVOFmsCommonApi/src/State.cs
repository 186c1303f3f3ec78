using System.Collections.Generic;

namespace IXVEVO.Fms.Common.Api.Proxy
{
    public class State
    {
        public string Result { get; set; }

        public string Reason { get; set; }
    }

    public class ErrorDetails
    {
        public string Exception { get; set; }

        public string InnerException { get; set; }

        public string StackTrace { get; set; }

        public Dictionary<string, string> Parameters { get; } = new Dictionary<string, string>();
    }
}
