using System;

namespace CyriLia.Framework.Manager.RichPacks.Events
{
    /// <summary>
    /// An action of a component, started by the gesture or event in Type.
    /// </summary>
    public class ComponentAction : IComponentAction
    {
        public ComponentActionType Type { get; set; }

        public String Selector { get; set; }

        public float Delay { get; set; }

        public bool StopAtEnd { get; set; }
    }
}
