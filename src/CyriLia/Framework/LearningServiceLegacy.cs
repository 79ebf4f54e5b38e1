/*
 * Opens activities in the reader and reports their completion. OpenActivity saves the last opened
 * activity, points the edition at its content URL, authorizes access and opens it through the
 * shelf. It then records the current activity, edition and domain. Reader messages drive the rest.
 * A rendered page of the current edition triggers one completion post per activity, sent through
 * the download manager, and closing the reader clears the current activity. Assigning the current
 * activity or its id re-arms that one-time send.
 */
using System;
using System.Threading.Tasks;
using MvvmCross;
using CyriLia.Framework.Config;
using CyriLia.Framework.Manager.Content;
using CyriLia.Framework.Manager.Edition;
using CyriLia.Framework.Model;
using CyriLia.Framework.Net;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Repository;
using CyriLia.Framework.ViewModels.Arguments;
using CyriLia.Framework.ViewModels.Services;

namespace CyriLia.Framework
{
	/// <summary>
	/// Registered under its own class, so it is resolved as LearningServiceLegacy and built once,
	/// on first use.
	/// </summary>
	[LazySingletonIoC(SpecificType = typeof(LearningServiceLegacy))]
	public class LearningServiceLegacy
	{
		IShelfService shelfService;
        IEditionService editionService;
        IRepository repository;
		IRDPMessageInteraction ixvelioMessage;
        IConfigManager configManager;

		public DateTime ActivityStartAt { get; private set; }
		public DateTime ActivityEndAt { get; private set; }

		IActivityModel currentActivity;
		public IActivityModel CurrentActivity {
			get {
				return currentActivity;
			}
			private set {
				currentActivity = value;
				SendedDoneActivityStatus = false;
			}
		}

		/// <summary>
		/// Set when the completion post for the current activity starts. It is cleared whenever
		/// CurrentActivity or CurrentActivityId is assigned, even to the same value.
		/// </summary>
		bool SendedDoneActivityStatus = false;
		int currentActivityId;

		public LearningServiceLegacy(IShelfService shelfService,
		                       		  IEditionService editionService,
		                              IRepository repository,
		                              IRDPMessageInteraction ixvelioMessage,
		                              IConfigManager configManager)
		{
			this.shelfService = shelfService;
            this.editionService = editionService;
            this.repository = repository;
			this.ixvelioMessage = ixvelioMessage;
            this.configManager = configManager;
			// Subscribing in the constructor makes the service start listening as soon as it is
			// first built.
			SetupMessage();
		}

		void SetupMessage()
		{
			ixvelioMessage.NewMessage += NewSystemMessage;
			ixvelioMessage.Subscribe();
		}

		public int CurrentActivityId { 
			get { 
				return currentActivityId; 
			} set { 
				currentActivityId = value;
				SendedDoneActivityStatus = false;
			}}
		public int CurrentEditionId { get; set; }
		public string CurrentDomain { get; set; }

        public async Task<bool> OpenActivity(int editionId, int activityId, string acitivityDomain)
		{
			var result = await OpenActivityTypeEdition(editionId, activityId, acitivityDomain);
			
			// State changes only after the edition has been opened. An exception from any step
			// propagates and leaves the previous activity current.
			if(result)
			{
				CurrentActivityId = activityId; 
				CurrentEditionId = editionId; 
				CurrentDomain = acitivityDomain;
			}

			return result;
		}

		async Task<bool> OpenActivityTypeEdition(int editionId, int activityId, string acitivityDomain)
		{
			await configManager.SaveConfig(ConfigType.LastActivityOpened, activityId.ToString());
		
			var editionModel = await editionService.GetOrCreateEdition(editionId);
            // With domain D and editionId 7, the URL is
            // D/richReader/getEditionXml?editionId=7&device=IPAD.
            var url = $"{acitivityDomain}/richReader/getEditionXml?editionId={editionId}&device=IPAD";
            editionModel.ContentUrl = url;
            await editionModel.Update();

            var contentAccessService = Mvx.IoCProvider.Resolve<IContentAccessService>();
            await contentAccessService.AuthorizeAccess(new System.Collections.Generic.List<IEditionModel>() { editionModel }, null);

            var shelfArguments = shelfService.BuildOpenEditionArguments(editionId, false);
            shelfService.OpenEdition(shelfArguments);

            return true;
		}

		public async Task<IActivityModel> GetOrCreateActivity(int id)
		{
			var activity = await repository.Get<ActivityModel>(id).ConfigureAwait(false);

			// A missing id creates a row with that id and every other field at its default.
			if(activity == null)
			{
				activity = new ActivityModel { Id = id };
				await activity.Insert().ConfigureAwait(false);
			}

			return activity;
		}

		async void NewSystemMessage(object obj)
		{
			// The pattern variable shadows the field of the same name, so the switch reads the
			// incoming message, not the subscribed service.
			if(!(obj is IRDPMessageInteraction ixvelioMessage))
			{
				return;
			}

			switch(ixvelioMessage.Type)
			{
				case IXVELIOMessageType.RPDRdView_CLOSED:
					ActivityEndAt = DateTime.Now;
					// Setting -1 also clears the sent flag and blocks further completion posts
					// until another activity is opened.
					CurrentActivityId = -1;
			        break;
				case IXVELIOMessageType.NEW_PAGE_RENDERED:
					if(ixvelioMessage.Data is IPageModel pageModel)
					{
						await SendActivityWithDone(pageModel);
					}

			        break;
			}

		}

		async Task SendActivityWithDone(IPageModel pageModel)
		{
			// Skips when the reader was closed, completion was already sent, or the page belongs
			// to another edition.
			if(CurrentActivityId == -1 || SendedDoneActivityStatus || pageModel.EditionFK != CurrentEditionId)
			{
				return;
			}
				
			var publishService = Mvx.IoCProvider.Resolve<IPublishService>();
		    var urlService = Mvx.IoCProvider.Resolve<IUrlService>();

			var info = await urlService.ServiceInfo(ServiceType.PostRawContentInteractionCompleted);

			var args = await urlService.Convert(info);

			// When no request can be built, nothing is sent and the flag stays clear, so a later
			// page render tries again.
			if(args == null)
			{
				return;
			}

			args.Type = DownloadType.InMemory;
			// The completion is reported once per activity; ExecuteRequest retries until it is sent.
			SendedDoneActivityStatus = true;
            // Not awaited: the request and its retries run in the background.
            ExecuteRequest(args, CurrentActivity);
		}

		/// <summary>
		/// On failure, waits 3 seconds and sends the same args again, repeating until a response
		/// succeeds.
		/// </summary>
		void ExecuteRequest(IDownloadArgs args, IActivityModel activity)
		{
			IDownloadManager dm = Mvx.IoCProvider.Resolve<IDownloadManager>();

			// The handler is attached once and the same args are resent, so it also handles every
			// retry. Success shows a native toast carrying the activity captured when the post
			// started, even if CurrentActivity has changed since.
			args.Callback += async (obj) =>{

				if(obj.ResponseSuccess)
				{
					IxvelioMessageUserInteraction.Create(IxvelioMessageUserInteractionType.ShowNativeToast, activity).Send();
				}else{

					await Task.Delay(TimeSpan.FromSeconds(3));
					dm.Request(args);
				}
			};

			dm.Request(args);
		}
	}
}
