namespace IXVEVO.Fms.Common.Code.EventRouter
{
    /// <summary>
    /// One listener's interest in one event type, optionally narrowed by a filter.
    /// </summary>
    public interface IEventSubscription
    {
    }
}
