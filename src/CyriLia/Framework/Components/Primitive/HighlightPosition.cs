/*
 * Point that also carries a character index, serialized to and from JSON through
 * WrapperHighLightPosition instead of directly.
 */
using Newtonsoft.Json;
using CyriLia.Framework.Manager.BridgeServices.Wrapper;
using System;

namespace CyriLia.Framework.Components.Primitive
{
    [InstanceIoC(SpecificType = typeof(IHighlightPosition))]
    public class HighlightPosition : IHighlightPosition
    {

        public int X { get; set; }
        public int Y { get; set; }
        public bool Percentage { get; set; }

        /// <summary>
        /// Starts at -1 until a value is assigned.
        /// </summary>
        public int CharIndex { get; set; } = -1;

        /// <summary>
        /// Serialization errors are swallowed and yield an empty string.
        /// </summary>
        public string ToJson()
        {
            var json = "";
            try
            {
                json = JsonConvert.SerializeObject(new WrapperHighLightPosition(this));
            }
            catch (Exception)
            {
            }

            return json;
        }

        public static IHighlightPosition Make(ICorePoint point, int charIndex)
        {
            return new HighlightPosition() { X = point.X, Y = point.Y, Percentage = point.Percentage, CharIndex = charIndex };
        }

        /// <summary>
        /// Reads the wrapper's position field; malformed JSON gives null instead of throwing, so
        /// callers must check the result for null.
        /// </summary>
        public static IHighlightPosition Make(string json)
        {
            IHighlightPosition position = null;
            try
            {
                position = JsonConvert.DeserializeObject<WrapperHighLightPosition>(json).position;
            }
            catch (Exception)
            {
            }

            return position;
        }


        /// <summary>
        /// Keeps X, Y and Percentage and drops CharIndex.
        /// </summary>
        public static ICorePoint Convert(IHighlightPosition position)
        {
            return CorePoint.MakePoint(position.X, position.Y, position.Percentage);
        }
    }
}
