/*
 * Records page views and rich-pack downloads as repository rows, driven by page-lifecycle and
 * user-interaction messages and only while EvteLin.LibraryTrackEnabled is set. Each open page has
 * one UserInteraction in ActiveInteraction, matched by page token. An append or completion message
 * creates it with its timestamps cleared, a load or change stamps Started, and a removal or media
 * release stamps Finished, stores it and drops it from the list. Going to background stores each
 * running view up to now and pauses it, and coming to foreground restarts unfinished views. Logout
 * or a user change stores all running views and empties the list.
 */
using EvteLin.Models;
using EvteLin.Util;
using CyriLia.Framework.Authentication;
using CyriLia.Framework.Model;
using CyriLia.Framework.Net;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Repository;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;

namespace EvteLin.Service
{
    [Preserve(AllMembers = true)]
    [CyriLia.Framework.IxvelioModuleAttributeSingletonIoC(SpecificType = typeof(IInteractionHistoryService))]
    public class InteractionHistoryService : IInteractionHistoryService, IDisposable
    {
        /// <summary>
        /// Guards ActiveInteraction only; it is released before any repository insert, and the
        /// UserInteraction objects themselves are changed outside it.
        /// </summary>
        private SemaphoreSlim _pageviewSemaphore = new SemaphoreSlim(1);
        private IRepository Repository { get; }
        private IAuthService AuthService { get; }
        private IRDPMessageInteraction Interaction { get; }
        private IIxvelioMessageUserInteraction UserInteraction { get; }
        private INetworkReachabilty NetworkReachabilty { get; }
        /// <summary>
        /// Views currently tracked; TrackPageLoadStart adds entries, and they are removed once
        /// their view row is stored or when CloseReader clears the list.
        /// </summary>
        private List<UserInteraction> ActiveInteraction { get; }

        public InteractionHistoryService(IRepository repository, IAuthService authService, IRDPMessageInteraction interaction,
            IIxvelioMessageUserInteraction userInteraction, INetworkReachabilty networkReachabilty)
        {
            Repository = repository;
            AuthService = authService;
            Interaction = interaction;
            UserInteraction = userInteraction;
            NetworkReachabilty = networkReachabilty;
            ActiveInteraction = new List<UserInteraction>();
            RegisterListener();
        }
        public void Dispose()
        {
            UnregisterListener();
        }
        public void RegisterListener()
        {
            UserInteraction.Subscribe();
            UserInteraction.NewMessage += NewMessage;
            Interaction.NewMessage += NewInteraction;
            Interaction.Subscribe();
        }
        /// <summary>
        /// Async void handler: the awaited work continues after the publisher's call has returned.
        /// </summary>
        private async void NewInteraction(object o)
        {
            if (!EvteLin.LibraryTrackEnabled)
                return;
            if (o is IRDPMessageInteraction message)
            { 
                await RegisterInteraction(message);
            }
        }
        private async Task RegisterInteraction(IRDPMessageInteraction message)
        {
            // A null message or one without an IPageModel payload is ignored.
            if (!(message?.Data is IPageModel page)) return;
            // Example: FirstPageAppend, then PageLoaded at time T, then PageRemove at T+30s stores
            // one row running from T to T+30s.
            switch (message.Type)
            {
                case IXVELIOMessageType.PageCompleted:
                case IXVELIOMessageType.FirstPageAppend:
                    await TrackPageLoadStart(page);
                    break;
                case IXVELIOMessageType.PageLoaded:
                case IXVELIOMessageType.PageChange:
                    await TrackPageLoadCompleted(page);
                    break;
                case IXVELIOMessageType.MediasReleased:
                case IXVELIOMessageType.PageRemove:
                    await TrackPageUnloadComplete(page);
                    break;
            }
        }
        /// <summary>
        /// Only UserInteraction is unsubscribed here; Interaction keeps its subscription.
        /// </summary>
        public void UnregisterListener()
        {
            UserInteraction?.UnSubscribe();
        }
        private async void NewMessage(object o)
        {
            if (!EvteLin.LibraryTrackEnabled)
                return;
            if (o is IIxvelioMessageUserInteraction interaction)
                await RegisterNewInteraction(interaction);
        }
        public async Task RegisterNewInteraction(IIxvelioMessageUserInteraction interaction)
        {
            if (interaction == null)
                return;

            switch (interaction.Type)
            {
                case IxvelioMessageUserInteractionType.NotifyLogout:
                case IxvelioMessageUserInteractionType.USER_CHANGED:
                    await CloseReader();
                    break;
                case IxvelioMessageUserInteractionType.AppInBackground:
                    await AppInBackground();
                    break;
                case IxvelioMessageUserInteractionType.AppInForeground:
                    await AppInForeground();
                    break;
                case IxvelioMessageUserInteractionType.RichPackDownloaded:
                    // The payload is expected to be a list with the download result at index 0 and
                    // the page at index 1; shorter lists and other payload types are ignored.
                    var result = interaction.Data as List<object>;
                    if (result != null && result.Count >= 2)
                        await RegisterDownload(result).ConfigureAwait(false);
                    break;
            }
        }

