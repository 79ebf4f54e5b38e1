using System.Collections.Generic;
using CyriLia.Framework.Manager.RichPacks.Events;

namespace CyriLia.Framework.Manager.RichPacks.SubElements
{
    /// <summary>
    /// Title and subject of a sub with their styles, and the actions of its events.
    /// </summary>
    public class Description
    {
        public string Title { get; set; }

        public string Subject { get; set; }

        public FontStyle TitleStyle { get; set; }

        public FontStyle SubjectStyle { get; set; }

        public List<IComponentAction> Actions { get; set; } = new List<IComponentAction>();
    }
}
