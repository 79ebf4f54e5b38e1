/*
 * Builds EditionModel objects, marked with the Sunflower server type, from an XML document of
 * edition elements. Parse takes each edition's id from its attribute and the descriptive fields
 * from its description child. The private helpers read a payment type from a type attribute and
 * category models from category elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using CyriLia.Framework.Extensions;
using CyriLia.Framework.Model;
using CyriLia.Framework.Utilities;
using CyriLia.Framework.Utilities.Enum;

namespace CyriLia.Framework.Manager.Edition
{
	public  class EditionListSunflowerParser
	{
		public static List<IEditionModel> Parse(XDocument document)
		{
			// The leading // matches editions elements anywhere in the document, and only their
			// direct edition children are taken.
			var elements = document.XPathSelectElements("//editions/edition");
			var result = new List<IEditionModel>();

			foreach (var el in elements)
			{
				var desc = el.GetElement ("description");

				// Convert.ToInt64 throws on a non-numeric publicationTimestamp and nothing here
				// catches it, so one bad edition fails the whole Parse call. The id attribute
				// behaves the same way through Convert.ToInt32.
				var edition = new EditionModel ()
		    	{
		    		IgnoreAutoChildrenLoad = true,
		    		Id = Convert.ToInt32 (el.SafeAttributeValue ("id")),
		    		Isbn = desc.SafeElementValue("isbn"),
		    		Author = desc.SafeElementValue ("author"),
		    		ThumbUri = desc.SafeElementValue ("thumb"),
		    		Preview = desc.SafeElementValue ("preview"),
		    		Created = DateTimeUtils.SafeParse(desc.SafeElementValue ("date")),
		    		Published = DateTimeUtils.ConvertFromTimestamp(Convert.ToInt64(desc.SafeElementValue ("publicationTimestamp")), false),
		    		 
					ServerType = ServerType.Sunflower
		    	};

				result.Add (edition);
			}

			return result;
		}

	

		/// <summary>
		/// does not used at the moment.
		/// </summary>
		private static PaymentType GetPaymentType(XElement element)
		{
			// Only the type "noConsumable" maps to NoConsumable; any other value, or none, gives MetaWeb.
			return "noConsumable" == element.GetAttributeValue("type") ? PaymentType.NoConsumable : PaymentType.MetaWeb;
		}

		/// <summary>
		/// eg.<![CDATA[<category id=\"20\" name=\"travel\" icon=\"\" />]]>
		/// </summary>
		private static List<ICategoryModel> GetCategories(XElement categoriesEl)
		{
			if (categoriesEl == null)
				return new List<ICategoryModel>();

			// Each category element found at any depth becomes a model with only Id and Name. A
			// non-numeric id attribute throws.
			return new List<ICategoryModel> (categoriesEl.Descendants ("category").Select((XElement cat) => new CategoryModel()
				{
					IgnoreAutoChildrenLoad = true,  
					Id = Convert.ToInt32(cat.SafeAttributeValue ("id")), 
					Name = cat.GetAttributeValue("name") 
				}).ToList());
		}
	}

}
