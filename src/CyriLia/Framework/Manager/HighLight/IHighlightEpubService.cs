/*
 * Asynchronous contract for EPUB highlights. They are listed by edition, optionally narrowed to a
 * page index, fetched by numeric id or HTML id, and removed by model, HTML id or numeric id.
 */
using CyriLia.Framework.Model;
using System.Collections.Generic;
using System.Threading.Tasks;
using IHighlight = CyriLia.Framework.Model.IHighlightEpubModel;
using IEdition = CyriLia.Framework.Model.IEditionModel;

namespace CyriLia.Framework.Manager.HighLight
{
    public interface IHighlightEpubService
    {
        string[] ColorOptions { get; }
        Task<List<IHighlight>> Models(bool includeDeleted = false);
        Task<List<IHighlight>> Models(IEdition model, int pageIndex);
        Task<List<IHighlight>> Models(IEdition model);
        Task<IHighlight> Model(int id);
        Task<IHighlight> Model(string htmlId);
        /// <summary>
        /// Creation takes the highlight as a JSON string plus a float position and returns the
        /// resulting model.
        /// </summary>
        Task<IHighlight> Create(string highlightJson, float position);
        Task RemoveHighLight(IHighlight model);
        Task RemoveHighLightByHtmlId(string htmlId);
        Task RemoveHighLightById(int id);
    }
}
