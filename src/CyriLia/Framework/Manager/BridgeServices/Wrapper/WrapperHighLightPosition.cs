using System.IO;
using LanroRel;
using CyriLia.Framework.Components.Primitive;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using File = Java.IO.File;


namespace CyriLia.Framework.Manager.BridgeServices.Wrapper
{
    /// <summary>
    /// To Wrap HighLight Position
    /// </summary>
    public class WrapperHighLightPosition : IHighlightPosition
    {
        /// <summary>
        /// Define Highlight Position
        /// </summary>
        [JsonIgnore]
        public IHighlightPosition position;
        /// <summary>
        /// Get or set the x property
        /// </summary>
        [JsonProperty("X")]
        public int X
        {
            get
            {
                // The wrapper keeps no values of its own; each property reads and writes the
                // wrapped position, which is why that field is excluded from JSON.
                return position.X;
            }
            set
            {
                position.X = value;
            }
        }
        /// <summary>
        /// To get or set the y value
        /// </summary>
        [JsonProperty("Y")]
        public int Y
        {
            get
            {
                return position.Y;
            }
            set
            {
                position.Y = value;
            }
        }

        /// <summary>
        /// To get or set percentage 
        /// </summary>
        [JsonProperty("Percentage")]
        public bool Percentage
        {
            get
            {
                return position.Percentage;
            }
            set
            {
                position.Percentage = value;
            }
        }
        /// <summary>
        /// To get or set character index
        /// </summary>
        [JsonProperty("CharIndex")]
        public int CharIndex
        {
            get
            {
                return position.CharIndex;
            }
            set
            {
                position.CharIndex = value;
            }
        }

        /// <summary>
        /// Create Wrapper for high light position
        /// </summary>
        public WrapperHighLightPosition()
        {
            // Json.NET builds this type through the parameterless constructor, so a backing
            // position must exist before it runs the property setters; without it every setter
            // would throw NullReferenceException.
            position = new HighlightPosition();
        }

        /// <summary>
        /// Create wrapper for highlightposition
        /// </summary>
        /// <param name="position">Specify the position</param>
        public WrapperHighLightPosition(IHighlightPosition position)
        {
            // Stores the given instance itself, so setters write through to the caller's position.
            // Passing null makes every property access throw.
            this.position = position;
        }
    }
}
