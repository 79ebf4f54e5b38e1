/*
 * Lazy singleton that coordinates shelf actions. It relays the edition service's list updates as
 * OnEditionListUpdated with a fixed message. While wall-edition view is configured and no
 * authenticated level is active, it retries loading the edition list every 2 seconds. It opens
 * editions by navigating to ReaderViewModel, guarding against repeated opens. Both timed steps
 * store a token taken from the current time's hash, so a later call supersedes an earlier one that
 * is still waiting.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyriLia.Framework.Authentication;
using CyriLia.Framework.Config;
using CyriLia.Framework.IO;
using CyriLia.Framework.Manager.Edition;
using CyriLia.Framework.Manager.Views;
using CyriLia.Framework.Model;
using CyriLia.Framework.Net;
using CyriLia.Framework.Notification;
using CyriLia.Framework.ViewModels.Arguments;
using CyriLia.Framework.Services;
using CyriLia.Framework.Utilities;
using CyriLia.Framework.ViewModels;
using MvvmCross;
using MvvmCross.Navigation;

namespace CyriLia.Framework.ViewModels.Services
{
    [LazySingletonIoC]
    public class ShelfService : IShelfService
    {
        private IEditionService editionService;

        private IConfigManager configManager;

        private IDeviceInfo deviceInfo;

        private IUrlService urlService;

        private IZipHelper zipHelper;

        private IRDPFileSystem fileSystem;

        private IViewService viewService;

        /// <summary>
        /// True from the start of OpenEdition until 3 seconds after its navigation completes.
        /// </summary>
        private bool openingEdition;

        private int openEditionToken;

        /// <summary>
        /// Token of the most recent pending retry, compared after the 2 second delay.
        /// </summary>
        private int updateListFailToken;

        public event Action<string, List<IEditionModel>> OnEditionListUpdated;

		public event Action<ReaderViewArguments> OnOpenEdition;

        public ShelfService(IEditionService editionService, IUrlService urlService, 
                            IDeviceInfo deviceInfo, IConfigManager configManager, 
                            IZipHelper zipHelper, IRDPFileSystem fileSystem, IViewService viewService)
        {
            this.editionService = editionService;
            this.urlService = urlService;
            this.deviceInfo = deviceInfo;
            this.configManager = configManager;
            this.zipHelper = zipHelper;
			this.fileSystem = fileSystem;
            this.viewService = viewService;
            SubscribeEditionListUpdated();
        }

        private void SubscribeEditionListUpdated()
        {
			// The list is passed on unchanged and the sender is dropped.
			this.editionService.EditionListUpdated += (sender, list) =>
			{
				OnEditionListUpdated?.Invoke("Atualizado a lista de publicações", list);
			};
        }

		private async void StartTimerToTryDownloadEditionList()
		{
			// Example: call A stores its token, then call B overwrites it during A's 2 second
			// wait; A wakes, sees the mismatch and returns, and only B continues.
			this.updateListFailToken = DateTime.Now.GetHashCode();
			var currentToken = this.updateListFailToken;
			await Task.Delay(2000);
			if (currentToken != this.updateListFailToken)
			{
				return;
			}
			await this.VerifyDownloadEditionList();
		}

		private async Task VerifyDownloadEditionList()
        {
            // With wall-edition view off, the list is loaded at once without checking
            // authentication.
            if (CyriLia.Framework.Config.AppSettings.Get<bool>(ConfigType.isWallEditionView))
            {
                // With no active level, a retry is scheduled and this returns immediately, because
                // the async void timer is not awaited; the cycle repeats until a level exists.
                if (await Mvx.IoCProvider.Resolve<IAuthService>().ActiveLevel() == null)
                {
					this.StartTimerToTryDownloadEditionList();
					return;
                }
            }
			await editionService.LoadEditionList(-1, true, true);
        }

        public async void OpenEdition(ReaderViewArguments arguments)
        {
            if (openingEdition)
            {
                return;
            }
            // The learning and web player view models close themselves on this message, so any
            // open one is closed before the new edition opens.
            IxvelioMessageInteraction.Create(IXVELIOMessageType.CloseCurrentReaderView, null).Send();
            openingEdition = true;
            openEditionToken = DateTime.Now.GetHashCode();
            var currentToken = openEditionToken;
			await Mvx.IoCProvider.Resolve<IMvxNavigationService>().Navigate<ReaderViewModel, ReaderViewArguments>(arguments);
			// The flag stays set through navigation and for 3 seconds after, so repeated open
			// requests in that window are ignored.
			await Task.Delay(3000);
			// Only the call whose token is still current clears the flag.
			if (currentToken != openEditionToken)
			{
				return;
			}
			openingEdition = false;
        }

		public ReaderViewArguments BuildOpenEditionArguments(
            int editionId, 
            bool downloadOnDemand = false,
            List<string> filterSections = null)
        {
			// Packs the values unchanged; filterSections stays null unless given.
			var args = new ReaderViewArguments
			{
				EditionId = editionId,
                DownloadOnDemand = downloadOnDemand,
                FilterSections = filterSections
			};
			return args;
        }
    }
}