        private async Task RegisterDownload(List<object> result)
        {
            var level = await AuthService.ActiveLevel();
            IPageModel model = result[1] as IPageModel;
            IDownloadResult downloadStat = result[0] as IDownloadResult;
            // Nothing is stored unless both payload items have the expected types and an active
            // level exists.
            if (downloadStat == null || model == null || level == null)
                return;
            // The row's timing comes from the request's own start and completion times, not from
            // when this message arrives.
            RichPackDownloaded download = new RichPackDownloaded()
            {
                EditionId = model.EditionFK,
                Started = downloadStat.RequestStarted,
                Finished = downloadStat.RequestCompleted,
                PageLabel = model.PageLabel,
                PageSection = model.SectionName,
                UserId = level.UserId,
                UserToken = level.Token,
            };
            await Repository.Insert(download).ConfigureAwait(false);
        }

        private async Task TrackPageLoadStart(IPageModel model)
        {

            // A view already tracked for this page token is reused instead of duplicated, and then
            // reset below.
            UserInteraction visualization = await FindInteraction(model).ConfigureAwait(false);
            if (visualization == null)
            {
                visualization = await CreateInteraction(model);
                // With no active level there is no user to attribute the view to, so nothing is
                // tracked.
                if (visualization == null) return;
                await InsertInteraction(visualization).ConfigureAwait(false);
            }
            // Whether the view is new or reused, it is reset, so its clock starts only at the next
            // load or change message.
            await TrackPageLoadStart(visualization);
        }

        private Task TrackPageLoadStart(UserInteraction interaction)
        {
            // DateTime.MinValue is the "not set" marker for the checks in this class: Started at
            // MinValue means not running, and Finished not at MinValue means already stored.
            interaction.Started = DateTime.MinValue;
            interaction.Finished = DateTime.MinValue;
            interaction.LibrarySync = DateTime.MinValue;
            return Task.FromResult(0);
        }
        private async Task TrackPageLoadCompleted(IPageModel model)
        {
            UserInteraction visualization = await FindInteraction(model).ConfigureAwait(false);
            // A page that was never appended yields null here, which the overload below ignores.
            await TrackPageLoadCompleted(visualization).ConfigureAwait(false);
        }
        private Task TrackPageLoadCompleted(UserInteraction interaction)
        {
            if (interaction == null)
                return Task.FromResult(0);

            // Started is stamped again on each load or change, so a PageChange for a page already
            // running restarts its clock.
            interaction.Started = DateTime.Now;
            return Task.FromResult(0);
        }
        private async Task TrackPageUnloadComplete(IPageModel model)
        {
            UserInteraction visualization = await FindInteraction(model).ConfigureAwait(false);
            // Pages that are not tracked are ignored.
            if (visualization == null) return;
            await SendViewPageEvent(visualization);
        }
        private async Task AppInForeground()
        {
            await _pageviewSemaphore.WaitAsync();
            foreach (var visualization in ActiveInteraction)
            {
                // Views already stored are skipped. Any other view is reset and restarted at now,
                // including one paused by AppInBackground with its Started cleared.
                if (visualization.Finished != DateTime.MinValue) continue;
                await TrackPageLoadStart(visualization);
                await TrackPageLoadCompleted(visualization);
            }
            _pageviewSemaphore.Release();
        }
        private async Task AppInBackground()
        {
            await _pageviewSemaphore.WaitAsync();
            // Copies the list under the lock so the inserts below run without holding it.
            var visualizations = new List<UserInteraction>(ActiveInteraction);
            _pageviewSemaphore.Release();
            foreach (var visualization in visualizations)
            {
                // Open views are stored up to now and kept tracked, so AppInForeground can resume them.
                if (visualization.Started == DateTime.MinValue || visualization.Finished != DateTime.MinValue) continue;
                // Example: a view started at T and sent to background at T+20s stores a row from T
                // to T+20s; after the app returns to foreground, its clock restarts then, so the
                // paused time is not counted.
                var view = new UserInteraction()
                {
                    Type = visualization.Type,
                    EditionId = visualization.EditionId,
                    PageLabel = visualization.PageLabel,
                    PageSection = visualization.PageSection,
                    UserId = visualization.UserId,
                    UserToken = visualization.UserToken,
                    WithInternet = visualization.WithInternet,
                    PageToken = visualization.PageToken,
                    Started = visualization.Started,
                    Finished = DateTime.Now,
                    LibrarySync = DateTime.MinValue
                };
                // Clearing Started marks the original as paused, so SendViewPageEvent skips it and
                // a second background message cannot store the same span again.
                visualization.Started = DateTime.MinValue;
                await Repository.Insert(view).ConfigureAwait(false);
            }
        }
        private async Task CloseReader()
        {
            await SendViewPageEvent().ConfigureAwait(false);
            // Clearing also drops views that were never started or were paused, which
            // SendViewPageEvent skipped, so none carry over to the next user.
            ActiveInteraction.Clear();
        }

