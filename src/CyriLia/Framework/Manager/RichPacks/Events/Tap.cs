using System;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Manager.RichPacks.SubElements;

namespace CyriLia.Framework.Manager.RichPacks.Events
{
    /// <summary>
    /// A touch area of a sub; its own Taps are run with it.
    /// </summary>
    public class Tap : Sub, ITap
    {
        public bool StartAuto { get; set; }

        public bool AbsolutePosition { get; set; }

        public object Name { get; set; }

        public string RichElementName { get; set; }

        public TapEventType Type { get; set; }

        public ICoreRect RectLink { get; set; }

        public string Content { get; set; }

        public String Uri { get; set; }

        public String Title { get; set; }

        public String Target { get; set; }

        public double Delay { get; set; }
    }
}
