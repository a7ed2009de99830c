// Stand-in for MvvmCross (not the real library): the messenger plugin (weak subscriptions held by tokens, main-thread delivery).
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Base;

namespace MvvmCross.Plugin.Messenger
{
    public abstract class MvxMessage
    {
        protected MvxMessage(object sender)
        {
            Sender = sender ?? throw new ArgumentNullException(nameof(sender));
        }

        public object Sender { get; }
    }

    public enum MvxReference
    {
        Weak,
        Strong
    }

    /// <summary>Keeps a weak subscription's handler alive; disposing it unsubscribes.</summary>
    public sealed class MvxSubscriptionToken : IDisposable
    {
        private readonly Action _dispose;
        private readonly object _keepAlive;

        public MvxSubscriptionToken(Guid id, Action dispose, object keepAlive)
        {
            Id = id;
            _dispose = dispose;
            _keepAlive = keepAlive;
        }

        public Guid Id { get; }

        public void Dispose() => _dispose();
    }

    /// <summary>
    /// Lacks the thread-pool subscription, subscription counting and purge members that the
    /// MvvmCross messenger declares.
    /// </summary>
    public interface IMvxMessenger
    {
        MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null)
            where TMessage : MvxMessage;
        MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null)
            where TMessage : MvxMessage;
        void Unsubscribe<TMessage>(MvxSubscriptionToken subscriptionToken) where TMessage : MvxMessage;
        void Publish<TMessage>(TMessage message) where TMessage : MvxMessage;
    }

    /// <summary>Delivers to the subscribers of exactly typeof(TMessage).</summary>
    public class MvxMessengerHub : IMvxMessenger
    {
        private readonly Dictionary<Type, List<Subscription>> _subscriptions = new Dictionary<Type, List<Subscription>>();

        /// <summary>
        /// The tag is ignored, both here and in SubscribeOnMainThread; MvvmCross keeps it so that
        /// subscriptions can be counted by tag.
        /// </summary>
        public MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null)
            where TMessage : MvxMessage => Add(deliveryAction, reference, false);

        public MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null)
            where TMessage : MvxMessage => Add(deliveryAction, reference, true);

        public void Unsubscribe<TMessage>(MvxSubscriptionToken subscriptionToken) where TMessage : MvxMessage
        {
            Remove(typeof(TMessage), subscriptionToken.Id);
        }

        public void Publish<TMessage>(TMessage message) where TMessage : MvxMessage
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }
            List<Subscription> targets;
            lock (_subscriptions)
            {
                if (!_subscriptions.TryGetValue(typeof(TMessage), out var list))
                {
                    return;
                }
                list.RemoveAll(s => s.Handler == null);
                targets = list.ToList();
            }
            foreach (var subscription in targets)
            {
                if (!(subscription.Handler is Action<TMessage> handler))
                {
                    continue;
                }
                if (subscription.OnMainThread)
                {
                    MvxMainThreadDispatcher.Instance.ExecuteOnMainThreadAsync(() => handler(message));
                }
                else
                {
                    handler(message);
                }
            }
        }

        private MvxSubscriptionToken Add<TMessage>(Action<TMessage> handler, MvxReference reference, bool onMainThread)
        {
            var subscription = new Subscription(Guid.NewGuid(), handler, reference == MvxReference.Weak, onMainThread);
            lock (_subscriptions)
            {
                if (!_subscriptions.TryGetValue(typeof(TMessage), out var list))
                {
                    _subscriptions[typeof(TMessage)] = list = new List<Subscription>();
                }
                list.Add(subscription);
            }
            return new MvxSubscriptionToken(subscription.Id, () => Remove(typeof(TMessage), subscription.Id), handler);
        }

        private void Remove(Type messageType, Guid id)
        {
            lock (_subscriptions)
            {
                if (_subscriptions.TryGetValue(messageType, out var list))
                {
                    list.RemoveAll(s => s.Id == id);
                }
            }
        }

        private sealed class Subscription
        {
            private readonly Delegate _strong;
            private readonly WeakReference _weak;

            public Subscription(Guid id, Delegate handler, bool weak, bool onMainThread)
            {
                Id = id;
                OnMainThread = onMainThread;
                _strong = weak ? null : handler;
                _weak = weak ? new WeakReference(handler) : null;
            }

            public Guid Id { get; }

            public bool OnMainThread { get; }

            public Delegate Handler => _strong ?? (Delegate)_weak.Target;
        }
    }
}
