using System.Collections.Generic;
using System.Threading.Tasks;

namespace IXVEVO.Fms.Common.Utility.Limiters
{
    /// <summary>
    /// Lets one holder at a time work on an item: a second wait on an equal item (by Equals and
    /// GetHashCode) finishes only when the first holder releases it. Waiters are served in order.
    /// </summary>
    public class ItemLimiter<T> : IItemLimiter<T>
    {
        private readonly object sync = new object();
        private readonly Dictionary<T, Queue<TaskCompletionSource<bool>>> held = new Dictionary<T, Queue<TaskCompletionSource<bool>>>();

        public virtual Task WaitItemAsync(T item)
        {
            lock (sync)
            {
                if (!held.TryGetValue(item, out var waiters))
                {
                    held.Add(item, new Queue<TaskCompletionSource<bool>>());
                    return Task.FromResult(true);
                }

                var waiter = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                waiters.Enqueue(waiter);
                return waiter.Task;
            }
        }

        /// <summary>
        /// Hands the item to its next waiter, or frees it. Releasing an item nobody holds does nothing.
        /// </summary>
        public virtual void Release(T item)
        {
            lock (sync)
            {
                if (!held.TryGetValue(item, out var waiters))
                {
                    return;
                }

                if (waiters.Count == 0)
                {
                    held.Remove(item);
                }
                else
                {
                    waiters.Dequeue().SetResult(true);
                }
            }
        }
    }
}
