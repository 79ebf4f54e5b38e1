/*
 * Bridges a web shelf page to the native edition, category, favorite, annotation and highlight
 * services, all resolved from the MvvmCross IoC container. Each public action reads the command's
 * positional string arguments (ids, page numbers or JSON text), calls a service, wraps the models
 * in Wrapper types, serializes them with Newtonsoft.Json and answers on the command's callback id.
 * The page can also register long-lived callback ids. Event handlers for logout, model changes,
 * download progress, view appearance and network reachability later push data to those ids with
 * keepCallback set. Some list replies are kept in an in-memory cache keyed by method name and
 * arguments. That cache is emptied every ten minutes, on a connectivity change and on logout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CyriLia.Framework.Authentication;
using CyriLia.Framework.Components.ServicesBridge.Models;
using CyriLia.Framework.Components.ServicesBridge.Views;
using CyriLia.Framework.Config;
using CyriLia.Framework.Log;
using CyriLia.Framework.Manager.Annotation;
using CyriLia.Framework.Manager.BridgeServices;
using CyriLia.Framework.Manager.BridgeServices.Wrapper;
using CyriLia.Framework.Manager.Categories;
using CyriLia.Framework.Manager.Container;
using CyriLia.Framework.Manager.Content;
using CyriLia.Framework.Manager.Edition;
using CyriLia.Framework.Manager.Epub;
using CyriLia.Framework.Manager.Favorite;
using CyriLia.Framework.Manager.HighLight;
using CyriLia.Framework.Manager.Rating;
using CyriLia.Framework.Manager.RichPacks;
using CyriLia.Framework.Manager.Template;
using CyriLia.Framework.Model;
using CyriLia.Framework.Net;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Repository;
using CyriLia.Framework.Utilities;
using CyriLia.Framework.Utilities.Enum;
using CyriLia.Framework.ViewModels.Arguments;
using CyriLia.Framework.ViewModels.Services;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using CyriLia.Framework.IO;

namespace CyriLia.Framework.Cordova
{
	/// <summary>
	/// The class is marked for IoC registration under the IShelfPluginCommon interface.
	/// </summary>
	[InstanceIoC(SpecificType = typeof(IShelfPluginCommon))]
	public class ShelfPluginCommon : BaseCordovaPlugin, IShelfPluginCommon
	{
		/// <summary>
		/// Top-level JSON keys the page reads. Send wraps a payload as an object under one of these
		/// keys, so a list of editions arrives as {"editions": [...]}.
		/// </summary>
		const string KeyAvailableEditionList = "editions";
		const string KeyCategoriesList = "categories";
		const string KeyEditionList = "editionList";
		/// <summary>
		/// Pushed as {"invalidateSession": true} on the update-values callback when the user logs
		/// out.
		/// </summary>
		const string KeyLogout = "invalidateSession";
		const string KeyPins = "notes";
		const string KeyFavorites = "favorites";
		const string KeyBookmarks = "bookmarks";
		/// <summary>
		/// Pushed as {"reset": true} by Reload so the page reloads its data.
		/// </summary>
		const string KeyReset = "reset";
		const string KeyHighlights = "highlights";

		/// <summary>
		/// Time of the last pause or resume. OnResumeReceived measures the time away from it. It is
		/// DateTime.MinValue until the first pause.
		/// </summary>
		private DateTime pauseContent;

		Queue<IEditionModel> waitingThumbs = new Queue<IEditionModel>();
		/// <summary>
		/// Set by RegisterUpdateValuesHandler. Reset, logout, favorites, bookmarks, annotations and
		/// highlights are pushed here with keepCallback true. While it is null, Send&lt;T&gt; drops
		/// those pushes and MessageModelNewMessage returns at once.
		/// </summary>
		private string UpdateValuesCallbackId { get; set; }
		/// <summary>
		/// Set by RegisterUpdatePublicationsProgressHandler. SendEditionProgress does nothing while
		/// it is null.
		/// </summary>
		private string UpdateProgressCallbackId { get; set; }

		/// <summary>
		/// Service references assigned once in CreateInstances, before AddDelegates subscribes to
		/// them.
		/// </summary>
		private IShelfService shelfService = null;		  
		private IAuthService authService = null; 
		private IEditionService editionService = null;
		private ICategoryService categoryService = null;
		private IFavoriteService favoriteService = null;
		private IAnnotationService annotationService = null;
		private IConfigManager configManager = null;
		private IDeviceInfo deviceInfo = null;	   
		private IDownloadProgressCentral progressCentral = null;
		private INetworkReachabilty networkReachabilty = null;
		private IRepository repository = null;
		private IRDPDownloadProgressInteraction messageDownloadInteraction = null;
		private IRDPMessageModel MessageModel = null;
		private IRDPSystemMessage systemMessage = null;
		private IHighlightService highlightService = null;
		private IHighlightEpubService highlightEpubService = null;
		private IRichPackService richpackService = null;
		private IRatingService ratingService = null;
		private ICacheFileNameBuilder cacheFileName = null;

		private static readonly ILog log = LogManager.GetLogger(typeof(ShelfPluginCommon));
		public ICDVView Component { get; set; }

		/// <summary>
		/// Função que faz uma pré analise do comando para decidir se vai dar prosseguimento as operações do mesmo
		/// para o funcionamento correto da leitura é necessário reenviar os comandos 
		/// </summary>
		public Func<ICDVCommand, Boolean> InterceptCommnad { get; set; }

		/// <summary>
		/// Maps a GenerateCacheKey string to the JSON text as it was before ExtractAndCacheUri ran.
		/// Only Send adds entries, and an existing key is never overwritten. ClearCache removes all
		/// entries at once.
		/// </summary>
		private Dictionary<string, string> CachedResponse { get; set; }

		/// <summary>
		/// Callback ids the page registers through ShelfViewAppear and ShelfViewDisappear. The Rise
		/// methods answer on them with keepCallback when a shelf view appears or disappears.
		/// </summary>
		private string ShelfViewAppearIdentifier;
		private string ShelfViewDisappearIdentifier;
		/// <summary>
		/// Debounce token for MessageModelNewMessage. Each new message overwrites it, so earlier
		/// waiting calls can tell that they are stale.
		/// </summary>
		private int ModelsChangedSession;
		/// <summary>
		/// These flags mark which kinds of models changed during the current debounce window. They
		/// are cleared after the flush.
		/// </summary>
		private Boolean favoritesPageUpdated;
		private Boolean favoritesEditionUpdated;
		private Boolean annotationsUpdated;
		private Boolean highlightUpdated;

		/// <summary>
		/// The command whose callback receives the network status each time reachability changes.
		/// The most recent registration replaces any earlier one.
		/// </summary>
		private ICDVCommand offlineStatusCommand;
		/// <summary>
		/// Times of the last successful remote fetch for each category kind. While a time is less
		/// than ten minutes old, the local copy is served. Their default MinValue makes the first
		/// online request go remote.
		/// </summary>
		private DateTime requestedPublicCategories;
		private DateTime requestedPrivateCategories;
		private DateTime requestedStoreCategories;
		/// <summary>
		/// Decides whether Send fills CachedResponse. It stays true until Setup reads the config,
		/// and stays true if that config is absent.
		/// </summary>
		private Boolean shouldCacheCordovaResponse = true;

		/// <summary>
		/// CreateInstances must run first, because AddDelegates attaches handlers to the services
		/// it resolves. Setup is started without being awaited, so caching stays enabled until the
		/// config value arrives.
		/// </summary>
		public ShelfPluginCommon()
		{
			CreateInstances();
			AddDelegates();
            this.Setup();
		}

        /// <summary>
        /// Async void: it reads the ShelfViewControllerCachePost config once and copies its boolean
        /// value into shouldCacheCordovaResponse.
        /// </summary>
        private async void Setup()
        {
            var configModel = await this.configManager.GetConfig(ConfigType.ShelfViewControllerCachePost);
            if (configModel != null)
            {
                this.shouldCacheCordovaResponse = configModel.ValueAsBool;
            }
        }

		/// <summary>
		/// Resolves every service from the IoC container. CachedResponse must exist before
		/// ClearCache, which clears it and starts the ten-minute clearing cycle.
		/// </summary>
		void CreateInstances()
		{
			MessageModel = Mvx.IoCProvider.Resolve<IRDPMessageModel>();
			shelfService = Mvx.IoCProvider.Resolve<IShelfService>();
			authService = Mvx.IoCProvider.Resolve<IAuthService>();
			editionService = Mvx.IoCProvider.Resolve<IEditionService>();
			annotationService = Mvx.IoCProvider.Resolve<IAnnotationService>();
			favoriteService = Mvx.IoCProvider.Resolve<IFavoriteService>();
			configManager = Mvx.IoCProvider.Resolve<IConfigManager>();
			deviceInfo = Mvx.IoCProvider.Resolve<IDeviceInfo>();
			progressCentral = Mvx.IoCProvider.Resolve<IDownloadProgressCentral>();
			networkReachabilty = Mvx.IoCProvider.Resolve<INetworkReachabilty>();
			repository = Mvx.IoCProvider.Resolve<IRepository>();
			categoryService = Mvx.IoCProvider.Resolve<ICategoryService>();
			messageDownloadInteraction = Mvx.IoCProvider.Resolve<IRDPDownloadProgressInteraction>();
			systemMessage = Mvx.IoCProvider.Resolve<IRDPSystemMessage>();
			highlightService = Mvx.IoCProvider.Resolve<IHighlightService>();
			highlightEpubService = Mvx.IoCProvider.Resolve<IHighlightEpubService>();
			richpackService = Mvx.IoCProvider.Resolve<IRichPackService>();
			ratingService = Mvx.IoCProvider.Resolve<IRatingService>();
			cacheFileName = Mvx.IoCProvider.Resolve<ICacheFileNameBuilder>();

			CachedResponse = new Dictionary<string, string>();
			ClearCache();
		}

		/// <summary>
		/// Detaches the logout handler, unsubscribes and releases the download interaction, then
		/// disposes the system message source.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			RemoveDelegates();
			messageDownloadInteraction?.Dispose();
			messageDownloadInteraction = null;
			systemMessage.Dispose();
		}

		#region Events
		/// <summary>
		/// Each message source gets its handler attached before Subscribe is called, so nothing
		/// delivered right after subscribing is missed.
		/// </summary>
		private void AddDelegates()
		{
			authService.AuthenticationLogout += AuthServiceOnAuthenticationLogout;

			messageDownloadInteraction.NewMessage += NewUserInteractionMessage;
			messageDownloadInteraction.Subscribe();

			MessageModel.NewMessage += MessageModelNewMessage;
			MessageModel.Subscribe();

			networkReachabilty.StatusChanged += NotifyConnectionStatusUpdated;

			systemMessage.NewMessage += SystemMessageNewMessage;
			systemMessage.Subscribe();
		}

		void RemoveDelegates()
		{
			authService.AuthenticationLogout -= AuthServiceOnAuthenticationLogout;
			messageDownloadInteraction?.UnSubscribe();
		}

		/// <summary>
		/// Reacts only to final-progress download messages. Their data is read as an IEditionModel,
		/// and SendEditionProgress ignores the message when that cast yields null.
		/// </summary>
		private void NewUserInteractionMessage(object obj)
		{
			var msg = obj as IRDPDownloadProgressInteraction;
			if (msg != null && msg.Type == IxvelioMessageDownloadProgressType.FinalProgress)
			{
				SendEditionProgress(msg.Data as IEditionModel);
			}
		}

		/// <summary>
		/// Batches model-change messages. Each message sets the flag for its model kind, stores a
		/// fresh token and waits five seconds. A call whose token was replaced during the wait
		/// returns, so only the last message of a burst sends. For example, changes at t=0 and t=3
		/// produce one flush at t=8, and that flush covers both kinds.
		/// </summary>
		private async void MessageModelNewMessage(object obj)
		{
			if (string.IsNullOrEmpty(UpdateValuesCallbackId))
			{
				return;
			}

			var msg = obj as IRDPMessageModel;
			if (msg?.Model == null)
			{
				return;
			}

			var model = msg.Model;
			if (model is IFavoritePageModel)
			{
				favoritesPageUpdated = true;
			}
			if (model is IRichAnnotationModel)
			{
				annotationsUpdated = true;
			}
			if (model is IFavoriteEditionModel)
			{
				favoritesEditionUpdated = true;
			}
			if (model is IHighlightPdfModel)
			{
				highlightUpdated = true;
			}

			ModelsChangedSession = DateTime.Now.GetHashCode();
			var session = ModelsChangedSession;
			await Task.Delay(TimeSpan.FromSeconds(5));
			if (session != ModelsChangedSession)
			{
				return;
			}

			// The senders get a null list here, so each one reloads the complete current set from
			// its service before pushing it.
			if (favoritesPageUpdated)
			{
				SendFavoritesPages(null, UpdateValuesCallbackId, true);
			}
			if (favoritesEditionUpdated)
			{
				SendBookmarks(UpdateValuesCallbackId, true);
			}
			if (annotationsUpdated)
			{
				SendAnnotations(null, UpdateValuesCallbackId, true);
			}
			if (highlightUpdated)
			{
				SendHighLights(UpdateValuesCallbackId, true);
			}
			// Resetting the flags only after the sends means a later burst starts from a clean
			// state.
			favoritesPageUpdated = favoritesEditionUpdated = annotationsUpdated = highlightUpdated = false;
		}

		/// <summary>
		/// Only ViewAppear and ViewDisappear are handled. The match is a substring test on the
		/// runtime type name of the message data, so any type whose name contains "ShelfView"
		/// counts.
		/// </summary>
		private void SystemMessageNewMessage(object obj)
		{
			var msg = (IRDPSystemMessage)obj;
			if (msg == null)
			{
				return;
			}
			var type = msg.Data?.GetType().Name ?? string.Empty;
			switch (msg.Type)
			{
				case SystemMessageType.ViewAppear:
					if (type.Contains("ShelfView"))
					{
						RiseShelfViewAppear();
					}
					break;

				case SystemMessageType.ViewDisappear:
						if (type.Contains("ShelfView"))
					{
						RiseShelfViewDisappear();
					}
					break;
			}
		}
		#endregion

		#region CordovaActions
		/// <summary>
		/// Publishes the InitPublisherMode interaction, then downloads the Editions container. The
		/// download callback turns the success flag into an OK or ERROR reply and does not keep the
		/// callback.
		/// </summary>
		public void RedownloadBanca(ICDVCommand command)
		{
			var bus = Mvx.IoCProvider.Resolve<IMvxMessenger>();
			bus.Publish(new IxvelioMessageInteraction(IXVELIOMessageType.InitPublisherMode));

			Mvx.IoCProvider.Resolve<IContainerService>().DownloadContainer(ServiceType.Editions, delegate (string error, Boolean success)
			{
				if (success)
				{
					ResponseWithStatus(CDVResponseStatus.OK, command.CallbackIdentifier, false);
				}
				else
				{
					log.ErrorFormat("Erro ao baixar a banca: {0}", error);
					ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier, false);
				}
			}, true);
		}

        #region bookmarks

		public void GetBookmarks(ICDVCommand command)
		{
			SendBookmarks(command.CallbackIdentifier);
		}

		/// <summary>
		/// Resolves the edition of each favorite edition in sequence and skips those that resolve
		/// to null. The List&lt;IEditionModel&gt; overload of Send then wraps them and replies
		/// under "bookmarks".
		/// </summary>
		public async void SendBookmarks(string callbackIdentifier, bool keepCallback = false)
		{
			var favorites = await favoriteService.FavoritesEditions();
			var bookList = new List<IEditionModel>();

			foreach (var p in favorites)
			{
				var ed = await p.Edition();
				if (ed != null) bookList.Add(ed);
			}

			Send(bookList, callbackIdentifier, null, KeyBookmarks, keepCallback);
		}

		/// <summary>
		/// Argument 0 is an ISBN, and the first stored edition with that ISBN is used. The reply is
		/// the raw serialized edition, because jsonKey is empty. It is sent only when the edition
		/// exists and AddFavoriteEdition returns true; otherwise the page gets no reply.
		/// </summary>
		public async void CreateBookmark(ICDVCommand command)
		{
			if (command.Arguments.Count == 0)
			{
				ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier);
				return;
			}
			string isbn = command.Arguments[0];

            EditionModel edition = await repository.QueryFirst<EditionModel>(e => e.Isbn == isbn);
            if(edition != null)
            {
                if(await favoriteService.AddFavoriteEdition(edition))
                {
                    Send(edition, command.CallbackIdentifier, null, "", false);
                }
            }
		}

		/// <summary>
		/// The reply is OK "{}" whether or not an edition with that ISBN was found.
		/// </summary>
		public async void RemoveBookmark(ICDVCommand command)
		{
			if (command.Arguments.Count == 0)
			{
				ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier);
				return;
			}

			string isbn = command.Arguments[0];

            EditionModel edition = await repository.QueryFirst<EditionModel>(e => e.Isbn == isbn);

            if(edition != null)
            {
                await favoriteService.RemoveFavoriteEdition(edition.Id);
            }
			ResponseWithStatusAsString(CDVResponseStatus.OK, command.CallbackIdentifier, "{}", false);
		}

        #endregion

		/// <summary>
		/// Stores the command and answers at once with keepCallback true, so
		/// NotifyConnectionStatusUpdated can keep pushing to the same callback.
		/// </summary>
		public void RegisterOfflineStatus(ICDVCommand command)
		{
			offlineStatusCommand = command;
			SendNetworkStatus(offlineStatusCommand);
		}

		public void RegisterConnectionStatus(ICDVCommand command)
		{
			offlineStatusCommand = command;
			SendNetworkStatus(offlineStatusCommand);
		}

		/// <summary>
		/// A one-time status answer; the callback is released after it.
		/// </summary>
		public void NetworkStatus(ICDVCommand command)
		{
			SendNetworkStatus(command, false);
		}

		/// <summary>
		/// Clears the cache because cached lists may have been built under the previous
		/// connectivity, then pushes the new status to the registered command.
		/// </summary>
		private void NotifyConnectionStatusUpdated(bool connected)
		{
			ClearCache();
			SendNetworkStatus(offlineStatusCommand);
		}

		/// <summary>
		/// The status is sent as the text "true" or "false", made by lower-casing bool.ToString. A
		/// null command is ignored, which covers the case where nothing is registered yet.
		/// </summary>
		private void SendNetworkStatus(ICDVCommand command, bool keepCallback = true)
		{
			if (command == null)
			{
				return;
			}
			var available = networkReachabilty.HasInternet();
			var availableText = available.ToString().ToLower();
			ResponseWithStatusAsString(CDVResponseStatus.OK, command.CallbackIdentifier, availableText, keepCallback);
		}

		public void OnPauseReceived(ICDVCommand command)
		{
			pauseContent = DateTime.Now;
		}

		/// <summary>
		/// Reloads when more than ten minutes passed since the last pause. For example, a pause at
		/// 9:00 and a resume at 9:11 gives 11 minutes, which triggers Reload. A resume without any
		/// earlier pause compares against MinValue and also reloads.
		/// </summary>
		public void OnResumeReceived(ICDVCommand command)
		{
			if((DateTime.Now - pauseContent).TotalMinutes > 10)
			{
				Reload();
			}
			pauseContent = DateTime.Now;
		}

		/// <summary>
		/// The value true is not default(bool), so Send&lt;T&gt; sends it. The only case it drops
		/// is a missing UpdateValuesCallbackId.
		/// </summary>
		public void Reload()
		{
			Send(true, UpdateValuesCallbackId, null, KeyReset, true);
		}

		/// <summary>
		/// Argument 0 is the URL. Argument 1, the open-external flag, is optional. If it is
		/// missing, Arguments[1] throws, and if it cannot be converted, Convert throws; in both
		/// cases the catch sets the flag to false.
		/// </summary>
		public void OpenUrl(ICDVCommand command)
		{
			if (command.Arguments.Count == 0)
			{
				ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier);
				return;
			}

			string url = Convert.ToString(command.Arguments[0]);
		    bool openExternal = false;

			try
			{
				openExternal = Convert.ToBoolean(command.Arguments[1]);
			}
			catch (Exception)
			{
				openExternal = false;
			}

			deviceInfo.OpenExternalUrl(url, openExternal);
			ResponseWithStatus(CDVResponseStatus.OK, command.CallbackIdentifier);
		}

		/// <summary>
		/// The OK reply keeps the callback alive so later pushes can use the same id.
		/// </summary>
		public void RegisterUpdateValuesHandler(ICDVCommand command)
		{
			UpdateValuesCallbackId = command.CallbackIdentifier;
			ResponseWithStatus(CDVResponseStatus.OK, command.CallbackIdentifier, true);
		}

		/// <summary>
		/// Only stores the id and sends no reply. Download progress is pushed here later with
		/// keepCallback.
		/// </summary>
		public void RegisterUpdatePublicationsProgressHandler(ICDVCommand command)
		{
			UpdateProgressCallbackId = command.CallbackIdentifier;
		}

		public void RegisterReplaceValuesHandler(ICDVCommand command)
		{

		}

		/// <summary>
		/// Argument 0 is the edition Uid. Offline, local fragments are sent if the edition is
		/// known; otherwise nothing is sent. Online, an unknown edition gets ERROR and a known one
		/// goes to the remote lookup.
		/// </summary>
		public async void GetEditionFragments(ICDVCommand command)
		{
			if (command.Arguments.Count == 0)
			{
				ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier);
				return;
			}

			string value = command.Arguments[0];
            EditionModel e = await repository.QueryFirst<EditionModel>(it => it.Uid == value);

			if (!networkReachabilty.HasInternet())
			{
				if (e != null)
				{
					await GetEditionFragmentsFromLocal(command.CallbackIdentifier, e);
				}				
			}
			else if (e == null)
			{
				ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier);
			}
			else
			{
				await GetEditionFragmentsFromRemoteServer(command.CallbackIdentifier, e);
			}
		}

		private async Task GetEditionFragmentsFromLocal(string commandCallbackIdentifier, IEditionModel edition)
		{
			var availableFragments = await Mvx.IoCProvider.Resolve<IContentFragmentService>().LocalFragments(edition.Id);

			Send(availableFragments, commandCallbackIdentifier, null, "fragments");
		}

		/// <summary>
		/// The remote list is tried first, and the local list is used when the remote one is null
		/// or empty. ERROR is sent only when both are empty. Results go under the "fragments" key.
		/// </summary>
		private async Task GetEditionFragmentsFromRemoteServer(string commandCallbackIdentifier, IEditionModel edition)
		{
			var contentAccess = Mvx.IoCProvider.Resolve<IContentFragmentService>();

			var availableFragments = await contentAccess.RemoteFragments(edition);
			if (availableFragments == null || availableFragments.Count == 0)
			{
				availableFragments = await contentAccess.LocalFragments(edition.Id);
			}

			if (availableFragments == null || availableFragments.Count == 0)
			{
				ResponseWithStatus(CDVResponseStatus.ERROR, commandCallbackIdentifier);
				return;
			}

			Send(availableFragments, commandCallbackIdentifier, null, "fragments");
		}

		#region Favorite
		/// <summary>
		/// Expects two integers: argument 0 is the page id and argument 1 the edition id. On
		/// success the complete favorite-pages list is sent back. When AddFavoritePage returns
		/// false, no reply is sent.
		/// </summary>
		public async void AddFavorite(ICDVCommand command)
		{
			if (command.Arguments.Count < 2 ||
				!Int32.TryParse(command.Arguments[0], out int pageId) ||
				!Int32.TryParse(command.Arguments[1], out int editionId))
			{
				ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier);
				return;
			}

            var mEdition = await this.editionService.GetEdition(editionId);
            if (await favoriteService.AddFavoritePage(pageId, mEdition))
			{
				SendFavoritesPages(null, command.CallbackIdentifier);
			}
		}

		/// <summary>
		/// Argument 0 is the favorite page id. The complete remaining list is sent back after the
		/// removal.
		/// </summary>
		public async void RemoveFavorite(ICDVCommand command)
		{
			if (command.Arguments.Count == 0 ||
				!Int32.TryParse(command.Arguments[0], out int id))
			{
				ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier);
				return;
			}

			await favoriteService.RemoveFavoritePage(id);
			SendFavoritesPages(null, command.CallbackIdentifier);
		}

		/// <summary>
		/// Argument 0 is a JSON object with optional integer arrays. For example,
		/// {"favoriteIds":[3],"editionIds":[12]} collects favorite 3 plus every favorite page of
		/// edition 12. Any exception, such as a missing argument or bad JSON, discards partial
		/// results and sends all favorite pages instead.
		/// </summary>
		public async void GetFavorites(ICDVCommand command)
		{
			List<IFavoritePageModel> favorites = new List<IFavoritePageModel>();
			try
			{
				var info = JsonConvert.DeserializeObject<Dictionary<string, List<int>>>(command.Arguments[0]);
				if (info.ContainsKey("favoriteIds"))
				{
					foreach (int id in info["favoriteIds"])
					{
						var f = await favoriteService.FavoritesPage(id);
						if (f != null)
						{
							favorites.Add(f);
						}
					}
				}
				if (info.ContainsKey("editionIds"))
				{
					foreach (int id in info["editionIds"])
                    {
                        IEditionModel edition = await editionService.GetEdition(id);

                        var f = await favoriteService.FavoritesPages(edition);
						if (f != null)
						{
							favorites.AddRange(f);
						}
					}
				}
			}
			catch (Exception)
			{
				favorites = await favoriteService.FavoritesPages();
			}

			SendFavoritesPages(favorites, command.CallbackIdentifier);
		}

		/// <summary>
		/// A null list loads all favorite pages. Each one is wrapped in sequence. An empty list is
		/// still sent, as {"favorites": []}, because a list instance is not default for
		/// Send&lt;T&gt;.
		/// </summary>
		public async void SendFavoritesPages(List<IFavoritePageModel> listFav, string callbackIdentifier, Boolean keepcallback = false)
		{
			if (listFav == null)
			{
				listFav = await favoriteService.FavoritesPages();
			}

			List<WrapperLibraryFavoritePage> lstFavorites = new List<WrapperLibraryFavoritePage>();

			if (listFav != null && listFav.Count > 0)
			{
				foreach (IFavoritePageModel fav in listFav)
				{
					WrapperLibraryFavoritePage response = new WrapperLibraryFavoritePage();
					await response.Populate(fav);

					lstFavorites.Add(response);
				}
			}

			Send(lstFavorites, callbackIdentifier, null, KeyFavorites, keepcallback);
		}
		#endregion

        /// <summary>
        /// The id is read first from a JSON object such as {"id": 7}, then from a plain number such
        /// as "7". If both fail, the id stays 0 and RemoveRichAnnotation is called with 0. The
        /// complete annotation list is sent afterwards in every case.
        /// </summary>
        public async void RemoveAnnotation(ICDVCommand command)
		{
			if(command?.Arguments?.Count == 0)
			{
				ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier);
				return;
			}

			int id = 0;

			try
			{
				id = JObject.Parse(command.Arguments[0])["id"].Value<int>();
			}
			catch(Exception e)
			{
				log.Debug(e);
			}

			if(id == 0)
			{
				try
				{
					id = Convert.ToInt32(command.Arguments[0]);
				}
				catch(Exception e)
				{
					log.Debug(e);
				}
			}

			await annotationService.RemoveRichAnnotation(id);
			SendAnnotations(null, command.CallbackIdentifier);
		}

		[Obsolete]
		public async void GetPins(ICDVCommand command)
		{
			var annotations = new List<Object>(await annotationService.RichAnnotations());
			SendAnnotations(annotations, command.CallbackIdentifier);
		}

		/// <summary>
		/// Takes the same JSON shape as GetFavorites, with "annotationIds" and "editionIds". Each
		/// id is looked up both as a rich annotation and as a plain annotation, so one id can add
		/// two items. Any exception falls back to all annotations of both kinds.
		/// </summary>
		public async void Annotations(ICDVCommand command)
		{
			var annotations = new List<Object>();
			try
			{

				var info = JsonConvert.DeserializeObject<Dictionary<string, List<int>>>(command.Arguments[0]);
				if (info.ContainsKey("annotationIds"))
				{
					foreach (int id in info["annotationIds"])
					{
						var ra = await annotationService.RichAnnotation(id);
						if (ra != null)
						{
							annotations.Add(ra);
						}

						var model = await annotationService.Annotation(id);
						if (model != null)
						{
							annotations.Add(model);
						}
					}
				}
				if (info.ContainsKey("editionIds"))
				{
					foreach (int id in info["editionIds"])
					{
                        IEditionModel edition = await editionService.GetEdition(id);

						var ra = await annotationService.RichAnnotations(edition);
						if (ra != null)
						{
							annotations.AddRange(ra);
						}
						var model = await annotationService.Annotations(edition);
						if (model != null)
						{
							annotations.AddRange(model);
						}
					}
				}
			}
			catch (Exception)
			{
				annotations.AddRange(await annotationService.RichAnnotations());
				annotations.AddRange(await annotationService.Annotations());
			}

			SendAnnotations(annotations, command.CallbackIdentifier);
		}

		/// <summary>
		/// A null list loads all rich and plain annotations. Rich models with both SvgContent and
		/// Content empty are skipped. Those without SvgContent get WrapperRichAnnotation, and the
		/// others get WrapperLegacyRichAnnotation. Plain annotations get WrapperLibraryAnnotation,
		/// and any other object is dropped. Population tasks are awaited before the "notes" reply
		/// is sent.
		/// </summary>
		private async void SendAnnotations(List<Object> annotations, string callbackIdentifier, Boolean keepcallback = false)
		{
			if (annotations == null)
			{
				annotations = new List<Object>();
				annotations.AddRange(await annotationService.RichAnnotations());
				annotations.AddRange(await annotationService.Annotations());
			}

			var wrappers = new List<Object>();
			if (annotations != null && annotations.Count > 0)
			{
				var tasks = new List<Task>();
				foreach (var e in annotations)
				{
					var richModel = e as IRichAnnotationModel;
					if (richModel != null)
					{
						// Dummy Model
						if (string.IsNullOrEmpty(richModel.SvgContent) && string.IsNullOrEmpty(richModel.Content))
						{
							continue;
						}

						if (string.IsNullOrEmpty(richModel.SvgContent))
						{
							var wrapper = new WrapperRichAnnotation();
							tasks.Add(wrapper.Populate(richModel));
							wrappers.Add(wrapper);
						}
						else
						{
							var wrapper = new WrapperLegacyRichAnnotation();
							tasks.Add(wrapper.Populate(richModel));
							wrappers.Add(wrapper);
						}
					}
					else
					{
						var model = e as IAnnotationModel;
						if (model != null)
						{
							var wrapper = new WrapperLibraryAnnotation();
							tasks.Add(wrapper.Populate(model));
							wrappers.Add(wrapper);
						}
					}

					await Task.WhenAll(tasks);
				}
			}
			Send(wrappers, callbackIdentifier, null, KeyPins, keepcallback);
		}

		/// <summary>
		/// Argument 0 is an edition id. A missing edition is created by GetOrCreateEdition before
		/// its section progress is read. The reply is a bare JSON array, and a non-integer id gets
		/// ERROR.
		/// </summary>
		public async void EditionSectionProgress(ICDVCommand command)
		{
			var value = command.Arguments.FirstOrDefault();
			int id = 0;

			if (Int32.TryParse(value, out id))
			{
				string progressStr =
					JsonConvert.SerializeObject(
						(await (await editionService.GetOrCreateEdition(id)).SectionProgress()).Select(arg =>
							new WrapperEditionSectionProgress(arg)));
				ResponseWithStatusAsString(CDVResponseStatus.OK, command.CallbackIdentifier, progressStr, false);
			}
			else
			{
				ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier);
			}
		}

		/// <summary>
		/// Downloads the edition's rich pack, then grants it reading permission. Any exception is
		/// returned as ERROR with the exception message.
		/// </summary>
		[Obsolete]
		public async void DownloadEdition(ICDVCommand command)
		{
			try
			{
				int value = Convert.ToInt32(command.Arguments[0]);
				var edition = await editionService.GetOrCreateEdition(value);

				await richpackService.Download(edition);

				await editionService.AddReadingPermission(edition);
				ResponseWithStatus(CDVResponseStatus.OK, command.CallbackIdentifier);
			}
			catch (Exception e)
			{
				ResponseWithStatusAsString(CDVResponseStatus.ERROR, command.CallbackIdentifier, e.Message);
			}
		}

		[Obsolete]
		public async void DeleteEdition(ICDVCommand command)
		{
			try
			{
				int value = Convert.ToInt32(command.Arguments[0]);

				await editionService.RemoveFromDisk(value);

				ResponseWithStatus(CDVResponseStatus.OK, command.CallbackIdentifier);
			}
			catch (Exception e)
			{
				ResponseWithStatusAsString(CDVResponseStatus.ERROR, command.CallbackIdentifier, e.Message);
			}
		}

		[Obsolete]
		public void RemoveEdition(ICDVCommand command)
		{
			DeleteEdition(command);
		}

		/// <summary>
		/// Argument 0 is the edition id and argument 1 a JSON array of section identifiers, for
		/// example ["s1","s2"]. Only those sections are downloaded before reading permission is
		/// added.
		/// </summary>
		public async void DownloadEditionSections(ICDVCommand command)
		{
			try
			{
				int editionId = Convert.ToInt32(command.Arguments[0]);
				List<string> sections = JsonConvert.DeserializeObject<List<string>>(command.Arguments[1]);
				var edition = await editionService.GetOrCreateEdition(editionId);

				await richpackService.Download(edition, sections);

				await editionService.AddReadingPermission(edition);
				ResponseWithStatus(CDVResponseStatus.OK, command.CallbackIdentifier);
			}
			catch (Exception e)
			{
				ResponseWithStatusAsString(CDVResponseStatus.ERROR, command.CallbackIdentifier, e.Message);
			}
		}

		/// <summary>
		/// Takes the same arguments as DownloadEditionSections and removes only the listed sections
		/// from disk.
		/// </summary>
		public async void DeleteEditionSections(ICDVCommand command)
		{
			try
			{
				int editionId = Convert.ToInt32(command.Arguments[0]);
				List<string> sections = JsonConvert.DeserializeObject<List<string>>(command.Arguments[1]);
				var edition = await editionService.GetOrCreateEdition(editionId);

				await editionService.RemoveFromDisk(edition, sections);

				ResponseWithStatus(CDVResponseStatus.OK, command.CallbackIdentifier);
			}
			catch (Exception e)
			{
				ResponseWithStatusAsString(CDVResponseStatus.ERROR, command.CallbackIdentifier, e.Message);
			}
		}

		/// <summary>
		/// An id that fails to parse leaves 0, and the lookup still runs with it. When the edition
		/// has no pages, it is loaded through LoadEditionWithModel first. Sections are taken in
		/// portrait only when the edition itself is portrait; every other orientation uses
		/// landscape.
		/// </summary>
		public async void EditionSections(ICDVCommand command)
		{
			if (command.Arguments.Count == 0)
			{
				ResponseWithStatus(CDVResponseStatus.JSON_EXCEPTION, command.CallbackIdentifier);
				return;
			}

			int editionId = 0;
			Boolean defaultOrientationPortrait = false;

			Int32.TryParse(command.Arguments[0], out editionId);

			if (command.Arguments.Count > 1)
			{
				Boolean.TryParse(command.Arguments[1], out defaultOrientationPortrait);
			}

			var model = await editionService.GetOrCreateEdition(editionId);
			if ((await model.Pages()).Count() == 0)
			{
				model = await editionService.LoadEditionWithModel(model);
			}

			PublicationOrientation orientation = PublicationOrientation.Landscape;
			if (model.Orientation == PublicationOrientation.Portrait)
			{
				orientation = PublicationOrientation.Portrait;
			}

			var sections = await model.Sections(orientation);

			var result = new List<WrapperSection>();
			foreach (List<IPageModel> pageList in sections)
			{
				var ws = new WrapperSection();
				await ws.Populate(pageList);
				result.Add(ws);
			}

			var resultSerialized = JsonConvert.SerializeObject(result);
			ResponseWithStatusAsString(CDVResponseStatus.OK, command.CallbackIdentifier, resultSerialized);
		}

		public void GetCategories(ICDVCommand command)
		{
			UserCategories(command);
		}

		public void GetStoreCategories(ICDVCommand command)
		{
			StoreCategories(command);
		}

		/// <summary>
		/// Argument 0 may hold JSON query parameters. The cache is checked first. Because
		/// &amp;&amp; binds before ||, the local list is used when offline, or when the last fetch
		/// is under ten minutes old and parameters exist without "per_page". For example,
		/// {"page":1} four minutes after a fetch is served locally, while {"per_page":50} goes
		/// remote.
		/// </summary>
		public async void PublicCategories(ICDVCommand command)
		{
			List<ICategoryModel> categoryList = null;
			Dictionary<string, object> parameters = null;

			try
			{
				parameters = JsonConvert.DeserializeObject<Dictionary<string, object>>(command.Arguments[0]);
			}
			catch { }

			var key = GenerateCacheKey(command);
			if (CachedResponse.ContainsKey(key))
			{
				var response = CachedResponse[key];
				ResponseWithStatusAsString(CDVResponseStatus.OK, command.CallbackIdentifier, response);
				return;
			}

			if (!networkReachabilty.HasInternet() || DateTime.Now < requestedPublicCategories.Add(TimeSpan.FromMinutes(10)) && parameters != null && !parameters.ContainsKey("per_page"))
			{
				categoryList = await categoryService.LocalPublicCategory();
			}
			else
			{
				categoryList = await categoryService.RemotePublicCategory(parameters);

				// The ten-minute window is restarted only by a non-empty remote result fetched
				// without "per_page".
				if (categoryList?.Count > 0 && parameters != null && !parameters.ContainsKey("per_page"))
				{
					requestedPublicCategories = DateTime.Now;
				}
			}

			categoryList = await categoryService.SortByServerOrder(categoryList);
			var wrapped = await Wrapper(categoryList);
			// A List<WrapperCategory> goes to the generic Send with a null jsonKey, so the reply
			// is a bare array. It is cached even when the list is empty.
			Send(wrapped, command.CallbackIdentifier, key, null);
		}

		/// <summary>
		/// Follows the same cache-then-ten-minute-window logic as PublicCategories, but for private
		/// categories and without parameters. The window restarts only on a non-empty remote list.
		/// </summary>
		public async void UserCategories(ICDVCommand command)
		{
			List<ICategoryModel> categoryList = null;
			var key = GenerateCacheKey(command);
			if (CachedResponse.ContainsKey(key))
			{
				var response = CachedResponse[key];
				ResponseWithStatusAsString(CDVResponseStatus.OK, command.CallbackIdentifier, response);
				return;
			}
			if (!networkReachabilty.HasInternet() || DateTime.Now < requestedPrivateCategories.Add(TimeSpan.FromMinutes(10)))
			{
				categoryList = await categoryService.LocalPrivateCategory();
			}
			else
			{
				categoryList = await categoryService.RemotePrivateCategory();
				if (categoryList?.Count > 0)
				{
					requestedPrivateCategories = DateTime.Now;
				}
			}

			categoryList = await categoryService.SortByServerOrder(categoryList);
			var wrapped = await Wrapper(categoryList);
			Send(wrapped, command.CallbackIdentifier, key, null);
		}

		/// <summary>
		/// Not cached. The ten-minute window restarts on any non-null remote result, including an
		/// empty one.
		/// </summary>
		public async void StoreCategories(ICDVCommand command)
		{
			List<ICategoryModel> categoriesList = null;
			if (!networkReachabilty.HasInternet() || DateTime.Now < requestedStoreCategories.Add(TimeSpan.FromMinutes(10)))
			{
				categoriesList = await categoryService.LocalStoreCategory();
			} else
			{
				categoriesList = await categoryService.RemoteStoreCategory();
				if (categoriesList != null)
				{
					requestedStoreCategories = DateTime.Now;
				}
			}

			categoriesList = await categoryService.SortByServerOrder(categoriesList);
			var wrapped = await Wrapper(categoriesList);
			Send(wrapped, command.CallbackIdentifier, null, null);
		}

		/// <summary>
		/// A null list gives an empty result. Each category is processed in turn, in the order
		/// produced by SortByServerOrder.
		/// </summary>
		async Task<List<WrapperCategory>> Wrapper(List<ICategoryModel> models)
		{
			var result = new List<WrapperCategory>();

			if (models == null)
			{
				return result;
			}

			foreach (var model in models)
			{
				var w = new WrapperCategory();
				await w.Process(model);
				result.Add(w);
			}

			return result;
		}

		/// <summary>
		/// Argument 0 is a category id or name. An unknown category triggers a remote public
		/// category refresh and a second lookup. This lookup runs before the cache check, so it
		/// happens even on a cache hit.
		/// </summary>
		public async void GetPublicEditionsByCategory(ICDVCommand command)
		{
			if (command.Arguments.Count == 0)
			{
				ResponseWithStatus(CDVResponseStatus.JSON_EXCEPTION, command.CallbackIdentifier);
				return;
			}

			string categoryName = command.Arguments[0];
			ICategoryModel category = await FindCategory(categoryName);
			if(category == null)
			{
                await categoryService.RemotePublicCategory(null);
				category = await FindCategory(categoryName);
			}
            
			// Argument 1, the page, defaults to 1. Argument 2, the JSON filters, falls back to
			// null when it is missing or malformed.
			int page = 1;
            Dictionary<string, object> parameters = null;

			if (command.Arguments.Count > 1)
			{
				page = Convert.ToInt32(command.Arguments[1]);
			}

			try
			{
				parameters = JsonConvert.DeserializeObject<Dictionary<string, object>>(command.Arguments[2]);
			}
			catch (Exception) 
			{
                parameters = null;
			}

			var key = GenerateCacheKey(command);
			if (CachedResponse.ContainsKey(key))
			{
				var response = CachedResponse[key];
				ResponseWithStatusAsString(CDVResponseStatus.OK, command.CallbackIdentifier, response);
				return;
			}
			
			// A null list means the remote call failed and gets ERROR. Non-empty lists are cached
			// under the generated key.
			var editionList = await editionService.ListRemotePublicEditionsFromCategory(category, page, parameters);
			if (editionList == null)
			{
				ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier);
				return;
			}

			Send(editionList ?? new List<IEditionModel>(), command.CallbackIdentifier, key, KeyAvailableEditionList);
		}

		/// <summary>
		/// Uses the same argument layout as GetPublicEditionsByCategory, but against store
		/// categories. A null list gets ERROR only while offline; when online, an empty list is
		/// sent instead.
		/// </summary>
		public async void GetEditionsByStoreCategory(ICDVCommand command)
		{
			if (command.Arguments.Count == 0)
			{
				ResponseWithStatus(CDVResponseStatus.JSON_EXCEPTION, command.CallbackIdentifier);
				return;
			}

			Dictionary<string, object> parameters = null;
			string receiveValue = Convert.ToString(command.Arguments[0]);
            ICategoryModel category = await FindCategory(receiveValue);
			int page = 1;
			if(category == null)
			{
                await categoryService.RemoteStoreCategory(null);
				category = await FindCategory(receiveValue);
			}

			if (command.Arguments.Count > 1)
			{
				page = Convert.ToInt32(command.Arguments[1]);
			}

			try
			{
				parameters = JsonConvert.DeserializeObject<Dictionary<string, object>>(command.Arguments[2]);
			}
			catch (Exception) 
			{
                parameters = null;    
			}

			var key = GenerateCacheKey(command);
			if (CachedResponse.ContainsKey(key))
			{
				var response = CachedResponse[key];
				ResponseWithStatusAsString(CDVResponseStatus.OK, command.CallbackIdentifier, response);
				return;
			}

			var editionList = await editionService.ListRemoteStoreEditionsFromCategory(category, page, parameters);
			if (editionList == null && !networkReachabilty.HasInternet())
			{
				ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier);
				return;
			}

			Send(editionList ?? new List<IEditionModel>(), command.CallbackIdentifier, key, KeyAvailableEditionList);
		}

		/// <summary>
		/// Uses the same flow for private categories. The refresh for an unknown category fetches
		/// the private category list.
		/// </summary>
		public async void GetEditionsByCategory(ICDVCommand command)
		{
			if (command.Arguments.Count == 0)
			{
				ResponseWithStatus(CDVResponseStatus.JSON_EXCEPTION, command.CallbackIdentifier);
				return;
			}

			Dictionary<string, object> parameters = null;
			string receiveValue = command.Arguments[0];
			int page = 1;

			ICategoryModel category = await FindCategory(receiveValue);
			if(category == null)
			{
				await categoryService.RemotePrivateCategory();
				category = await FindCategory(receiveValue);
			}

			if (command.Arguments.Count > 1)
			{
				page = Convert.ToInt32(command.Arguments[1]);
			}

			try
			{
				parameters = JsonConvert.DeserializeObject<Dictionary<string, object>>(command.Arguments[2]);
			}
			catch (Exception) 
			{
                parameters = null;
			}

			var key = GenerateCacheKey(command);
			if (CachedResponse.ContainsKey(key))
			{
				var response = CachedResponse[key];
				ResponseWithStatusAsString(CDVResponseStatus.OK, command.CallbackIdentifier, response);
				return;
			}

			var editionList = await editionService.ListRemotePrivateEditionsFromCategory(category, page, parameters);
			if (editionList == null && !networkReachabilty.HasInternet())
			{
				ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier);
				return;
			}

			Send(editionList ?? new List<IEditionModel>(), command.CallbackIdentifier, key, KeyAvailableEditionList);
		}

        /// <summary>
        /// A numeric string is looked up by id, anything else by name. For example, "42" searches
        /// by id and "news" searches by name. The result is null when nothing matches.
        /// </summary>
        private async Task<ICategoryModel> FindCategory(string receiveValue)
        {
            int matchId = 0;
            ICategoryModel category = null;
            if (Int32.TryParse(receiveValue, out matchId))
            {
                category = await categoryService.CategoryById(matchId);
            }
            else
            {
                category = await categoryService.CategoryByName(receiveValue);
            }

            return category;
        }

		/// <summary>
		/// Every argument is merged into one filter dictionary, and the page comes from its "page"
		/// key. If the page is missing or unparsable, it stays 1. If the JSON itself fails, the
		/// filters stay the empty dictionary created above.
		/// </summary>
		public async void GetPublicEditions(ICDVCommand command)
		{
			int page = 1;
			Dictionary<string, object> parameters = new Dictionary<string, object>();
			try
			{
				parameters = this.GetFiltersDictionary(command);
				page = System.Convert.ToInt32(parameters["page"]);
			}
			catch (Exception) {}

			var key = GenerateCacheKey(command);
			if (CachedResponse.ContainsKey(key))
			{
				var response = CachedResponse[key];
				ResponseWithStatusAsString(CDVResponseStatus.OK, command.CallbackIdentifier, response);
				return;
			}

			var list = await editionService.ListRemotePublicEditionsFromFilters(parameters, page);
			Send(list ?? new List<IEditionModel>(), command.CallbackIdentifier, key, KeyAvailableEditionList);
		}

		/// <summary>
		/// Requires at least two arguments before handing off to the async worker.
		/// </summary>
		public void GetEditionsWithCategory(ICDVCommand command)
		{
			if (command.Arguments.Count < 2)
			{
				ResponseWithStatus(CDVResponseStatus.JSON_EXCEPTION, command.CallbackIdentifier);
				return;
			}

			GetEditionsWithCategoryAsync(command);
		}

		[Obsolete]
		public async void GetEditionsWithCategoryAsync(ICDVCommand command)
		{
			var page = Convert.ToInt32(command.Arguments[0]);
			int categoryId = 0;
			if (command.Arguments.Count > 1)
			{
				categoryId = Convert.ToInt32(command.Arguments[1]);
			}

			var category = await categoryService.CategoryById(categoryId);

			if (!networkReachabilty.HasInternet())
			{
				Send(await editionService.ListLocalAllEditionsFromCategory(category), command.CallbackIdentifier, null, KeyAvailableEditionList, true);
				return;
			}

			var list = await editionService.ListRemotePrivateEditionsFromCategory(category, page);
			if (list == null)
			{
				ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier);
				return;
			}

			Send(list, command.CallbackIdentifier, null, KeyAvailableEditionList);
		}

		/// <summary>
		/// Argument 0 is the page. The remaining arguments are merged JSON filters whose values are
		/// turned into strings before the remote private query. Non-empty results are cached under
		/// the generated key.
		/// </summary>
		public async void GetEditionsWithFilters(ICDVCommand command)
		{
			if (command.Arguments.Count == 0)
			{
				ResponseWithStatus(CDVResponseStatus.JSON_EXCEPTION, command.CallbackIdentifier);
				return;
			}

			var key = GenerateCacheKey(command);
			int page = Convert.ToInt32(command.Arguments[0]);
			Dictionary<string, object> parameters = this.GetFiltersDictionary(command, 1);

			Dictionary<string, object> filters = ConvertDictionary(parameters);

			var list = await editionService.ListRemotePrivateEditionsFromFilters(filters, page);
			if (list == null)
			{
				ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier);
				return;
			}

			Send(list ?? new List<IEditionModel>(), command.CallbackIdentifier, key, KeyAvailableEditionList);
		}

		/// <summary>
		/// Argument 0 is the page. The remote store list is requested without filters, and a null
		/// result is sent as an empty list.
		/// </summary>
		public async void GetStoreEditions(ICDVCommand command)
		{
			int page = Convert.ToInt32(command.Arguments[0]);

			var list = await editionService.ListRemoteStoreEditionsFromFilters(null, page);
			Send(list ?? new List<IEditionModel>(), command.CallbackIdentifier, null, KeyAvailableEditionList);
		}

		/// <summary>
		/// The filters the page sent as JSON objects, from the argument at start on, merged into one
		/// dictionary (for example {"page": 2, "category": 5}); malformed JSON throws.
		/// </summary>
		private Dictionary<string, object> GetFiltersDictionary(ICDVCommand command, int start = 0)
		{
			var filters = new Dictionary<string, object>();
			for (int i = start; i < command.Arguments.Count; i++)
			{
				var values = JsonConvert.DeserializeObject<Dictionary<string, object>>(command.Arguments[i]);
				if (values == null)
					continue;
				// A later argument overwrites an earlier key, so [{"page":1},{"page":2}] yields
				// page 2.
				foreach (var pair in values)
					filters[pair.Key] = pair.Value;
			}

			return filters;
		}

		/// <summary>
		/// Every value is replaced by its ToString text. For example, the number 5 becomes "5" and
		/// a JSON array becomes its JSON text. A null value makes ToString throw a
		/// NullReferenceException.
		/// </summary>
		private Dictionary<string, object> ConvertDictionary(Dictionary<string, object> dict)
		{
			Dictionary<string, object> result = new Dictionary<string, object>();
			foreach (string key in dict.Keys)
			{
				result.Add(key, dict[key].ToString());
			}

			return result;
		}

		/// <summary>
		/// Asks for the oldest private edition when logged in, and the oldest public edition
		/// otherwise. A null result gets ERROR. Otherwise one WrapperEdition is sent as a bare JSON
		/// object.
		/// </summary>
		public async void GetOldestEdition(ICDVCommand command)
		{
			var logged = await authService.IsLogged();
			IEditionModel edition = null;

			if (logged)
			{
				edition = await editionService.RemotePrivateOldestEdition();
			}
			else
			{
				edition = await editionService.RemotePublicOldestEdition();
			}

			if (edition == null)
			{
				ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier);
				return;
			}

			var wrapper = new WrapperEdition();
			await wrapper.Populate(edition);
			Send(wrapper, command.CallbackIdentifier, null, null);
		}

		/// <summary>
		/// Argument 0 is optional. When it parses as true, only downloaded editions with reading
		/// permission are listed.
		/// </summary>
		public async void GetDownloadedEditions(ICDVCommand command)
		{
			var onlyWithPermissions = false;
			if (command.Arguments.Count > 0)
			{
				Boolean.TryParse(command.Arguments[0], out onlyWithPermissions);
			}

			Send(await editionService.EditionsDownloaded(onlyWithPermissions), command.CallbackIdentifier, null, KeyAvailableEditionList);
		}

		/// <summary>
		/// Lists downloaded editions that have permission, with id, title and size. The size is the
		/// disk size divided by 1024 twice and formatted with "####". For example, 5,242,880
		/// becomes "5", and any value that rounds to 0 becomes an empty string.
		/// </summary>
		public async void GetEditionsStorage(ICDVCommand command)
		{
            List<IEditionModel> editions = await editionService.EditionsDownloaded(true);
			var list = new List<Dictionary<string, Object>>();

			foreach (IEditionModel model in editions)
			{
				var size = await editionService.EditionSizeInDisk(model) / 1024f / 1024f;
				var dict = new Dictionary<string, Object>
				{
					{"id", model.Id},
					{"title", model.Title},
					{"size", size.ToString("####")}
				};

				list.Add(dict);
			}

			Send(list, command.CallbackIdentifier, null, null);
		}

		public async void GetDownloadedFragments(ICDVCommand command)
		{
			Send(await editionService.EditionsFragmentsDownloaded(), command.CallbackIdentifier, null, KeyAvailableEditionList);
		}

		/// <summary>
		/// Argument 0 is the page index, and arguments 1 and 2 are the optional owned and free
		/// filters. The page is multiplied by the ReaderViewControllerDraggingPageLowerLimit
		/// setting, so page 3 with a setting of 10 requests 30.
		/// </summary>
		public async void GetListEditionsOnPage(ICDVCommand command)
		{
			if (command.Arguments.Count == 0)
			{
				ResponseWithStatus(CDVResponseStatus.JSON_EXCEPTION, command.CallbackIdentifier);
				return;
			}

			string callBackId = command.CallbackIdentifier ?? "";

			int page = Convert.ToInt32(command.Arguments[0]);
			Boolean filterOwned = false, filterFree = false;

			if (command.Arguments.Count > 1)
			{
				filterOwned = Convert.ToBoolean(command.Arguments[1]);
			}

			if (command.Arguments.Count > 2)
			{
				filterFree = Convert.ToBoolean(command.Arguments[2]);
			}

			page *= AppSettings.Get<int>(ConfigType.ReaderViewControllerDraggingPageLowerLimit);
			await RequestEditionListPage(page, filterOwned, filterFree, callBackId, KeyAvailableEditionList, false);
		}

		/// <summary>
		/// While offline, or when the service returns null, the request is retried after three
		/// seconds with no limit on retries. When the public screen comes first and the user is not
		/// logged in, it returns without any reply.
		/// </summary>
		private async Task RequestEditionListPage(int page, Boolean filterOwned, Boolean filterFree, string callbackIdentifier, string jsonKey, Boolean keepCallback = true)
		{
			if (!networkReachabilty.HasInternet())
			{				
				RequestEditionListPageWithDelay(page, filterOwned, filterFree, callbackIdentifier, jsonKey, keepCallback);
				return;
			}

			// Remote list block in public screen state
			if (AppSettings.Get<bool>(ConfigType.UiDisplayPublicScreenFirst))
			{
				if (!await authService.IsLogged())
				{
					return;
				}
			}

			var list = await editionService.LoadEditionList(page, filterFree, filterOwned);
			if (list == null)
			{
				RequestEditionListPageWithDelay(page, filterOwned, filterFree, callbackIdentifier, jsonKey, keepCallback);
				return;				
			}

			Send(list, callbackIdentifier, null, jsonKey, keepCallback);
		}

		/// <summary>
		/// Async void, so each retry runs on its own after the three-second delay and nothing waits
		/// for it.
		/// </summary>
		private async void RequestEditionListPageWithDelay(int page, Boolean filterOwned, Boolean filterFree, string callbackIdentifier, string jsonKey, Boolean keepCallback = true)
		{
			await Task.Delay(3000); 
			await RequestEditionListPage(page, filterOwned, filterFree, callbackIdentifier, jsonKey, keepCallback);
		}

		private object GetSafe(string key, Dictionary<string, object> map)
		{
			if (map.ContainsKey(key))
			{
				return map[key];
			}
			else
			{
				return string.Empty;
			}
		}

		private async void CheckOpenFragments(string json)
		{
			if (string.IsNullOrEmpty(json) || json.Equals("null"))
			{
				return;
			}
			JToken value;
			var jobject = JObject.Parse(json);
			jobject.TryGetValue("page_id", out value);
			if (value != null)
			{
				var pageId = value.Value<string>();
				await Mvx.IoCProvider.Resolve<IConfigManager>().SaveConfig(ConfigType.ArticleStepAnimatedLastPage, pageId);
			}
		}

		/// <summary>
		/// Kept as an entry point for searching user editions.
		/// </summary>
		[Obsolete]
		public async void SearchInEditions(ICDVCommand command)
		{
			await SearchInEditionsWithServiceType(command, ServiceType.SearchInUserEditions);
		}

		/// <summary>
		/// Kept as an entry point for searching user metadata.
		/// </summary>
		[Obsolete]
		public async void SearchInMetadata(ICDVCommand command)
		{
			await SearchInEditionsWithServiceType(command, ServiceType.SearchInUserMetadata);
		}

		/// <summary>
		/// Kept as an entry point for searching store editions.
		/// </summary>
		[Obsolete]
		public async void SearchInStore(ICDVCommand command)
		{
			await SearchInEditionsWithServiceType(command, ServiceType.SearchInStoreEditions);
		}

		public async void SearchInPublicEditions(ICDVCommand command)
		{
			await SearchInEditionsWithServiceType(command, ServiceType.SearchInPublicEditions);
		}

		public async void SearchInUserEditions(ICDVCommand command)
		{
			await SearchInEditionsWithServiceType(command, ServiceType.SearchInUserEditions);
		}

		public async void SearchInStoreEditions(ICDVCommand command)
		{
			await SearchInEditionsWithServiceType(command, ServiceType.SearchInStoreEditions);
		}

		public async void SearchInPublicMetadata(ICDVCommand command)
		{
			await SearchInEditionsWithServiceType(command, ServiceType.SearchInPublicMetadata);
		}

		public async void SearchInUserMetadata(ICDVCommand command)
		{
			await SearchInEditionsWithServiceType(command, ServiceType.SearchInUserMetadata);
		}

		public async void SearchInStoreMetadata(ICDVCommand command)
		{
			await SearchInEditionsWithServiceType(command, ServiceType.SearchInStoreMetadata);
		}

		/// <summary>
		/// All arguments are merged into filters with string values, and each ServiceType is routed
		/// to its search call. A type not listed leaves the list null, which gets ERROR. Results
		/// are sent as a bare array, and afterwards a Search interaction message reports the hit
		/// count.
		/// </summary>
		private async Task SearchInEditionsWithServiceType(ICDVCommand command, ServiceType serviceType)
		{
			if (command.Arguments.Count == 0)
			{
				ResponseWithStatus(CDVResponseStatus.JSON_EXCEPTION, command.CallbackIdentifier);
				return;
			}
            Dictionary<string, object> parameters = GetFiltersDictionary(command); 
			var filters = ConvertDictionary(parameters);
			List<IEditionModel> list = null;
			switch (serviceType)
			{
				case ServiceType.SearchInUserMetadata:
					list = await editionService.SearchInUserMetadata(filters);
					break;
				case ServiceType.SearchInUserEditions:
					list = await editionService.SearchInUserEditions(filters);
					break;
				case ServiceType.SearchInStoreMetadata:
					list = await editionService.SearchInStoreMetadata(filters);
					break;
				case ServiceType.SearchInStoreEditions:
					list = await editionService.SearchInStoreEditions(filters);
					break;
				case ServiceType.SearchInPublicEditions:
					list = await editionService.SearchInPublicEditions(filters);
					break;
				case ServiceType.SearchInPublicMetadata:
					list = await editionService.SearchInPublicMetadata(filters);
					break;
			}

			if (list == null)
			{
				ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier);
				return;
			}

			this.Send(list, command.CallbackIdentifier, null, null);

			IxvelioMessageUserInteraction.Create(IxvelioMessageUserInteractionType.Search, new Dictionary<string, object>
			{
				{ "hits", list.Count }
			})
			.Send();
		}
		/// <summary>
		/// Refreshes the download progress, then pushes [{"id": ..., "progress": ...}] as a bare
		/// array on the progress callback with keepCallback.
		/// </summary>
		private async Task SendEditionProgress(IEditionModel edition)
		{
			if (edition == null || UpdateProgressCallbackId == null)
			{
				return;
			}

			await edition.UpdateDownloadProgress();
			var progressItem = new List<Dictionary<string, object>> { 
				new Dictionary<string, object>{
					{"id", edition.Id}, 
					{"progress", edition.DownloadProgress}
				}
			};

			Send(progressItem, UpdateProgressCallbackId, null, string.Empty, true);
		}

		/// <summary>
		/// Clears the cache and resets the private-category timestamp, so the next UserCategories
		/// call goes remote when online. It then pushes {"invalidateSession": true} to the
		/// update-values callback.
		/// </summary>
		private void AuthServiceOnAuthenticationLogout()
		{
			ClearCache();
			requestedPrivateCategories = DateTime.MinValue;
			Send(true, UpdateValuesCallbackId, null, KeyLogout, true);
		}

		/// <summary>
		/// Chosen over Send&lt;T&gt; for List&lt;IEditionModel&gt; arguments. A null list becomes
		/// empty, and each edition is wrapped in turn. Only non-empty lists are cached, and the
		/// cache stores the JSON from before ExtractAndCacheUri, so a cache hit replays that text
		/// without the extraction step.
		/// </summary>
		private async void Send(List<IEditionModel> list, string callbackId, string cacheKey = null, string jsonKey = "editionList", Boolean keepCallback = false)
		{
			if (list == null)
			{
				list = new List<IEditionModel>();
			}

			var jsonStr = "";
			var editionWrappedList = new List<WrapperEdition>();
			foreach (var ed in list)
			{
				WrapperEdition wrapped = new WrapperEdition();
				await wrapped.Populate(ed);
				editionWrappedList.Add(wrapped);
			}

			if (string.IsNullOrEmpty(jsonKey))
			{
				jsonStr = JsonConvert.SerializeObject(editionWrappedList);
			}
			else
			{
				jsonStr = JsonConvert.SerializeObject(new Dictionary<string, object> { { jsonKey, editionWrappedList } });
			}

			if (!string.IsNullOrEmpty(cacheKey) &&
				!CachedResponse.ContainsKey(cacheKey) &&
				shouldCacheCordovaResponse &&
				list.Count > 0)
			{
				CachedResponse.Add(cacheKey, jsonStr);
			}

			jsonStr = await cacheFileName.ExtractAndCacheUri(jsonStr);

			ResponseWithStatusAsString(CDVResponseStatus.OK, callbackId, jsonStr, keepCallback);
		}
		/// <summary>
		/// Returns without any reply when obj equals default(T) or callbackId is null. That covers
		/// null references, false and 0. An empty collection is not default, so it is sent and,
		/// when a key is given, cached.
		/// </summary>
		private async void Send<T>(T obj, string callbackId, string cacheKey = null, string jsonKey = "editionList", Boolean keepCallback = false)
		{
			if (EqualityComparer<T>.Default.Equals(obj, default(T)) || callbackId == null)
			{
				return;
			}

			string jsonStr;
			if (!string.IsNullOrEmpty(jsonKey))
			{
				jsonStr = JsonConvert.SerializeObject(new Dictionary<string, object> { { jsonKey, obj } });
			}
			else
			{
				jsonStr = JsonConvert.SerializeObject(obj);
			}

			if (!string.IsNullOrEmpty(cacheKey) &&
				!CachedResponse.ContainsKey(cacheKey) &&
				shouldCacheCordovaResponse)
			{
				CachedResponse.Add(cacheKey, jsonStr);
			}

			jsonStr = await cacheFileName.ExtractAndCacheUri(jsonStr);

			ResponseWithStatusAsString(CDVResponseStatus.OK, callbackId, jsonStr, keepCallback);
		}

		public void OpenEditionUsingFixValues(ICDVCommand command)
		{ }

		public void RegisterRedirect(ICDVCommand command)
		{ }

		public void Initialize()
		{ }

		/// <summary>
		/// Only stores the callback id. The answer arrives later, through RiseShelfViewAppear.
		/// </summary>
		public void ShelfViewAppear(ICDVCommand command)
		{
			ShelfViewAppearIdentifier = command.CallbackIdentifier;
		}

		/// <summary>
		/// Only stores the callback id. The answer arrives later, through RiseShelfViewDisappear.
		/// </summary>
		public void ShelfViewDisappear(ICDVCommand command)
		{
			ShelfViewDisappearIdentifier = command.CallbackIdentifier;
		}

		/// <summary>
		/// Answers with keepCallback true so the page is notified on every appearance, not just the
		/// first.
		/// </summary>
		void RiseShelfViewAppear()
		{
			if (string.IsNullOrEmpty(ShelfViewAppearIdentifier))
			{
				return;
			}
			ResponseWithStatus(CDVResponseStatus.OK, ShelfViewAppearIdentifier, true);
		}

		/// <summary>
		/// Answers with keepCallback true so the page is notified on every disappearance.
		/// </summary>
		void RiseShelfViewDisappear()
		{
			if (string.IsNullOrEmpty(ShelfViewDisappearIdentifier))
			{
				return;
			}
			ResponseWithStatus(CDVResponseStatus.OK, ShelfViewDisappearIdentifier, true);
		}

		[Obsolete]
		public void OpenWebPlayer(ICDVCommand command)
		{ }

		public void Highlights(ICDVCommand command)
		{
			SendHighLights(command.CallbackIdentifier);
		}

		/// <summary>
		/// The id is read first from {"id": n}, then from a plain number. If both give 0, the
		/// argument is split on commas, so "17,epub" removes epub highlight 17, and text without
		/// "epub" removes nothing. The complete highlight list is sent afterwards.
		/// </summary>
		public async void RemoveHighlight(ICDVCommand command)
		{
			if (command?.Arguments?.Count == 0)
			{
				ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier);
				return;
			}

			var id = 0;

			try
			{
				id = JObject.Parse(command.Arguments[0])["id"].Value<int>();
			}
			catch (Exception e)
			{
				log.Debug(e);
			}

			if (id == 0)
			{
				try
				{
					id = Convert.ToInt32(command.Arguments[0]);

				}
				catch (Exception e)
				{
					log.Debug(e);
				}
			}

			if (id == 0)
			{
				var args = command.Arguments[0].Split(',').ToList();
				var highlightId = args[0];
				if (args.Count > 1 && args[1] == "epub")
				{
					try
					{
						await highlightEpubService.RemoveHighLightById(Convert.ToInt32(highlightId));
					}
					catch (Exception e)
					{
						log.Debug(e);
					}
				}
			}
			else
			{
				await highlightService.RemoveHighLight(id);
			}

			SendHighLights(command.CallbackIdentifier);
		}

		/// <summary>
		/// PDF highlights are listed first and epub highlights after them, all wrapped in
		/// WrapperHighlight under the "highlights" key.
		/// </summary>
		private async void SendHighLights(string callback, Boolean keepCallback = false)
		{
			var models = await highlightService.Models();
			var epubModels = await highlightEpubService.Models();
			var result = new List<WrapperHighlight>();
			foreach (var model in models)
			{
				var wrapper = new WrapperHighlight();
				await wrapper.Populate(model);
				result.Add(wrapper);
			}
			foreach (var model in epubModels)
			{
				var wrapper = new WrapperHighlight();
				await wrapper.Populate(model);
				result.Add(wrapper);
			}

			Send(result, callback, null, KeyHighlights, keepCallback);
		}

		/// <summary>
		/// Argument 0 is the edition id. An edition missing locally has its id saved to
		/// EditionMissingId and is fetched remotely; if that fails, ERROR is sent. Any exception is
		/// reported as ERROR with its message.
		/// </summary>
		public async void OpenEdition(ICDVCommand command)
		{

			try
			{
				int editionId = Convert.ToInt32(command.Arguments[0]);
                IEditionModel edition = await editionService.GetEdition(editionId);

				if (edition == null)
				{
					await configManager.SaveConfig(ConfigType.EditionMissingId, editionId.ToString());
					edition = await editionService.RemotePrivateEdition(editionId);
					if (edition == null)
					{
						ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier);
						return;
					}
				}

				ReaderViewArguments readerViewArguments = null;
				if (command.Arguments.Count > 1)
                {
                    // Optional argument 1 holds JSON options. "filterSections" restricts the
                    // reader to the listed sections, and "page_id" sets where reading starts.
                    var options = JsonConvert.DeserializeObject<Dictionary<string, object>>(command.Arguments[1]);
                    if(options?.ContainsKey("filterSections") == true)
                    {
                        List<string> sections = (options["filterSections"] as Newtonsoft.Json.Linq.JArray).ToObject<List<string>>();
                        readerViewArguments = this.shelfService.BuildOpenEditionArguments(editionId, filterSections: sections);
                    }

    				if (options?.ContainsKey("page_id") == true)
    				{
    					string pageId = options["page_id"] as string;
    					if (edition.ContentType == ContentType.Epub)
    					{
    						// For epub, page_id is "index,percent". For example, "12,0.4" sets the
    						// last-read page to 12 with progress 0.4. Other editions store page_id
    						// as the last article page.
    						var pageInfo = pageId.Split(',').ToList();
    						var page = pageInfo[0];
    						var percentPosition = pageInfo[1];
    						var lastRead = await Mvx.IoCProvider.Resolve<IEpubService>().LastRead(edition).ConfigureAwait(false);
    						lastRead.PageIndex = Convert.ToInt32(page);
    						lastRead.PageContentProgress = Convert.ToSingle(percentPosition);
    						await lastRead.Update().ConfigureAwait(false);
    					}
    					else
    					{
    						await Mvx.IoCProvider.Resolve<IConfigManager>().SaveConfig(ConfigType.ArticleStepAnimatedLastPage, pageId).ConfigureAwait(false);
    					}
    				}
                }

				// The default open arguments are used when no section filter was given.
				if (readerViewArguments == null)
				{
					readerViewArguments = this.shelfService.BuildOpenEditionArguments(editionId);
				}

				shelfService.OpenEdition(readerViewArguments);

				ResponseWithStatusAsString(CDVResponseStatus.OK, command.CallbackIdentifier, "{}");
			}
			catch (Exception e)
			{
				ResponseWithStatusAsString(CDVResponseStatus.ERROR, command.CallbackIdentifier, e.Message);

			}
		}

		/// <summary>
		/// Method that allow to open a edition using a custom domain.
		/// </summary>
		/// <param name="command">Command.</param>
		public async void OpenEditionWithCustomDomain(ICDVCommand command)
		{
			if (command.Arguments.Count == 0)
			{
				ResponseWithStatus(CDVResponseStatus.JSON_EXCEPTION, command.CallbackIdentifier);
				return;
			}

			string domain = null;
			string thumb = null;
			int editionId = 0;

			try
			{
				// Argument 0 is JSON with "domain", "editionId" and an optional "thumb". Parse
				// errors leave the defaults, and the check below then answers ERROR.
				var dict = JsonConvert.DeserializeObject<Dictionary<string, object>>(command.Arguments[0]);
				domain = dict["domain"] as string;
				editionId = Convert.ToInt32(dict["editionId"]);
				thumb = dict["thumb"] as string;
			}
			catch (Exception) { }

			if (string.IsNullOrEmpty(domain) || editionId == 0)
			{
				ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier);
				return;
			}

            // The edition is created if needed, its content URL is overwritten and saved before
            // opening. For example, domain D with id 7 gives
            // D/richReader/getEditionXml?editionId=7&device=IPAD.
            var edition = await editionService.GetOrCreateEdition(editionId);;
			string xmlUrl = string.Format("{0}/richReader/getEditionXml?editionId={1}&device=IPAD", domain, editionId);

			edition.ContentUrl = xmlUrl;

			if (!string.IsNullOrEmpty(thumb))
			{
				edition.ThumbUri = thumb;
			}
			await edition.Update();

			var arguments = this.shelfService.BuildOpenEditionArguments(editionId);
			shelfService.OpenEdition(arguments);

			ResponseWithStatusAsString(CDVResponseStatus.OK, command.CallbackIdentifier, "{}");
		}

		/// <summary>
		/// Opens a learning activity: the arguments are the edition id, the activity id and the
		/// activity's domain, and the legacy learning service opens its edition.
		/// </summary>
		public async void OpenActivity(ICDVCommand command)
		{
			try
			{
				int editionId = Convert.ToInt32(command.Arguments[0]);
				int activityId = Convert.ToInt32(command.Arguments[1]);
				var opened = await Mvx.IoCProvider.Resolve<LearningServiceLegacy>().OpenActivity(editionId, activityId, command.Arguments[2]);

				// OK only when the learning service reports the activity as opened; otherwise
				// ERROR. Both replies carry "{}".
				ResponseWithStatusAsString(opened ? CDVResponseStatus.OK : CDVResponseStatus.ERROR, command.CallbackIdentifier, "{}");
			}
			catch (Exception e)
			{
				ResponseWithStatusAsString(CDVResponseStatus.ERROR, command.CallbackIdentifier, e.Message);
			}
		}

		/// <summary>
		/// Opens the edition of a fragment, given the fragment's id as GetEditionFragments sent it;
		/// the reader's access checks decide which of its pages can be read.
		/// </summary>
		public async void OpenEditionFragment(ICDVCommand command)
		{
			try
			{
				int fragmentId = Convert.ToInt32(command.Arguments[0]);
				// The fragment is matched by ServerId, and its parent edition, taken from
				// EditionFK, is the one opened.
				var fragment = await repository.QueryFirst<EditionFragmentModel>(it => it.ServerId == fragmentId);
				if (fragment == null)
				{
					ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier);
					return;
				}

				shelfService.OpenEdition(this.shelfService.BuildOpenEditionArguments(fragment.EditionFK));

				ResponseWithStatusAsString(CDVResponseStatus.OK, command.CallbackIdentifier, "{}");
			}
			catch (Exception e)
			{
				ResponseWithStatusAsString(CDVResponseStatus.ERROR, command.CallbackIdentifier, e.Message);
			}
		}

		/// <summary>
		/// Argument 0 is an edition id that is looked up locally only. The reply is one wrapped
		/// edition under "editionList"; an unparsable id or unknown edition gets ERROR.
		/// </summary>
		public async void GetLocalEdition(ICDVCommand command)
		{
			if (command.Arguments.Count == 0)
			{
				ResponseWithStatus(CDVResponseStatus.JSON_EXCEPTION, command.CallbackIdentifier);
				return;
			}

			var idObj = command.Arguments[0];
			int id = 0;

			try
			{
				id = Convert.ToInt32(idObj);					   
			}
			catch (Exception)
			{
				ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier);
				return;
			}

			var edition = await editionService.GetEdition(id).ConfigureAwait(false);
			if (edition == null)
			{
				ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier);
				return;
			}

			var wrappedEdition = new WrapperEdition();
			await wrappedEdition.Populate(edition);
			Send(wrappedEdition, command.CallbackIdentifier, null, KeyEditionList);
		}
		#region Cache
		/// <summary>
		/// The key is the calling method's name followed by each argument, joined with '-'. For
		/// example, GetEditionsByCategory with ["5","2"] gives "GetEditionsByCategory-5-2".
		/// GetCategories reaches this through UserCategories, so both share the "UserCategories"
		/// entries.
		/// </summary>
		private string GenerateCacheKey(ICDVCommand command, [CallerMemberName] string methodName = "")
		{
			string key = methodName;
			command.Arguments.ForEach(m => key = key + '-' + m);
			return key;
		}

		/// <summary>
		/// Token of the current ClearCache chain. A newer call overwrites it, which stops the older
		/// chain.
		/// </summary>
		private int clearCacheHash = 0;
		/// <summary>
		/// Clears at once, then after ten minutes clears again and schedules itself, unless a newer
		/// call replaced the token. For example, a chain started at t=0 and another at t=4 leave
		/// only the second running: the first stops at t=10, and the second clears again at t=14.
		/// </summary>
		private async void ClearCache()
		{
			int hash = DateTime.Now.GetHashCode();
			clearCacheHash = hash;
			CachedResponse.Clear();
			await Task.Delay(TimeSpan.FromMinutes(10));
			if (hash != clearCacheHash)
			{
				return;
			}
			ClearCache();
		}
		#endregion

		/// <summary>
		/// Argument 0 is JSON with a "route" value appended to the shelf's local template path,
		/// which then opens externally. Success sends no reply; any failure answers ERROR.
		/// </summary>
		public async void ShowRoute(ICDVCommand command)
		{
			try
			{
				dynamic prms = JsonConvert.DeserializeObject<dynamic>(command.Arguments[0]);
				var url = await Mvx.IoCProvider.Resolve<ITemplateService>().ShelfLocalPath();
				url = url + prms.route;
				deviceInfo.OpenExternalUrl(url, true);
			}
			catch
			{
				ResponseWithStatus(CDVResponseStatus.ERROR, command.CallbackIdentifier);
			}
		}
		#endregion
	}
}
