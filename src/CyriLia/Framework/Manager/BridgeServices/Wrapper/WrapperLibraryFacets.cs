/*
 * Holds the author and label facet lists of a search result under the "authors" and "labels" JSON
 * keys.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using CyriLia.Framework.Model;

namespace CyriLia.Framework.Manager.BridgeServices.Wrapper
{
    public class WrapperLibraryFacets
    {

        [JsonProperty("authors")]
        public List<WrapperLibraryAuthor> Authors { get; set; }

        [JsonProperty("labels")]
        public List<WrapperLibraryLabel> Labels { get; set; }

        /// <summary>
        /// Both lists start empty, so WrapperLibrarySearchFacetable.Populate can call Add on them
        /// without a null check.
        /// </summary>
        public WrapperLibraryFacets()
        {
            Authors = new List<WrapperLibraryAuthor>();
            Labels = new List<WrapperLibraryLabel>();
        }
    }

}
