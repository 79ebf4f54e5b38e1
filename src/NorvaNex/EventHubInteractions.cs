/*
 * Turns reader messages into analytics events. It subscribes to system, user and page message
 * streams, keeps a list of PageVisualization timing records, and passes finished measurements to
 * an IEventFactory. Page messages move a record through load start, load completion and unload,
 * and a page-view event is emitted at most once per load start. User messages drive login, pin,
 * print-screen, background, foreground and close events. Error system messages become exception
 * events only when the sync configuration enables TrackException. Each message stream has its own
 * semaphore and a third semaphore guards the shared list, so the streams may interleave but never
 * change the list at the same time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NorvaNex.Factories;
using NorvaNex.Models;
using CyriLia.Framework;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Config;
using CyriLia.Framework.Manager.Instance;
using CyriLia.Framework.Manager.Learning;
using CyriLia.Framework.Manager.Storage;
using CyriLia.Framework.Model;
using CyriLia.Framework.Net;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Repository;
using CyriLia.Framework.Utilities;
using NorvaNex.Utils;

namespace NorvaNex
{
    [Preserve(AllMembers = true)]
	[IxvelioModuleAttributeSingletonIoC(SpecificType = typeof(IEventHubInteractions))]
    public class EventHubInteractions : IEventHubInteractions, IDisposable
    {
		/// <summary>
		/// Static so that UserSessionInteraction.CreateSession can resolve IStorageServices through
		/// it; every constructor call overwrites it, as it does coreSize and DPI.
		/// </summary>
		public static IInstanceService InstanceService {get;	private set; }
		
		public static ICoreSize coreSize;
		public static double DPI;

		public EventHubInteractions(IRepository repository, IRDPMessageInteraction interaction, IIxvelioMessageUserInteraction userInteraction, INetworkReachabilty networkReachabilty,
									IRDPSystemMessage systemMessage, IConfigManager configManager, IDownloadManager downloadManager, IInstanceService instanceService,
									IDeviceInfo deviceInfo, ILearningService learningService)
        {
			Repository =  repository;
			Interaction = interaction;
			UserInteraction = userInteraction;
			NetworkReachabilty = networkReachabilty;
			SystemMessage = systemMessage;
			ConfigManager = configManager;
			DownloadManager = downloadManager;
			LearningService = learningService;
			InstanceService = instanceService;
			coreSize = deviceInfo.GetScreenSize();
			DPI = deviceInfo.ScreenDensity;
			
			Registers();

            ActiveVisualization = new List<PageVisualization>();

			eventManager = new EventFactory(repository);
			// EventHubSync receives the same EventFactory instance; RegisterError later reads its
			// EventHubConf to decide whether exceptions are tracked.
			eventHubSync = new EventHubSync(SystemMessage, ConfigManager, Repository, NetworkReachabilty, InstanceService, DownloadManager, eventManager);
			
        }

		/// <summary>
		/// Each handler is attached before Subscribe is called on its source.
		/// </summary>
		private void Registers()
		{
            SystemMessage.NewMessage += SystemMessage_NewMessage;
            SystemMessage.Subscribe();
			UserInteraction.NewMessage += NewMessage;
			UserInteraction.Subscribe();
			Interaction.NewMessage += NewInteraction;
			Interaction.Subscribe();
		}

        private void SystemMessage_NewMessage(object obj)
        {
            if (!(obj is IRDPSystemMessage sysmsg))
                return;

            // Only Error messages are acted on; every other type falls through the switch
            // untouched.
            switch (sysmsg.Type)
            {
                case SystemMessageType.Error:
                    RegisterError(sysmsg);
                    break;
            }
        }

        private void RegisterError(IRDPSystemMessage sysmsg)
        {
            // Comparing with true makes a missing sync object or configuration count as tracking
            // disabled.
            if (eventHubSync?.EventHubConf?.TrackException != true) { return; }

            if (!(sysmsg.Data is Exception exception)) { return; }

            try
            {
                // Only the deepest cause is reported. For example, an exception wrapping an
                // AggregateException that wraps an IOException produces an event for the
                // IOException.
                var innermost = InnermostException(exception);
                if (innermost == null) { return; }
                eventManager.CreateExceptionEvent(innermost);
            }
            catch (Exception) { }
        }

        private Exception InnermostException(Exception exception)
        {
            if (exception == null) { return null; }
            if (exception.InnerException == null) { return exception; }
            return InnermostException(exception.InnerException);
        }

        private async void NewMessage(object obj)
        {
			if (obj is IIxvelioMessageUserInteraction interaction)
				await RegisterNewInteraction(interaction);
		}

        private void NewInteraction(object o)
        {
            if (o is IRDPMessageInteraction interaction)
                TrackInteraction(interaction);
        }

        /// <summary>
        /// Serialises page messages so that load, complete and unload for one page are handled in
        /// arrival order. The semaphore is released even if a handler throws, so later page
        /// messages still run.
        /// </summary>
        private async void TrackInteraction(IRDPMessageInteraction interaction)
        {			
			if (!(interaction?.Data is IPageModel model)) { return; }
			await _interactionSemaphore.WaitAsync();
			try {
			// Completion and first append start the timer; load and page change end loading and
			// start interaction; media release and removal close the view. Other types are
			// ignored.
			switch(interaction.Type)
			{
				case IXVELIOMessageType.PageCompleted:
				case IXVELIOMessageType.FirstPageAppend:
					await TrackPageLoadStart(model);
					break;
				case IXVELIOMessageType.PageLoaded:
				case IXVELIOMessageType.PageChange:
					await TrackPageLoadCompleted(model);
					break;
				case IXVELIOMessageType.MediasReleased:
				case IXVELIOMessageType.PageRemove:
					await TrackPageUnloadComplete(model);
					break;
			}
			}
			finally
			{
				_interactionSemaphore?.Release();
			}
		}

		private async Task TrackPageLoadStart(IPageModel model)
		{
			// A page seen again reuses its record. A new record captures the learning activity
			// that is active at its first load start.
			var visualization = await FindVisualization(model).ConfigureAwait(false);
			if (visualization == null)
			{
				visualization = new PageVisualization
				{
					Page = model,
					InitializedLoad = DateTime.UtcNow,
                    Activity = LearningService.ActiveActivity()
				};
				await InsertVisualization(visualization).ConfigureAwait(false);
			}

			// Found and new records both pass through the reset, so timing always restarts here.
			await TrackPageLoadStart(visualization);
		}

        /// <summary>
        /// Resetting FinishedInteraction to MinValue re-arms SendViewPageEvent for this record. No
        /// asynchronous work is done, so a completed task is returned.
        /// </summary>
        private Task TrackPageLoadStart(PageVisualization visualization)
        {
			visualization.InitializedLoad = DateTime.UtcNow;
			visualization.FinishedLoadPage = DateTime.MinValue;
			visualization.InitializedInteraction = DateTime.MinValue;
			visualization.FinishedInteraction = DateTime.MinValue;
            return Task.FromResult(0);
		}

		private async Task TrackPageLoadCompleted(IPageModel model)
		{
			var visualization = await FindVisualization(model).ConfigureAwait(false);
			// A completion for a page that never had a load start is ignored.
			if (visualization == null) { return; }

			// Load end and interaction start share one instant, so view time is counted from the
			// end of loading.
			visualization.FinishedLoadPage = DateTime.UtcNow;
			visualization.InitializedInteraction = DateTime.UtcNow;
		}

		private async Task TrackPageUnloadComplete(IPageModel model)
		{
			var visualization = await FindVisualization(model).ConfigureAwait(false);
			if (visualization == null) { return; }

			// The record stays in ActiveVisualization; only CloseReader empties the list, and the
			// FinishedInteraction stamp blocks a second send until the next load start.
			await SendViewPageEvent(visualization);
		}

		private async Task InsertVisualization(PageVisualization page)
		{
			// The list needs its own lock because page messages and user messages run under
			// different semaphores and can overlap.
			await _semaphoreUpdatePages.WaitAsync();
			ActiveVisualization.Add(page);
			_semaphoreUpdatePages.Release();
		}

		private async Task<PageVisualization> FindVisualization(IPageModel model)
		{
			await _semaphoreUpdatePages.WaitAsync();
			// Returns the first record whose page matches by PageUtil.Equal, or null when none
			// matches.
			var page = ActiveVisualization.Find(pageVisualization => PageUtil.Equal(pageVisualization.Page, model));
			_semaphoreUpdatePages.Release();
			return page;
		}

		/// <summary>
		/// Serialises user messages so a CredentialPrefLogin time is stored before the matching
		/// CredentialLoginSuccess or CredentialLoginFail reads it.
		/// </summary>
		private async Task RegisterNewInteraction(IIxvelioMessageUserInteraction interaction)
		{
            if (interaction == null) { return; }
			await _userInteractionSemaphore.WaitAsync();
			try {
			switch (interaction.Type) {
				case IxvelioMessageUserInteractionType.CredentialPrefLogin:
					// The cast throws if Data is not a TimeSpan, but the finally block still
					// releases the semaphore. If this message never arrives, requestLogin stays
					// zero.
					requestLogin = (TimeSpan)interaction.Data;
					break;
				case IxvelioMessageUserInteractionType.CredentialLoginSuccess:
				case IxvelioMessageUserInteractionType.CredentialLoginFail:
					await TrackLogin(interaction.Type == IxvelioMessageUserInteractionType.CredentialLoginSuccess).ConfigureAwait(false);
					break;
				case IxvelioMessageUserInteractionType.AnnotationGenerated:
				case IxvelioMessageUserInteractionType.AnnotationRemoved:
					if (interaction.Data is IAnnotationModel model)
					{
						await TrackPin(interaction.Type == IxvelioMessageUserInteractionType.AnnotationGenerated, model).ConfigureAwait(false);
					}
					break;
				case IxvelioMessageUserInteractionType.CloseReader:
					await CloseReader().ConfigureAwait(false);
					break;
				case IxvelioMessageUserInteractionType.AppInBackground :
					await AppInBackground().ConfigureAwait(false);
					break;
				case IxvelioMessageUserInteractionType.AppInForeground :
					await AppInForeground().ConfigureAwait(false);
					break;
				case IxvelioMessageUserInteractionType.PrintScreen:
					await TrackPrintScreen().ConfigureAwait(false);
					break;
			}
			}
			finally
			{
				_userInteractionSemaphore?.Release();
			}

		}

		private async Task AppInForeground()
		{
			// Only entries with a positive ElapsedTime get fresh timestamps. This clears the
			// FinishedInteraction stamp set by AppInBackground, so those pages can be reported
			// again.
			foreach (var element in await SnapshotVisualization().ConfigureAwait(false))
			{
				if (element.ElapsedTime() <= 0) { continue; }
				await TrackPageLoadStart(element);
			}
		}
		private async Task AppInBackground()
		{
			// Sends a view event for every tracked page but leaves the records in the list.
			await SendViewPageEvent().ConfigureAwait(false);
		}

		private async Task CloseReader()
		{
			// Flushing first gives every open page its event before the list is emptied.
			await SendViewPageEvent().ConfigureAwait(false);
			await _semaphoreUpdatePages.WaitAsync();
			ActiveVisualization.Clear();
			_semaphoreUpdatePages.Release();
		}

		private async Task SendViewPageEvent()
		{
			var visualizations = await SnapshotVisualization().ConfigureAwait(false);
			foreach (var visualization in visualizations)
			{
				await SendViewPageEvent(visualization);
			}
		}

		/// <summary>
		/// The copy is taken under the lock so callers can await on each item without holding the
		/// lock and without the list changing under the loop.
		/// </summary>
		private async Task<List<PageVisualization>> SnapshotVisualization()
		{
			await _semaphoreUpdatePages.WaitAsync();
			try
			{
				return ActiveVisualization.ToList();
			}
			finally
			{
				_semaphoreUpdatePages.Release();
			}
		}

		private async Task SendViewPageEvent(PageVisualization page)
		{
			// FinishedInteraction doubles as the sent marker; anything other than MinValue means
			// this load has already been reported.
			if (page.FinishedInteraction != DateTime.MinValue) { return; }
			// The stamp is set before the elapsed check, so a view with zero elapsed time is also
			// marked and is not retried until the next load start.
			page.FinishedInteraction = DateTime.UtcNow;

			var elapsedTime = page.ElapsedTime();
			if (elapsedTime <= 0) { return; }
			await eventManager.CreatePageViewEvent(elapsedTime, page.LoadTime(), page.Page, page.Activity);
		}

		private async Task TrackPin(bool created, IAnnotationModel model)
        {
			IActivityModel active = LearningService.ActiveActivity();
			await eventManager.CreatePinEvent(created, model, active);
        }

		private async Task TrackLogin(bool success)
		{
			// requestLogin is subtracted from the time since the Unix epoch. If requestLogin holds
			// the request moment on that scale and login ends 4.2 s later, loginTime is 4200. With
			// requestLogin still zero, the result is the full milliseconds since the epoch.
			var loginTime = (long) (DateTime.UtcNow - new DateTime(1970, 1, 1) - requestLogin).TotalMilliseconds;
			await eventManager.CreateSignInEvent(loginTime, success);
		}

		private async Task TrackPrintScreen()
		{
			// One timestamp is taken from local time and shared by all events of this capture.
			var dateLong = EpochTimeUtil.DateToEpochUtc(DateTime.Now);
			foreach (var element in await SnapshotVisualization().ConfigureAwait(false))
				await eventManager.CreatePrintScreenEvent(dateLong, element?.Page, element?.Activity);
		}
		/// <summary>
		/// Each semaphore has a count of 1, so it works as an async mutex.
		/// </summary>
		private readonly SemaphoreSlim _interactionSemaphore = new SemaphoreSlim(1);
		private readonly SemaphoreSlim _semaphoreUpdatePages = new SemaphoreSlim(1);
		private readonly SemaphoreSlim _userInteractionSemaphore = new SemaphoreSlim(1);

		private EventHubSync eventHubSync;
		private TimeSpan requestLogin;

		private IEventFactory eventManager;

		private IRepository Repository { get; }
		private IIxvelioMessageUserInteraction UserInteraction { get; }
		private IRDPMessageInteraction Interaction { get; }
		private INetworkReachabilty NetworkReachabilty { get; }
		private IDownloadManager DownloadManager { get; }
		private ILearningService LearningService { get; }
		private IRDPSystemMessage SystemMessage { get; }
		private IConfigManager ConfigManager { get; }
        private List<PageVisualization> ActiveVisualization {get;}

        public void Dispose()
        {}
    }
}
