using System.Collections.Generic;

namespace CyriLia.Framework.Manager.RichPacks.SubElements
{
    /// <summary>
    /// A sub that shows one of its states at a time, in StateOrder, each state a View keyed by id.
    /// </summary>
    public class StateContainer : Sub
    {
        public List<string> StateOrder { get; set; } = new List<string>();

        /// <summary>
        /// Seconds a change of state takes.
        /// </summary>
        public float TransitionDuration { get; set; }

        public Dictionary<string, View> States { get; set; } = new Dictionary<string, View>();

        public string InitState { get; set; }

        public Description Description { get; set; }
    }
}
