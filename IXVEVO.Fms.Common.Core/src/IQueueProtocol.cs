/*
 * Messaging operations that publish objects by type, topic, queue or exchange, consume by topic or
 * subscription id, read and delete messages by queue, and consume dead-letter queues. Every
 * generic member requires T to be a reference type. Subscription-style calls return an
 * IDisposableSubscription, while the two topic consumers return a plain IDisposable.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Collections.ObjectModel;

namespace IXVEVO.Fms.Common.Core
{
    /// <summary>
    /// Queue protocol
    /// </summary>
    public interface IQueueProtocol
    {
        void Publish<T>(T message) where T : class;
        void Publish<T>(T message, string topic) where T : class;
        Task PublishAsync<T>(T message) where T: class;
        Task PublishAsync<T>(T message, string topic) where T : class;

        /// <summary>
        /// Has the same parameters and return type as ConsumeAsyncByTopic. Here prefetchCount is an
        /// int, whereas the queue-id and dead-letter consumers take a short.
        /// </summary>
        IDisposable ConsumeByTopicAsync<T>(string queueName, string exchangeName, string topicPattern, Func<T, Task> onMessage, int prefetchCount) where T : class;
        IDisposable ConsumeAsyncByTopic<T>(string queueName, string exchangeName, string topicPattern, Func<T, Task> onMessage, int prefetchCount) where T : class;
        IDisposableSubscription Subscribe<T>(string subscriptionId, Action<T> onMessage) where T : class;
        IDisposableSubscription SubscribeAsync<T>(string subscriptionId, Func<T, Task> onMessage) where T : class;
        /// <summary>
        /// The configure callback receives an ISubscriptionConfiguration, whose WithPrefetchCount
        /// returns the configuration so calls can be chained.
        /// </summary>
        IDisposableSubscription SubscribeAsync<T>(string subscriptionId, Func<T, Task> onMessage, Action<ISubscriptionConfiguration> configure) where T : class;

        /// <summary>
        /// publish message body by queue.
        /// </summary>
        void PublishByQueueId<T>(T messageBody, string queueId, byte priority) where T : class;

        /// <summary>
        /// publish message body by exchange.
        /// </summary>
        void PublishByExchangeName<T>(T messageBody, string exchangeName, string topic) where T : class;

        /// <summary>
        /// maxMessageCount limits how many messages of type T come back from the named queue.
        /// </summary>
        Collection<T> GetMessagesByQueueId<T>(string queueId, int maxMessageCount) where T : class;

        /// <summary>
        /// delete message by queue.
        /// </summary>
        void DeleteByQueueId<T>(string queueId) where T : class;
        /// <summary>
        /// The options parameter is a flags value, so None or DeleteOriginalQueueIfEmpty can be
        /// passed, and no queue id is taken.
        /// </summary>
        IDisposableSubscription ConsumeFromDeadLetterQueue<T>(Action<T> onMessage, ConsumeDeadLetterOptions options) where T : class;
        IDisposableSubscription Consume<T>(string queueId, Action<T> onMessage) where T : class;
        IDisposableSubscription ConsumeAsyncFromDeadLetterQueue<T>(Func<T, Task> onMessage, short prefetchCount, ConsumeDeadLetterOptions options) where T : class;
        IDisposableSubscription ConsumeAsync<T>(string queueId, Func<T, Task> onMessage, short prefetchCount) where T : class;
    }
}
