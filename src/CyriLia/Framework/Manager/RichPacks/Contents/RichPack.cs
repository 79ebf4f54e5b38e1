using System;
using System.Collections.Generic;
using CyriLia.Framework.Manager.RichPacks.Content;

namespace CyriLia.Framework.Manager.RichPacks.Contents
{
    /// <summary>
    /// A parsed rich pack config: its pages, its dynamic pages and when it was built.
    /// </summary>
    public class RichPack : IRichPack
    {
        public bool ReloadOrientation { get; set; }

        public List<IPage> PageList { get; set; } = new List<IPage>();

        public List<IDynamic> DynamicList { get; set; } = new List<IDynamic>();

        public DateTime Created { get; set; }
    }
}
