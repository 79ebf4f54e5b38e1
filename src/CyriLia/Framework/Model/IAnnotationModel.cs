/*
 * Describes a syncable annotation on an edition page, with an author, texts, a highlight color,
 * and start and end positions. Title, subtitle, content and comment each come in a pair: one field
 * with the Crypto prefix and one plain field. Each position appears both as a string and as a
 * point, and PositionUpdated is a settable callback that receives the annotation.
 */
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Repository;
using System;
using System.Threading.Tasks;

namespace CyriLia.Framework.Model
{
    public interface IAnnotationModel : ISyncModel, IThumbModel
    {
        Action<IAnnotationModel> PositionUpdated { get; set; }

        //db
        int EditionFK { get; set; }
        Task<IEditionModel> Edition();

        //server
        int AuthorId { get; set; }
        Task<IPageModel> Page();

        /// <summary>
        /// PageSetId is a string, unlike the integer EditionFK.
        /// </summary>
        string PageSetId { get; set; }

        string CryptoTitle { get; set; }
        string Title { get; set; }

        string CryptoSubTitle { get; set; }
        string SubTitle { get; set; }

        string CryptoContent { get; set; }
        string Content { get; set; }

        string CryptoComment { get; set; }
        string Comment { get; set; }

        bool Public { get; set; }

        string StartPositionStr { get; set; }
        ICorePoint StartPosition { get; set; }

        string EndPositionStr { get; set; }
        ICorePoint EndPosition { get; set; }

        string HighLightColor { get; set; }

        DateTime Created { get; set; }

        bool Active { get; set; }

        float CenterXInPercent { get; set; }
        float CenterYInPercent { get; set; }
    }
}
