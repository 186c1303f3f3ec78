namespace IXVEVO.Fms.Common.Code.EventRouter
{
    public interface IEventListener
    {
        /// <summary>
        /// Under LocalEventRouter this runs on a worker thread, and an exception thrown here is
        /// logged, not passed on.
        /// </summary>
        void OnEvent(FmsEvent fmsEvent);
    }
}
