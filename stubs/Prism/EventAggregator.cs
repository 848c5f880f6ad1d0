// Stands in for Prism's event aggregator (Prism.Core, Prism.Events), which no registry here serves.
// Subscribers are held strongly and called on the publisher's thread.
using System;
using System.Collections.Generic;

namespace Prism.Events
{
    public class EventAggregator
    {
        private readonly Dictionary<Type, EventBase> events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (this.events)
            {
                if (!this.events.TryGetValue(typeof(TEventType), out var existing))
                {
                    existing = new TEventType();
                    this.events.Add(typeof(TEventType), existing);
                }
                return (TEventType)existing;
            }
        }
    }

    public abstract class EventBase
    {
    }

    public class SubscriptionToken
    {
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        private readonly List<Action<TPayload>> subscribers = new List<Action<TPayload>>();

        public SubscriptionToken Subscribe(Action<TPayload> action)
        {
            lock (this.subscribers)
            {
                this.subscribers.Add(action);
            }
            // The returned token is an empty object with no Dispose, so nothing can unsubscribe;
            // Prism's SubscriptionToken is IDisposable, and disposing it removes the subscription.
            return new SubscriptionToken();
        }

        public void Publish(TPayload payload)
        {
            Action<TPayload>[] current;
            lock (this.subscribers)
            {
                current = this.subscribers.ToArray();
            }
            foreach (var action in current)
            {
                action(payload);
            }
        }
    }
}
