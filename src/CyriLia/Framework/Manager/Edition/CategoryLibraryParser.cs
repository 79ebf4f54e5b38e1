/*
 * Turns an XML tree of category elements into CategoryModel objects and builds the parent–child
 * hierarchy by recursing into nested category elements. ExtractCategories handles the top level
 * and ExtractSubCategories each deeper level. Both call ExtractCategory to read one element, then
 * attach that element's children with AddSubCategories before moving to the next sibling. Each
 * level numbers its valid categories from zero in document order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.XPath;
using CyriLia.Framework.Log;
using CyriLia.Framework.Model;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Utilities;
using CyriLia.Framework.Extensions;

namespace CyriLia.Framework.Manager.Edition
{
	public  class CategoryLibraryParser
	{
		public static async Task<List<CategoryModel>> ParseCategories(XElement rootNode)
		{
			var categories = new List<CategoryModel>();
			var newCategories = await ExtractCategories (rootNode);
		
			categories.AddRange (newCategories);

			return categories;
		}

		/// <summary>
		/// Only direct child elements named category are selected. A rejected element does not
		/// advance counter, so positions stay contiguous: with three children where the second has
		/// no id, the other two get positions 0 and 1.
		/// </summary>
		static async Task<List<CategoryModel>> ExtractCategories(XNode node) {
			var categories = new List<CategoryModel>();

			var result = node.XPathSelectElements("category");
			int counter = 0;

			foreach (var el in result) {
				var category = ExtractCategory(el);
				if (category != null) {
					category.Position = counter;
					categories.Add(category);
					// Children are parsed completely, depth first, before the next sibling is
					// read, so a whole subtree is attached before the loop continues.
					var subCategories = await ExtractSubCategories(el);
					await category.AddSubCategories(subCategories.ToList());
					counter++;
				}
			}

			return categories;
		}

		static async Task<IEnumerable<ICategoryModel>> ExtractSubCategories(XNode node) {
			var categories = new List<ICategoryModel> ();

			var result = node.XPathSelectElements("category");
			if (result == null) {
				return categories;
			}

			int counter = 0;
			foreach (var el in result) {
				var category = ExtractCategory (el);

				if (category != null) {
					category.Position = counter;
					categories.Add(category);
					var subCategories = await ExtractSubCategories (el);
					await category.AddSubCategories (subCategories.ToList());
					counter++;
				}
			}

			return categories;
		}

		static CategoryModel ExtractCategory(XElement node) {
			int categoryId = 0, parentId = 0;

			var categoryIdValue = node.SafeElementValue ("id");
			var categeoryName = node.SafeElementValue ("name");

				// Element values take priority over attributes. The id falls back to the
				// category_id attribute, and the name to the label attribute, only when the
				// element value is empty.
				if (string.IsNullOrEmpty (categoryIdValue)) {
					categoryIdValue = node.SafeAttributeValue ("category_id");
				}
				if (string.IsNullOrEmpty (categeoryName)) {
					categeoryName = node.SafeAttributeValue ("label");
				}
			
			// int.TryParse leaves 0 for a missing or non-numeric value, which causes the element
			// to be rejected below. A missing parent-id simply gives ParentFK 0.
			int.TryParse(categoryIdValue, out categoryId);
			int.TryParse(node.SafeElementValue("parent-id"), out parentId);

			if (categoryId == 0 || string.IsNullOrEmpty(categeoryName)) {
				return null;
			}

			return new CategoryModel {
				IgnoreAutoChildrenLoad = true,

				Id = categoryId, 
				ParentFK = parentId,
				Name = categeoryName
					
			};
		}
	}
}
