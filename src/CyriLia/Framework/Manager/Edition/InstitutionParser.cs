/*
 * Reads a JSON array of institution objects into InstitutionModel instances. Entries without a
 * non-zero id or a non-empty name are skipped, and kept entries are numbered in array order. When
 * the document cannot be parsed as an array, a ParsingDataException system message is sent and an
 * empty list is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using CyriLia.Framework.Log;
using CyriLia.Framework.Model;
using CyriLia.Framework.Notification;

namespace CyriLia.Framework.Manager.Edition
{
    [LazySingletonIoC]
    public class InstitutionParser : IInstitutionParser
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(InstitutionParser));

        public List<IInstitutionModel> ParseInstitutions(string doc)
        {
            List<IInstitutionModel> institutions = new List<IInstitutionModel>();
            JArray jsonInstitutions = null;
            try
            {
                jsonInstitutions = JArray.Parse(doc);
            }
            catch (Exception exception)
            {
                IxvelioSystemMessage.Create(SystemMessageType.ParsingDataException, exception)
                    .Send();
                jsonInstitutions = null;
            }
            if (jsonInstitutions == null || string.IsNullOrEmpty(doc))
            {
                return institutions;
            }
            // The counter only advances for accepted entries, so Order has no gaps. For [valid, no
            // name, valid] the orders are 0 and 1.
            int order = 0;
            // Children<JObject> skips array elements that are not objects.
            foreach (var item in jsonInstitutions.Children<JObject>())
            {
                // A missing key gives null through ?. but a present value of the wrong type, such
                // as "id":"abc", makes Value throw. This loop has no try, so that exception
                // reaches the caller.
                int? id = item["id"]?.Value<int>();
                string name = item["name"]?.Value<string>();
                string locale = item["locale"]?.Value<string>();
                string subdomain = item["subdomain"]?.Value<string>();
                bool b2C = item["b2c"]?.Value<bool>() ?? false;
                // The URL sits at logo.logo.url; if any level is missing the result is null.
                string logoUrl = item["logo"]?["logo"]?["url"]?.Value<string>();
                if (id != null && id != 0 && !string.IsNullOrEmpty(name))
                {
                    var institution = new InstitutionModel
                    {
                        Id = id.Value,
                        Name = name,
                        Locale = locale,
                        Subdomain = subdomain,
                        B2C = b2C,
                        LogoUrl = logoUrl,
                        Order = order
                    };
                    order++;
                    institutions.Add(institution);
                }
            }
            Log.DebugFormat("InstitutionsSize: {0}", institutions.Count);
            return institutions;
        }
    }
}
