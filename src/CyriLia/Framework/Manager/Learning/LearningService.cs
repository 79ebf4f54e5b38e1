/*
 * Holds the current offer and activity, opens the player screens, and downloads, deletes and
 * counts the content behind learning activities. Offers are walked through their offer tree and
 * contexts, recursively, into a list of activities. IxvelioContent activities are fetched as
 * editions with their rich-pack pages. HtmlContent activities are fetched as a zip into the
 * offer's folder and extracted there. Edition progress and removal events are turned back into
 * activities and raised through ActivityDownloadStatusUpdate. Registering an offer can prompt the
 * user to download missing activities, and AcceptDownload remembers the offers where the user
 * agreed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyriLia.Framework.Authentication;
using CyriLia.Framework.Config;
using CyriLia.Framework.Manager.Edition;
using CyriLia.Framework.Manager.RichPacks;
using CyriLia.Framework.Model;
using CyriLia.Framework.Net;
using CyriLia.Framework.Repository;
using CyriLia.Framework.IO;
using CyriLia.Framework.Manager.Learning.ActivitiesType;
using CyriLia.Framework.Utilities;
using MvvmCross.ViewModels;
using MvvmCross;
using MvvmCross.Navigation;
using CyriLia.Framework.Notification;
using CyriLia.Framework.ViewModels;
using CyriLia.Framework.ViewModels.Arguments;
using IXVELIOMenuStandard.SharedUtilities;

namespace CyriLia.Framework.Manager.Learning
{
    [IxvelioModuleAttributeSingletonIoC(SpecificType = typeof(ILearningService))]
    public class LearningService : ILearningService
    {
        private ILearningContentService content;
        private IEditionService editionService;
        private IRichPackService richPackService;
        private IConfigManager configManager;
        private IUrlService urlService;
        private IPublishService publishService;
        private IAuthService authService;
        private IRepository repository;
        /// <summary>
        /// Set by RegisterActivity and cleared only by UnregisterActivity when the Ids match.
        /// </summary>
        private IActivityModel activeActivity;
        private IOfferModel activeOffer;
        private INetworkReachabilty network;
        private IRDPDownloadProgressInteraction downloadProgress;

        private ICacheFileNameBuilder cacheFileName;
        private IRDPFileSystem fileSystem;
        private IDeviceInfo deviceInfo;
        private IDownloadManager downloadManager;
        private IZipHelper zipHelper;

        private SemaphoreSlim semaphoreActivities;

        /// <summary>
        /// Guards OpenWebPlayer against a second navigation while one is in progress.
        /// openPlayerToken is re-read after the delay so that only the call holding the latest
        /// token clears the flag.
        /// </summary>
        private bool openingPlayer;
        private int openPlayerToken;
        private bool openingLearningPlayer;

        /// <summary>
        /// Server ids of offers whose download prompt the user accepted. VerfifyActivitiesDownload
        /// does not prompt again for these. Delete(List&lt;IOfferModel&gt;) removes them so the
        /// prompt can return after the content is deleted.
        /// </summary>
        private List<int> AcceptDownload { get; set; }
        
        /// <summary>
        /// Receives the activity tied to an edition when that edition finishes downloading or its
        /// content is removed. See NotifyDownloadStatus.
        /// </summary>
        public Action<IActivityModel> ActivityDownloadStatusUpdate { get; set; }

        public LearningService(ILearningContentService content,
            IEditionService editionService,
            IRichPackService richPackService,
            IConfigManager configManager,
            IUrlService urlService,
            IPublishService publishService,
            IAuthService authService,
            IRepository repository,
            INetworkReachabilty network,
            IRDPDownloadProgressInteraction downloadProgress,
            ICacheFileNameBuilder cacheFileName,
            IRDPFileSystem fileSystem,
            IDeviceInfo deviceInfo,
            IDownloadManager downloadManager,
            IZipHelper zipHelper)
        {
            this.content = content;
            this.editionService = editionService;
            this.richPackService = richPackService;
            this.configManager = configManager;
            this.publishService = publishService;
            this.urlService = urlService;
            this.authService = authService;
            this.repository = repository;
            this.network = network;
            this.downloadProgress = downloadProgress;
            this.cacheFileName = cacheFileName;
            this.fileSystem = fileSystem;
            this.deviceInfo = deviceInfo;
            this.downloadManager = downloadManager;
            this.zipHelper = zipHelper;

            semaphoreActivities = new SemaphoreSlim(1);
            AcceptDownload = new List<int>();
            // Subscribing in the constructor means progress and removal notifications start as
            // soon as the service exists.
            SetupEditionDelegate();
        }

        public IActivityModel ActiveActivity()
        {
            return activeActivity;
        }

        public IOfferModel ActiveOffer()
        {
            return activeOffer;
        }

        public bool RegisterOffer(IOfferModel model)
        {
            activeOffer = model;

            // VerfifyActivitiesDownload is async void and is not awaited, so this returns true at
            // once and any prompt appears later.
            VerfifyActivitiesDownload(model);

            return true;
        }

        public bool RegisterActivity(IActivityModel model)
        {
            activeActivity = model;

            return true;
        }

        public bool UnregisterActivity(IActivityModel model)
        {
            // If no activity is active and model is null, both sides are null, so this compares
            // equal and returns true.
            if (activeActivity?.Id == model?.Id)
            {
                activeActivity = null;
                return true;
            }

            return false;
        }

        /// <summary>
        /// async void: callers cannot await it. The flag stays set until three seconds after
        /// navigation completes, so repeated taps in that window are ignored.
        /// </summary>
        public async void OpenWebPlayer(string contentManagerUrl, string sideMenuUrl)
        {
            if (openingPlayer)
            {
                return;
            }

            openingPlayer = true;

            var navigation = Mvx.IoCProvider.Resolve<IMvxNavigationService>();

            var args = new WebPlayerViewArguments()
            {
                ContentManagerUrl = contentManagerUrl,
                SideMenuUrl = sideMenuUrl
            };

            await navigation.Navigate<WebPlayerViewModel, WebPlayerViewArguments>(args);

            // The token is taken from the current time's hash. The flag is cleared only if no
            // newer token replaced it during the delay.
            openPlayerToken = DateTime.Now.GetHashCode();
            int token = openPlayerToken;
            await Task.Delay(3000);

            if (token != openPlayerToken)
            {
                return;
            }

            openingPlayer = false;
        }

        /// <summary>
        /// Same guard as OpenWebPlayer, but the finally block resets the flag even when navigation
        /// throws, and any exception is swallowed.
        /// </summary>
        public async void OpenPlayer(IOfferModel model)
        {
            if (openingLearningPlayer)
            {
                return;
            }

            openingLearningPlayer = true;

            try
            {
                var navigation = Mvx.IoCProvider.Resolve<IMvxNavigationService>();

                var args = new LearningPlayerViewArguments { Offer = model };

                await navigation.Navigate<LearningPlayerViewModel, LearningPlayerViewArguments>(
                    args).ConfigureAwait(false);

                // Keeps the guard set for three more seconds after navigation returns.
                await Task.Delay(3000).ConfigureAwait(false);
            }
            catch (Exception)
            {
            }
            finally
            {
                openingLearningPlayer = false;
            }
        }

        /// <summary>
        /// Each id is resolved through content.Activity. Ids that yield null are dropped before
        /// downloading.
        /// </summary>
        public async Task Download(List<int> activities)
        {
            var activitiesList = new List<IActivityModel>();            

            foreach (var activityId in activities)
            {
                var activity = await content.Activity(activityId, true);
                if (activity != null)
                {
                    activitiesList.Add(activity);
                }
            }

            await Download(activitiesList);
        }
        
        public async Task Download(List<IOfferModel> models)
        {
            // Flattens every offer's tree into its activities and downloads them all.
            await Download(await ExtractActivies(models))
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Activities are processed one after another. Types other than IxvelioContent and
        /// HtmlContent are ignored. An IxvelioContent whose JSON properties parse to null is
        /// skipped.
        /// </summary>
        public async Task Download(List<IActivityModel> models)
        {
            foreach (var activityModel in models)
            {
                switch (activityModel.Type)
                {
                    case ActivityType.IxvelioContent:
                        var result = await ActivityIxvelioContent.Create(activityModel.JsonProperties);
                        if (result != null)
                        {
                            await Download(result);
                        }
                        break;
                    case ActivityType.HtmlContent:
                        await Download(activityModel);
                        break;
                }
            }
        }
        
        /// <summary>
        /// Resolves ids the same way as Download(List&lt;int&gt;); unknown ids are dropped.
        /// </summary>
        public async Task Delete(List<int> activities)
        {
            var activitiesList = new List<IActivityModel>();            

            foreach (var activityId in activities)
            {
                var activity = await content.Activity(activityId, true);
                if (activity != null)
                {
                    activitiesList.Add(activity);
                }
            }

            await Delete(activitiesList);
        }
        
        public async Task Delete(List<IOfferModel> models)
        {
            // Forgetting the accepted offers first lets VerfifyActivitiesDownload prompt for them
            // again on the next RegisterOffer.
            models?.ForEach(m =>
            {
                AcceptDownload.Remove(m.ServerId);
            });

            await Delete(await ExtractActivies(models))
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Only IxvelioContent activities are handled here. Each one's edition content is removed
        /// by its structure id.
        /// </summary>
        public async Task Delete(List<IActivityModel> models)
        {
            foreach (var activityModel in models)
            {
                if (activityModel.Type == ActivityType.IxvelioContent)
                {
                    var result = await ActivityIxvelioContent.Create(activityModel.JsonProperties);
                    if (result != null)
                    {
                        await editionService.RemoveFromDisk(result.StructureId);
                    }
                }
            }
        }
        
        /// <summary>
        /// Returns stored offers that own at least one downloaded activity and belong to the active
        /// credential level, or to the everyone level when none is active.
        /// </summary>
        public async Task<List<IOfferModel>> DownloadedOffers()
        {
            var activeLevel = await authService.ActiveLevel().ConfigureAwait(false);
            if (activeLevel == null)
            {
                activeLevel = await authService.EveryoneLevel();
            }

            var allActivities = await DownloadedActivities().ConfigureAwait(false);

            var ids = allActivities.Select(a => a.OfferServerId);

            var offers = await repository.Execute<OfferModel>(m => ids.Contains(m.ServerId) && m.CredentialLevelFk == activeLevel.Id)
                .ConfigureAwait(false);

            return offers.Cast<IOfferModel>().ToList();
        }

        /// <summary>
        /// Filters in two stages. First, the repository query keeps activities of the level and of
        /// the two supported types whose ContentId matches a downloaded edition. Then the in-memory
        /// pass also requires a matching publisher.
        /// </summary>
        public async Task<List<IActivityModel>> DownloadedActivities(IOfferModel offer = null)
        {
            var editions = await editionService.EditionsDownloaded().ConfigureAwait(false);

            var activeLevel = await authService.ActiveLevel().ConfigureAwait(false);
            if (activeLevel == null)
            {
                activeLevel = await authService.EveryoneLevel();
            }

            var ids = editions.Select(e => e.EstructureId);

            var allActivities = offer == null ? await repository.Execute<ActivityModel>(a => a.CredentialLevelFk == activeLevel.Id &&
            ids.Contains(a.ContentId) &&
            (a.Type == ActivityType.IxvelioContent || a.Type == ActivityType.HtmlContent)) :
            await repository.Execute<ActivityModel>(a =>
            a.OfferServerId == offer.ServerId && a.CredentialLevelFk == activeLevel.Id &&
            ids.Contains(a.ContentId) &&
            (a.Type == ActivityType.IxvelioContent || a.Type == ActivityType.HtmlContent));

            var downloadedActivities = allActivities.FindAll(a =>
            {
                // Example: an edition with EstructureId 12 and PublisherId 0 matches an activity
                // with ContentId 12 from any publisher. With PublisherId 5 it matches only
                // activities whose PublisherId is 5.
                return editions.Find(e => e.EstructureId == a.ContentId && (e.PublisherId == a.PublisherId || e.PublisherId == 0)) != null;
            });

            return downloadedActivities.Cast<IActivityModel>().ToList();
        }

        public Task<ILearningDownloadStatus> ActivitiesDownloadStatus(IOfferModel offer = null)
        {
            // A null offer maps to -1, which the overload below treats as all offers.
            return ActivitiesDownloadStatus(offer?.ServerId ?? -1);
        }

        /// <summary>
        /// Counts activities of the supported types for the level, optionally limited to one offer.
        /// An activity counts as downloaded when its ContentId matches an edition at 100 percent.
        /// For example, 4 matching activities of which 3 have complete editions give 3 of 4. Unlike
        /// DownloadedActivities, the publisher is not checked.
        /// </summary>
        public async Task<ILearningDownloadStatus> ActivitiesDownloadStatus(int offeServerId = -1)
        {
            var editions = await editionService.EditionsDownloaded().ConfigureAwait(false);
            var activeLevel = await authService.ActiveLevel().ConfigureAwait(false);
            if (activeLevel == null)
            {
                activeLevel = await authService.EveryoneLevel().ConfigureAwait(false);
            }

            var ids = new List<int>();

            foreach (var edition in editions)
            {
                // Progress is refreshed before it is read, so the 100 percent test uses current
                // values.
                await edition.UpdateDownloadProgress().ConfigureAwait(false);

                if (edition.DownloadProgress >= 100)
                {
                    ids.Add(edition.EstructureId);
                }
            }

            var allActivities = offeServerId == -1 ? await repository.Execute<ActivityModel>(a =>
            a.CredentialLevelFk == activeLevel.Id && (a.Type == ActivityType.IxvelioContent || a.Type == ActivityType.HtmlContent))
            .ConfigureAwait(false) :
            await repository.Execute<ActivityModel>(a =>
            a.OfferServerId == offeServerId && a.CredentialLevelFk == activeLevel.Id && (a.Type == ActivityType.IxvelioContent || a.Type == ActivityType.HtmlContent))
            .ConfigureAwait(false);

            var downloadedActivities = allActivities.FindAll(a => {
                return ids.Contains(a.ContentId);
            });

            return new LearningDownloadStatus
            {
                DownloadedActivities = downloadedActivities.Count,
                TotalActivities = allActivities.Count
            };
        }

        public async Task SendActivityAnswer(Dictionary<string, object> answer)
        {
            // If no service info exists for adding user activity, the answer is silently not sent.
            IUrlServiceModel url = await urlService.ServiceInfo(ServiceType.learning_AddUserActivity);
            if (url == null)
            {
                return;
            }

            IDownloadArgs downloadArgs = await urlService.Convert(url);

            // Each answer entry becomes a request parameter with the same key. The request is
            // handed to publishService without awaiting any result.
            foreach (var key in answer.Keys)
            {
                downloadArgs.AddParameter(key, answer[key]);
            }

            publishService.Send(downloadArgs, "activityAnswer");
        }

        public string OfferLocalPath(int id)
        {
            // Builds RichPacksDir/offers/<id>; HtmlContent zips for the offer are extracted under
            // this folder.
            return fileSystem.Path.Combine(deviceInfo.RichPacksDir, "offers", id.ToString());
        }

        /// <summary>
        /// Returns null for anything but HtmlContent. Otherwise it builds the cached file name for
        /// the zip URL inside the offer folder. Download(IActivityModel) uses this path both as the
        /// "already downloaded" marker and to derive the extraction folder.
        /// </summary>
        public async Task<string> ActivityLocalPath(IActivityModel model)
        {
            if (model.Type != ActivityType.HtmlContent)
            {
                return null;
            }

            var result = await ActivityIxvelioWebContent.Create(model.JsonProperties);

            var offerLocalPath = OfferLocalPath(model.OfferServerId);

            return await cacheFileName.CacheFileName(result.ZipContent, offerLocalPath);
        }

        private void SetupEditionDelegate()
        {
            editionService.EditionContentRemoved += EditionServiceOnEditionContentRemoved;
            downloadProgress.NewMessage += EditionProgressUpdated;
            downloadProgress.Subscribe();
        }

        private void EditionServiceOnEditionContentRemoved(IEditionModel editionModel, int editionId)
        {
            NotifyDownloadStatus(editionModel);
        }

        private void EditionProgressUpdated(object o)
        {
            // Only EditionProgressUpdated messages whose data is an edition at 100 percent or more
            // raise a status update. Other messages are ignored.
            var ixvelioMessageDownload = o as IRDPDownloadProgressInteraction;
            var model = (o as IRDPDownloadProgressInteraction)?.Data as IEditionModel;

            if (ixvelioMessageDownload?.Type == IxvelioMessageDownloadProgressType.EditionProgressUpdated && model != null &&
                model.DownloadProgress >= 100)
            {
                NotifyDownloadStatus(model);
            }
        }

        /// <summary>
        /// async void, raised from event handlers. It does nothing when the edition is null or no
        /// activity is found for it.
        /// </summary>
        private async void NotifyDownloadStatus(IEditionModel model)
        {
            if (model == null)
            {
                return;
            }

            var activity = await content.Activity(model);

            if (activity == null)
            {
                return;
            }

            ActivityDownloadStatusUpdate?.Invoke(activity);
        }

        /// <summary>
        /// Skips the prompt when every activity is already downloaded, the device is offline, or
        /// the user already accepted for this offer. Otherwise it waits three seconds and shows the
        /// alert. Example: a status of 5 of 5 returns here without prompting.
        /// </summary>
        private async void VerfifyActivitiesDownload(IOfferModel model)
        {
            if (model == null)
            {
                return;
            }

            var downloadStatus = await ActivitiesDownloadStatus(model);

            if (downloadStatus.DownloadedActivities >= downloadStatus.TotalActivities || !network.HasInternet() ||
                AcceptDownload.Contains(model.ServerId))
            {
                return;
            }

            await Task.Delay(TimeSpan.FromSeconds(3));

            var alert = Mvx.IoCProvider.Resolve<Components.Primitive.ICoreAlertView>();

            alert.Title = UiMessages.TitleDownloadAllActivities;
            alert.Message = UiMessages.MessageDownloadAllActivities;
            alert.PositiveLabel = UiMessages.PositiveActionDownloadAllActivities;
            alert.NegativeLabel = UiMessages.NegativeActionDownloadAllActivities;

            // Only the positive button acts. It records the offer as accepted before downloading,
            // so a RegisterOffer made during the download does not prompt again.
            alert.OptionListen += async (Components.Primitive.ICoreAlertView a,
                Components.Primitive.AlertButtonResult button) =>
            {
                if (button != Components.Primitive.AlertButtonResult.Positive)
                {
                    return;
                }

                AcceptDownload.Add(model.ServerId);
                await Download(new List<IOfferModel> {model});
            };

            alert.Show();
        }

        /// <summary>
        /// Points the edition for the activity at its structure id and content URL, saves it, and
        /// reloads it through the edition service. It then grants reading permission and downloads
        /// the rich packs for all its pages.
        /// </summary>
        private async Task Download(ActivityIxvelioContent result)
        {
            var edition = await editionService.GetOrCreateEdition(result.EditionId);
            edition.EstructureId = result.StructureId;
            edition.ContentUrl = result.ContentUrl;

            await edition.Update();

            // use loaded edition
            var editionUpdated = await editionService.LoadEditionWithModel(edition);

            // If loading fails, no permission is added and no pages are downloaded.
            if (editionUpdated == null)
            {
                return;
            }

            await editionService.AddReadingPermission(editionUpdated);

            var pages = await editionUpdated.Pages();

            await richPackService.Download(pages, true).ConfigureAwait(false);
        }

        /// <summary>
        /// Downloads an HtmlContent zip next to its cached path, extracts it, then deletes the zip.
        /// attempts limits the retries below.
        /// </summary>
        private async Task Download(IActivityModel model, int attempts = 3)
        {
            if (model.Type != ActivityType.HtmlContent)
            {
                return;
            }

            var result = await ActivityIxvelioWebContent.Create(model.JsonProperties);

            var path = await ActivityLocalPath(model);
            // Removing InternalPath from the full cached path leaves the folder the zip extracts
            // into. Replace removes every occurrence of that text in the path.
            var folder = path?.Replace(result.InternalPath, "");

            // An existing file at the cached path is taken as already extracted, so nothing is
            // fetched.
            if (path == null || await fileSystem.File.Exists(path))
            {
                return;
            }

            var args = Mvx.IoCProvider.Resolve<IDownloadArgs>();
            args.Type = DownloadType.InDisk;
            args.Method = DownloadMethod.GET;
            args.Url = result.ZipContent;
            // The activity's token identifies this download within the download manager.
            args.DownloadId = model.Token();            
            args.SaveFileName = folder + ".zip";

            var download = await downloadManager.Execute(args);

            if (!download.ResponseSuccess)
            {
                // After a failed download, the method waits five seconds and tries again by
                // calling itself, up to three attempts in all; then it returns without the files.
                if (attempts > 1)
                {
                    await Task.Delay(TimeSpan.FromSeconds(5));
                    await Download(model, attempts - 1);
                }
                return;
            }

            // The zip is deleted only after extraction returns. A failed download ends before this
            // point.
            await zipHelper.ExtractZip(args.SaveFileName, folder);
            await fileSystem.File.Delete(args.SaveFileName);
        }
        
        /// <summary>
        /// Offers whose tree or contexts are null contribute no activities.
        /// </summary>
        private async Task<List<IActivityModel>> ExtractActivies(List<IOfferModel> models)
        {
            var result = new List<IActivityModel>();

            foreach (var offer in models)
            {
                var tree = await offer.OfferTree().ConfigureAwait(false);
                if (tree != null)
                {
                    var contexts = await tree.Contexts().ConfigureAwait(false);
                    if (contexts != null)
                    {
                        result.AddRange(await ExtractActivies(contexts));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Depth-first: each context's own activities come before those of its sub-contexts, in
        /// order. Duplicates are not removed.
        /// </summary>
        private async Task<List<IActivityModel>> ExtractActivies(List<IContextModel> models)
        {
            var result = new List<IActivityModel>();

            foreach (var model in models)
            {
                var activities = await model.Activities().ConfigureAwait(false);
                var subContext = await model.SubContexts().ConfigureAwait(false);

                result.AddRange(activities);

                activities = await ExtractActivies(subContext).ConfigureAwait(false);
                result.AddRange(activities);
            }

            return result;
        }

        /// <summary>
        /// Updates the most recent stored interaction with the same ServerId by merging the new
        /// data into it. If none exists, the given model is inserted with the active credential
        /// level, or the everyone level. Either way, it returns the result of SyncNow.
        /// </summary>
        public async Task<bool> RegisterInteraction(IActivityInteractionModel model)
        {
            var interactionQuery = await repository.Query<ActivityInteractionModel>(m => m.ServerId == model.ServerId)
                .ConfigureAwait(false);

            // When several rows share the ServerId, the one with the latest LastUpdate is chosen.
            // A null query result falls through to the insert path.
            var interactionModel = interactionQuery?.OrderByDescending(m => m.LastUpdate).FirstOrDefault();

            if (interactionModel != null)
            {
                await interactionModel.MergeModel(model);
                await interactionModel.Update().ConfigureAwait(false);

                // A stored interaction with level 0 takes the active level's id, or stays 0 when
                // no level is active.
                if (interactionModel.CredentialLevelFk == 0)
                {
                    var activeLevel = await authService.ActiveLevel().ConfigureAwait(false);
                    interactionModel.CredentialLevelFk = activeLevel?.Id ?? 0;
                }

                return await interactionModel.SyncNow();
            }

            var credLevel = await authService.ActiveLevel().ConfigureAwait(false) ?? await authService.EveryoneLevel().ConfigureAwait(false);

            model.CredentialLevelFk = credLevel.Id;
            await model.Insert().ConfigureAwait(false);

            return await model.SyncNow();
        }
    }
}
