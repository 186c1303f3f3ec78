// Stand-in for Prism 4's Microsoft.Practices.Prism.Events.CompositePresentationEvent<T>, ThreadOption and
// SubscriptionToken, which no package registry serves. Subscribers are called on the publisher's thread or on
// a pool thread; a subscription made without keepSubscriberReferenceAlive holds its subscriber weakly, as
// Prism does, and is dropped once the subscriber has been collected.
namespace Microsoft.Practices.Prism.Events
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Threading.Tasks;

    /// <summary>
    /// Prism's ThreadOption also has UIThread; this stub has only these two.
    /// </summary>
    public enum ThreadOption
    {
        PublisherThread,
        BackgroundThread
    }

    public class SubscriptionToken
    {
    }

    public class CompositePresentationEvent<TPayload> : EventBase
    {
        private readonly List<Subscription> subscriptions = new List<Subscription>();

        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive, Predicate<TPayload> filter)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            var subscription = new Subscription(action, keepSubscriberReferenceAlive, filter, threadOption);
            lock (this.subscriptions)
            {
                this.subscriptions.Add(subscription);
            }

            return subscription.Token;
        }

        public void Unsubscribe(SubscriptionToken token)
        {
            lock (this.subscriptions)
            {
                this.subscriptions.RemoveAll(s => s.Token == token);
            }
        }

        public void Unsubscribe(Action<TPayload> subscriber)
        {
            lock (this.subscriptions)
            {
                // Removes every subscription of this action, whereas Prism removes only the first
                // match.
                this.subscriptions.RemoveAll(s => subscriber.Equals(s.GetAction()));
            }
        }

        public void Publish(TPayload payload)
        {
            var calls = new List<KeyValuePair<Action<TPayload>, ThreadOption>>();
            lock (this.subscriptions)
            {
                foreach (var subscription in this.subscriptions.ToArray())
                {
                    var action = subscription.GetAction();
                    if (action == null)
                    {
                        this.subscriptions.Remove(subscription);
                    }
                    else if (subscription.Filter == null || subscription.Filter(payload))
                    {
                        calls.Add(new KeyValuePair<Action<TPayload>, ThreadOption>(action, subscription.ThreadOption));
                    }
                }
            }

            foreach (var call in calls)
            {
                var action = call.Key;
                if (call.Value == ThreadOption.BackgroundThread)
                {
                    Task.Run(() => action(payload));
                }
                else
                {
                    action(payload);
                }
            }
        }

        private sealed class Subscription
        {
            private readonly Action<TPayload> strongAction;
            private readonly WeakReference target;
            private readonly MethodInfo method;

            public Subscription(Action<TPayload> action, bool keepAlive, Predicate<TPayload> filter, ThreadOption threadOption)
            {
                if (keepAlive || action.Target == null)
                {
                    this.strongAction = action;
                }
                else
                {
                    this.target = new WeakReference(action.Target);
                    this.method = action.Method;
                }

                // The filter is held strongly here; Prism holds it weakly too when
                // keepSubscriberReferenceAlive is false.
                this.Filter = filter;
                this.ThreadOption = threadOption;
                this.Token = new SubscriptionToken();
            }

            public Predicate<TPayload> Filter { get; }

            public ThreadOption ThreadOption { get; }

            public SubscriptionToken Token { get; }

            public Action<TPayload> GetAction()
            {
                if (this.strongAction != null)
                {
                    return this.strongAction;
                }

                var instance = this.target.Target;
                return instance == null ? null : (Action<TPayload>)Delegate.CreateDelegate(typeof(Action<TPayload>), instance, this.method);
            }
        }
    }
}
