/*
 * Shelf screen view model that tracks whether the edition list is loading and opens editions
 * requested through the shelf service. Services are resolved from MvvmCross IoC on first use and
 * cached in fields. Load subscribes to ShelfService.OnOpenEdition and to the edition service's
 * updating, updated and fail events. Unload removes those same handlers, and Dispose calls Unload
 * at most once. StartTracking and FinishTracking send user-interaction messages for the shelf
 * screen and for opening a publication.
 */
using CyriLia.Framework;
using CyriLia.Framework.Config;
using CyriLia.Framework.Log;
using CyriLia.Framework.Manager.Edition;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Services;
using CyriLia.Framework.Utilities;
using CyriLia.Framework.ViewModels;
using CyriLia.Framework.ViewModels.Arguments;
using CyriLia.Framework.ViewModels.Services;
using CyriLia.Framework.Manager.Review;
using MvvmCross;
using System;
using System.Collections.Generic;

namespace CyriLia.Framework.ViewModels
{
	[InitShelf]
	public class ShelfViewModel : CyriLia.Framework.Utilities.IxvelioViewModel<object>, IDisposable
	{
		private readonly static CyriLia.Framework.Log.ILog log = CyriLia.Framework.Log.LogManager.GetLogger(typeof(ShelfViewModel));

		private CyriLia.Framework.Manager.Edition.IEditionService editionService;

		private CyriLia.Framework.Config.IConfigManager configManager;

		private CyriLia.Framework.ViewModels.Services.IShelfService shelfService;

		private CyriLia.Framework.Utilities.IDeviceInfo deviceInfo;

		private CyriLia.Framework.IO.IRDPFileSystem fileSystem;

		private CyriLia.Framework.Repository.Search.ISearchRepository search;

		public bool loadingPublicationList;

		public bool loadingPublication;

		private bool disposed;

		/// <summary>
		/// Each getter resolves its service on first access and stores it, so later reads reuse the
		/// same instance.
		/// </summary>
		private CyriLia.Framework.Manager.Edition.IEditionService EditionService
		{
			get
			{
				return this.editionService ?? (this.editionService = Mvx.IoCProvider.Resolve<CyriLia.Framework.Manager.Edition.IEditionService>());
			}
		}

		private CyriLia.Framework.Config.IConfigManager ConfigManager
		{
			get
			{
				return this.configManager ?? (this.configManager = Mvx.IoCProvider.Resolve<CyriLia.Framework.Config.IConfigManager>());
			}
		}

		private CyriLia.Framework.ViewModels.Services.IShelfService ShelfService
		{
			get
			{
				return this.shelfService ?? (this.shelfService = Mvx.IoCProvider.Resolve<CyriLia.Framework.ViewModels.Services.IShelfService>());
			}
		}

		private CyriLia.Framework.Utilities.IDeviceInfo DeviceInfo
		{
			get
			{
				return this.deviceInfo ?? (this.deviceInfo = Mvx.IoCProvider.Resolve<CyriLia.Framework.Utilities.IDeviceInfo>());
			}
		}

		private CyriLia.Framework.IO.IRDPFileSystem FileSystem
		{
			get
			{
				return this.fileSystem ?? (this.fileSystem = Mvx.IoCProvider.Resolve<CyriLia.Framework.IO.IRDPFileSystem>());
			}
		}

		private CyriLia.Framework.Repository.Search.ISearchRepository Search
		{
			get
			{
				return this.search ?? (this.search = Mvx.IoCProvider.Resolve<CyriLia.Framework.Repository.Search.ISearchRepository>());
			}
		}

		public ShelfViewModel()
		{
		}

		public void Dispose()
		{
			// The disposed flag makes a second Dispose do nothing, so handlers are not removed
			// twice.
			if (this.disposed)
			{
				return;
			}
			this.disposed = true;
			this.Unload();
		}

