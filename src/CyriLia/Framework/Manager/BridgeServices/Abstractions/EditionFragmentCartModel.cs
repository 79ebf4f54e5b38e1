/*
 * One cart entry as mapped by Newtonsoft.Json: a publication "id" together with its list of
 * "fragment_ids".
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace CyriLia.Framework.Manager.BridgeServices.Abstractions
{
    public class EditionFragmentCartModel
    {
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "fragment_ids")]
        public IList<int> FragmentsId { get; set; }

    }
}
