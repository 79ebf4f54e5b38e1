/*
 * Configures a generic sync task for EPUB highlights by giving it static request builders and
 * record filters. Setup must run first, because it stores the config manager that ReadyRequest
 * reads and assigns every callback the sync uses. Each builder sets a URL and HTTP method on the
 * passed download arguments and returns true. Create and update also add the highlight fields and
 * an auth header, while the two expressions pick which local records are posted as new and which
 * are sent as edits.
 */
using System;
using System.Linq.Expressions;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;
using IxriTia.Wrapper;
using CyriLia.Framework.Config;
using CyriLia.Framework.Manager.Tasks;
using CyriLia.Framework.Model;
using CyriLia.Framework.Net;

namespace IxriTia.Setup
{
    [Preserve]
    public class ApiHighlightsEpubSetup
    {
        private static string Api => Util.ApiHost("https://api.ebook-sync.example/user/v1.1/highlights/epub");

        private static IConfigManager ConfigManager { get; set; }

        public static void Setup(IConfigManager config, IGenericTaskSync<IHighlightEpubModel, ApiHighlightsEpubWrapper> sync)
        {
            ConfigManager = config;
            sync.Interval = TimeSpan.FromMinutes(5);
            sync.CreateRequest = CreateRequest;
            sync.DeleteRequest = DeleteRequest;
            sync.UpdateRequest = UpdateRequest;
            sync.ReadRequest = ReadRequest;
            sync.ReadyRequest = ReadyRequest;
            // A record already on the server is sent as an update only when its local change is
            // newer than its last sync, and it waits while in edit mode.
            sync.ExpressionUpdateData = r => r.LastUpdate > r.LastSync && r.ServerId != 0 && r.Deleted == false && r.EditMode == false;
            // A zero ServerId marks a highlight that was never uploaded. It also needs a linked
            // edition, because CreateRequest builds its URL from that edition's Uid.
            sync.ExpressionCreateData = r => r.ServerId == 0 && !r.Deleted && r.EditionFk != 0 && r.EditMode == false;
        }

        private static async Task<bool> ReadyRequest()
        {
            return await ConfigManager.GetValue<bool>(ConfigType.Highlight, true);
        }

        private static async Task<bool> CreateRequest(IDownloadArgs args, IHighlightEpubModel model)
        {
            var edition = await model.Edition().ConfigureAwait(false);
            args.Url = Api + "/content/" + edition.Uid;
            args.Method = DownloadMethod.POST;
            await FillArguments(args, model).ConfigureAwait(false);
            return true;
        }

        private static async Task<bool> DeleteRequest(IDownloadArgs args, IHighlightEpubModel model)
        {
            // Delete and update address the server copy by ServerId, so they apply only to records
            // already created remotely.
            args.Url = Api + "/" + model.ServerId;
            args.Method = DownloadMethod.DELETE;
            return true;
        }

        private static async Task<bool> UpdateRequest(IDownloadArgs args, IHighlightEpubModel model)
        {
            args.Url = Api + "/" + model.ServerId;
            args.Method = DownloadMethod.PUT;
            await FillArguments(args, model).ConfigureAwait(false);
            return true;
        }

        private static Task<bool> ReadRequest(IDownloadArgs args)
        {
            args.Url = Api;
            return Task.FromResult(true);
        }

        private static async Task FillArguments(IDownloadArgs args, IHighlightEpubModel model)
        {
            args.AddParameter("chapter_index", model.ChapterIndex);
            args.AddParameter("content_reference", model?.ReferenceContent);
            args.AddParameter("content_user", model?.UserContent);
            args.AddParameter("mark_color", model?.Color);
            args.AddParameter("start_position", model?.StartPosition);
            args.AddParameter("end_position", model?.EndPosition);
            var credential = await model.CredentialLevel();
            // Without a credential the body parameters are still sent, but no Authorization header
            // is added.
            if (credential == null) return;
            args.AddParameter("Authorization", credential.TokenType + credential.Token, ParameterType.Header);
        }
    }
}
