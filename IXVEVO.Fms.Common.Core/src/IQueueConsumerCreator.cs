/*
 * Creates disposable subscriptions for messages of type T from a synchronous or task-returning
 * handler, and one overload also accepts an ISubscriptionConfiguration callback.
 */
using System;
using System.Threading.Tasks;

namespace IXVEVO.Fms.Common.Core
{
    public interface IQueueConsumerCreator<T>
    {
        IDisposableSubscription Create(string subscriptionId, Action<T> onMessage);
        IDisposableSubscription CreateAsync(string subscriptionId, Func<T, Task> onMessage);
        IDisposableSubscription CreateAsync(string subscriptionId, Func<T, Task> onMessage, Action<ISubscriptionConfiguration> configure);
    }
}
