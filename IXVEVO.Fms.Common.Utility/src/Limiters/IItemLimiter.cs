/*
 * Declares limiter contracts that pair an awaited wait for an item with a release; the rate
 * variant's release takes the returned LimitedItem.
 */
using System.Threading.Tasks;

namespace IXVEVO.Fms.Common.Utility.Limiters
{
    public interface IItemLimiter<T>
    {
        Task WaitItemAsync(T item);

        void Release(T item);
    }

    public interface IItemRateLimiter<T>
    {
        Task<LimitedItem<T>> WaitItemRateAsync(T item);

        void Release(LimitedItem<T> item);
    }
}
