using System.Collections.Generic;
using CyriLia.Framework.Manager.RichPacks.Content;
using CyriLia.Framework.Manager.RichPacks.SubElements;

namespace CyriLia.Framework.Manager.RichPacks.Contents
{
    /// <summary>
    /// One page of a rich pack; Id holds the page's orientation name ("portrait", "landscape", …).
    /// </summary>
    public class Page : IPage
    {
        public string Id { get; set; }

        public List<ISub> Subs { get; set; } = new List<ISub>();
    }
}
