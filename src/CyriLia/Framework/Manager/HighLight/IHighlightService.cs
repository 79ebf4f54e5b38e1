/*
 * Asynchronous contract for PDF highlights, covering lookups by page, edition or id, creation,
 * sync tracking, update registration and linking to a page. Create and SetAsSynchronized each have
 * a single-item form and a list form.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using IAnnotation = CyriLia.Framework.Model.IAnnotationModel;
using IHighlight = CyriLia.Framework.Model.IHighlightPdfModel;
using IPage = CyriLia.Framework.Model.IPageModel;
using IEdition = CyriLia.Framework.Model.IEditionModel;
using CyriLia.Framework.Components.Primitive;

namespace CyriLia.Framework.Manager.HighLight
{
    public interface IHighlightService
    {
        string[] ColorOptions { get; }
        Task<List<IHighlight>> Models(IPage model);
        /// <summary>
        /// PendingSync returns a single highlight, not a list.
        /// </summary>
        Task<IHighlight> PendingSync();
        Task<List<IHighlight>> Models(bool includeDeleted = false);
        Task<List<IHighlight>> Models(IEdition model);
        Task<IHighlight> Model(int id);
        Task<IHighlight> Create(IHighlightPosition startPos, IHighlightPosition endPos);
        /// <summary>
        /// The list form of Create takes annotations rather than positions and returns the created
        /// highlights as an IList.
        /// </summary>
        Task<IList<IHighlight>> Create(IList<IAnnotation> annotations);
        Task<bool> SetAsSynchronized(IHighlight model);
        /// <summary>
        /// The list form of SetAsSynchronized returns an IList of highlights, whereas the single
        /// form returns a bool.
        /// </summary>
        Task<IList<IHighlight>> SetAsSynchronized(IList<IHighlight> model);
        Task<bool> RegisterUpdate(IHighlight model);
        Task<IHighlight> LinkTo(IHighlight model, IPage page);
        Task RemoveHighLight(IHighlight ann);
        Task RemoveHighLight(int annId);
    }
}
