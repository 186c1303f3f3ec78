using System.Collections.Generic;
using System.Threading.Tasks;

namespace IXVEVO.Fms.Common.Utility.Limiters
{
    /// <summary>
    /// Lets at most Threshold items be worked on at once, whatever the items are; further waits
    /// finish in order as places are released. Threshold is read at each wait and release, so a
    /// subclass can follow a changing setting; zero or less means no limit.
    /// </summary>
    public class ItemRateLimiter<T> : IItemRateLimiter<T>
    {
        private readonly object sync = new object();
        private readonly Queue<KeyValuePair<T, TaskCompletionSource<LimitedItem<T>>>> waiters = new Queue<KeyValuePair<T, TaskCompletionSource<LimitedItem<T>>>>();
        private readonly int threshold;
        private int inUse;

        public ItemRateLimiter(int threshold)
        {
            this.threshold = threshold;
        }

        public virtual int Threshold => threshold;

        public virtual Task<LimitedItem<T>> WaitItemRateAsync(T item)
        {
            lock (sync)
            {
                if (Threshold <= 0 || inUse < Threshold)
                {
                    inUse++;
                    return Task.FromResult(new LimitedItem<T>(item));
                }

                var waiter = new TaskCompletionSource<LimitedItem<T>>(TaskCreationOptions.RunContinuationsAsynchronously);
                waiters.Enqueue(new KeyValuePair<T, TaskCompletionSource<LimitedItem<T>>>(item, waiter));
                return waiter.Task;
            }
        }

        public virtual void Release(LimitedItem<T> item)
        {
            var next = new List<KeyValuePair<T, TaskCompletionSource<LimitedItem<T>>>>();
            lock (sync)
            {
                if (inUse > 0)
                {
                    inUse--;
                }

                while (waiters.Count > 0 && (Threshold <= 0 || inUse < Threshold))
                {
                    inUse++;
                    next.Add(waiters.Dequeue());
                }
            }

            foreach (var waiter in next)
            {
                waiter.Value.SetResult(new LimitedItem<T>(waiter.Key));
            }
        }
    }
}