        private async Task SendViewPageEvent()
        {
            await _pageviewSemaphore.WaitAsync();
            // Works on a copy because each SendViewPageEvent call removes its own entry from
            // ActiveInteraction under the same lock.
            var visualizations = new List<UserInteraction>(ActiveInteraction);
            _pageviewSemaphore.Release();
            foreach (var visualization in visualizations)
            {
                await SendViewPageEvent(visualization);
            }
        }

        private async Task SendViewPageEvent(UserInteraction interaction)
        {
            // Only a running view is stored; one not started or already finished returns
            // unchanged.
            if (interaction.Started == DateTime.MinValue || interaction.Finished != DateTime.MinValue) return;
            interaction.Finished = DateTime.Now;
            // Stores the tracked object itself with its end time, then stops tracking it; after
            // that only a new append or completion message for the page starts a new view.
            await Repository.Insert(interaction).ConfigureAwait(false);
            await RemoveInteraction(interaction).ConfigureAwait(false);
        }
        private async Task<UserInteraction> CreateInteraction(IPageModel model)
        {
            var level = await AuthService.ActiveLevel().ConfigureAwait(false);
            if (level == null) return null;
            // WithInternet records reachability at creation time only, and PageToken is the key
            // that FindInteraction matches on.
            var interaction = new UserInteraction()
            {
                Type = InteractionType.PageView,
                EditionId = model.EditionFK,
                PageLabel = model.PageLabel,
                PageSection = model.SectionName,
                UserId = level.UserId,
                UserToken = level.Token,
                WithInternet = NetworkReachabilty.HasInternet(),
                PageToken = PageUtil.Token(model)
            };
            return interaction;
        }
        private async Task InsertInteraction(UserInteraction interaction)
        {
            await _pageviewSemaphore.WaitAsync();
            ActiveInteraction.Add(interaction);
            _pageviewSemaphore.Release();

        }
        private async Task RemoveInteraction(UserInteraction interaction)
        {
            await _pageviewSemaphore.WaitAsync();
            ActiveInteraction.Remove(interaction);
            _pageviewSemaphore.Release();

        }
        private async Task<UserInteraction> FindInteraction(IPageModel model)
        {
            await _pageviewSemaphore.WaitAsync();
            // The token is recomputed from the model for each entry compared, and tokens are
            // compared with ==.
            var interaction = ActiveInteraction.Find(
                    pageVisualization => pageVisualization.PageToken == PageUtil.Token(model));
            _pageviewSemaphore.Release();
            return interaction;
        }
    }
}
