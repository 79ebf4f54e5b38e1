using System.Collections.Generic;
using CyriLia.Framework.Components.Page;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Manager;
using CyriLia.Framework.Model;

namespace CyriLia.Framework.Components.Reader
{
    /// <summary>
    /// Reader for IXVELIO page content. It exposes the page models, the page views currently active,
    /// and the content's natural size and scale.
    /// </summary>
    public interface IIxvelioContentViewer : IReaderViewer
    {        
        List<IPageView> ActivePages { get; }

        /// <summary>
        /// The content size before ContentScale is applied.
        /// </summary>
        ICoreSize NaturalSize { get; }

        float ContentScale { get;}

        List<IPageModel> Pages { get; set; }

        /// <summary>
        /// Raised when the active group changes. NaturalSizeUpdated is raised when the natural size
        /// changes.
        /// </summary>
        event ReaderHandler CurrentGroupViewUpdated;

        event ReaderHandler NaturalSizeUpdated;
    }
}
