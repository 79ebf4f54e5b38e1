using System.Collections.Generic;
using CyriLia.Framework.Manager.RichPacks.Events;
using CyriLia.Framework.Manager.RichPacks.SubElements;

namespace CyriLia.Framework.Manager.RichPacks.Content
{
    /// <summary>
    /// Page of a RichPack, given as a tree of subviews.
    /// </summary>
    public interface IPage
    {
        /// <summary>
        /// Identifica a página.
        /// </summary>
        string Id { get; set; }

        /// <summary>
        /// Lista de subview contida na página.
        /// </summary>
        List<ISub> Subs { get; set; }
    }
}
