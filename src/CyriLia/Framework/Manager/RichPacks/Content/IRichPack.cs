using System;
using System.Collections.Generic;

namespace CyriLia.Framework.Manager.RichPacks.Content
{
    /// <summary>
    /// Parsed RichPack: its static and dynamic pages and its creation time.
    /// </summary>
    public interface IRichPack
    {
        /// <summary>
        /// Flag telling the view to reload its content when the orientation changes.
        /// </summary>
        bool ReloadOrientation { get; set; }

        /// <summary>
        /// Lista de páginas contida no RichPack.
        /// </summary>
        List<IPage> PageList { get; set; }

        /// <summary>
        /// Lista de páginas dinâmicas contida no richpack.
        /// </summary>
        List<IDynamic> DynamicList { get; set; }

        /// <summary>
        /// Data de criação do RichPack.
        /// </summary>
        DateTime Created { get; set; }
    }
}
