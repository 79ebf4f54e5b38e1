using System;
using CyriLia.Framework.Model;
using NorvaNex.Utils;

namespace NorvaNex.Models
{
    /// <summary>
    /// Timing of one view of a page: load start and end, then the interaction from the load's end
    /// until the page is left. DateTime.MinValue marks a phase not yet reached.
    /// </summary>
    public class PageVisualization
    {
        public IPageModel Page { get; set; }

        public IActivityModel Activity { get; set; }

        public DateTime InitializedLoad { get; set; }

        public DateTime FinishedLoadPage { get; set; }

        public DateTime InitializedInteraction { get; set; }

        public DateTime FinishedInteraction { get; set; }

        /// <summary>
        /// Milliseconds the page was viewed, from the end of its load to the end of the
        /// interaction (or to now while it is still open); 0 when the page never finished loading.
        /// </summary>
        public long ElapsedTime()
        {
            if (FinishedLoadPage == DateTime.MinValue || InitializedInteraction == DateTime.MinValue)
                return 0;

            var end = FinishedInteraction == DateTime.MinValue ? DateTime.UtcNow : FinishedInteraction;
            return (long)(end - InitializedInteraction).TotalMilliseconds;
        }

        /// <summary>
        /// When the page started loading, in milliseconds since 1970 UTC: the time the view was
        /// performed.
        /// </summary>
        public long LoadTime()
        {
            return EpochTimeUtil.DateToEpochUtc(InitializedLoad);
        }
    }
}
