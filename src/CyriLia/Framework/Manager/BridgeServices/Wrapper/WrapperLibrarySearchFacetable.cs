/*
 * Turns an edition facet result into JSON-ready lists. Populate wraps each edition and awaits its
 * Populate one at a time, then wraps each author and label into the facet lists.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using CyriLia.Framework.Manager.Edition;
using CyriLia.Framework.Model;
using System;
using System.Threading.Tasks;

namespace CyriLia.Framework.Manager.BridgeServices.Wrapper
{
    public class WrapperLibrarySearchFacetable
    {

        #region Fields

        [JsonProperty("publications")]
        public List<WrapperEdition> Editions { get; set; }

        [JsonProperty("facets")]
        public WrapperLibraryFacets Facets { get; set; }

        /// <summary>
        /// Populate does not assign this property; it stays null unless set elsewhere.
        /// </summary>
        [JsonIgnore]
        public IEditionFacetable Facetable { get; set; }

        #endregion

        #region Constructs

        public WrapperLibrarySearchFacetable()
        {
            Editions = new List<WrapperEdition>();
            Facets = new WrapperLibraryFacets();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Appends to the existing lists, so calling this twice duplicates every entry.
        /// </summary>
        public async Task Populate(IEditionFacetable facetable)
        {
            foreach (var model in facetable.Editions)
            {
                var pub = new WrapperEdition();
                await pub.Populate(model);
                Editions.Add(pub);
            }

            foreach (var author in facetable.Authors)
            {
                var wrapper = new WrapperLibraryAuthor(author);
                Facets.Authors.Add(wrapper);
            }

            // The explicitly typed loop variable casts each element to ILabelModel and throws
            // InvalidCastException on any other type.
            foreach (ILabelModel label in facetable.Labels)
            {
                var wrapper = new WrapperLibraryLabel(label);
                Facets.Labels.Add(wrapper);
            }
        }

        #endregion

    }

}
