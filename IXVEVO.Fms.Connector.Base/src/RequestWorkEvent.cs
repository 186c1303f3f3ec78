using IXVEVO.Fms.Common.Code.EventRouter;

namespace IXVEVO.Fms.Connector.Base
{
    /// <summary>
    /// Asks for work from the cloud now instead of at the next interval; "reason" says who asked.
    /// </summary>
    public class RequestWorkEvent : FmsEvent
    {
        public RequestWorkEvent(string reason)
        {
            Reason = reason;
            this["reason"] = reason;
        }

        public string Reason { get; private set; }
    }
}
