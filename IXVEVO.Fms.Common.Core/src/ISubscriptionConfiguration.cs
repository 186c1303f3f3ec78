/*
 * Fluent subscription settings, where WithPrefetchCount returns the configuration so calls can be
 * chained.
 */
namespace IXVEVO.Fms.Common.Core
{
    public interface ISubscriptionConfiguration
    {
        ISubscriptionConfiguration WithPrefetchCount(short prefetchCount);
    }
}
