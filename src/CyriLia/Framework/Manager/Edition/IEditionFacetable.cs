/*
 * Groups a facetable search result as three settable lists: editions, authors and labels.
 */
using CyriLia.Framework.Model;
using System.Collections.Generic;

namespace CyriLia.Framework.Manager.Edition
{
    public interface IEditionFacetable
    {
        List<IEditionModel> Editions { get; set; }

        List<IAuthorModel> Authors { get; set; }

        List<ILabelModel> Labels { get; set; }
    }
}
