/*
 * Parses editions from text. It either parses XML into an XDocument and delegates to
 * EditionListLibraryParser, or, for a list whose first character is not '<', deserialises JSON
 * into WrapperEdition objects. The work runs on the thread pool through Task.Run. On a parse
 * failure, the offending text is stored under the "XML" key of the exception's Data, the exception
 * is sent as a ParseError system message, and the method returns null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.XPath;
using Newtonsoft.Json;
using CyriLia.Framework.Extensions;
using CyriLia.Framework.Log;
using CyriLia.Framework.Manager.BridgeServices.Wrapper;
using CyriLia.Framework.Model;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Utilities;

namespace CyriLia.Framework.Manager.Edition
{
	/// <summary>
	/// Parse a list of Editions bundled in either a XML or Json.
	/// </summary>
	[LazySingletonIoC]
	public  class EditionListParser : IEditionListParser
	{
		public Task<IEditionModel> ExtractEdition (string content)
		{
			return Task.Run<IEditionModel>(async () => {
				XDocument document = null; 

				try 
				{
						document = XDocument.Parse(content);
				} 
				catch(Exception ex) 
				{
					ex.Data ["XML"] = content;
					IxvelioSystemMessage.Create(SystemMessageType.ParseError, ex).Send();
					document = null;
				}

				IEditionModel edition = null;
				if (document == null)
				{
					return edition;
				}

				// The document's root element is treated as a single publication element.
				edition = await EditionListLibraryParser.ExtractEdition(document.Root).ConfigureAwait(false);

				return edition;
			});
		}

		public Task<List<IEditionModel>> ExtractEditionsAsync(string xml)
		{
			return Task.Run<List<IEditionModel>>(async () => {

				List<IEditionModel> listEdition = null;

				try {
					//ExtractEditions
					if (xml.Substring(0, 1).Equals("<")) { //XML assumption
						var document = XDocument.Parse(xml);
						listEdition = await EditionListLibraryParser.Parse(document).ConfigureAwait(false);
					} else { //JSON assumption
						listEdition = await ParseJson(xml).ConfigureAwait(false);
					}

				} catch(Exception ex) {
					ex.Data ["XML"] = xml;
          IxvelioSystemMessage.Create(SystemMessageType.ParseError, ex).Send();
				}

				return listEdition;
			});
		}

		async Task<List<IEditionModel>> ParseJson(string json){

			var wrappers = JsonConvert.DeserializeObject<List<WrapperEdition>>(json);
			var editions = new List<IEditionModel>();

			// Editions are awaited one at a time, which keeps them in input order.
			foreach(var wrapper in wrappers) {
				var edition = await wrapper.Result();
				editions.Add(edition);
			}
			return editions;
		}


		public List<ICategoryModel> ExtractCategories(string xml)
		{
			XDocument document = null;

			try
			{
				document = XDocument.Parse(xml);
			}
		  catch(Exception ex)
			{
				IxvelioSystemMessage.Create(SystemMessageType.ParseError, ex).Send();
				document = null; 
			}

			// An XML parse failure gives an empty list.
			if (document == null)
			{
			  return new List<ICategoryModel>();
			}

			XElement node = document.Root;

			return ExtractCategories(node);
		}

		public List<ICategoryModel> ExtractCategories (XElement node)
		{
			return null;
		}
	}
}
