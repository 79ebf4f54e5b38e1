/*
 * Prepares the PDF-highlight sync task in the same way as the favourites setup. Setup stores the
 * config manager, sets a five-minute interval, attaches the request builders, and sets only the
 * create and update selection predicates. ReadyRequest depends only on the highlight-PDF sync
 * flag. FillArguments takes every body value from the highlight model itself, rather than from a
 * loaded page or edition.
 */
using System;
using System.Threading.Tasks;

using CyriLia.Framework.Config;
using CyriLia.Framework.Model;
using CyriLia.Framework.Manager.Tasks;
using CyriLia.Framework.Net;
using IxriTia.Wrapper;

namespace IxriTia.Setup
{
	[Preserve]
	public class ApiHighlightsPdfSetup
	{
		static string Api => Util.ApiHost("https://api.reader.example/user/v1.1/highlights/pdf");

		static IConfigManager ConfigManager { get; set; }

		public static void Setup(IConfigManager config, IGenericTaskSync<IHighlightPdfModel, ApiHighlightsPdfWrapper> sync)
		{
			ConfigManager = config;
			sync.Interval = System.TimeSpan.FromMinutes(5);
			sync.CreateRequest = CreateRequest;
			sync.DeleteRequest = DeleteRequest;
			sync.UpdateRequest = UpdateRequest;
			sync.ReadRequest = ReadRequest;
			sync.ReadyRequest = ReadyRequest;

			// Update picks records that already have a ServerId, have changed since the last sync,
			// and are neither deleted nor in edit mode. For example, ServerId 12 with LastUpdate
			// later than LastSync and EditMode false qualifies.
			sync.ExpressionUpdateData = r => r.LastUpdate > r.LastSync && r.ServerId != 0 && r.Deleted == false && r.EditMode == false;

			// Unlike update, create applies no change-time test: a record with ServerId 0, a
			// non-zero EditionFk, not deleted and not in edit mode is picked whatever its LastSync
			// is.
			sync.ExpressionCreateData = r => r.ServerId == 0 && !r.Deleted && r.EditionFk != 0 && r.EditMode == false;
		}

		static async Task<bool> ReadyRequest()
		{
			// Unlike favourites, readiness ignores the server type.
			return await ConfigManager.GetValue<bool>(ConfigType.SyncHighlightPdf, true);
		}

		static async Task<bool> CreateRequest(IDownloadArgs args, IHighlightPdfModel model)
		{
			var modelEdition = await model.Edition().ConfigureAwait(false);
			args.Url = $"{Api}/content/{modelEdition.Uid}";
			args.Method = DownloadMethod.POST;

			await FillArguments(args, model).ConfigureAwait(false);
			return true;
		}

		static async Task<bool> DeleteRequest(IDownloadArgs args, IHighlightPdfModel model)
		{
			args.Url = $"{Api}/{model.ServerId}";
			args.Method = DownloadMethod.DELETE;

			return true;
		}

		static async Task<bool> UpdateRequest(IDownloadArgs args, IHighlightPdfModel model)
		{
			args.Url = $"{Api}/{model.ServerId}";
			args.Method = DownloadMethod.PUT;

			await FillArguments(args, model).ConfigureAwait(false);
			return true;
		}

		static Task<bool> ReadRequest(IDownloadArgs args)
		{
			args.Url = Api;

			return Task.FromResult(true);
		}

		static async Task FillArguments(IDownloadArgs args, IHighlightPdfModel model)
		{
			// The page set, the reference and user text, the colour and the start and end
			// positions all come straight from the model.
			args.AddParameter("page_id", model.PageSet);
			args.AddParameter("page_orientation", model.Orientation.ToString().ToLower());
			args.AddParameter("content_reference", model?.ReferenceContent);
			args.AddParameter("content_user", model?.UserContent);
			args.AddParameter("mark_color", model?.Color);
			args.AddParameter("start_position", model?.StartPosition);
			args.AddParameter("end_position", model?.EndPosition);

			// The authorization header follows the same rule as favourites: it is omitted when no
			// credential is returned, and otherwise TokenType and Token are concatenated.
			var credential = await model.CredentialLevel();
			if (credential == null)
				return;

			args.AddParameter("Authorization", credential.TokenType + credential.Token, ParameterType.Header);
		}
	}
}
