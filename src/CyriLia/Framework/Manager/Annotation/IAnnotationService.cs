/*
 * Annotation service covering two kinds. Plain annotations are created on a page between a start
 * and an end point with text. Rich annotations are added to a page. Each kind can be listed per
 * page, per edition or overall, with deleted ones excluded by default, fetched by id and removed.
 * Syncing hands out one pending item at a time through the PendingSync methods and marks it with
 * SetAsSynchronized.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Model;

namespace CyriLia.Framework.Manager.Annotation
{
    public interface IAnnotationService
    {
        Task<List<IAnnotationModel>> Annotations(IPageModel model);

        Task<List<IAnnotationModel>> Annotations(IEditionModel model);

        Task<IAnnotationModel> CreateAnnotation(ICorePoint startPos, ICorePoint endPos, IPageModel page, string text);

        Task RemoveAnnotation(int annId);

        Task RemoveAnnotation(IAnnotationModel ann);

        Task<List<IAnnotationModel>> Annotations(Boolean includeDeleted = false);

        Task<IAnnotationModel> Annotation(int id);

        Task<IAnnotationModel> AnnotationPendingSync();

        Task<bool> SetAsSynchronized(IAnnotationModel model);

        /// <summary>
        /// Visibility flag paired with an assignable callback that takes a Boolean;
        /// RichAnnotationEditMode follows the same pattern.
        /// </summary>
        Boolean RichAnnotationVisible { get; set; }

        Action<Boolean> RichAnnotationVisibleUpdate { get; set; }

        Boolean RichAnnotationEditMode { get; set; }

        Action<Boolean> RichAnnotationEditModeUpdate { get; set; }

        Task RemoveRichAnnotation(int id);

        Task<IRichAnnotationModel> AddRichAnnotation(IPageModel model);

        Task<List<IRichAnnotationModel>> RichAnnotations(IPageModel model);

        Task<List<IRichAnnotationModel>> RichAnnotations(IEditionModel model);

        Task<List<IRichAnnotationModel>> RichAnnotations(Boolean includeDeleted = false);

        Task<IRichAnnotationModel> RichAnnotation(int id);

        Task<IRichAnnotationModel> RichAnnotationPendingSync();

        Task<bool> SetAsSynchronized(IRichAnnotationModel model);
    }
}
