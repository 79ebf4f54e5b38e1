/*
 * Holds the settings of a scrolling container sub as plain properties with no logic, while its
 * children and taps come from Sub. Nothing assigns defaults here, so the zoom bounds start at 0
 * and every flag starts false.
 */
namespace CyriLia.Framework.Manager.RichPacks.SubElements
{
    /// <summary>
    /// A scrolling container sub.
    /// </summary>
    public class Scroll : Sub
    {
        public string Name { get; set; }

        public string RichElementName { get; set; }

        public bool Bounces { get; set; }

        public bool DistributeHorizontal { get; set; }

        public bool DistributeVertical { get; set; }

        public bool HideHotspotsOnScroll { get; set; }

        public bool HorizontalBar { get; set; }

        public bool VerticalBar { get; set; }

        public bool ZoomEnabled { get; set; }

        public bool Paging { get; set; }

        public double MaxZoom { get; set; }

        public double MinZoom { get; set; }

        public Point Offset { get; set; }
    }
}
