/*
 * Turns server responses into models. LearningParser reads an error message out of a JSON error
 * body, and its Parse always yields null. LearningContentParse turns offer JSON into offer models
 * and their activity interactions through WrapperOffer.Result. Each method that parses catches
 * every exception and sends it as an error system message. It then returns the default message or
 * null rather than throwing.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CyriLia.Framework.Manager.BridgeServices.Wrapper;
using CyriLia.Framework.Manager.Learning.Wrapper;
using CyriLia.Framework.Model;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Utilities;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace CyriLia.Framework
{
	public class LearningParser
	{
		public static Task<CredentialModel> Parse(string xml, string defaultSystemCredential)
		{
            return Task.FromResult<CredentialModel>(null);
		}

		public static string ExtractErrorMessage(string doc)
		{
			string message = "Acesso ao learning não autorizado";
	
			try
			{
				var json = JObject.Parse(doc);
				// For {"error":"expired"} this returns expired. Non-JSON input or a missing error
				// key falls to the catch and keeps the default text.
				message = json["error"].Value<string>();
			}
			catch (Exception e)
			{
				IxvelioSystemMessage.Create(SystemMessageType.Error, e).Send();
			}	

			return message;
		}
	}

    public class LearningContentParse
	{
		public class ParseResult{

			public List<IOfferModel> Offers {get;set;}

			public List<IActivityInteractionModel> Interactions {get;set;}
		}

		public async static Task<ParseResult> Parse(string json)
		{
			var result = new ParseResult{ Offers = new List<IOfferModel>(), Interactions = new List<IActivityInteractionModel>() };
			try
			{
				var offers = JsonConvert.DeserializeObject<WrapperOfferList>(json);
				
				// Offers and their interactions are appended in input order. One failing offer
				// discards the whole result, not just that offer.
				foreach(WrapperOffer offerWrapper in offers.Content)
				{
				    var wrapperResult = await offerWrapper.Result();
					result.Offers.Add((wrapperResult.Model));
					result.Interactions.AddRange(wrapperResult.Interactions);
				}
			}
			catch(Exception e)
			{
				IxvelioSystemMessage.Create(SystemMessageType.Error, e).Send();
				result = null;
			}
           
           return result;
        }

        public async static Task<IOfferModel> ParseOffer(string json)
        {
	        IOfferModel offerModel = null;

            try
            {
	            // A top-level array uses only its first offer, and an empty array throws and
	            // yields null. Leading whitespace before [ sends the text to the single-object
	            // branch.
	            if (json.StartsWith("[", StringComparison.InvariantCulture))
	            {
		            var offers = JsonConvert.DeserializeObject<List<WrapperOffer>>(json);
		            offerModel = (await offers[0].Result()).Model;
	            }
	            else
	            {
	                var wrapperOffer = JsonConvert.DeserializeObject<WrapperOffer>(json);
		            offerModel = (await wrapperOffer.Result()).Model;
		            
	            }
            }
            catch (Exception e)
            {
                IxvelioSystemMessage.Create(SystemMessageType.Error, e).Send();
                offerModel = null;
            }

            return offerModel;
        }
	}
}