		/// <summary>
		/// Handlers are added on every call, so calling Load twice without Unload in between makes
		/// each event run its handler twice.
		/// </summary>
		public void Load()
		{
			this.InitializeAppReview();
			this.SubscribeOpenEditionEvent();
			this.SubscribeEditionListEvents();
		}

		private void InitializeAppReview()
		{
			// The resolved instance is not stored; resolving it is the method's only effect.
			IApplicationReview service = Mvx.IoCProvider.Resolve<IApplicationReview>();
		}

		public async void OpenNewInstance()
		{
			// Closes this view model through the inherited Close.
			base.Close(this);
		}

		public void Unload()
		{
			// Removing new delegate instances works because delegates for the same method on the
			// same target compare equal.
			this.UnsubscribeEditionListEvents();
			this.UnsubscriberOpenEditionEvent();
		}

		public override void StartTracking()
		{
			CyriLia.Framework.Notification.IxvelioMessageUserInteraction.Create(CyriLia.Framework.Notification.IxvelioMessageUserInteractionType.ShelfScreen, null).Send();
			// Each start of tracking also clears the search repository's state.
			this.Search?.CleanSearch();
		}

		public override void FinishTracking()
		{
			CyriLia.Framework.Notification.IxvelioMessageUserInteraction.Create(CyriLia.Framework.Notification.IxvelioMessageUserInteractionType.ShelfOpenPublication, null).Send();
		}

		private void SubscribeOpenEditionEvent()
		{
			this.ShelfService.OnOpenEdition += new Action<CyriLia.Framework.ViewModels.Arguments.ReaderViewArguments>(this.ShelfServiceOnOnOpenEdition);
		}

		private async void ShelfServiceOnOnOpenEdition(CyriLia.Framework.ViewModels.Arguments.ReaderViewArguments args)
		{
			ShelfViewModel.log.DebugFormat("Solicitando abertura da edição", Array.Empty<object>());
			// The arguments are passed unchanged to the navigation to ReaderViewModel.
			await this.ShowViewModel<ReaderViewModel, CyriLia.Framework.ViewModels.Arguments.ReaderViewArguments>(args);
		}

		private void UnsubscriberOpenEditionEvent()
		{
			this.ShelfService.OnOpenEdition -= new Action<CyriLia.Framework.ViewModels.Arguments.ReaderViewArguments>(this.ShelfServiceOnOnOpenEdition);
		}

		private void SubscribeEditionListEvents()
		{
			this.EditionService.EditionListUpdating += new EditionListHandler(this.EditionListUpdating);
			this.EditionService.EditionListUpdated += new EditionListHandler(this.EditionListUpdated);
			this.EditionService.EditionListUpdateFail += new EditionListHandler(this.EditionListUpdateFail);
		}

		private void UnsubscribeEditionListEvents()
		{
			this.EditionService.EditionListUpdating -= new EditionListHandler(this.EditionListUpdating);
			this.EditionService.EditionListUpdated -= new EditionListHandler(this.EditionListUpdated);
			this.EditionService.EditionListUpdateFail -= new EditionListHandler(this.EditionListUpdateFail);
		}

		/// <summary>
		/// Failure clears the flag just as success does, so it does not stay true after an error.
		/// </summary>
		private void EditionListUpdateFail(CyriLia.Framework.Manager.Edition.IEditionService sender, List<CyriLia.Framework.Model.IEditionModel> list)
		{
			this.loadingPublicationList = false;
		}

		private void EditionListUpdated(CyriLia.Framework.Manager.Edition.IEditionService sender, List<CyriLia.Framework.Model.IEditionModel> list)
		{
			this.loadingPublicationList = false;
		}

		private void EditionListUpdating(CyriLia.Framework.Manager.Edition.IEditionService sender, List<CyriLia.Framework.Model.IEditionModel> list)
		{
			// Set when an update begins and cleared by either the updated or the fail handler.
			this.loadingPublicationList = true;
		}
	}
}
