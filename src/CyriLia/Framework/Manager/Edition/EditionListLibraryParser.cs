/*
 * Reads publication records, and the categories, ratings and labels attached to them, from XML
 * into models. Parse walks the publications root and passes each publication element to
 * ExtractEdition. ExtractEdition fills an EditionModel field by field and attaches a watermark
 * model. The other static helpers each read their own element. Numbers read through SafeInt fall
 * back to 0, while numbers read with Convert.ToInt32 throw on bad text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.XPath;
using MvvmCross;
using CyriLia.Framework.Extensions;
using CyriLia.Framework.Model;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Utilities;
using CyriLia.Framework.Utilities.Enum;

namespace CyriLia.Framework.Manager.Edition
{
	public class EditionListLibraryParser
	{
		public static async Task<List<IEditionModel>> Parse(XDocument document)
		{
			var result = new List<IEditionModel>();

			// If the root element is not named publications, the result is an empty list. Only its
			// direct publication children are read, in document order.
			var node = document.Element("publications");

			if (node == null)
			{
				return result;
			}

			var el = node.Elements("publication");

			foreach (var element in el)
			{
				 var edition = await ExtractEdition(element).ConfigureAwait(false);
				result.Add(edition);
			}

			return result;
		}

		public static async Task<EditionModel> ExtractEdition(XElement node)
		{
				// SafeInt turns missing or malformed numbers into 0. Convert.ToBoolean on active,
				// however, throws for text other than true or false, which aborts this edition.
				// Raw date strings are kept alongside the parsed dates.
				var edition = new EditionModel()
		    	{
		    		IgnoreAutoChildrenLoad = true,
					Position =  SafeInt(node.SafeElementValue("position")),
		    		Id = SafeInt(node.SafeElementValue ("id")),
					EstructureId = SafeInt(node.SafeElementValue("sunflower-id")),
					Isbn = node.SafeElementValue("isbn"),
		    		ThumbUri = node.SafeElementValue ("thumb-url"),
		    		Uid = node.SafeElementValue("uid"),
					Active = Convert.ToBoolean(node.SafeElementValue("active")),
		    		Sku = node.SafeElementValue("uid"),
		    		Preview = node.SafeElementValue ("preview"),
					ContentUrl = node.SafeElementValue ("provider-url"),
					Provider = node.SafeElementValue ("provider"),
					ProviderId = SafeInt (node.SafeElementValue ("provider-id")),
					Created = DateTimeUtils.SafeParse(node.SafeElementValue ("created-at")),
					Published = DateTimeUtils.SafeParse(node.SafeElementValue ("published-at")),
					PublishedString = node.SafeElementValue ("published-at"),
					PublicationYear = SafeInt (node.SafeElementValue ("publication-year")),
					LastUpdate = DateTimeUtils.SafeParse(node.SafeElementValue ("updated-at")),
					PublicAccess = node.SafeBooleanElementValue ("public-access", false),
					TotalPages = SafeInt (node.SafeElementValue ("number-of-pages")),

					 ExternalLink = node.SafeElementValue ("external-link"),
					 
					ServerType = ServerType.Library,
					AvailableSince = DateTimeUtils.SafeParse(node.SafeElementValue("available-since")),
					AvailableSinceString = node.SafeElementValue("available-since")

				};
				
				
				// The watermark is keyed by edition.Id, so the id must already be set; the
				// initializer above sets it.
				var watermark = new WatermarkModel()
				{
					EditionFK = edition.Id,
					ContentUrlWithWatermark = node.SafeElementValue("provider-url-with-watermark")
				};
				await edition.AddWatermark(watermark).ConfigureAwait(false);

				var productId = "";

				productId = node.SafeElementValue("android-product-id");
				edition.ProductId = productId;
				return edition;
		}

		public static List<ICategoryModel> GetCategories(XElement node)
		{
			if (node == null)
				return new List<ICategoryModel>();

			// Descendants finds category-id elements at any depth. Each value becomes a bare
			// category carrying only its Id, and a non-numeric value throws out of this method.
			return new List<ICategoryModel>(node.Descendants("category-id")
				.Select((XElement cat) => new CategoryModel()
				{
					IgnoreAutoChildrenLoad = true, 
					Id = Convert.ToInt32(cat.Value)
				})
				.ToList());
		}

		public static IRatingModel GetPublicRating(XElement node)
		{
			if (node == null)
				return null;

			IRatingModel rating = null;
			try
			{
				// The element holds a brace-wrapped, comma-separated list. For example, "{1: 3, 5:
				// 10}" loses its braces and splits into "1: 3" and " 5: 10"; after trimming, these
				// set OneStarQty to 3 and FiveStarQty to 10. Details starting with any other
				// character are ignored.
				var ratings = node.SafeElementValue("ratings");
				
				if (string.IsNullOrEmpty(ratings))
				{
					return null;
				}

				ratings = ratings.Replace("{", "");
				ratings = ratings.Replace("}", "");

				var ratingDetails = ratings.Split(',');


				rating = new RatingModel
				{
					IsPublic = true,
					IgnoreAutoChildrenLoad = true

				};

				// An empty detail, such as one after a trailing comma, makes First throw. That and
				// any Convert failure land in the catch, which reports a ParseError and still
				// returns the rating with the counts set so far.
				foreach (var detail in ratingDetails)
				{
					var d = detail.Trim();
					if (d.First () == '1')
					{
						// The trailing digits are used as the count, so "5: 12" gives 12.
						var val = TrailingDigits(d);
						rating.OneStarQty = Convert.ToInt32(val);
					}
					else if (d.First() == '2')

					{
						var val = TrailingDigits(d);
						rating.TwoStarQty = Convert.ToInt32(val);
					}
					else if (d.First() == '3')
					{
						var val = TrailingDigits(d);
						rating.ThreeStarQty = Convert.ToInt32(val);
					}
					else if (d.First() == '4')
					{
						var val = TrailingDigits(d);
						rating.FourStarQty = Convert.ToInt32(val);
					}
					else if (d.First() == '5')
					{
						var val = TrailingDigits(d);
						rating.FiveStarQty = Convert.ToInt32(val);
					}
				}
			}

			catch (Exception ex)
			{
				var message = Mvx.IoCProvider.Resolve<IRDPSystemMessage>();
				message.Type = SystemMessageType.ParseError;
				message.Data = ex;
				message.Send();
			}

			return rating;
		}
		public static LabelModel GetLabel(XElement node)
		{
			if (node == null)
				return null;

			// Unlike SafeInt, Convert.ToInt32 throws here on non-numeric text, so a malformed
			// label element passes the exception to the caller.
			return new LabelModel()
			{
				Id = Convert.ToInt32(node.SafeElementValue("id")),
				ProviderId = Convert.ToInt32(node.SafeElementValue("provider-id")),
				PublisherId = Convert.ToInt32(node.SafeElementValue("publisher-id")),
				PageQuota = Convert.ToInt32(node.SafeElementValue("page-quota")),
				Printable = node.SafeBooleanElementValue("printable", false),
				Name = node.SafeElementValue("name"),
				Slug = node.SafeElementValue("slug"),
			};
		}

		/// <summary>
		/// Convert.ToInt32 gives 0 for null and throws for text such as "abc" or a value outside
		/// the int range. Both of those cases become 0 here, while "12" gives 12.
		/// </summary>
		public static int SafeInt(string value)
		{
			int result = 0;

			try
			{
				result = Convert.ToInt32(value);
			}
			catch (Exception)
			{
				result = 0;
			}

			return result;
		}

		/// <summary>
		/// Walks back from the end while the characters are digits and returns that suffix: "3: 45"
		/// gives "45". A detail ending in a non-digit gives "", which Convert.ToInt32 then rejects.
		/// </summary>
		private static string TrailingDigits(string d)
		{
			var start = d.Length;
			while (start > 0 && d[start - 1] >= '0' && d[start - 1] <= '9')
				start--;
			return d.Substring(start);
		}
	}
}
