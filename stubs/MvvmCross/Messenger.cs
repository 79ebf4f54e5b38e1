// Replacement for MvvmCross's messenger plugin (not served here): publishes each message to the
// subscribers of its type, on the publishing thread, the main looper or the thread pool.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace MvvmCross.Plugin.Messenger
{
    public enum MvxReference { Weak, Strong }

    public abstract class MvxMessage
    {
        protected MvxMessage(object sender) { Sender = sender; }

        public object Sender { get; private set; }
    }

    public sealed class MvxSubscriptionToken : IDisposable
    {
        private readonly Action unsubscribe;

        internal MvxSubscriptionToken(Guid id, Action unsubscribe)
        {
            Id = id;
            this.unsubscribe = unsubscribe;
        }

        public Guid Id { get; }

        public void Dispose() => unsubscribe();
    }

    public interface IMvxMessenger
    {
        MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null) where TMessage : MvxMessage;
        MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null) where TMessage : MvxMessage;
        MvxSubscriptionToken SubscribeOnThreadPoolThread<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null) where TMessage : MvxMessage;
        void Unsubscribe<TMessage>(MvxSubscriptionToken mvxSubscriptionId) where TMessage : MvxMessage;
        bool HasSubscriptionsFor<TMessage>() where TMessage : MvxMessage;
        void Publish<TMessage>(TMessage message) where TMessage : MvxMessage;
    }

    public class MvxMessengerHub : IMvxMessenger
    {
        private class Subscription
        {
            public Type MessageType;
            public Action<object> Deliver;
        }

        private readonly Dictionary<Guid, Subscription> subscriptions = new Dictionary<Guid, Subscription>();

        /// <summary>
        /// Where main-thread deliveries go: the context captured when the hub was made (the main looper).
        /// </summary>
        private readonly SynchronizationContext mainThread = SynchronizationContext.Current;

        private MvxSubscriptionToken Add<TMessage>(Action<object> deliver)
        {
            var id = Guid.NewGuid();
            lock (subscriptions)
                subscriptions[id] = new Subscription { MessageType = typeof(TMessage), Deliver = deliver };
            return new MvxSubscriptionToken(id, () => Remove(id));
        }

        private void Remove(Guid id)
        {
            lock (subscriptions)
                subscriptions.Remove(id);
        }

        /// <summary>
        /// The reference and tag arguments are ignored: the action is held strongly until its token
        /// is disposed or it is unsubscribed, unlike MvvmCross, where Weak lets a subscriber be
        /// collected.
        /// </summary>
        public MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null) where TMessage : MvxMessage
            => Add<TMessage>(m => deliveryAction((TMessage)m));

        public MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null) where TMessage : MvxMessage
            => Add<TMessage>(m =>
            {
                if (mainThread == null || SynchronizationContext.Current == mainThread)
                    deliveryAction((TMessage)m);
                else
                    mainThread.Post(_ => deliveryAction((TMessage)m), null);
            });

        public MvxSubscriptionToken SubscribeOnThreadPoolThread<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null) where TMessage : MvxMessage
            => Add<TMessage>(m => Task.Run(() => deliveryAction((TMessage)m)));

        public void Unsubscribe<TMessage>(MvxSubscriptionToken mvxSubscriptionId) where TMessage : MvxMessage
        {
            if (mvxSubscriptionId != null)
                Remove(mvxSubscriptionId.Id);
        }

        public bool HasSubscriptionsFor<TMessage>() where TMessage : MvxMessage
        {
            lock (subscriptions)
                return subscriptions.Values.Any(s => s.MessageType.IsAssignableFrom(typeof(TMessage)));
        }

        /// <summary>
        /// Delivers to subscribers of the message's type and of its base types, and
        /// HasSubscriptionsFor counts those too; MvvmCross matches only the exact published type.
        /// </summary>
        public void Publish<TMessage>(TMessage message) where TMessage : MvxMessage
        {
            List<Subscription> targets;
            lock (subscriptions)
                targets = subscriptions.Values.Where(s => s.MessageType.IsInstanceOfType(message)).ToList();
            foreach (var target in targets)
                target.Deliver(message);
        }
    }
}
