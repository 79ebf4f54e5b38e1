/*
 * Stores EPUB highlights through a repository and limits reads to the credential levels the auth
 * service reports as active. The read methods first collect those level ids and use them in
 * repository predicates, which can also be narrowed by edition and chapter. Create turns a JSON
 * description into a new record, stamped with the active level and the colour chosen in the EPUB
 * settings. Removal is soft: a record is flagged Deleted, given a new LastUpdate and updated, so
 * the reads that skip Deleted rows stop returning it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CyriLia.Framework.Authentication;
using CyriLia.Framework.Manager.Epub;
using CyriLia.Framework.Manager.HighLight;
using CyriLia.Framework.Model;
using CyriLia.Framework.Repository;

namespace CyriLia.Framework.Manager.Highlight
{
	[LazySingletonIoC (SpecificType = typeof(IHighlightEpubService))]
	public class HighlightEpubService: IHighlightEpubService
	{
		private readonly IRepository repository;
		private readonly IAuthService authService;
		private readonly IEpubService epubService;

		/// <summary>
		/// Five hex colour strings set once in the constructor; the property has no setter.
		/// </summary>
		public string[] ColorOptions { get; }

		public HighlightEpubService (IRepository repository, IAuthService authService, IEpubService epubService)
		{
			this.repository = repository;
			this.authService = authService;
			this.epubService = epubService;
			ColorOptions = new [] {
				"#FFEB6B",
				"#C0ED72",
				"#ADD8FF",
				"#FFB0CA",
				"#F02814"
			};
		}

		public async Task<List<IHighlightEpubModel>> Models (bool includeDeleted = false)
		{
			// Only highlights whose CredentialLevelFk is among these ids are returned; with no
			// active levels the list stays empty, so Contains matches nothing and the result is
			// empty.
			var credentialLevelIds = new List<int>();
			(await authService.ActiveLevels().ConfigureAwait(false)).ForEach(obj => credentialLevelIds.Add(obj.Id));

			// With includeDeleted true, only the level filter applies, so soft-deleted highlights
			// come back too; the copy into a list of the interface type is needed because List<T>
			// is not covariant.
			List<HighlightEpubModel> result = includeDeleted ? await repository.Execute<HighlightEpubModel>(ann => credentialLevelIds.Contains(ann.CredentialLevelFk)).ConfigureAwait(false) : await repository.Execute<HighlightEpubModel>(ann => ann.Deleted == false && credentialLevelIds.Contains(ann.CredentialLevelFk)).ConfigureAwait(false);
			return new List<IHighlightEpubModel>(result);
		}

		public async Task<List<IHighlightEpubModel>> Models(IEditionModel model, int pageIndex)
		{
			var credentialLevelIds = new List<int> ();
			(await authService.ActiveLevels ().ConfigureAwait (false)).ForEach (obj => credentialLevelIds.Add (obj.Id));
			// The edition id or its content uid must match (a highlight made here has the id until
			// its first sync, one from the server only the uid), and pageIndex is compared with
			// ChapterIndex.
			var result = await repository.Execute<HighlightEpubModel> (
				             hl => hl.ChapterIndex == pageIndex && hl.Deleted == false && (hl.EditionFk == model.Id 
				             || hl.ContentUid == model.Uid) && credentialLevelIds.Contains (hl.CredentialLevelFk))
			                              .ConfigureAwait (false);
			return new List<IHighlightEpubModel>(result);
		}

		public async Task<List<IHighlightEpubModel>> Models(IEditionModel model)
		{
			var credentialLevelIds = new List<int> ();
			(await authService.ActiveLevels ().ConfigureAwait (false)).ForEach (obj => credentialLevelIds.Add (obj.Id));
			// Same match as the chapter overload, minus the ChapterIndex test, so every live
			// highlight of the edition is returned.
			var result = await repository.Execute<HighlightEpubModel> (
				hl => hl.Deleted == false && (hl.EditionFk == model.Id || hl.ContentUid == model.Uid) 
				          && credentialLevelIds.Contains (hl.CredentialLevelFk) ).ConfigureAwait (false);
			return new List<IHighlightEpubModel>(result);
		}

		public async Task<IHighlightEpubModel> Model (int id)
		{
			return await repository.Get<HighlightEpubModel>(id).ConfigureAwait(false);
		}

		public async Task<IHighlightEpubModel> Model (string htmlId)
		{
			// Matches on HtmlId alone, with no level or Deleted filter, so a soft-deleted
			// highlight can still be found here.
			return await repository.QueryFirst<HighlightEpubModel> (hl => hl.HtmlId == htmlId).ConfigureAwait(false);
		}

		public async Task<IHighlightEpubModel> Create (string highlightJson, float position)
		{
			// Falls back to the everyone level when no level is active, so the new record still
			// gets a level id.
			ICredentialLevelModel credential = await authService.ActiveLevel () ?? await authService.EveryoneLevel ();
			IEpubSettingsModel settings = await epubService.Settings ();

			try {
				var dictionary = JsonConvert.DeserializeObject<Dictionary<string, object>> (highlightJson);
				// Expects the keys id, text, start and end; a missing key makes the indexer throw,
				// and the catch then returns null without inserting. A value that is not a string
				// becomes null through 'as'. For example,
				// {"id":"h1","text":"word","start":"a","end":"b"} gives HtmlId "h1".
				var model = new HighlightEpubModel {
					HtmlId = dictionary ["id"] as string,
					Color = settings.GetHexForHighlightColor (),
					CredentialLevelFk = credential.Id,
					ReferenceContent = dictionary ["text"] as string,
					StartPosition = dictionary ["start"] as string,
					EndPosition = dictionary ["end"] as string,
					Position = position
				};
				model.RegisterUpdate ();
				await model.Insert ();
				return model;
			} catch (Exception) { }
			return null;
		}

		public async Task RemoveHighLight (IHighlightEpubModel model)
		{
			// Accepting null lets the ById and ByHtmlId methods pass their lookup result straight
			// through.
			if (model == null) {
				return;
			}
			model.Deleted = true;
			model.LastUpdate = DateTime.Now;
			await model.Update ();
		}

		public async Task RemoveHighLightByHtmlId (string htmlId)
		{
			var model = (await repository.QueryFirst<HighlightEpubModel>(hl => hl.HtmlId == htmlId).ConfigureAwait(false));
			await RemoveHighLight (model).ConfigureAwait (false);
		}

		public async Task RemoveHighLightById (int id)
		{
			var model = (await repository.QueryFirst<HighlightEpubModel>(hl => hl.Id == id).ConfigureAwait(false));
			await RemoveHighLight (model).ConfigureAwait (false);
		}

	}
}
