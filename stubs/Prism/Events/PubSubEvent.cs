// Stand-in for Prism: Prism.Events, the event aggregator. An event hands what is published to each live subscriber
// whose filter lets it through, on the thread the subscriber asked for.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Prism.Events
{
    public enum ThreadOption
    {
        /// <summary>On the publisher's thread.</summary>
        PublisherThread,
        /// <summary>On the thread of the synchronization context (the WPF dispatcher) captured when subscribing.</summary>
        UIThread,
        /// <summary>On a thread-pool thread.</summary>
        BackgroundThread,
    }

    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    /// <summary>Holds one instance of each event type, so that publishers and subscribers meet on it.</summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEventType), out EventBase existing))
                {
                    existing = new TEventType();
                    _events.Add(typeof(TEventType), existing);
                }
                return (TEventType)existing;
            }
        }
    }

    public abstract class EventBase
    {
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        private sealed class Subscription
        {
            public Action<TPayload> StrongAction;
            public WeakReference Target;
            public System.Reflection.MethodInfo Method;
            public ThreadOption ThreadOption;
            public SynchronizationContext Context;
            public Predicate<TPayload> Filter;

            /// <summary>The action to call, or null once a weakly held subscriber has been collected.</summary>
            public Action<TPayload> GetAction()
            {
                if (StrongAction != null)
                {
                    return StrongAction;
                }
                if (Method.IsStatic)
                {
                    return (Action<TPayload>)Delegate.CreateDelegate(typeof(Action<TPayload>), Method);
                }
                object target = Target.Target;
                return target == null ? null : (Action<TPayload>)Delegate.CreateDelegate(typeof(Action<TPayload>), target, Method);
            }

            public bool IsFor(Action<TPayload> action)
            {
                if (StrongAction != null)
                {
                    return StrongAction == action;
                }
                return Method == action.Method && (Method.IsStatic || ReferenceEquals(Target.Target, action.Target));
            }
        }

        private readonly List<Subscription> _subscriptions = new List<Subscription>();

        public void Subscribe(Action<TPayload> action)
            => Subscribe(action, ThreadOption.PublisherThread, false, null);

        public void Subscribe(Action<TPayload> action, ThreadOption threadOption)
            => Subscribe(action, threadOption, false, null);

        /// <summary>Adds a subscriber. Unless keepSubscriberReferenceAlive, the event holds the subscriber's object
        /// weakly, so a subscriber that is collected stops receiving (a lambda that captures locals is held by
        /// nothing else: subscribe it with keepSubscriberReferenceAlive). UIThread needs a synchronization context
        /// on the subscribing thread (the dispatcher's, on a WPF thread).</summary>
        public virtual void Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive, Predicate<TPayload> filter)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }
            SynchronizationContext context = null;
            if (threadOption == ThreadOption.UIThread)
            {
                context = SynchronizationContext.Current
                    ?? throw new InvalidOperationException("ThreadOption.UIThread needs a synchronization context on the subscribing thread.");
            }
            var subscription = new Subscription
            {
                StrongAction = keepSubscriberReferenceAlive ? action : null,
                Target = keepSubscriberReferenceAlive ? null : new WeakReference(action.Target),
                Method = action.Method,
                ThreadOption = threadOption,
                Context = context,
                Filter = filter,
            };
            lock (_subscriptions)
            {
                _subscriptions.Add(subscription);
            }
        }

        public virtual void Unsubscribe(Action<TPayload> subscriber)
        {
            lock (_subscriptions)
            {
                _subscriptions.RemoveAll(s => s.IsFor(subscriber));
            }
        }

        /// <summary>Hands the payload to each subscriber whose filter accepts it; subscribers that were collected
        /// are dropped.</summary>
        public virtual void Publish(TPayload payload)
        {
            var calls = new List<KeyValuePair<Subscription, Action<TPayload>>>();
            lock (_subscriptions)
            {
                for (int i = _subscriptions.Count - 1; i >= 0; i--)
                {
                    Action<TPayload> action = _subscriptions[i].GetAction();
                    if (action == null)
                    {
                        _subscriptions.RemoveAt(i);
                    }
                    else
                    {
                        calls.Insert(0, new KeyValuePair<Subscription, Action<TPayload>>(_subscriptions[i], action));
                    }
                }
            }
            foreach (var call in calls)
            {
                Subscription subscription = call.Key;
                Action<TPayload> action = call.Value;
                if (subscription.Filter != null && !subscription.Filter(payload))
                {
                    continue;
                }
                switch (subscription.ThreadOption)
                {
                    case ThreadOption.UIThread:
                        subscription.Context.Post(_ => action(payload), null);
                        break;
                    case ThreadOption.BackgroundThread:
                        Task.Run(() => action(payload));
                        break;
                    default:
                        action(payload);
                        break;
                }
            }
        }
    }
}
