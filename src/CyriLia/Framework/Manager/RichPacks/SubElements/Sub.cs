using System.Collections.Generic;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Manager.RichPacks.Events;

namespace CyriLia.Framework.Manager.RichPacks.SubElements
{
    /// <summary>
    /// Base of every sub element of a rich pack page. Childs and Taps start empty, never null.
    /// </summary>
    public class Sub : ISub
    {
        public string Id { get; set; }

        public bool ResizeSubviews { get; set; }

        public bool ClipView { get; set; }

        public ICoreRect Rect { get; set; }

        public string Color { get; set; }

        public bool HasRestriction { get; set; }

        public List<ITap> Taps { get; set; } = new List<ITap>();

        public List<ISub> Childs { get; set; } = new List<ISub>();
    }
}
