/*
 * Turns an edition descriptor, given as XML or JSON text, into an IEditionModel. Parse chooses the
 * route by the first character, and ParseXml URL-decodes the text, builds an EditionModel from the
 * root's attributes, and then fills it according to its content type. For facsimile content,
 * ExtractInfoFromIxvelioContent reads the templates, the root settings, a watermark, the pages of
 * each section and the assets, passing each batch to the edition's Add methods in that order. The
 * private helpers map attribute strings to enum values, with defaults for missing or unknown text.
 */
using System;
using System.Linq;
using CyriLia.Framework.Log;
using System.Xml.Linq;
using CyriLia.Framework;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Model;
using CyriLia.Framework.Utilities;
using CyriLia.Framework.Utilities.Enum;
using CyriLia.Framework.Extensions;
using System.Threading.Tasks;
using System.Collections.Generic;
using Newtonsoft.Json;
using CyriLia.Framework.Manager.BridgeServices;

namespace CyriLia.Framework.Manager.Edition
{
    [LazySingletonIoC]
    public class EditionParser : IEditionParser
    {
        #region Properties

        /// <summary>
        /// Static, so one logger is shared by every instance.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof (EditionParser));

        #endregion

        #region Methods

		/// <summary>
		/// Expects non-null content. The test is a plain prefix check with no trimming, so text
		/// with leading whitespace before "&lt;" goes to the JSON route.
		/// </summary>
		public async Task<IEditionModel> Parse(string content)
		{
			if(content.StartsWith("<", StringComparison.InvariantCulture))
				return await ParseXml(content).ConfigureAwait (false);
			return await ParseJson (content).ConfigureAwait (false);
		}


		public async Task<IEditionModel> ParseJson(string json)
		{
			IEditionModel edition = null;

			try
			{	
				// Deserializes into the wrapper type and awaits its Result conversion to get the
				// model. An exception from either step is sent as an error system message, and
				// null is returned.
				edition = await JsonConvert.DeserializeObject<WrapperSunflowerEditionStructure>(json).Result();
			}
			catch (Exception ex)
			{
				IxvelioSystemMessage.Create(SystemMessageType.Error, ex).Send();
			}

			return edition;
		}

        public async Task<IEditionModel> ParseXml(string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                Log.Error("Xml nulo ou vazio.");
                return null;
            }

            // Decodes the whole document before parsing, so percent escapes are expanded and any
            // literal '+' in the content becomes a space.
            xml = System.Net.WebUtility.UrlDecode(xml);

            XDocument docXml = null;

            try
            {
                docXml = XDocument.Parse(xml);
            }
            catch (Exception ex)
            {
                IxvelioSystemMessage.Create(SystemMessageType.Error, ex).Send();
                Log.ErrorFormat("Erro ao ler xml: {0}", ex);
                return null;
            }

            var root = docXml.Root;

            // These conversions sit outside any try block. An id attribute that Convert.ToInt32
            // cannot read throws to the caller instead of yielding null.
            var edition = new EditionModel
                {
                    IgnoreAutoChildrenLoad = true,
                    EstructureId = Convert.ToInt32(root.GetAttributeValue("id")),
                    Title = root.GetAttributeValue("name"),
                    Uid = root.GetAttributeValue("uid"), 
                    ContentType = GetContentType(root.GetAttributeValue("editionType"))
                };

            // An Undefined content type skips both branches and returns the edition with only its
            // header fields.
            switch (edition.ContentType)
            {
                case ContentType.Ixvelio:
                    await ExtractInfoFromIxvelioContent(docXml, edition);
                    break;
                case ContentType.Epub:
                    await ExtractInfoFromEpubContent(docXml, edition);
                    break;
            }

            return edition;
        }

		/// <summary>
		/// No asynchronous work is done here, so a completed task is returned. A missing epub
		/// element or epubFile attribute leaves DirectContentUrl null.
		/// </summary>
		private Task ExtractInfoFromEpubContent (XDocument doc, IEditionModel edition)
		{
            var ePubNode = doc.Root?.Element("epub");
		    var ePubFile = ePubNode?.GetAttributeValue("epubFile");

            edition.DirectContentUrl = ePubFile;

			return Task.FromResult(0);
		}


