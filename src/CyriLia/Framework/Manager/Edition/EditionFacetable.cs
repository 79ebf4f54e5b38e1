/*
 * Collects the editions, authors and labels of a library search response by deserializing JSON
 * into a wrapper and unwrapping each entry into its model.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CyriLia.Framework.Manager.BridgeServices.Wrapper;
using CyriLia.Framework.Model;

namespace CyriLia.Framework.Manager.Edition
{
    public class EditionFacetable : IEditionFacetable
    {
        public List<IEditionModel> Editions { get; set; }
        public List<IAuthorModel> Authors { get; set; }
        public List<ILabelModel> Labels { get; set; }

        public EditionFacetable()
        {
            Editions = new List<IEditionModel>();
            Authors = new List<IAuthorModel>();
            Labels = new List<ILabelModel>();
        }

        public static Task<EditionFacetable> FromJson(string json)
        {
            // Deserialization runs on the thread pool. Nothing is caught here, so malformed JSON
            // or a null Editions or Facets section faults the returned task and surfaces when the
            // caller awaits it.
            return Task.Run<EditionFacetable>(() =>
            {
                var bookCatalogFacetable = new EditionFacetable();

                var wrapper = JsonConvert.DeserializeObject<WrapperLibrarySearchFacetable>(json);

                // Entries are copied in JSON order, taking the model held by each wrapper item.
                foreach (var wrapperEdition in wrapper.Editions)
                {
                    bookCatalogFacetable.Editions.Add(wrapperEdition.Edition);
                }

                foreach (var author in wrapper.Facets.Authors)
                {
                    bookCatalogFacetable.Authors.Add(author.AuthorModel);
                }

                foreach (var label in wrapper.Facets.Labels)
                {
                    bookCatalogFacetable.Labels.Add(label.LabelModel);
                }

                return bookCatalogFacetable;
            });
        }
    }
}
