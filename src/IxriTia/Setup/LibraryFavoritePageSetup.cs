/*
 * Configures a generic sync task for favorite pages. Setup stores the configuration and resolves
 * the services into static properties, then hands the task its interval, row filters and
 * callbacks. The create, delete and read callbacks build HTTP requests against the sync domain,
 * and ReadyRequest gates whether syncing runs at all. PreInsertData turns downloaded publications
 * into edition models before insertion. Setup must run before any callback fires, because every
 * callback reads the static properties it sets.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CyriLia.Framework.Config;
using CyriLia.Framework.Manager.BridgeServices.Wrappers;
using CyriLia.Framework.Manager.Edition;
using CyriLia.Framework.Manager.Tasks;
using CyriLia.Framework.Model;
using CyriLia.Framework.Net;
using CyriLia.Framework.Utilities.Enum;
using IxriTia.Wrapper;

namespace IxriTia.Setup
{
    /// <summary>
    ///     Configures the sync task for the favorite pages of the library.
    /// </summary>
    [Preserve]
    public class LibraryFavoritePageSetup
    {
        /// <summary>
        /// Static, so they are shared by every sync task set up through this class; a later Setup
        /// call replaces them for all callbacks.
        /// </summary>
        private static IConfigManager ConfigManager { get; set; }
        private static IUrlService UrlService { get; set; }
        /// <summary>
        ///     Manage editions
        /// </summary>
        private static IEditionService EditionService { get; set; }

        public static void Setup(IConfigManager config, IGenericTaskSync<IFavoritePageModel, LibraryFavoritesPageWrapper> sync)
        {
            ConfigManager = config;

            UrlService = DataSync.InstanceService.Resolve<IUrlService>();
            EditionService = DataSync.InstanceService.Resolve<IEditionService>();

            // Update Interval
            sync.Interval = TimeSpan.FromMinutes(5);

            // The task invokes these delegates; Setup only registers them and starts no request
            // itself.
            sync.WrapperPreInsert = PreInsertData;
            sync.CreateRequest = CreateRequest;
            sync.DeleteRequest = DeleteRequest;
            sync.UpdateRequest = UpdateRequest;
            sync.ReadRequest = ReadRequest;
            // Ready Request
            sync.ReadyRequest = ReadyRequest;

            // get all models changed since the last sync and not deleted
            sync.ExpressionCreateData = m => m.LastUpdate > m.LastSync && m.Deleted == false;

            // get all models changed since the last sync and deleted
            sync.ExpressionDeleteData = m => m.LastUpdate > m.LastSync && m.Deleted == true;

            // get all models that have id < 0
            sync.ExpressionUpdateData = m => m.Id < 0;

        }

        private static async Task<string> Domain()
        {
            // The service info is looked up again on every request, so a changed sync URL takes
            // effect without calling Setup again.
            var info = await UrlService.ServiceInfo(ServiceType.RemoteEndSync).ConfigureAwait(false);
            return await info.Url().ConfigureAwait(false);
        }

        private static async Task<bool> ReadyRequest()
        {
            var ready = await ConfigManager.GetValue<bool>(ConfigType.RemoteEndFavorite, true);
            var serverType = await ConfigManager.GetValue<ServerType>(ConfigType.RemoteEndInUsed, true);
            // Both conditions must hold: with the favorite flag on but any other server type in
            // use, the sync is reported as not ready.
            return ready && serverType == ServerType.ProductionFifthCore;
        }

        private static async Task<bool> CreateRequest(IDownloadArgs args, IFavoritePageModel model)
        {
            var edition = await model.Edition().ConfigureAwait(false);
            // For an edition with ISBN 123 and domain D, the URL becomes
            // D/users/publications/123/favorites.json.
            args.Url = $"{await Domain()}/users/publications/{edition.Isbn}/favorites.json";
            args.Method = DownloadMethod.POST;
            await FillArguments(args, model).ConfigureAwait(false);
            return true;
        }

        private static async Task<bool> DeleteRequest(IDownloadArgs args, IFavoritePageModel model)
        {
            var edition = await model.Edition().ConfigureAwait(false);
            // Needs the ServerId assigned by the server; the model's local Id is not used in the
            // URL.
            args.Url = $"{await Domain()}/users/publications/{edition.Isbn}/favorites/{model.ServerId}.json";
            args.Method = DownloadMethod.DELETE;
            return true;
        }

        private static Task<bool> UpdateRequest(IDownloadArgs args, IFavoritePageModel model)
        {
            return Task.FromResult(true);
        }

        private static async Task<bool> ReadRequest(IDownloadArgs args)
        {
            args.Url = $"{await Domain()}/users/favorites.json";
            return true;
        }

        private static async Task FillArguments(IDownloadArgs args, IFavoritePageModel model)
        {
            // The page set goes in the query string as favorite[page], not in the request body.
            args.AddParameter("favorite[page]", model.PageSetId, ParameterType.QueryString);
            
            var credential = await model.CredentialLevel();

            // Without a credential the request is sent with no Authorization header.
            if (credential == null)
                return;
            // The token type and token are joined directly, with no separator added here.
            args.AddParameter("Authorization", credential.TokenType + credential.Token, ParameterType.Header);
        }

        private static async Task<bool> PreInsertData(List<LibraryFavoritesPageWrapper> wrappers)
        {
            var editions = new List<IEditionModel>();
            foreach (var wrapper in wrappers)
            {
                // The format keeps up to seven fraction digits, drops trailing zeros, and appends
                // the time zone, so dates reach the edition wrapper as ISO 8601 text.
                var jsonEdition = JsonConvert.SerializeObject(wrapper.Publication,
                    Formatting.None, new JsonSerializerSettings
                    {
                        DateFormatString = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.FFFFFFFK"
                    });
                // A new wrapper is resolved for each publication, so results from one item do not
                // carry into the next.
                var editionWrapper = DataSync.InstanceService.Resolve<IWrapperEdition>();
                await editionWrapper.Populate(jsonEdition);
                var model = await editionWrapper.Result();
                // Publications that yield no model are skipped, and the rest are still
                // synchronized.
                if (model == null)
                    continue;
                editions.Add(model);
            }

            // All editions are synchronized in a single call after the loop, and the method
            // reports success afterwards.
            await EditionService.SynchronizeEditions(editions, false).ConfigureAwait(false);
            return true;
        }
    }
}
