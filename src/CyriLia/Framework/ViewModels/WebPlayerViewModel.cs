/*
 * View model hosting a web player built from an ILayerMainContainer resolved from IoC. Initialize
 * copies the content manager and side menu URLs from the navigation argument and creates the
 * container once, pointing its Model back here. Setup adds the container's view to the given
 * container at full size and awaits its setup, while Unload clears the back-reference, disposes
 * the controller and drops it. It closes itself and switches off the laser pointer when a
 * CloseCurrentReaderView message arrives, such as the one ShelfService sends before opening an
 * edition.
 */
using System;
using System.Threading.Tasks;
using CyriLia.Framework.Utilities.Enum;
using CyriLia.Framework.Utilities;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.ViewModels.Arguments;
using CyriLia.Framework.Manager.ViewManager;
using CyriLia.Framework.Manager.ViewManager.Interfaces;
using CyriLia.Framework.ViewModels.Commands;
using MvvmCross;
using MvvmCross.ViewModels;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Components.LaserPointer;

namespace CyriLia.Framework.ViewModels
{
    [InstanceIoC(SpecificType = typeof(IWebPlayerViewModel))]
    public class WebPlayerViewModel : IxvelioViewModel<WebPlayerViewArguments>, IWebPlayerViewModel
	{
		public string ContentManagerUrl { get; set; }

        public string SideMenuUrl { get; set; }

        public InterfaceOrientation SupportedOrientations
        {
            get
            {
                return Mvx.IoCProvider.Resolve<IDeviceInfo>().OrientationSupported;
            }
        }

        public ICoreViewController ViewController { get; private set; }

		public ILayerMainContainer MainView
		{
			get
			{
				// The same object as ViewController, seen through ILayerMainContainer; null when
				// ViewController is null.
				return ViewController as ILayerMainContainer;
			}
		}

        public int EditionId { get; set; }

        public bool DownloadOnDemand { get; set; }

        public IxvelioMessageInteraction StandardMessages { get; private set; }

        public WebPlayerViewModel()
        {
            StandardMessages = new IxvelioMessageInteraction();
            StandardMessages.NewMessage += NewStandardMessage;
            StandardMessages.Subscribe();
        }

        void NewStandardMessage(object newMessage)
        {
            IxvelioMessageInteraction message = newMessage as IxvelioMessageInteraction;
            if (newMessage is IxvelioMessageInteraction && message.Type == IXVELIOMessageType.CloseCurrentReaderView)
            {
                LaserPointerService.ChangeStatus(false);
                Close(this);
            }
        }

        public override async Task Initialize()
        {
			// Argument is read without a null check, so navigation must supply
			// WebPlayerViewArguments.
			ContentManagerUrl = Argument.ContentManagerUrl;
			SideMenuUrl = Argument.SideMenuUrl;
			// A repeated Initialize keeps the existing controller.
			if (ViewController == null)
			{
				ViewController = Mvx.IoCProvider.Resolve<ILayerMainContainer>();
				MainView.Model = this;
			}
            await base.Initialize();
        }

        public async Task Setup(ICoreView container)
        {
            // Initialize must have run first so that ViewController is set.
            ICoreView viewMainContainer = this.ViewController.View;
			container.AddSubView(viewMainContainer);
			viewMainContainer.Rect = viewMainContainer.FullRect();
			await MainView.Setup();
        }

        public void Unload()
        {
			// MainView is dereferenced here, so Unload needs ViewController still set; afterwards
			// ViewController is null.
			MainView.Model = null;
			(ViewController as IDisposable)?.Dispose();
			ViewController = null;
        }

        /// <summary>
        /// The as-cast is followed by a call, so the controller must implement ISupportOrientation,
        /// here and in DidRotation, or the call throws NullReferenceException.
        /// </summary>
        public void WillRotation(InterfaceOrientation to, InterfaceOrientation from)
        {
            (this.ViewController as ISupportOrientation).WillRotation(to, from);
        }

        public void DidRotation()
        {
            (this.ViewController as ISupportOrientation).DidRotation();
        }

        /// <summary>
        /// Closes this view model through the inherited Close.
        /// </summary>
        public void Close()
        {
            this.Close(this);
        }
    }
}
