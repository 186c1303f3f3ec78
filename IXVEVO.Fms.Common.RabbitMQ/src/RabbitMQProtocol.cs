/*
 * Implements the queue abstraction by forwarding publish and subscribe calls to a wrapped EasyNetQ
 * bus, and wraps each subscription result in a RabbitMQSubscription. The overload that takes a
 * configure callback runs it against a local RabbitMQSubscriptionConfiguration, then passes only
 * the resulting prefetch count on to EasyNetQ.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using EasyNetQ;
using IXVEVO.Fms.Common.Queue;
using IXVEVO.Fms.Common.Utility;

namespace IXVEVO.Fms.Common.RabbitMQ
{
    [ExcludeFromCodeCoverage]
    internal class RabbitMQProtocol : IQueueProtocol
    {
        private readonly IBus internalBus;

        public RabbitMQProtocol(IBus bus)
        {
            // The bus is checked with Guard.ArgumentNotNull before it is kept for all later calls.
            Guard.ArgumentNotNull(bus, @"bus");

            internalBus = bus;
        }

        public void Publish<T>(T message, string topic) where T : class
        {
            internalBus.Publish(message, topic);
        }

        public void Publish<T>(T message) where T : class
        {
            internalBus.Publish(message);
        }

        public Task PublishAsync<T>(T message, string topic) where T : class
        {
            return internalBus.PublishAsync(message, topic);
        }

        public Task PublishAsync<T>(T message) where T : class
        {
            return internalBus.PublishAsync(message);
        }

        public ISubscription Subscribe<T>(string subscriptionId, Action<T> onMessage) where T : class
        {
            return new RabbitMQSubscription(internalBus.Subscribe(subscriptionId, onMessage));
        }

        public ISubscription SubscribeAsync<T>(string subscriptionId, Func<T, Task> onMessage) where T : class
        {
            return new RabbitMQSubscription(internalBus.SubscribeAsync(subscriptionId, onMessage));
        }

        public ISubscription SubscribeAsync<T>(string subscriptionId,
            Func<T, Task> onMessage,
            Action<ISubscriptionConfiguration> configure) where T : class
        {
            Guard.ArgumentNotNull(configure, @"configure");

            // This starts from the default prefetch count of 50, so a callback that sets nothing
            // still yields 50.
            var cfg = new RabbitMQSubscriptionConfiguration();
            configure(cfg);

            return new RabbitMQSubscription(internalBus.SubscribeAsync(subscriptionId, onMessage, x =>
            {
                // Only the prefetch count is carried over, and a negative value makes
                // Convert.ToUInt16 throw an OverflowException.
                x.WithPrefetchCount(Convert.ToUInt16(cfg.PrefetchCount));
                return;
            }));
        }
    }
}
