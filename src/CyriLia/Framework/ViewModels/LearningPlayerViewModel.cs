/*
 * View model hosting a learning player resolved from IoC. Initialize takes the offer from the
 * navigation argument and creates the player once, linking it back through Model. Setup then adds
 * the player's view to a container at full size and awaits the player's own setup, while Unload
 * breaks the link and disposes the player. The constructor subscribes to interaction messages, so
 * a CloseCurrentReaderView message, which ShelfService.OpenEdition sends before opening an
 * edition, switches off the laser pointer and closes this view model.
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
using CyriLia.Framework.Model;
using MvvmCross.ViewModels;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Components.LaserPointer;

namespace CyriLia.Framework.ViewModels
{
    [InstanceIoC(SpecificType = typeof(ILearningPlayerViewModel))]
    public class LearningPlayerViewModel : IxvelioViewModel<LearningPlayerViewArguments>, ILearningPlayerViewModel
	{
		public InterfaceOrientation SupportedOrientations
		{
			get
			{
				return Mvx.IoCProvider.Resolve<IDeviceInfo>().OrientationSupported;
			}
		}

        public ILeaningPlayer Player { get; set; }

		public IOfferModel Offer { get; set; }

        public IxvelioMessageInteraction StandardMessages { get; private set; }

        public LearningPlayerViewModel()
		{
            StandardMessages = new IxvelioMessageInteraction();
            StandardMessages.NewMessage += NewStandardMessage;
            StandardMessages.Subscribe();
		}

        void NewStandardMessage(object newMessage)
        {
            IxvelioMessageInteraction message = newMessage as IxvelioMessageInteraction;
            // The as-cast yields null for other message types, so the is-check must pass before
            // Type is read.
            if (newMessage is IxvelioMessageInteraction && message.Type == IXVELIOMessageType.CloseCurrentReaderView)
            {
                LaserPointerService.ChangeStatus(false);
                Close(this);
            }
        }

		public override async Task Initialize()
		{
			// A missing argument leaves Offer null rather than throwing.
			Offer = Argument?.Offer;
			// A repeated Initialize keeps the existing player instead of resolving a new one.
			if (this.Player == null)
			{
				this.Player = Mvx.IoCProvider.Resolve<ILeaningPlayer>();
				this.Player.Model = this;
			}
			await base.Initialize();
		}

		public async Task Setup(ICoreView container)
		{
			// Initialize must have run first, and the player must implement ICoreViewController or
			// this direct cast throws InvalidCastException.
			ICoreView viewMainContainer = ((ICoreViewController)this.Player).View;
			container.AddSubView(viewMainContainer);
			viewMainContainer.Rect = viewMainContainer.FullRect();
			await this.Player.Setup();
		}

		public void Unload()
		{
			if (this.Player != null)
			{
				this.Player.Model = null;
			}
			(this.Player as IDisposable)?.Dispose();
			this.Player = null;
		}

		/// <summary>
		/// The player must implement ISupportOrientation for the direct casts here and in
		/// DidRotation.
		/// </summary>
		public void WillRotation(InterfaceOrientation to, InterfaceOrientation from)
		{
			((ISupportOrientation)this.Player).WillRotation(to, from);
		}

		public void DidRotation()
		{
			((ISupportOrientation)this.Player).DidRotation();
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
