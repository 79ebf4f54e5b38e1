/*
 * JSON shape of a cart: a "publications" array of EditionFragmentCartModel entries, mapped by
 * Newtonsoft.Json.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace CyriLia.Framework.Manager.BridgeServices.Abstractions
{
    public class EditionFragmentCartHolder
    {
        [JsonProperty(PropertyName = "publications")]
        public IList<EditionFragmentCartModel> Publications { get; set; }
    }
}