		public async Task ExtractInfoFromIxvelioContent(XDocument doc, IEditionModel edition)
        {
            // Maps a template name to its content, for GenerateLayout to look up by the id on each
            // pageSet's template element.
            var templates = new Dictionary<string, string>();

            try
            {
                var templateNodes = doc.Root?.Element("templates")?.Elements("template");

				if(templateNodes!=null)
					foreach (var node in templateNodes)
					{
						var templateName =
							node.SafeElementValue("name");

						var templateContent =
							node.SafeElementValue("content");

						if (!string.IsNullOrEmpty(templateName) && !string.IsNullOrEmpty(templateContent))
						{
							// Add throws on a repeated name, and the empty catch below then ends
							// the loop. Templates collected before the repeat are kept, and later
							// ones are dropped.
							templates.Add(templateName, templateContent);
						}
					}

            }
            catch (Exception)
            {

            }

            var root = doc.Root;

            edition.Orientation = GetPublicationOrientation(root.GetAttributeValue("orientation"));
            edition.Navigation = GetPublicationNavigation(
                root.GetAttributeValue("sectionNavigationPortrait"),
                root.GetAttributeValue("sectionNavigationLandscape"));

            edition.PortraitDistribution =
                GetPublicationDistribution(root.GetAttributeValue("portraitNavigationMode"));

            edition.LandscapeDistribution =
                GetPublicationDistribution(root.GetAttributeValue("landscapeNavigationMode"));

            // Both URIs come from the same baseUri attribute.
            edition.BasePackUri = root.GetAttributeValue("baseUri");
            edition.BaseUri = root.GetAttributeValue("baseUri");

            edition.Analytics = root.GetAttributeValue("googleAnalytics");

            // Plain concatenation, so base "cdn/ed1" and search "q" give "cdn/ed1/q". A null part
            // becomes empty text, giving for example "/q".
            edition.SearchUrl = edition.BaseUri + "/" + root.GetAttributeValue("search");
            edition.Token = root.GetAttributeValue("token");
            edition.Version = root.GetAttributeValue("version");

            // Convert.ToBoolean ignores case, so "True" and "true" both work, and a null string
            // gives false. Other text throws here, outside any try block.
            edition.DrmProtected = Convert.ToBoolean(root.GetAttributeValue("drmProtected"));

            edition.Created = DateTimeUtils.SafeParse(root.GetAttributeValue("date"));

			edition.LastStructureSync =
				DateTimeUtils.ConvertFromTimestamp(Convert.ToInt64(root.GetAttributeValue("lastUpdate")));

			// Takes the edition's Id as it stands at this point.
			var watermark = new WatermarkModel
			{
				EditionFK = edition.Id,
				WatermarkPortrait =  root.GetElementValue ("watermarkPortrait"),
				WatermarkLandscape =root.GetElementValue ("watermarkLandscape")
			};

			// The watermark is added before any pages or assets.
			await edition.AddWatermark(watermark);

            try
            {
                var sections = root.Elements("section");

                // The loop index becomes the zero-based SectionIndex, in document order.
                for (var i = 0; i < sections.Count(); i++)
                {
                    var section = sections.ElementAt(i);

                    // Flattens page sets and their pages into one list per section, copying the
                    // section and set attributes onto every page. For example, two pageSets
                    // holding 3 and 2 pages yield 5 PageModels. A pageSet without a pages element
                    // throws here, which drops that section and all later ones while keeping the
                    // sections already added.
                    var pageObjs = (from set in section.Elements("pageSet")
                                    let pages = set.Element("pages")
                                    let template = set.Element("template")
                                    from page in pages.Elements("page")
                                    select new PageModel
                                        {
                                            // OrderIndex keeps the raw attribute text and Order
                                            // holds its integer value. RichPackSize treats the
                                            // attribute as kilobytes, so "250" becomes 256000.
                                            // LastUpdate uses GetAttributeValue instead of the
                                            // Safe variant used for the other fields.
                                            IgnoreAutoChildrenLoad = true, 
                                            SectionId = SafeInt(section.SafeAttributeValue("id")),
                                            SectionIndex = i,
                                            SectionName = section.SafeAttributeValue("displayName"),
                                            SectionDescription = section.SafeAttributeValue("description"),

                                            PageSetId = SafeInt(set.SafeAttributeValue("id")),
                                            OrderIndex = set.SafeAttributeValue("orderIndex"),
                                            Order = SafeInt(set.SafeAttributeValue("orderIndex")),
                                            PageLabel = set.SafeAttributeValue("pageLabel"),
                                            RichPack = set.SafeAttributeValue("richPack"),
                                            Title = set.SafeAttributeValue("title"),
                                            LastUpdate = DateTimeUtils.ConvertFromTimestamp(Convert.ToInt64(set.GetAttributeValue("updated"))),

                                            Analytics = page.SafeAttributeValue("analytics"),
                                            Bookmark = page.SafeAttributeValue("bookmark"),
                                            Frame = page.SafeAttributeValue("size"),
                                            Relationship = SafeInt(page.SafeAttributeValue("linkPage")),
                                            Orientation =
                                                GetPublicationOrientation(page.SafeAttributeValue("orientation")),
                                            ThumbUri = page.SafeAttributeValue("thumb"),
                                            Layout = GenerateLayout(templates, template),

                                            RichPackSize =
                                                SafeInt(set.SafeAttributeValue("richPackSize"))*1024,
                                            VersionStr = edition.Version
                                        })
                        .Cast<IPageModel>()
                        .ToList();

                    // Pages are added once per section, so a later failure leaves earlier sections
                    // in place.
                    await edition.AddPages(pageObjs);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }

            try
            {
                // Assets are optional, and a missing assets element adds nothing.
                var assets = doc.Root?.Element("assets")?.Elements("asset");
                if (assets != null)
                {
                    // Required goes through Convert.ToBoolean, so unreadable text throws and is
                    // caught below.
                    var assetObjs = assets.Select(asset => new AssetModel
						{
							IgnoreAutoChildrenLoad = true, 
							Name = asset.SafeElementValue("name"),
							Uri = asset.SafeElementValue("uri"),
							Type = AssetType(asset.SafeElementValue("type")),
							Required = Convert.ToBoolean(asset.SafeElementValue("required"))
						})
						.Cast<IAssetModel>()
						.ToList();

					await edition.AddAssets(assetObjs);
                }
            }
            catch (Exception ex)
            {
                // Asset failures are only logged, and the edition is still returned with its
                // pages.
                Log.Error(ex);
            }

        }

        /// <summary>
        /// Finds the template named by the element's id attribute and replaces each "{{name}}" with
        /// the text of the child element of that local name. For example, content
        /// "&lt;b&gt;{{title}}&lt;/b&gt;" with a child &lt;title&gt;Hi&lt;/title&gt; gives
        /// "&lt;b&gt;Hi&lt;/b&gt;". Placeholders with no matching child stay as they are. No
        /// templates, no element, or an empty or unknown id gives null.
        /// </summary>
        private string GenerateLayout(Dictionary<string, string> templates, XElement template)
        {
            if (templates.Count == 0 || template == null) return null;

            string result = null;

            var templateName = template.SafeAttributeValue("id");

            if (string.IsNullOrEmpty(templateName) || !templates.ContainsKey(templateName)) return null;

            result = templates[templateName];

            foreach (var node in template.Elements())
            {
                var lblName = node.Name.LocalName;
                var value = node.Value;

                result = result.Replace("{{" + lblName + "}}", value);
            }

            return result;
        }

        private int SafeInt(string str)
        {
            // Null or empty text gives 0, while non-numeric text makes Convert.ToInt32 throw a
            // FormatException.
            return string.IsNullOrEmpty(str) ? 0 : Convert.ToInt32(str);
        }

        private ContentType GetContentType(string type)
        {
            ContentType eType = ContentType.Undefined;

            if (type == null) return eType;

            type = type.ToLower();

            switch (type)
            {
                // "tablet" and "facsimilar" both mean a facsimile edition; the match ignores case
                // and unknown values give Undefined.
                case "tablet":
                case "facsimilar":
                    eType = ContentType.Ixvelio;
                    break;
                case "epub":
                    eType = ContentType.Epub;
                    break;
            }

            return eType;
        }

        /// <summary>
        /// Returns a single orientation only when exactly one flag is true; both or neither give
        /// Portrait | Landscape.
        /// </summary>
        private InterfaceOrientation GetPublicationNavigation(string inPortrait, string inLandscape)
        {
            // A null string converts to false, so two missing flags fall into the default of both
            // orientations.
            var portrait = Convert.ToBoolean(inPortrait);
            var landscape = Convert.ToBoolean(inLandscape);

            var inOrientation = InterfaceOrientation.Portrait | InterfaceOrientation.Landscape;

            if (portrait && !landscape)
            {
                inOrientation = InterfaceOrientation.Portrait;
            }
                
            else
                if (!portrait && landscape)
                {
                    inOrientation = InterfaceOrientation.Landscape;
                }

            return inOrientation;
        }

        /// <summary>
        /// Matching ignores case. Null or any value other than "portrait" or "landscape" gives
        /// Automatic.
        /// </summary>
        private PublicationOrientation GetPublicationOrientation(string orientation)
        {
            var pOrientation = PublicationOrientation.Automatic;

            if (orientation != null)
            {
                orientation = orientation.ToLower();

                switch (orientation)
                {
                    case "portrait":
                        pOrientation = PublicationOrientation.Portrait;
                        break;
                    case "landscape":
                        pOrientation = PublicationOrientation.Landscape;
                        break;
                }
            }

            return pOrientation;
        }

        private PublicationSectionDistribution GetPublicationDistribution(string distribution)
        {
            // Only "stacked", in any case, selects Stacked; everything else falls back to Sequential.
            if (distribution != null && distribution.ToLower() == "stacked")
                return PublicationSectionDistribution.Stacked;

            return PublicationSectionDistribution.Sequential;
        }

        /// <summary>
        /// Matches "pdf" and "zip" without regard to case. Empty, null or any other text gives
        /// Other.
        /// </summary>
        private AssetType AssetType(string type)
        {
            if (string.IsNullOrEmpty(type))
                return CyriLia.Framework.Model.AssetType.Other;

            type = type.ToLower();

            if (type == "pdf") return CyriLia.Framework.Model.AssetType.Pdf;
            if (type == "zip") return CyriLia.Framework.Model.AssetType.ZipFile;

            return CyriLia.Framework.Model.AssetType.Other;

        }

        #endregion
    }
}
