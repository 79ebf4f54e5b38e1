/*
 * Prepares the favourite-page sync task that talks to the remote favourites endpoint. Setup stores
 * the config manager in a static property, sets a five-minute interval, and attaches request
 * builders and record-selection predicates to the sync object. Setup must run before any builder,
 * because ReadyRequest reads that property. Each builder fills an IDownloadArgs with a URL and an
 * HTTP method, then returns true. Create and update also pass through FillArguments, which adds
 * body parameters and an optional authorization header.
 */
using System;
using System.Threading.Tasks;
using CyriLia.Framework.Config;
using CyriLia.Framework.Manager.Tasks;
using CyriLia.Framework.Model;
using CyriLia.Framework.Net;
using CyriLia.Framework.Utilities.Enum;
using IxriTia.Wrapper;

namespace IxriTia.Setup
{
	[Preserve]
	public class ApiFavoritePageSetup
	{
		static string Api => Util.ApiHost("https://api.reader.example/user/v1.1/favorites");

		static IConfigManager ConfigManager { get; set; }

		public static void Setup(IConfigManager config, IGenericTaskSync<IFavoritePageModel, ApiFavoritesPageWrapper> sync)
		{
			ConfigManager = config;
			sync.Interval = System.TimeSpan.FromMinutes(5);
			sync.CreateRequest = CreateRequest;
			sync.DeleteRequest = DeleteRequest;
			sync.UpdateRequest = UpdateRequest;
			sync.ReadRequest = ReadRequest;
			sync.ReadyRequest = ReadyRequest;

			// Create and delete use the same change test (LastUpdate after LastSync) and differ
			// only in Deleted, so a changed record is chosen for exactly one of the two.
			sync.ExpressionCreateData = m => m.LastUpdate > m.LastSync && m.Deleted == false;

			sync.ExpressionDeleteData = m => m.LastUpdate > m.LastSync && m.Deleted == true;

			sync.ExpressionUpdateData = m => m.Id < 0;
		}


		static async Task<bool> ReadyRequest()
		{
			var status = await ConfigManager.GetValue<bool>(ConfigType.SyncFavorite, true);
			var serverType = await ConfigManager.GetValue<ServerType>(ConfigType.ServerType, true);
			// Sync may run only when favourite sync is enabled and the server type is not NoAuth,
			// so both conditions must hold.
			return status && serverType != ServerType.NoAuth;
		}

		static async Task<bool> CreateRequest(IDownloadArgs args, IFavoritePageModel model)
		{
			var modelEdition = await model.Edition().ConfigureAwait(false);
			// Create posts under the edition's Uid, while update and delete address the
			// server-side record by ServerId.
			args.Url = $"{Api}/content/{modelEdition.Uid}";
			args.Method = DownloadMethod.POST;

			await FillArguments(args, model).ConfigureAwait(false);
			return true;
		}

		static async Task<bool> DeleteRequest(IDownloadArgs args, IFavoritePageModel model)
		{
			// Delete sets only the URL and the method; it adds no body parameters and no
			// authorization header.
			args.Url = $"{Api}/{model.ServerId}";
			args.Method = DownloadMethod.DELETE;

			return true;
		}

		static async Task<bool> UpdateRequest(IDownloadArgs args, IFavoritePageModel model)
		{
			args.Url = $"{Api}/{model.ServerId}";
			args.Method = DownloadMethod.PUT;

			await FillArguments(args, model).ConfigureAwait(false);
			return true;
		}

		static Task<bool> ReadRequest(IDownloadArgs args)
		{
			// Read targets the collection URL and leaves Method as args already holds it.
			args.Url = Api;

			return Task.FromResult(true);
		}

		static async Task FillArguments(IDownloadArgs args, IFavoritePageModel model)
		{
			var page = await model.Page().ConfigureAwait(false);
			var edition = await model.Edition().ConfigureAwait(false);

			// Orientation is sent as its lower-cased enum name, so a value named Portrait becomes
			// "portrait".
			args.AddParameter("page_id", page.PageSetId);
			args.AddParameter("page_orientation", model.Orientation.ToString().ToLower());
			args.AddParameter("content_thumb_uri", edition?.ThumbUri);
			args.AddParameter("page_thumb_uri", page?.ThumbUri);

			// Without a credential the header is simply left off, and the parameters added above
			// stay in place.
			var credential = await model.CredentialLevel();
			if (credential == null)
				return;

			// TokenType and Token are concatenated directly, with no separator added here.
			args.AddParameter("Authorization", credential.TokenType + credential.Token, ParameterType.Header);
		}
	}
}
