/*
 * Holds subscription options for the queue abstraction by wrapping an EasyNetQ
 * SubscriptionConfiguration that starts with a prefetch count of 50. It converts between the
 * abstraction's short values and EasyNetQ's ushort.
 */
using System;
using EasyNetQ.FluentConfiguration;
using IXVEVO.Fms.Common.Queue;

namespace IXVEVO.Fms.Common.RabbitMQ
{
    public class RabbitMQSubscriptionConfiguration : ISubscriptionConfiguration
    {
        private const short DefaultPrefetchCount = 50;

        private readonly SubscriptionConfiguration subscriptionConfiguration;

        public RabbitMQSubscriptionConfiguration()
        {
            subscriptionConfiguration = new SubscriptionConfiguration(Convert.ToUInt16(DefaultPrefetchCount));
        }

        public ISubscriptionConfiguration WithPrefetchCount(short prefetchCount)
        {
            // A negative count makes Convert.ToUInt16 throw an OverflowException; returning this
            // allows chained calls.
            subscriptionConfiguration.WithPrefetchCount(Convert.ToUInt16(prefetchCount));
            return this;
        }

        public short PrefetchCount
        {
            get { return Convert.ToInt16(subscriptionConfiguration.PrefetchCount); }
        }
    }
}
