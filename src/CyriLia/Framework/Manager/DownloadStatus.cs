using System;
using CyriLia.Framework.Utilities.Enum;

namespace CyriLia.Framework.Manager
{
    public class DownloadStatus
    {
        public EditionDownloadStatus Status { get; set; }
        public Int32 TotalPages { get; set; }
        public Int32 DownloadedPages { get; set; }
        public Int32 Progress
        {
            get
            {
                // A zero total would divide by zero, so no pages known or none downloaded reports
                // 0.
                if (this.TotalPages == 0
                    || this.DownloadedPages == 0)
                {
                    return 0;
                }
                else
                {
                    // Rounds half up and caps at 100, or at 99 while pages are missing. For example,
                    // 2 of 3 pages gives 67, and 399 of 400 gives 99, so IsFinished stays false.
                    return Math.Min(this.DownloadedPages < this.TotalPages ? 99 : 100, (Int32)(((Single)this.DownloadedPages / (Single)this.TotalPages) * 100f + 0.5f));
                }
            }
        }

        public String PrettyProgress
        {
            get
            {
                return String.Format("{0}%", this.Progress);
            }
        }

        public Boolean IsFinished
        {
            get
            {
                return this.Progress == 100;
            }
        }
    }
}
