using System.Collections.Generic;

namespace CyriLia.Framework.Manager.RichPacks.SubElements
{
    /// <summary>
    /// A stop-motion (360 degree) image played from a list of frames. It does not derive from
    /// Image, so the page utilities build it as a stop motion and not as an image.
    /// </summary>
    public class Image360 : Sub
    {
        public string RichElementName { get; set; }

        public StyleMode Mode { get; set; }

        public Description Description { get; set; }

        public uint BackgroundColor { get; set; }

        public bool Expandable { get; set; }

        public bool Draggable { get; set; }

        public bool MoveOnTouch { get; set; }

        public bool StartOnTap { get; set; }

        public bool AutoPlay { get; set; }

        public bool Loop { get; set; }

        public int Repeat { get; set; }

        /// <summary>
        /// Seconds between two frames.
        /// </summary>
        public double FrameInterval { get; set; }

        public bool ResetRepeatCountOnComplete { get; set; }

        public List<FileRef> Images { get; set; }
    }
}
