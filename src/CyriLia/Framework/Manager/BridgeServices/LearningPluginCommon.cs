using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CyriLia.Framework.Authentication;
using CyriLia.Framework.Components.ServicesBridge.Models;
using CyriLia.Framework.Manager.BridgeServices.Wrapper;
using CyriLia.Framework.Manager.Learning;
using CyriLia.Framework.Manager.Learning.Wrapper;
using CyriLia.Framework.Model;
using CyriLia.Framework.Net;
using CyriLia.Framework.Notification;

namespace CyriLia.Framework.Manager.BridgeServices
{
    /// <summary>
    /// The learning platform's side of the page: the host and the signed-in user, offers (remote,
    /// local, downloaded) with their activities, downloads and deletions, the players and the
    /// answers. Offers and activities are named by their server ids; lists answer as the JSON of
    /// WrapperOfferList, one offer as WrapperOffer, an activity as WrapperActivity.
    /// </summary>
    [InstanceIoC(SpecificType = typeof(ILearningPluginCommon))]
    public class LearningPluginCommon : BaseCordovaPlugin, ILearningPluginCommon
    {
        private readonly ILearningService learningService;
        private readonly ILearningContentService contentService;
        private readonly IAuthService authService;
        private readonly IUrlService urlService;
        private readonly IDownloadManager downloadManager;

        /// <summary>
        /// Callback ids the page registered once and keeps open: activity download changes and
        /// offer updates are pushed to them.
        /// </summary>
        private string activityHandlerCallback;
        private string offerHandlerCallback;

        public LearningPluginCommon(ILearningService learningService, ILearningContentService contentService,
            IAuthService authService, IUrlService urlService, IDownloadManager downloadManager)
        {
            this.learningService = learningService;
            this.contentService = contentService;
            this.authService = authService;
            this.urlService = urlService;
            this.downloadManager = downloadManager;
        }

        public void Initialize()
        {
        }

        protected override void Dispose(bool disposing)
        {
            learningService.ActivityDownloadStatusUpdate -= ActivityUpdated;
            contentService.OffersUpdated -= OffersUpdated;
            base.Dispose(disposing);
        }

        /// <summary>
        /// The address of the learning platform (the ApplicationHost service).
        /// </summary>
        public async void ApplicationHost(ICDVCommand command)
        {
            var service = await urlService.ServiceInfo(ServiceType.ApplicationHost);
            var host = service != null ? await service.Url() : null;
            if (string.IsNullOrEmpty(host))
            {
                ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier);
                return;
            }
            ResponseWithStatusAsString(CDVResponseStatus.OK, command.CallbackIdentifier, host);
        }

