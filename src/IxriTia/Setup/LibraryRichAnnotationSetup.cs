/*
 * Configures a generic sync task for rich annotations. Setup stores the config manager, resolves
 * the URL and edition services into static properties, then attaches request builders, a
 * pre-insert step and record filters to the sync object. Create, update and delete build REST URLs
 * from the service domain, the edition's Isbn and the model's ServerId, and create and update also
 * add form parameters and an authorization header. The pre-insert step keeps only downloaded
 * wrappers that have SVG content and synchronizes their publications as editions. Setup must run
 * before any callback, because every callback reads the static properties it assigns.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using IxriTia.Wrapper;
using CyriLia.Framework.Config;
using CyriLia.Framework.Manager.BridgeServices.Wrappers;
using CyriLia.Framework.Manager.Edition;
using CyriLia.Framework.Manager.Tasks;
using CyriLia.Framework.Model;
using CyriLia.Framework.Net;
using CyriLia.Framework.Utilities.Enum;
using System.Linq.Expressions;
using Newtonsoft.Json;

namespace IxriTia.Setup
{
    [Preserve]
    public class LibraryRichAnnotationSetup
    {
        /// <summary>
        /// Shared by all callbacks and assigned only in Setup; a callback run before Setup would
        /// hit a null reference.
        /// </summary>
        private static IConfigManager ConfigManager { get; set; }
        private static IUrlService UrlService { get; set; }
        private static IEditionService EditionService { get; set; }
        
        public static void Setup(IConfigManager config, IGenericTaskSync<IRichAnnotationModel, LibraryRichAnnotationsWrapper> sync)
        {
            ConfigManager = config;
            UrlService = DataSync.InstanceService.Resolve<IUrlService>();
            EditionService = DataSync.InstanceService.Resolve<IEditionService>();

            sync.Interval = TimeSpan.FromMinutes(5);
            sync.WrapperPreInsert = PreInsertData;
            sync.CreateRequest = CreateRequest;
            sync.DeleteRequest = DeleteRequest;
            sync.UpdateRequest = UpdateRequest;
            sync.ReadRequest = ReadRequest;
            sync.ReadyRequest = ReadyRequest;
            sync.ExpressionAllData = r => r.Version == 1;
            // A record matches when it was edited after its last sync and already has a server id;
            // for example, LastUpdate 10:05, LastSync 10:00 and ServerId 42 qualifies.
            sync.ExpressionUpdateData = r => r.Version == 1 && r.LastUpdate > r.LastSync && r.ServerId != 0 && r.Deleted == false && r.EditMode == false && r.SvgContent != null;
            // A nonzero ServerId moves a record out of this filter and into the update filter.
            sync.ExpressionCreateData = r => r.Version == 1 && r.ServerId == 0 && !r.Deleted && r.EditMode == false && r.SvgContent != null;
            // A deleted record whose ServerId is still 0 matches none of the create, update or
            // delete filters.
            sync.ExpressionDeleteData = r => r.Version == 1 && r.Deleted && r.ServerId != 0 && r.SvgContent != null;
        }

        private static async Task<string> Domain()
        {
            var service = await UrlService.ServiceInfo(ServiceType.CyriLia).ConfigureAwait(false);
            return await service.Url().ConfigureAwait(false);
        }

        private static async Task<bool> ReadyRequest()
        {
            // Returns true only when the configured server type is Production.
            var serverType = await ConfigManager.GetValue<ServerType>(ConfigType.ServerType, true);
            return serverType == ServerType.Production;
        }

        private static async Task<bool> CreateRequest(IDownloadArgs args, IRichAnnotationModel model)
        {
            var edition = await model.Edition().ConfigureAwait(false);
            // No server id exists yet, so the POST targets the edition's pins collection rather
            // than a single pin.
            args.Url = await Domain() + "/users/publications/" + edition.Isbn + "/pins.json";
            args.Method = DownloadMethod.POST;
            await FillArguments(args, model).ConfigureAwait(false);
            return true;
        }

        private static async Task<bool> DeleteRequest(IDownloadArgs args, IRichAnnotationModel model)
        {
            var edition = await model.Edition().ConfigureAwait(false);
            // FillArguments is not called here, so a delete sends no form parameters and no
            // Authorization header.
            args.Url = String.Format("{0}/users/publications/{1}/pins/{2}.json", await Domain(), edition.Isbn, model.ServerId);
            args.Method = DownloadMethod.DELETE;
            return true;
        }

        private static async Task<bool> UpdateRequest(IDownloadArgs args, IRichAnnotationModel model)
        {
            var edition = await model.Edition().ConfigureAwait(false);
			args.Url = String.Format("{0}/users/publications/{1}/pins/{2}.json", await Domain(), edition.Isbn, model.ServerId);
            args.Method = DownloadMethod.PUT;
            await FillArguments(args, model).ConfigureAwait(false);
            return true;
        }

        private static async Task<bool> ReadRequest(IDownloadArgs args)
        {
            args.Url = await Domain() + "/users/pins.json";
            return true;
        }

        private static async Task FillArguments(IDownloadArgs args, IRichAnnotationModel model)
        {
            // Body, x and y are always sent as fixed empty or zero values; only the page and SVG
            // come from the model.
            args.AddParameter("pin[body]", "");
            args.AddParameter("pin[x]", 0);
            args.AddParameter("pin[y]", 0);
            args.AddParameter("pin[page]", model.PageSetId);
            args.AddParameter("pin[svg_content]", model.SvgContent);

            var credential = await model.CredentialLevel();
            // Without a credential the request still goes out, just without an Authorization
            // header.
            if (credential == null)
                return;

            // The token type and token are joined directly, with no separator added.
            args.AddParameter("Authorization", credential.TokenType + credential.Token, ParameterType.Header);
        }

        private static async Task<bool> PreInsertData(List<LibraryRichAnnotationsWrapper> wrappers)
        {
            List<IEditionModel> editionsToSync = new List<IEditionModel>();
            List<LibraryRichAnnotationsWrapper> annotationsToSync = new List<LibraryRichAnnotationsWrapper>();

            foreach (var wrapper in wrappers)
            {
                // Wrappers without SVG are dropped from the result, but their publications are
                // still turned into editions below.
                if(!string.IsNullOrEmpty(wrapper.SvgContent))
                    annotationsToSync.Add(wrapper);
                
                // Re-serializes the publication to JSON with an ISO 8601 style date format and
                // feeds it to a newly resolved edition wrapper; a null result is skipped.
                var data = JsonConvert.SerializeObject(wrapper.Publication, Formatting.None, new JsonSerializerSettings { DateFormatString = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.FFFFFFFK" });  
                var wrapperEdition = DataSync.InstanceService.Resolve<IWrapperEdition>();
                await wrapperEdition.Populate(data);
                var edition = await wrapperEdition.Result();
                if (edition != null)
                    editionsToSync.Add(edition);
            }

            // The caller's list is changed in place, so afterwards it holds only the wrappers that
            // have SVG.
            wrappers.Clear();
            wrappers.AddRange(annotationsToSync);
            
            await EditionService.SynchronizeEditions(editionsToSync, false).ConfigureAwait(false);
            return true;
        }
    }
}
