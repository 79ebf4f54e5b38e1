/*
 * Static helpers for the reader menu that lazily resolve framework services from
 * MenuService.InstanceService and expose highlights, annotations, favorite and visible pages,
 * sections and full-text search. Most helpers start from ActiveEdition, which reads the edition
 * off the IReaderViewer kept in IGlobalInstances, so they depend on a reader being registered
 * there. Resolved services are cached in static fields and shared by every caller. The two
 * annotation-decoding helpers parse stored JSON on a background thread and swallow any exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using IXVELIOMenuStandard.Model;
using CyriLia.Framework;
using CyriLia.Framework.Components.Reader;
using CyriLia.Framework.Manager.Annotation;
using CyriLia.Framework.Manager.Edition;
using CyriLia.Framework.Manager.Epub;
using CyriLia.Framework.Manager.Favorite;
using CyriLia.Framework.Manager.HighLight;
using CyriLia.Framework.Model;
using CyriLia.Framework.Repository.Search;
using CyriLia.Framework.Utilities.Enum;
using SkiaSharp.Extended.Svg;
using Debug = System.Diagnostics.Debug;
using Encoding = System.Text.Encoding;
using Convert = System.Convert;
using Newtonsoft.Json;
using IXVELIOMenuStandard.Service;
using PublicationOrientation = CyriLia.Framework.Utilities.Enum.PublicationOrientation;
using System.Linq;

namespace IXVELIOMenuStandard 
{
	public class DataUtilities
	{
		private static IHighlightEpubService _highlightEpubService;
		private static IHighlightService _highlightService;
		private static IEditionService _editionService;
		private static IEpubService _epubService;
		private static IAnnotationService _annService;
		private static ISearchRepository _searchRepository;

		/// <summary>
		/// Resolved on first read and stored in the backing field, so later reads return the same
		/// instance; the other service properties follow the same pattern.
		/// </summary>
		public static IHighlightEpubService HighlightEpubService => _highlightEpubService ?? (_highlightEpubService = MenuService.InstanceService.Resolve<IHighlightEpubService> ());

		public static IHighlightService HighlightService => _highlightService ?? (_highlightService = MenuService.InstanceService.Resolve<IHighlightService> ());

		public static IEditionService EditionService => _editionService ?? (_editionService = MenuService.InstanceService.Resolve<IEditionService> ());

		public static IEpubService EpubService => _epubService ?? (_epubService = MenuService.InstanceService.Resolve<IEpubService> ());

		public static IAnnotationService AnnService => _annService ?? (_annService = MenuService.InstanceService.Resolve<IAnnotationService> ());

		public static ISearchRepository SearchRepository => _searchRepository ?? (_searchRepository = MenuService.InstanceService.Resolve<ISearchRepository> ());

		/// <summary>
		/// Not truly asynchronous: it wraps the current viewer's Edition in a completed task, and
		/// callers such as ActiveSections and SearchContent treat a null edition as nothing being
		/// open.
		/// </summary>
		public static Task<IEditionModel> ActiveEdition()
		{
			var globalInstance = MenuService.InstanceService.Resolve<IGlobalInstances>();
			var readerViewer = globalInstance.Get<IReaderViewer>();
			return Task.FromResult(readerViewer.Edition);
		}

		public static async Task Delete(IHighlightBaseModel model)
		{
			// Dispatches on the concrete highlight type; a model that is neither PDF nor EPUB is
			// silently ignored.
			if (model is IHighlightPdfModel pdfModel)
				await HighlightService.RemoveHighLight(pdfModel);
			else if (model is IHighlightEpubModel epubModel)
				await HighlightEpubService.RemoveHighLight(epubModel);
		}

		public static async Task<string> PageTitle(IHighlightBaseModel model)
		{
			// Highlights have no page title here; this overload always yields null.
			return default(string);
		}

		public static async Task<string> PageTitle(IAnnotationModel model)
		{
			var pageTitle = default(string);

			var page = await FromPageset(model.PageSetId);
			
			// A failed lookup leaves page null, so the label is empty and the title becomes
			// "Página " with a trailing space.
			pageTitle = $"Página {page?.PageLabel}";

			return pageTitle;
		}

		public static async Task<List<IPageModel>> FavoritedPages()
		{
			var favoriteService = MenuService.InstanceService.Resolve<IFavoriteService>();

			var edition = await ActiveEdition();

			var favoritePages = await favoriteService.FavoritesPages(edition);

			var pages = new List<IPageModel>();
			// Each favorite's page is awaited in turn, so the list keeps the order returned by
			// FavoritesPages.
			foreach (var favorite in favoritePages) pages.Add(await favorite.Page());

			return pages;
		}

		public static async Task<IPageModel> FromPageset(string pageset)
		{
			IPageModel result = null;

			try
			{
				// Parse or lookup failures are swallowed and give null; for example "12" looks up
				// page set 12, while "abc" returns null.
				var pageSetId = Convert.ToInt32(pageset);
				result = await EditionService.PageFromPageSetId(pageSetId);
			}
			catch (Exception e)
			{
			}

			return result;
		}

		public static Task<List<IPageModel>> VisiblePages()
		{
			var globalInstance = MenuService.InstanceService.Resolve<IGlobalInstances>();
			var contentViewer = globalInstance.Get<IIxvelioContentViewer>();

			var pages = contentViewer?.Pages;
			
			// Keeps only portrait pages in a new list; if no content viewer is registered, null is
			// returned instead of an empty list.
			pages = pages?.FindAll(p => p.Orientation == PublicationOrientation.Portrait);

			return Task.FromResult(pages);
		}

		public static async Task<List<SummarySectionWrapper>> ActiveSections()
		{
			var result = new List<SummarySectionWrapper>();
			
			var edition = await ActiveEdition();

			if (edition == null)
				return result;

			result = await SummarySectionWrapper.GetSections(edition);

			return result;
		}

		public static async Task<List<IRichAnnotationModel>> RichAnnotations(IEditionModel model = null)
		{
			if(model == null)
				model = await ActiveEdition();

			var allAnnotations = await AnnService.RichAnnotations(model);
			var result = new List<IRichAnnotationModel>();
			allAnnotations.ForEach(m =>
			{
				// Annotations with neither text nor SVG drawing are dropped.
				if (string.IsNullOrEmpty(m.Content) && string.IsNullOrEmpty(m.SvgContent))
					return;

				result.Add(m);
			});

			return result;
		}

		public static async Task<List<IAnnotationModel>> Annotations(IEditionModel model = null)
		{
			if(model == null)
				model = await ActiveEdition();
			
			return await AnnService.Annotations(model);
		}

		public static Task Delete(IAnnotationModel model)
		{
			return AnnService.RemoveAnnotation(model);
		}

		public static async Task<List<IHighlightEpubModel>> EpubHighlights(IEditionModel edition)
		{
			return await HighlightEpubService.Models(edition).ConfigureAwait(false);
		}

		public static async Task<List<IHighlightPdfModel>> EditionHighlights(IEditionModel edition)
		{
			return await HighlightService.Models(edition).ConfigureAwait(false);
		}

		public static async Task<List<SearchResultWrapper>> SearchContent(string query)
		{
			var edition = await ActiveEdition().ConfigureAwait(false);
			if (edition == null)
				return new List<SearchResultWrapper>();
			var pages = await edition.Pages().ConfigureAwait(false);
			// Points the search repository at this edition's search file; without one, an empty
			// list is returned.
			var hasFile = await SearchRepository.SetDatabaseFile(edition.SearchFilePath).ConfigureAwait(false);

			var searchWrapper = new List<SearchResultWrapper>();
			if (!hasFile)
				return searchWrapper;

			var results = await SearchRepository.Search(query).ConfigureAwait(false);
			if (results == null)
				return searchWrapper;

			// Number of context characters kept on each side of a match in the snippet.
			var fixedLength = 65;
			foreach (var result in results)
			{
				// The query is escaped, so it is matched literally and case-insensitively; a null
				// query becomes an empty pattern that matches at index 0.
				var firstMatch = Regex.Match(result.FullContents, Regex.Escape(query ?? string.Empty), RegexOptions.IgnoreCase);

				if (!firstMatch.Success)
					continue;

				// Group 0 of a single Match holds just that match, so each search result yields at
				// most one snippet.
				var matches = firstMatch.Groups[0].Captures;

				foreach (Capture auxMatch in matches)
				{
					// Example: a 5-character match at index 100 in 300 characters gives start 35
					// and length 135; at index 20, start clamps to 0 and the length stays 135.
					var start = auxMatch.Index - fixedLength;

					if (start < 0)
						start = 0;

					var length = auxMatch.Length + fixedLength * 2;

					// Trims the window at the text end: a match at index 280 gives start 215 and
					// length 300 - 215 = 85.
					if (start + length > result.FullContents.Length)
						length = result.FullContents.Length - start;

					// Results whose page set is not in the edition's pages are skipped.
					var finalPage = pages.Find(m => m.PageSetId == result.PageSetId);

					if (finalPage == null)
						continue;

					var content = result.FullContents.Substring(start, length);
					var wrapper = new SearchResultWrapper()
					{
						ContentSubstring = content,
						PageModel = finalPage,
						Query = query
					};

					searchWrapper.Add(wrapper);
				}
			}

			return searchWrapper;
		}

		public static Task<SKSvg> SvgContent(IRichAnnotationModel model)
		{
			return Task.Run(() =>
			{
				SKSvg skSvg = null;
				try
				{
					// A null value becomes "{}", which has no "svg" key, so the lookup below
					// throws and the method returns null.
					var content = model.SvgContent ?? "{}";
					var svgObject = JsonConvert.DeserializeObject<Dictionary<string, object>>(content);
					// Expects a JSON object whose "svg" entry holds the SVG markup as a string.
					var canvasContent = svgObject["svg"].ToString();

					var byteArray = Encoding.UTF8.GetBytes(canvasContent);
					using var stream = new MemoryStream(byteArray);
					skSvg = new SKSvg();
					skSvg.Load(stream);
				}
				catch (Exception e)
				{
				}

				return skSvg;
			});
		}

		/// <summary>
		/// Older format: a "canvasContent" JSON string nested inside, whose first "objects" entry
		/// carries a PNG data URI in "src".
		/// </summary>
		[Obsolete("Antiga versão da anotação rica")]
		public static Task<Stream> Base64Stream(IRichAnnotationModel model)
		{
			return Task.Run<Stream>(() =>
			{
				MemoryStream resultStream = null;
				try
				{
					var content = model.SvgContent;
					var jsonObject = JsonConvert.DeserializeObject<Dictionary<string, object>>(content);
					dynamic canvasContent = jsonObject["canvasContent"];
					jsonObject = JsonConvert.DeserializeObject<Dictionary<string, object>>(canvasContent.ToString());
					dynamic objects = jsonObject["objects"];
					var dataString = objects[0]["src"].ToString();

					// Anything other than a PNG data URI returns null.
					if (!dataString.Contains("data:image/png;base64,"))
						return null;

					dataString = dataString.Replace("data:image/png;base64,", "");

					// The prefix is stripped so only the base64 payload is decoded into the
					// returned stream.
					var imageBytes = Convert.FromBase64String(dataString);
					resultStream = new MemoryStream(imageBytes);
				}
				catch (Exception e)
				{
				}

				return resultStream;
			});
		}
	}
}