        /// <summary>
        /// The signed-in user: id, login, name and e-mail. ERROR when nobody is signed in.
        /// </summary>
        public async void UserInfo(ICDVCommand command)
        {
            var level = await authService.ActiveLevel();
            var credential = await authService.LoggedUser();
            if (level == null || credential == null)
            {
                ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier);
                return;
            }
            var user = await credential.User();
            var info = new Dictionary<string, object>
            {
                { "id", level.UserId },
                { "login", credential.Login },
                { "name", user?.Name },
                { "email", user?.Email }
            };
            ResponseWithStatusAsString(CDVResponseStatus.OK, command.CallbackIdentifier, JsonConvert.SerializeObject(info));
        }

        /// <summary>
        /// The activity open in a player, or ERROR when none is.
        /// </summary>
        public void ActivityInfo(ICDVCommand command)
        {
            var activity = learningService.ActiveActivity();
            if (activity == null)
            {
                ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier);
                return;
            }
            ResponseWithStatusAsString(CDVResponseStatus.OK, command.CallbackIdentifier, JsonConvert.SerializeObject(new WrapperActivity(activity)));
        }

        /// <summary>
        /// A request to one of the app's services on the page's behalf: argument 0 names the
        /// ServiceType, argument 1 (optional) is a JSON object of parameters. The answer is the
        /// server's reply, OK or ERROR after its status.
        /// </summary>
        public async void Request(ICDVCommand command)
        {
            try
            {
                var type = (ServiceType)Enum.Parse(typeof(ServiceType), command.Arguments[0], true);
                var args = await urlService.Convert(await urlService.ServiceInfo(type));
                if (args == null)
                {
                    ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier);
                    return;
                }
                args.Type = DownloadType.InMemory;
                if (command.Arguments.Count > 1)
                {
                    var parameters = JsonConvert.DeserializeObject<Dictionary<string, object>>(command.Arguments[1]);
                    foreach (var key in parameters.Keys)
                        args.AddParameter(key, parameters[key]);
                }
                var result = await downloadManager.Execute(args);
                ResponseWithStatusAsString(result.ResponseSuccess ? CDVResponseStatus.OK : CDVResponseStatus.ERROR,
                    command.CallbackIdentifier, result.Response?.Content ?? "");
            }
            catch (Exception e)
            {
                IxvelioSystemMessage.Create(SystemMessageType.Error, e).Send();
                ResponseWithStatus(CDVResponseStatus.JSON_EXCEPTION, command.CallbackIdentifier);
            }
        }

        /// <summary>
        /// Keeps the callback open: each activity whose download state changes is sent to it.
        /// </summary>
        public void RegisterActivityHandler(ICDVCommand command)
        {
            activityHandlerCallback = command.CallbackIdentifier;
            learningService.ActivityDownloadStatusUpdate -= ActivityUpdated;
            learningService.ActivityDownloadStatusUpdate += ActivityUpdated;
        }

        /// <summary>
        /// Keeps the callback open: each update of the offers is sent to it.
        /// </summary>
        public void RegisterOfferHandler(ICDVCommand commad)
        {
            offerHandlerCallback = commad.CallbackIdentifier;
            contentService.OffersUpdated -= OffersUpdated;
            contentService.OffersUpdated += OffersUpdated;
        }

        private void ActivityUpdated(IActivityModel activity)
        {
            ResponseWithStatusAsString(CDVResponseStatus.OK, activityHandlerCallback, JsonConvert.SerializeObject(new WrapperActivity(activity)), true);
        }

        private async void OffersUpdated(List<IOfferModel> offers)
        {
            try
            {
                ResponseWithStatusAsString(CDVResponseStatus.OK, offerHandlerCallback, await OfferList(offers, false), true);
            }
            catch (Exception e)
            {
                IxvelioSystemMessage.Create(SystemMessageType.Error, e).Send();
            }
        }

        /// <summary>
        /// Argument 0: a JSON array of offer ids; each is brought up to date from the server.
        /// </summary>
        public async void ResolveOffers(ICDVCommand command)
        {
            try
            {
                var offers = new List<IOfferModel>();
                foreach (var id in Ids(command))
                {
                    var offer = await contentService.ResolveOffer(id);
                    if (offer != null) offers.Add(offer);
                }
                ResponseWithStatusAsString(CDVResponseStatus.OK, command.CallbackIdentifier, await OfferList(offers, true));
            }
            catch (Exception e)
            {
                Fail(command, e);
            }
        }

        /// <summary>
        /// The offers stored for the active level.
        /// </summary>
        public async void LocalOffers(ICDVCommand command)
        {
            try
            {
                var offers = await contentService.LocalOffers();
                ResponseWithStatusAsString(CDVResponseStatus.OK, command.CallbackIdentifier, await OfferList(offers, true));
            }
            catch (Exception e)
            {
                Fail(command, e);
            }
        }

        /// <summary>
        /// Argument 0 (optional): a JSON object of filters sent to the server as they are. The
        /// offers are stored, and answered with the server's paging. ERROR when the server could not
        /// be asked (nobody signed in, no service, no connection).
        /// </summary>
        public async void RemoteOffers(ICDVCommand command)
        {
            try
            {
                var filters = command.Arguments.Count > 0 && !string.IsNullOrEmpty(command.Arguments[0])
                    ? JsonConvert.DeserializeObject<Dictionary<string, object>>(command.Arguments[0])
                    : new Dictionary<string, object>();
                var response = await contentService.RemoteOffers(filters);
                if (response?.Offers == null)
                {
                    ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier);
                    return;
                }
                var list = new WrapperOfferList();
                await list.Populate(response, true);
                ResponseWithStatusAsString(CDVResponseStatus.OK, command.CallbackIdentifier, JsonConvert.SerializeObject(list));
            }
            catch (Exception e)
            {
                Fail(command, e);
            }
        }

        /// <summary>
        /// Argument 0: a JSON array of offer ids whose activities are downloaded.
        /// </summary>
        public async void DownloadOffers(ICDVCommand command)
        {
            try
            {
                await learningService.Download(await StoredOffers(command));
                ResponseWithStatus(CDVResponseStatus.OK, command.CallbackIdentifier);
            }
            catch (Exception e)
            {
                Fail(command, e);
            }
        }

        public async void DeleteOffers(ICDVCommand command)
        {
            try
            {
                await learningService.Delete(await StoredOffers(command));
                ResponseWithStatus(CDVResponseStatus.OK, command.CallbackIdentifier);
            }
            catch (Exception e)
            {
                Fail(command, e);
            }
        }

        /// <summary>
        /// Argument 0: a JSON array of activity ids.
        /// </summary>
        public async void DownloadActivities(ICDVCommand command)
        {
            try
            {
                await learningService.Download(Ids(command));
                ResponseWithStatus(CDVResponseStatus.OK, command.CallbackIdentifier);
            }
            catch (Exception e)
            {
                Fail(command, e);
            }
        }

        public async void DeleteActivities(ICDVCommand command)
        {
            try
            {
                await learningService.Delete(Ids(command));
                ResponseWithStatus(CDVResponseStatus.OK, command.CallbackIdentifier);
            }
            catch (Exception e)
            {
                Fail(command, e);
            }
        }

        public async void DownloadedOffers(ICDVCommand command)
        {
            try
            {
                var offers = await learningService.DownloadedOffers();
                ResponseWithStatusAsString(CDVResponseStatus.OK, command.CallbackIdentifier, await OfferList(offers, true));
            }
            catch (Exception e)
            {
                Fail(command, e);
            }
        }

        /// <summary>
        /// Argument 0: the id of a stored offer, which becomes the active one (and the user is asked
        /// whether to download its activities).
        /// </summary>
        public async void RegisterOffer(ICDVCommand command)
        {
            try
            {
                var offer = (await StoredOffers(command)).FirstOrDefault();
                var registered = offer != null && learningService.RegisterOffer(offer);
                ResponseWithStatus(registered ? CDVResponseStatus.OK : CDVResponseStatus.ERROR, command.CallbackIdentifier);
            }
            catch (Exception e)
            {
                Fail(command, e);
            }
        }

        /// <summary>
        /// Argument 0: an offer id; the offer is brought up to date from the server and answered
        /// with its whole tree.
        /// </summary>
        public async void ResolveOffer(ICDVCommand command)
        {
            try
            {
                var offer = await contentService.ResolveOffer(Convert.ToInt32(command.Arguments[0]));
                if (offer == null)
                {
                    ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier);
                    return;
                }
                var wrapper = new WrapperOffer();
                await wrapper.Populate(offer);
                ResponseWithStatusAsString(CDVResponseStatus.OK, command.CallbackIdentifier, JsonConvert.SerializeObject(wrapper));
            }
            catch (Exception e)
            {
                Fail(command, e);
            }
        }

        /// <summary>
        /// Argument 0: the content manager's page; argument 1 (optional): the side menu's page.
        /// </summary>
        public void OpenWebPlayer(ICDVCommand command)
        {
            if (command.Arguments.Count == 0)
            {
                ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier);
                return;
            }
            learningService.OpenWebPlayer(command.Arguments[0], command.Arguments.Count > 1 ? command.Arguments[1] : null);
            ResponseWithStatus(CDVResponseStatus.OK, command.CallbackIdentifier);
        }

        /// <summary>
        /// Argument 0: the id of a stored offer, played in the learning player.
        /// </summary>
        public async void OpenPlayer(ICDVCommand command)
        {
            try
            {
                var offer = (await StoredOffers(command)).FirstOrDefault();
                if (offer == null)
                {
                    ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier);
                    return;
                }
                learningService.OpenPlayer(offer);
                ResponseWithStatus(CDVResponseStatus.OK, command.CallbackIdentifier);
            }
            catch (Exception e)
            {
                Fail(command, e);
            }
        }

        /// <summary>
        /// Argument 0: the answer, a JSON object whose fields are sent to the server. It is queued,
        /// so an answer given offline or refused for a while is sent again later.
        /// </summary>
        public async void SendAnswer(ICDVCommand command)
        {
            try
            {
                var answer = JsonConvert.DeserializeObject<Dictionary<string, object>>(command.Arguments[0]);
                await learningService.SendActivityAnswer(answer);
                ResponseWithStatus(CDVResponseStatus.OK, command.CallbackIdentifier);
            }
            catch (Exception e)
            {
                Fail(command, e);
            }
        }

        /// <summary>
        /// Argument 0 as a list of ids: a JSON array, or a single id.
        /// </summary>
        private static List<int> Ids(ICDVCommand command)
        {
            var argument = command.Arguments[0].Trim();
            return argument.StartsWith("[", StringComparison.Ordinal)
                ? JsonConvert.DeserializeObject<List<int>>(argument)
                : new List<int> { Convert.ToInt32(argument) };
        }

        /// <summary>
        /// The stored offers (of the active level) named by argument 0.
        /// </summary>
        private async Task<List<IOfferModel>> StoredOffers(ICDVCommand command)
        {
            var offers = new List<IOfferModel>();
            foreach (var id in Ids(command))
            {
                var offer = await contentService.Offer(id, false);
                if (offer != null) offers.Add(offer);
            }
            return offers;
        }

        private static async Task<string> OfferList(List<IOfferModel> offers, bool loadChilds)
        {
            var list = new WrapperOfferList();
            await list.Populate(offers ?? new List<IOfferModel>(), loadChilds);
            return JsonConvert.SerializeObject(list);
        }

        private void Fail(ICDVCommand command, Exception e)
        {
            IxvelioSystemMessage.Create(SystemMessageType.Error, e).Send();
            ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier);
        }
    }
}
