// Stand-in for Prism.Core's Prism.Events (IEventAggregator, EventAggregator, PubSubEvent, SubscriptionToken, ThreadOption).
using System;
using System.Collections.Generic;
using System.Threading;

namespace Prism.Events
{
    public enum ThreadOption
    {
        PublisherThread,
        UIThread,
        BackgroundThread
    }

    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    /// <summary>
    /// Keeps one event instance per type; UIThread delivery posts to the context captured at construction.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> m_events = new Dictionary<Type, EventBase>();
        private readonly SynchronizationContext m_syncContext = SynchronizationContext.Current;

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (this.m_events)
            {
                if (!this.m_events.TryGetValue(typeof(TEventType), out EventBase existing))
                {
                    existing = new TEventType { SynchronizationContext = this.m_syncContext };
                    this.m_events[typeof(TEventType)] = existing;
                }
                return (TEventType)existing;
            }
        }
    }

    public class SubscriptionToken : IEquatable<SubscriptionToken>
    {
        private readonly Guid m_token = Guid.NewGuid();

        public bool Equals(SubscriptionToken other) => other != null && this.m_token == other.m_token;
        public override bool Equals(object obj) => this.Equals(obj as SubscriptionToken);
        public override int GetHashCode() => this.m_token.GetHashCode();
    }

    public abstract class EventBase
    {
        #region Subscription

        private sealed class Subscription
        {
            public WeakReference Target;
            public System.Reflection.MethodInfo Method;
            public bool IsStatic;
            public ThreadOption Option;
            public SubscriptionToken Token;

            public Delegate GetAction(Type delegateType)
            {
                if (this.IsStatic)
                    return Delegate.CreateDelegate(delegateType, this.Method);
                object target = this.Target.Target;
                return target == null ? null : Delegate.CreateDelegate(delegateType, target, this.Method);
            }
        }

        #endregion

        private readonly List<Subscription> m_subscriptions = new List<Subscription>();

        public SynchronizationContext SynchronizationContext { get; set; }

        protected SubscriptionToken InternalSubscribe(Delegate action, ThreadOption threadOption)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));
            if (threadOption == ThreadOption.UIThread && this.SynchronizationContext == null)
                throw new InvalidOperationException("To use the UIThread option for subscribing, the EventAggregator must be constructed on the UI thread.");
            // Instance subscribers are always held only weakly, so a handler whose target nothing
            // else references stops receiving events once it is collected. Prism can instead hold
            // such a handler strongly through its keepSubscriberReferenceAlive option, which this
            // stub lacks.
            var subscription = new Subscription
            {
                Target = new WeakReference(action.Target),
                Method = action.Method,
                IsStatic = action.Target == null,
                Option = threadOption,
                Token = new SubscriptionToken()
            };
            lock (this.m_subscriptions)
                this.m_subscriptions.Add(subscription);
            return subscription.Token;
        }

        /// <summary>
        /// Removes every subscription whose method and target match the handler, while Prism's
        /// PubSubEvent.Unsubscribe removes only the first matching subscription.
        /// </summary>
        protected void InternalUnsubscribe(Delegate action)
        {
            lock (this.m_subscriptions)
                this.m_subscriptions.RemoveAll(s => s.Method == action.Method && (s.IsStatic ? action.Target == null : ReferenceEquals(s.Target.Target, action.Target)));
        }

        public void Unsubscribe(SubscriptionToken token)
        {
            lock (this.m_subscriptions)
                this.m_subscriptions.RemoveAll(s => s.Token.Equals(token));
        }

        protected void InternalPublish(Type delegateType, Action<Delegate> invoke)
        {
            var live = new List<KeyValuePair<Subscription, Delegate>>();
            lock (this.m_subscriptions)
            {
                this.m_subscriptions.RemoveAll(s => !s.IsStatic && !s.Target.IsAlive);
                foreach (Subscription s in this.m_subscriptions)
                {
                    Delegate action = s.GetAction(delegateType);
                    if (action != null)
                        live.Add(new KeyValuePair<Subscription, Delegate>(s, action));
                }
            }
            foreach (var pair in live)
            {
                Delegate action = pair.Value;
                switch (pair.Key.Option)
                {
                    case ThreadOption.UIThread:
                        this.SynchronizationContext.Post(_ => invoke(action), null);
                        break;
                    case ThreadOption.BackgroundThread:
                        ThreadPool.QueueUserWorkItem(_ => invoke(action));
                        break;
                    default:
                        invoke(action);
                        break;
                }
            }
        }
    }

    public class PubSubEvent : EventBase
    {
        public SubscriptionToken Subscribe(Action action) => this.InternalSubscribe(action, ThreadOption.PublisherThread);

        public SubscriptionToken Subscribe(Action action, ThreadOption threadOption) => this.InternalSubscribe(action, threadOption);

        public virtual void Publish() => this.InternalPublish(typeof(Action), a => ((Action)a)());

        public virtual void Unsubscribe(Action subscriber) => this.InternalUnsubscribe(subscriber);
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        public SubscriptionToken Subscribe(Action<TPayload> action) => this.InternalSubscribe(action, ThreadOption.PublisherThread);

        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption) => this.InternalSubscribe(action, threadOption);

        public virtual void Publish(TPayload payload) => this.InternalPublish(typeof(Action<TPayload>), a => ((Action<TPayload>)a)(payload));

        public virtual void Unsubscribe(Action<TPayload> subscriber) => this.InternalUnsubscribe(subscriber);
    }
}
