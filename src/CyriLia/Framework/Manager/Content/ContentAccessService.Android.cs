/*
 * Decides whether the current credential level may open editions, pages and restricted subs, and
 * keeps per-level access records in the repository, each sealed with a hash that is checked on
 * read. The constructor subscribes to events of the download, cache, rich-pack, edition, author,
 * epub and auth services, which puts this class in the request pipeline. Edition and epub requests
 * fetch a fresh download token, store it through AuthorizeAccess and append it. Page and thumbnail
 * requests reuse the stored token, and requests to the app host or two fixed domains get standard
 * headers. A 401 response logs the user out, and logout clears cookies. IsAuthorized and
 * AuthorizeAccess share one semaphore, so hash checks and record writes do not interleave.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross;
using Newtonsoft.Json;
using CyriLia.Framework.Authentication;
using CyriLia.Framework.Config;
using CyriLia.Framework.IO;
using CyriLia.Framework.Manager.Author;
using CyriLia.Framework.Manager.Edition;
using CyriLia.Framework.Manager.Epub;
using CyriLia.Framework.Manager.Learning;
using CyriLia.Framework.Manager.Purchase;
using CyriLia.Framework.Manager.RichPacks;
using CyriLia.Framework.Manager.RichPacks.SubElements;
using CyriLia.Framework.Model;
using CyriLia.Framework.Net;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Repository;
using CyriLia.Framework.Utilities;
using CyriLia.Framework.Utilities.Enum;

namespace CyriLia.Framework.Manager.Content
{
	/// <summary>
	/// The single instance keeps the event subscriptions made in its constructor for its whole
	/// lifetime.
	/// </summary>
	[IxvelioModuleAttributeSingletonIoC(SpecificType = typeof(IContentAccessService))]
	public class ContentAccessService : IContentAccessService
	{
	    private readonly IRepository repository;
        private readonly INetworkReachabilty newtork;
	    private readonly IPurchaseService purchaseService;
		private readonly IDownloadManager downloadManager;
        private readonly IAuthService authService;
        private readonly IContentFragmentService fragmentService;
        private readonly IDeviceInfo deviceInfo;
        private readonly IConfigManager configManager;
        private readonly ICacheFileNameBuilder cacheFileNameBuilder;
        private readonly IRichPackService richPackService;
        private readonly IEditionService editionService;
        private readonly IUrlService urlService;
        private readonly IAuthorService authorService;
        private readonly IEpubService epubService;
	    /// <summary>
	    /// When false, the page, sub and download checks let everything through; the edition CanUse
	    /// does not read this flag.
	    /// </summary>
	    public bool ControlAccessEnabled { get; set; }
	    /// <summary>
	    /// May hold several handlers. CanUse awaits each one in turn, and the first false result
	    /// decides.
	    /// </summary>
	    public Func<IEditionModel, Task<bool>> CustomCanUseEdition { get; set; }
        /// <summary>
        /// Invoked once, so if several handlers are attached only the last handler's task is
        /// awaited. A true result grants access; false falls through to the default checks.
        /// </summary>
        public Func<IPageModel, Task<bool>> CustomCanUsePage { get; set; }
        public Func<ISub, Task<bool>> CustomCanRenderSub { get; set; }
        /// <summary>
        /// A non-null list returned here replaces the default filtering entirely.
        /// </summary>
        public Func<List<IPageModel>, Task<List<IPageModel>>> CustomAuthorizedToDownload { get; set; }
        private ILearningService _learningService;
        /// <summary>
        /// Header names that PrepareRequest adds only when a parameter of the same name is not
        /// already present.
        /// </summary>
        private const string authKey = "Authorization";
        private const string userAgentKey = "User-Agent";
        private const string deviceKey = "X-DEVICE-UID";
        private const string snowplowKey = "X-SNOWPLOW-PLATFORM";
        private const string appIdKey = "X-APP-ID";
        /// <summary>
        /// Carries the same Udid value as the device header.
        /// </summary>
        private const string deviceGlobalKey = "UniqueGlobalDeviceIdentifier";
        private const string projectKey = "Ocp-Apim-Subscription-Key";
        private string ApplicationHost { get; set; }
        /// <summary>
        /// Resolved from the IoC container on first use instead of being injected.
        /// </summary>
        private ILearningService LearningService => _learningService ?? (_learningService = Mvx.IoCProvider.Resolve<ILearningService>());

        /// <summary>
        /// Count of one, so only one of IsAuthorized or AuthorizeAccess works on access records at
        /// a time.
        /// </summary>
        private SemaphoreSlim semaphoreAuthorize = new SemaphoreSlim(1);
	    public ContentAccessService(IRepository repository, INetworkReachabilty network, IPurchaseService purchaseService, IDownloadManager downloadManager, IAuthService authService, IContentFragmentService fragmentService, IDeviceInfo deviceInfo, IConfigManager configManager, ICacheFileNameBuilder cacheFileNameBuilder, IRichPackService richPackService, IEditionService editionService, IUrlService urlService, IAuthorService authorService, IEpubService epubService)
	    {
		    this.repository = repository;
            this.purchaseService = purchaseService;
            newtork = network;
		    this.downloadManager = downloadManager;
            this.authService = authService;
            this.fragmentService = fragmentService;
            this.deviceInfo = deviceInfo;
            this.configManager = configManager;
            this.cacheFileNameBuilder = cacheFileNameBuilder;
            this.richPackService = richPackService;
            this.editionService = editionService;
            this.urlService = urlService;
            this.authorService = authorService;
            this.epubService = epubService;
            // Hooks are attached as soon as the instance exists, so requests made afterwards pass
            // through this class.
            SetupRequestManager();
        }

        public Task<bool> CanUse(IEditionModel model)
        {
            // Skips the final server lookup.
            return CanUse(model, false);
        }
		public async Task<bool> CanUse(IEditionModel model, bool verifyOnServer)
		{
		    if (model == null)
		    {
                return false;
            }

		    if (CustomCanUseEdition != null)
		    {
		        // Each handler is invoked separately, because invoking the multicast delegate
		        // directly would return only the last handler's task.
		        var delegates = CustomCanUseEdition.GetInvocationList();
		        var intercept = false;
		        var status = true;
                foreach (var d in delegates)
                {
                    // A handler that returns a null task is skipped and does not count as
                    // intercepting.
                    var task = (d as Func<IEditionModel, Task<bool>>)?.Invoke(model);
                    if (task != null)
                    {
                        intercept = true;
                        status = await task;
                        // Example: handlers returning true, false, true give false, and the third
                        // handler is never called.
                        if (!status)
                        {
                            break;
                        }

                    }
		        }

		        // If no handler produced a task, the default rules below apply.
		        if (intercept)
		        {
		            return status;
		        }
		    }

            var activeCredential = await authService.ActiveLevel();
            var credentials = await model.ReadingPermission();
		    // Grants access without further lookups when the edition is public, when it is visible
		    // in private and any level is signed in, or when the active level's id is in the
		    // edition's reading permissions.
		    if (model.PublicAccess || (model.VisibleInPrivate && activeCredential != null) || (activeCredential != null && credentials.Find(p => p.Id == activeCredential.Id) != null))
		    {
		        return true;
		    }

		    // The fallbacks run in order until one grants access: the locally stored access
		    // record, a purchase of the product id, a Code ticket, the fragment service, and
		    // finally the server.
		    var access = await IsAuthorized(model);
            if (!access && !string.IsNullOrEmpty(model.ProductId))
            {
                access = await purchaseService.IsPurchased(new PurchaseProductModel{ProductId = model.ProductId });
            }

            if (!access)
            {
                // Any ticket of type Code grants access, whichever edition is asked about.
                access = (await purchaseService.Tickets(true)).Find(p => p.Type == PaymentType.Code) != null;
            }

            if (!access)
            {
                access = await fragmentService.CanAccess(model);
            }

            // A server lookup only when requested; any non-null loaded edition counts as access.
            if (!access & verifyOnServer)
            {
                access = await editionService.LoadEdition(model) != null;
            }
		    return access;
		}

		public async Task<bool> CanUse(IPageModel model)
		{
		    if (!ControlAccessEnabled)
		    {
		        return true;
		    }

		    // The custom check can only grant access. A false result falls through to the fragment
		    // checks.
		    var task1 = CustomCanUsePage?.Invoke(model);
		    if (task1 != null)
		    {
		        var intercept = await task1;
		        if (intercept)
		        {
		            return true;
		        }
		    }

		    var status = false;
		    // Portrait pages are checked directly. A landscape page is allowed if any portrait
		    // page whose Relationship equals its PageSetId is accessible, and it is refused if
		    // there are no such pages.
		    if (model.Orientation == PublicationOrientation.Portrait)
		    {
                status = await fragmentService.CanAccess(model).ConfigureAwait(false);
            }
            else
            {
		        var pages = await (await repository.Query<PageModel>(m => m.Orientation == PublicationOrientation.Portrait && m.Relationship == model.PageSetId)).AsList();
		        foreach (var page in pages)
		        {
		            status = await fragmentService.CanAccess(page);
		            if (status)
		            {
		                break;
		            }
		        }
            }
            return status;
        }

        public async Task<bool> CanRender(ISub sub)
        {
            if (!ControlAccessEnabled)
            {
                return true;
            }

            var task = CustomCanRenderSub?.Invoke(sub);
		    if (task != null)
		    {
		        var intercept = await task;
		        if (intercept)
		        {
		            return true;
		        }
		    }

            // Subs without restriction always render once the custom check has not granted them.
            if (!sub.HasRestriction)
		    {
		        return true;
		    }

            // With no signed-in level, restricted subs are hidden.
            var level = await authService.ActiveLevel().ConfigureAwait(false);
		    if (level == null)
            {
                return false;
            }

            var offer = LearningService.ActiveOffer();
		    // If the active offer names a restricted role title, the level's role title must equal
		    // it exactly (ordinal). With no offer or an empty title, any signed-in level may
		    // render.
		    if (!string.IsNullOrEmpty(offer?.RestrictedContentRoleTitle) && !string.Equals(offer.RestrictedContentRoleTitle, level.RoleTitle))
		    {
		        return false;
		    }
            return true;
        }

		public async Task<List<IPageModel>> AuthorizedToDownload(List<IPageModel> list)
		{
		    if (!ControlAccessEnabled)
		    {
		        return list;
		    }

		    var task = CustomAuthorizedToDownload?.Invoke(list);
		    if (task != null)
		    {
                var interceptList = await task;
		        if (interceptList != null)
		        {
		            return interceptList;
		        }
		    }

            // Keys combine PageSetId with the orientation name, so a pair of pages cannot collide.
            var toDownload = new Dictionary<string, IPageModel>();
		    var pagesPortrait = new Dictionary<int, IPageModel>();
		    var pagesLandscape = new Dictionary<int, IPageModel>();
		    // Only the first page of each PageSetId per orientation is kept; later duplicates in
		    // the list are dropped.
		    foreach (var page in list)
		    {
		        if (page.Orientation == PublicationOrientation.Portrait)
		        {
		            if (!pagesPortrait.ContainsKey(page.PageSetId))
		            {
		                pagesPortrait.Add(page.PageSetId, page);
		            }
		        }
		        else
		        {
		            if (!pagesLandscape.ContainsKey(page.PageSetId))
		            {
		                pagesLandscape.Add(page.PageSetId, page);
		            }
		        }
		    }

		    // Only portrait pages are tested. A landscape page is included only when its PageSetId
		    // equals the Relationship of an accessible portrait page; other landscape pages are
		    // dropped.
		    foreach (var page in pagesPortrait.Values)
		    {
		        if (await fragmentService.CanAccess(page).ConfigureAwait(false))
		        {
		            var key = $"{page.PageSetId}{page.Orientation}";
		            if (!toDownload.ContainsKey(key))
		            {
		                toDownload.Add(key, page);
		                if (pagesLandscape.ContainsKey(page.Relationship))
		                {
		                    var portraitPage = pagesLandscape[page.Relationship];
		                    // The key uses the portrait page's PageSetId with the landscape page's
		                    // orientation name. Example: portrait set 5 with Relationship 12 and
		                    // landscape set 12 give keys "5Portrait" and 5 followed by the
		                    // landscape orientation name.
		                    key = $"{page.PageSetId}{portraitPage.Orientation}";
		                    toDownload.Add(key, portraitPage);
		                }
		            }
		        }
		    }
            // The result is sorted by OrderIndex rather than kept in input order.
            return new List<IPageModel>(toDownload.Values).OrderBy(mn => mn.OrderIndex).ToList();
        }

        public async Task<bool> IsAuthorized(IEditionModel model)
		{
            if (model == null)
            {
                return false;
            }
            var status = false;
            await semaphoreAuthorize.WaitAsync();
            try
            {
                // When no one is signed in, records are looked up under the Everyone level, which
                // matches how AuthorizeAccess stores them.
                var activeLevel = await authService.ActiveLevel() ?? await authService.EveryoneLevel();
                var editionStr = model.Id.ToString();
                var content = await repository.QueryFirst<ContentAccessModel>(m => m.CredentialLevelFk == activeLevel.Id && m.ContentId == editionStr).ConfigureAwait(false);
                if (content != null)
                {
                    // A record counts only if its stored Passphrase equals the hash recomputed
                    // from its current fields, so a record changed without rehashing is rejected.
                    if (content.Passphrase == content.ComputeHash())
                    {
                        status = true;
                    }
                }
            }
            finally
            {
                semaphoreAuthorize.Release();
            }

            return status;
		}

        public async Task AuthorizeAccess(List<IEditionModel> models, IContentDownloadAccess contentAccess = null)
        {
            if (models != null)
            {
                // The level is resolved before the semaphore is taken; records are stored under
                // it.
                var activeLevel = await authService.ActiveLevel() ?? await authService.EveryoneLevel();
                var ids = new List<string>();
                await semaphoreAuthorize.WaitAsync();
                models.ForEach(m => ids.Add(m.Id.ToString()));
                // Existing records for all the given editions are fetched in one query before
                // deciding between update and insert.
                var list = await repository.Execute<ContentAccessModel>(m => m.ContentId != null && ids.Contains(m.ContentId) && m.CredentialLevelFk == activeLevel.Id).ConfigureAwait(false);
                var newAccess = new List<ContentAccessModel>();
                var updateAccess = new List<ContentAccessModel>();
                foreach (var model in models)
                {
                    var access = list.Find(a => a.ContentId == model.Id.ToString());
                    // Editions without a record get a new one; editions with a record have it
                    // updated.
                    if (access == null)
                    {
                        access = new ContentAccessModel {CredentialLevelFk = activeLevel.Id, ContentId = model.Id.ToString()};
                        newAccess.Add(access);
                    }
                    else
                    {
                        updateAccess.Add(access);
                    }
                    // Token fields change only when a download access is passed; otherwise the
                    // previously stored token is kept.
                    if (contentAccess != null)
                    {
                        access.ContentDonwloadAccessToken = contentAccess.Token;
                        access.ContentDonwloadAccessExpireAt = contentAccess.ExpireAt;
                    }

                    // The hash is recomputed after the token fields are set, so IsAuthorized
                    // accepts the record afterwards.
                    access.Passphrase = access.ComputeHash();
                }

                // All updates and inserts are written in a single transaction.
                await repository.InTransaction(_ =>
                {
                    foreach (var access in updateAccess)
                    {
                        access.Update(_);
                    }
                    foreach (var access in newAccess)
                    {
                        access.Insert(_);
                    }

                }).ConfigureAwait(false);
                // The semaphore is released only after the transaction has been awaited, so a
                // concurrent IsAuthorized sees the finished writes.
                semaphoreAuthorize.Release();

            }
        }

        public Task<IContentDownloadAccess> DownloadAccess(IEditionModel model, ICredentialLevelModel user = null)
        {
            // A null model or user becomes a null id. A null edition id yields null, and a null
            // user id means the active level.
            return DownloadAccess(model?.Id, user?.Id);
        }

        public async Task<IContentDownloadAccess> DownloadAccess(int? editionId, int? credentialLevelId = null)
        {
            if (editionId == null)
            {
                return null;
            }

            // With no level given and no one signed in, the lookup uses the Everyone level, under
            // which AuthorizeAccess stores a guest's records.
            var credentialId = 0;
            var contentId = editionId?.ToString();
            if (credentialLevelId == null)
            {
                var activeLevel = await authService.ActiveLevel().ConfigureAwait(false) ?? await authService.EveryoneLevel().ConfigureAwait(false);
                // If no level is found, the lookup uses credential id 0.
                if (activeLevel != null)
                {
                    credentialId = activeLevel.Id;
                }
            }
            else
            {
                credentialId = credentialLevelId.Value;
            }
            // Even without a record, a non-null result is returned, with a null token and
            // DateTime.MinValue as the expiry.
            var record = await repository.QueryFirst<ContentAccessModel>(m => m.ContentId == contentId && m.CredentialLevelFk == credentialId).ConfigureAwait(false);
            return new ContentDownloadAccess
            {
                ExpireAt = record?.ContentDonwloadAccessExpireAt ?? DateTime.MinValue,
                Token = record?.ContentDonwloadAccessToken
            };
        }


        public async Task<IContentDownloadAccess> RequestDownloadAccess(IEditionModel model)
        {
            // Asks the ContentAuthToken service for a fresh token; the model is not part of the
            // request.
            var service = await urlService.ServiceInfo(ServiceType.ContentAuthToken);
            var args = await urlService.Convert(service);
            if (service == null)
            {
                return null;
            }

            // InMemory keeps the response body as a string for the JSON parse below.
            args.Type = DownloadType.InMemory;
            var result = await downloadManager.Execute(args);
            if (result.ResponseSuccess)
            {
                IContentDownloadAccess access = null;
                try
                {
                    // Reads token and expireAt from the JSON body. A parse or conversion failure
                    // is reported as a system message and the method returns null.
                    dynamic obj = JsonConvert.DeserializeObject(result.Response.Content);
                    access = new ContentDownloadAccess {Token = obj.token, ExpireAt = obj.expireAt};
                }
                catch (Exception ex)
                {
                    IxvelioSystemMessage.Create(SystemMessageType.Other, ex).Send();
                }

                return access;
            }

            // An unsuccessful response returns null, the same as a missing service.
            return null;
        }

        private void SetupRequestManager()
        {
            // Every outgoing download passes through PrepareRequest, and every completed one
            // through RequestCompleted.
            downloadManager.PrepareRequest += PrepareRequest;
            downloadManager.RequestCompleted += RequestCompleted;
            
            cacheFileNameBuilder.PrepareThumbRequest += CacheFileNameBuilder_PrepareThumbRequest;
            richPackService.PreparePageRequest += RichPackService_PreparePageRequest;
            editionService.PrepareEditionRequest += PrepareEditionRequest;
            // Restricted editions loaded by the edition or author service are recorded for the
            // current level without a token.
            editionService.NewRestrictedContent += NewRestrictedContentLoaded;
            authorService.NewRestrictedContent += NewRestrictedContentLoaded;
            epubService.PrepareContentRequest += PrepareEditionRequest;
            authService.AuthenticationLogout += ApplicationLogout;
        }

        /// <summary>
        /// An async void event handler, so a failure here is not observed by the auth service.
        /// </summary>
        private async void ApplicationLogout()
        {
            await deviceInfo.RemoveAllCookies();
        }

        private Task NewRestrictedContentLoaded(List<IEditionModel> models)
        {
            return AuthorizeAccess(models);
        }
        /// <summary>
        /// A null model returns null. If no token can be fetched, the request goes on unchanged. If
        /// the token is not valid, null is returned. A valid token is first stored for the model
        /// and then appended as the "token" parameter.
        /// </summary>
        private async Task<IDownloadArgs> PrepareEditionRequest(IDownloadArgs args, IEditionModel model)
        {
            if (model == null)
            {
                return null;
            }

            var downloadAccess = await RequestDownloadAccess(model);
            if (downloadAccess == null)
            {
                return args;
            }

            if (!downloadAccess.IsValid())
            {
                return null;
            }
            await AuthorizeAccess(new List<IEditionModel> {model}, downloadAccess);
            args.AddParameter("token", downloadAccess.Token);
            return args;
        }

        private async Task<IDownloadArgs> RichPackService_PreparePageRequest(IDownloadArgs args, IPageModel model)
        {
            switch (model)
            {
                case IPageModel page:
                    // Pages below major version 2 are sent without a token. Example: version 1.9
                    // passes unchanged, while 2.0 needs the token stored for its edition.
                    if (page.Version.Major < 2)
                    {
                        return args;
                    }
                    var access = await DownloadAccess(page.EditionFK);
                    // An invalid or missing stored token returns null rather than the args.
                    if (!access.IsValid())
                    {
                        return null;
                    }
                    args.AddParameter("token", access.Token);
                    break;
            }
            return args;
        }

        private async Task<IDownloadArgs> CacheFileNameBuilder_PrepareThumbRequest(IDownloadArgs args, IThumbModel model)
        {
            // Non-page thumbnails are untouched. Unlike pages, a missing or invalid token leaves
            // the args without a token instead of returning null.
            if (model is IPageModel page)
            {
                var access = await DownloadAccess(page.EditionFK);
                if (access != null)
                {
                    if (access.IsValid())
                    {
                        args.AddParameter("token", access.Token);
                    }
                }
            }
            return args;
        }

        public async Task<IDownloadArgs> PrepareRequest(IDownloadArgs args)
        {
            if (args == null)
            {
                return null;
            }

            // The application host is looked up once and cached. If the lookup gives null, it is
            // tried again on the next request.
            if (string.IsNullOrEmpty(ApplicationHost))
            {
                var service = await Mvx.IoCProvider.Resolve<IUrlService>().ServiceInfo(ServiceType.IXVELIOWebService);
                ApplicationHost = service != null ? await service.Url() : null;
            }

            // && binds tighter than ||, so headers are added when the URL is under the cached host
            // or when it belongs to either fixed domain, even if no host is cached.
            if (!string.IsNullOrEmpty(ApplicationHost) && HasBaseUrl(args?.Url, ApplicationHost) ||
                IsHostOrSubdomain(args?.Url, "publisher-portal.example") || IsHostOrSubdomain(args?.Url, "course-portal.example"))
            {
                // Collects the names of parameters of any type that are already present, so that
                // nothing added by a caller is overwritten. Repeated names are counted once.
                var mapHeaders = new Dictionary<string, string>();
                foreach (var param in args.Parameters)
                {
                    if (!mapHeaders.ContainsKey(param.Name))
                    {
                        mapHeaders.Add(param.Name, string.Empty);
                    }
                }

                var userAgent = await deviceInfo.UserAgent().ConfigureAwait(false);
                var appId = await configManager.GetValue<string>(ConfigType.CyriLiaAppId, true).ConfigureAwait(false);
                var deviceId = deviceInfo.Udid;
                if (!mapHeaders.ContainsKey(authKey))
                {
                    // The Authorization header is added by the auth service.
                    await authService.InsertAuthorization(args, null);
                }
                if (!mapHeaders.ContainsKey(userAgentKey))
                {
                    args.AddParameter(userAgentKey, userAgent, ParameterType.Header);
                }
                if (!mapHeaders.ContainsKey(deviceKey))
                {
                    args.AddParameter(deviceKey, deviceId, ParameterType.Header);
                }
                if (!mapHeaders.ContainsKey(snowplowKey))
                {
                    args.AddParameter(snowplowKey, "mob", ParameterType.Header);
                }
                if (!mapHeaders.ContainsKey(appIdKey))
                {
                    args.AddParameter(appIdKey, appId, ParameterType.Header);
                }
                if (!mapHeaders.ContainsKey(deviceGlobalKey))
                {
                    args.AddParameter(deviceGlobalKey, deviceId, ParameterType.Header);
                }
                if (!mapHeaders.ContainsKey(projectKey))
                {
                    // The subscription key is omitted when the request already carries a GetOrPost
                    // "token" parameter, as token-authorized content requests do.
                    if (args.Parameters?.FirstOrDefault(p => p.Name == "token" && p.Type == ParameterType.GetOrPost) == null)
                    {
                        var sub = await configManager.GetValue<string>(ConfigType.IXVELIOWebServiceSubProject, true).ConfigureAwait(false);
                        args.AddParameter(projectKey, sub, ParameterType.Header);
                    }
                }
            }

            // Applies to every non-null request, whether or not its host matched.
            args.TimeOut = 30;
            return args;
        }

        private static bool HasBaseUrl(string url, string baseUrl)
        {
            if (url == null || !url.StartsWith(baseUrl))
            {
                return false;
            }
            if (!Uri.TryCreate(baseUrl, UriKind.Absolute, out var root))
            {
                return true;
            }
            if (!Uri.TryCreate(url, UriKind.Absolute, out var target))
            {
                return false;
            }
            return Uri.Compare(target, root, UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0;
        }

        private static bool IsHostOrSubdomain(string url, string domain)
        {
            if (string.IsNullOrEmpty(url) || !Uri.TryCreate(url, UriKind.Absolute, out var uri))
            {
                return false;
            }
            var host = uri.Host;
            // Matches the domain itself or any subdomain. Example: "x.d.example" matches
            // "d.example", but "xd.example" does not.
            return string.Equals(host, domain, StringComparison.OrdinalIgnoreCase) ||
                   host.EndsWith("." + domain, StringComparison.OrdinalIgnoreCase);
        }

        private async void RequestCompleted(IDownloadResult downloadResult)
        {
            if (downloadResult?.Response != null)
            {
                // A 401 on any download logs the user out if someone is signed in, and that logout
                // in turn clears cookies through ApplicationLogout.
                if (downloadResult.Response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    if (await authService.IsLogged())
                    {
                        await authService.Logout();
                    }
                }
            }

        }

    }

}
