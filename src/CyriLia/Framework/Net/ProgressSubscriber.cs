#region

using System;

#endregion

namespace CyriLia.Framework.Net
{
    /// <summary>
    ///     progress subscriber
    /// </summary>
    public class ProgressSubscriber
    {
        /// <summary>
        ///     The progress.
        /// </summary>
#pragma warning disable 108
        public IDownloadProgress progress { get; set; }
#pragma warning restore 108
        /// <summary>
        ///     Progress
        /// </summary>
        public int CurrentProgress => progress == null ? 0 : (int) (progress.Progress * 100);

        /// <summary>
        ///     Progress
        /// </summary>
        public int LastFiredProgress { get; set; }

        /// <summary>
        ///     Raises the progress event.
        /// </summary>
        public Action<IDownloadProgress> OnProgress { get; set; }
    }
}
