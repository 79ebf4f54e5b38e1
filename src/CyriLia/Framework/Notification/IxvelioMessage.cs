/*
 * Create and Send build a message of the concrete subclass, fill Type and Data, and publish it
 * through the messenger, which is resolved from the IoC container on every access. A listening
 * instance calls Subscribe. Its handler then passes each published message of the same class to
 * NewMessage. The kept token makes repeated Subscribe or UnSubscribe calls do nothing, and Dispose
 * only unsubscribes. The subclasses just fix the message class and its type enum, and two of them
 * add constructors that set the fields directly.
 */
using System;
using MvvmCross;
using MvvmCross.Plugin.Messenger;

namespace CyriLia.Framework.Notification
{
    /// <summary>
    /// Base of the app's messages: each travels on the MvvmCross messenger to the instances of its own
    /// class that subscribed, which get it through NewMessage.
    /// </summary>
    public abstract class IxvelioMessage<TMessage, TType> : MvxMessage, IIxvelioMessage
        where TMessage : IxvelioMessage<TMessage, TType>, new()
    {
        /// <summary>
        /// Non-null only while subscribed, and this is what stops a second Subscribe from
        /// registering a second handler.
        /// </summary>
        private MvxSubscriptionToken token;

        protected IxvelioMessage() : base(null)
        {
        }

        protected static IMvxMessenger Messenger => Mvx.IoCProvider.Resolve<IMvxMessenger>();

        public TType Type { get; set; }

        public object Data { get; set; }

        public Action<object> NewMessage { get; set; }

        public static TMessage Create(TType type, object data = null)
        {
            // The new() constraint on TMessage is what lets a static method build the concrete
            // subclass here.
            return new TMessage { Type = type, Data = data };
        }

        public static void Send(TType type, object data = null)
        {
            Create(type, data).Send();
        }

        public void Send()
        {
            // Published under TMessage, so only subscribers of this exact class receive it, never
            // those of a sibling message class.
            Messenger.Publish((TMessage)this);
        }

        public void Subscribe()
        {
            if (token == null)
                token = Messenger.Subscribe<TMessage>(message => NewMessage?.Invoke(message), MvxReference.Strong);
        }

        public void UnSubscribe()
        {
            if (token == null)
                return;
            Messenger.Unsubscribe<TMessage>(token);
            token = null;
        }

        public void Dispose()
        {
            UnSubscribe();
        }
    }

    [InstanceIoC(SpecificType = typeof(IRDPSystemMessage))]
    public class IxvelioSystemMessage : IxvelioMessage<IxvelioSystemMessage, SystemMessageType>, IRDPSystemMessage
    {
    }

    [InstanceIoC(SpecificType = typeof(IIxvelioMessageUserInteraction))]
    public class IxvelioMessageUserInteraction : IxvelioMessage<IxvelioMessageUserInteraction, IxvelioMessageUserInteractionType>, IIxvelioMessageUserInteraction
    {
    }

    [InstanceIoC(SpecificType = typeof(IRDPDownloadProgressInteraction))]
    public class IxvelioMessageDownloadProgress : IxvelioMessage<IxvelioMessageDownloadProgress, IxvelioMessageDownloadProgressType>, IRDPDownloadProgressInteraction
    {
    }

    [InstanceIoC(SpecificType = typeof(IRDPMessageInteraction))]
    public class IxvelioMessageInteraction : IxvelioMessage<IxvelioMessageInteraction, IXVELIOMessageType>, IRDPMessageInteraction
    {
        public IxvelioMessageInteraction()
        {
        }

        public IxvelioMessageInteraction(IXVELIOMessageType type, object data = null)
        {
            Type = type;
            Data = data;
        }
    }

    /// <summary>
    /// Sent by a model after it is inserted, updated or deleted.
    /// </summary>
    [InstanceIoC(SpecificType = typeof(IRDPMessageModel))]
    public class IXVELIOMessageModel : IxvelioMessage<IXVELIOMessageModel, MessageModelType>, IRDPMessageModel
    {
        public IXVELIOMessageModel()
        {
        }

        public IXVELIOMessageModel(Repository.IModel model, MessageModelType type)
        {
            Model = model;
            Type = type;
        }

        public Repository.IModelBase Model { get; set; }
    }
}
