/*
 * Configures a generic background sync task for annotation pins. Setup stores the config manager
 * and resolves the URL and edition services into static properties, then gives the task a
 * five-minute interval, a readiness check, request builders for create, update, delete and read,
 * and filters that pick which local records go to each request. Each builder fills a download-args
 * object with a URL made from the service domain and, except for read, the edition's ISBN. Create
 * and update also add the pin body, page and coordinates. Setup must run before any callback,
 * because the callbacks read those static properties.
 */
namespace IxriTia.Setup
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using CyriLia.Framework.Config;
    using CyriLia.Framework.Manager.BridgeServices.Wrappers;
    using CyriLia.Framework.Manager.Edition;
    using CyriLia.Framework.Manager.Tasks;
    using CyriLia.Framework.Model;
    using CyriLia.Framework.Net;
    using CyriLia.Framework.Utilities.Enum;
    using Newtonsoft.Json;
    using Wrapper;

    [Preserve]
    public class LibraryAnnotationsSetup
    {
        /// <summary>
        /// Static state shared by every callback; it is assigned only in Setup.
        /// </summary>
        private static IConfigManager ConfigManager { get; set; }

        private static IUrlService UrlService { get; set; }

        private static IEditionService EditionService { get; set; }

        public static void Setup(IConfigManager config, IGenericTaskSync<IAnnotationModel, LibraryAnnotationsWrapper> sync)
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
            // A record is updated only when it changed after its last sync, already has a server
            // id, and is not marked deleted.
            sync.ExpressionUpdateData = r => r.LastUpdate > r.LastSync && r.ServerId != 0 && r.Deleted == false;
            // A ServerId of 0 means the server has never stored the record, so it is created
            // rather than updated.
            sync.ExpressionCreateData = r => r.ServerId == 0 && r.Deleted == false;
            // Deleted records with ServerId 0 match none of the three filters, so they are never
            // sent.
            sync.ExpressionDeleteData = r => r.Deleted && r.ServerId != 0;
        }

        /// <summary>
        /// The service info and its URL are resolved again on every call, so each request builder
        /// does two awaits to get the base address.
        /// </summary>
        private static async Task<string> Domain() => await (await UrlService.ServiceInfo(ServiceType.Notelet).ConfigureAwait(false)).Url().ConfigureAwait(false);

        /// <summary>
        /// Sync proceeds only when the configured server type is Open.
        /// </summary>
        private static async Task<bool> ReadyRequest() => await ConfigManager.GetValue<ServerType>(ConfigType.ServerPath, true) == ServerType.Open;

        private static async Task<bool> CreateRequest(IDownloadArgs args, IAnnotationModel model)
        {
            var edition = await model.Edition().ConfigureAwait(false);
            // For example, ISBN 123 gives "<domain>/users/publications/123/pins.json".
            args.Url = await Domain() + "/users/publications/" + edition.Isbn + "/pins.json";
            args.Method = DownloadMethod.POST;
            await FillArguments(args, model).ConfigureAwait(false);
            return true;
        }

        private static async Task<bool> DeleteRequest(IDownloadArgs args, IAnnotationModel model)
        {
            var edition = await model.Edition().ConfigureAwait(false);
            args.Url = $"{await Domain()}/users/publications/{edition.Isbn}/pins/{model.ServerId}.json";
            args.Method = DownloadMethod.DELETE;
            return true;
        }

        private static async Task<bool> UpdateRequest(IDownloadArgs args, IAnnotationModel model)
        {
            var edition = await model.Edition().ConfigureAwait(false);
            args.Url = $"{await Domain()}/users/publications/{edition.Isbn}/pins/{model.ServerId}.json";
            args.Method = DownloadMethod.PUT;
            await FillArguments(args, model).ConfigureAwait(false);
            return true;
        }

        private static async Task<bool> ReadRequest(IDownloadArgs args)
        {
            // Read has no edition in its path and fetches the user's pins across all publications.
            args.Url = await Domain() + "/users/pins.json";
            return true;
        }

        private static async Task FillArguments(IDownloadArgs args, IAnnotationModel model)
        {
            args.AddParameter("pin[body]", model.Content);
            args.AddParameter("pin[page]", model.PageSetId);
            var x = model.StartPosition.X;
            var y = model.StartPosition.Y;
            // Percentage positions are divided by 100, so 25 is sent as 0.25.
            if (model.StartPosition.Percentage)
            {
                // convert to 0.0 and 1.0 data
                args.AddParameter("pin[x]", ConvertToServerFormat(x));
                args.AddParameter("pin[y]", ConvertToServerFormat(y));
            }
            else
            {
                // When both center values are 0, the raw X and Y are sent. Otherwise the center
                // values are sent unchanged.
                if (model.CenterXInPercent == 0 && model.CenterYInPercent == 0)
                {
                    args.AddParameter("pin[x]", x);
                    args.AddParameter("pin[y]", y);
                }
                else
                {
                    args.AddParameter("pin[x]", model.CenterXInPercent);
                    args.AddParameter("pin[y]", model.CenterYInPercent);
                }
            }

            var credential = await model.CredentialLevel();
            // Without a credential, the request goes out with no Authorization header.
            if (credential == null)
            {
                return;
            }

            // The header value is the token type followed directly by the token.
            args.AddParameter("Authorization", credential.TokenType + credential.Token, ParameterType.Header);
        }

        public static float ConvertToServerFormat(float percent)
        {
            // For example, 50 becomes 0.5.
            return percent / 100;
        }

        private static async Task<bool> PreInsertData(List<LibraryAnnotationsWrapper> wrappers)
        {
            // map all edition and collect for download
            var editions = new List<IEditionModel>();
            var annotations = new List<LibraryAnnotationsWrapper>();
            foreach (var annotation in wrappers)
            {
                // Wrappers with neither X nor Y above 0 are dropped, but their editions are still
                // collected below.
                if (annotation.X > 0 || annotation.Y > 0)
                {
                    annotations.Add(annotation);
                }

                var wrapper = DataSync.InstanceService.Resolve<IWrapperEdition>();
                // The publication is reserialized with a fixed date format so the edition wrapper
                // can parse it.
                await wrapper.Populate(JsonConvert.SerializeObject(annotation.Publication,
                    Formatting.None,
                    new JsonSerializerSettings() { DateFormatString = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.FFFFFFFK" }));
                var edition = await wrapper.Result();
                if (edition == null)
                {
                    continue;
                }

                editions.Add(edition);
            }

            // The list is changed in place, so the caller sees only the kept wrappers.
            wrappers.Clear();
            wrappers.AddRange(annotations);

            // Editions are synchronized for every wrapper that yielded one, including the dropped
            // wrappers.
            await EditionService.SynchronizeEditions(editions, false).ConfigureAwait(false);
            return true;
        }
    }
}
