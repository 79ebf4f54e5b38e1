using System;
using System.Threading.Tasks;

using CyriLia.Framework.Config;
using CyriLia.Framework.Model;
using CyriLia.Framework.Manager.Tasks;
using CyriLia.Framework.Net;
using IxriTia.Wrapper;

namespace IxriTia.Setup
{
	/// <summary>
	/// Static holder that points the shared rich-note sync task at the rich annotations endpoint of
	/// the web API; the legacy library notes (Version 1) are left to LibraryRichAnnotationSetup.
	/// </summary>
	[Preserve]
	public class ApiRichAnnotationSetup
	{
		static string Api => Util.ApiHost("https://api.reader.example/user/v1.1/rich_annotations");

		static IConfigManager ConfigManager { get; set; }

		public static void Setup(IConfigManager config, IGenericTaskSync<IRichAnnotationModel, ApiRichAnnotationWrapper> sync)
		{
			ConfigManager = config;
			sync.Interval = System.TimeSpan.FromMinutes(5);
			sync.CreateRequest = CreateRequest;
			sync.DeleteRequest = DeleteRequest;
			sync.UpdateRequest = UpdateRequest;
			sync.ReadRequest = ReadRequest;
			sync.ReadyRequest = ReadyRequest;

			sync.ExpressionAllData = r => r.Version != 1;

			// Updates need a server id and local changes newer than the last sync; notes in edit
			// mode wait until editing ends.
			sync.ExpressionUpdateData = r => r.Version != 1 && r.LastUpdate > r.LastSync && r.ServerId != 0 && r.Deleted == false && r.EditMode == false;

			// Notes never posted (ServerId 0) are created once they are linked to an edition and
			// out of edit mode.
			sync.ExpressionCreateData = r => r.Version != 1 && r.ServerId == 0 && !r.Deleted && r.EditionFK != 0 && r.EditMode == false;

			// Deleting needs the server id the delete URL names.
			sync.ExpressionDeleteData = r => r.Version != 1 && r.Deleted && r.ServerId != 0;
		}

		static async Task<bool> ReadyRequest()
		{
			return await ConfigManager.GetValue<bool>(ConfigType.EnableRichAnnotations, true);
		}

		static async Task<bool> CreateRequest(IDownloadArgs args, IRichAnnotationModel model)
		{
			var modelEdition = await model.Edition().ConfigureAwait(false);
			args.Url = $"{Api}/content/{modelEdition.Uid}";
			args.Method = DownloadMethod.POST;

			await FillArguments(args, model).ConfigureAwait(false);
			return true;
		}

		static Task<bool> DeleteRequest(IDownloadArgs args, IRichAnnotationModel model)
		{
			args.Url = $"{Api}/{model.ServerId}";
			args.Method = DownloadMethod.DELETE;

			return Task.FromResult(true);
		}

		static async Task<bool> UpdateRequest(IDownloadArgs args, IRichAnnotationModel model)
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

		static async Task FillArguments(IDownloadArgs args, IRichAnnotationModel model)
		{
			args.AddParameter("page_id", model.PageSetId);
			args.AddParameter("page_orientation", model.Orientation.ToString().ToLower());
			args.AddParameter("data", model.Content ?? "");
			args.AddParameter("stage_width", model.StageWidth);
			args.AddParameter("stage_height", model.StageHeight);

			// A missing credential leaves the Authorization header off, as in the other API
			// set-ups.
			var credential = await model.CredentialLevel();
			if (credential == null)
				return;

			args.AddParameter("Authorization", credential.TokenType + credential.Token, ParameterType.Header);
		}
	}
}
