namespace CyriLia.Framework.Net
{
    /// <summary>
    /// Events raised while a download runs, including success, failure and being moved to the
    /// blacklist.
    /// </summary>
    public enum DonwloadEvents
    {
        /// <summary>
        /// The download with response in memory.
        /// </summary>
        DownloadWithResponseInMemory,

        /// <summary>
        /// The download with response in disk.
        /// </summary>
        DownloadWithResponseInDisk,

        /// <summary>
        /// The download completed.
        /// </summary>
        DownloadCompleted,

        /// <summary>
        /// The download fail.
        /// </summary>
        DownloadFail,

        /// <summary>
        /// The download moved blacklist.
        /// </summary>
        DownloadMovedBlackList
    }
}
