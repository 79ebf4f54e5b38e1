/*
 * Serves as the base for reader toolbars that are drawn by a web view. The first read of View
 * calls Create, which runs Init to resolve the messenger and subscribe to auto-hide messages, then
 * resolves the web view. Each auto-hide message flips the web view's hidden state and publishes a
 * did-show or did-hide message for Top or Side toolbars. Dispose sets disposed so that View cannot
 * recreate the view, releases the web view and drops the subscription.
 */
using System;
using Java.Lang;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Notification;

namespace CyriLia.Framework.Components.Reader
{
    public abstract class ReaderToolbar: IDisposable
    {
		public abstract ToolbarType ToolbarType { get; }

		public bool AutoHideOnFirstShow { get; set; }
		public int AutoHideDelay { get; set; }
		public string HtmlAsset { get; set; }
		public string InitialColor { get; set; }

        public ICoreView View
        {
            get { 
                // Once disposed, this returns null and does not create the view again or subscribe
                // a second time.
                if (webView == null && !disposed)
                {
					webView = (ICoreWebView)Create();
                }
                return webView;
            }
        }

        public bool IsVisible
        {
            get {
				// Needs the web view to exist, so View or Create must already have run.
				return !webView.IsHidden;
			}
        }

        private ICoreWebView webView;
        protected IMvxMessenger messenger;
        private MvvmCross.Plugin.Messenger.MvxSubscriptionToken messengerToken;

        private bool isHidden;
        private bool disposed;

		public virtual ICoreView Create()
		{
            Init();

			webView = Mvx.IoCProvider.Resolve<ICoreWebView>();
            return webView;
		}

        protected virtual void Init() {
            // resolve the messaging service
            messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();

            // subscribe to events
            SubscribeEvents();
        }

		protected virtual void SubscribeEvents()
		{
            // The token is stored because an MvvmCross subscription lasts only as long as its
            // token is held. The handler runs on the main thread, which is where it touches the
            // view.
            messengerToken = messenger.SubscribeOnMainThread<IxvelioMessageInteraction>((msg) =>
            {
                if (msg.Type == IXVELIOMessageType.OnReaderAutoHideToolbars)
                {
                    // The toolbar is toggled first, so the message announces its new state.
                    HandleHideRequest(false);
                    FireVisibilityChangeMessage();
                }
            });

        }

        private void UnsubscribeEvents()
        {
			if (messengerToken == null)
				return;

			messenger.Unsubscribe<IxvelioMessageInteraction>(messengerToken);
			messengerToken = null;
		}

		private void HandleHideRequest(bool x)
		{
			// Reverses the current state: a hidden toolbar is shown and a visible one is hidden.
			webView.Hidden(!webView.IsHidden);
		}

		private void FireVisibilityChangeMessage()
		{
			// Toolbar types other than Top or Side leave this value as Undefined, so nothing is
			// published for them.
			var messageType = IXVELIOMessageType.Undefined;

			if (IsVisible)
			{
				if (ToolbarType == Components.Reader.ToolbarType.Top)
				{
					messageType = IXVELIOMessageType.ReaderTopBarDidShow;
				}
				else if (ToolbarType == Components.Reader.ToolbarType.Side)
				{
					messageType = IXVELIOMessageType.ReaderSideBarDidShow;
				}
			}
			else
			{
				if (ToolbarType == Components.Reader.ToolbarType.Top)
				{
					messageType = IXVELIOMessageType.ReaderTopBarDidHide;
				}
				else if (ToolbarType == Components.Reader.ToolbarType.Side)
				{
					messageType = IXVELIOMessageType.ReaderSideBarDidHide;
				}
			}

			if (messageType != IXVELIOMessageType.Undefined)
				messenger.Publish(new IxvelioMessageInteraction(messageType));
		}
        
		public virtual void Dispose()
        {
			// Set first so that any read of View during or after disposal returns null rather than
			// building a new web view.
			disposed = true;
			if (webView != null)
			{
				webView.Dispose();
				webView = null;
			}

			UnsubscribeEvents();
		}
    }
}
