/*
 * Disposable message pairing an untyped Data payload with a download-progress kind.
 */
namespace CyriLia.Framework.Notification
{
    public interface IRDPDownloadProgressInteraction : IIxvelioMessage, System.IDisposable
    {
        object Data { get; set; }

        IxvelioMessageDownloadProgressType Type { get; set; }
    }

    /// <summary>
    /// StartEditionDownload is 0, and no member is named Undefined, so a Type never set reads as
    /// StartEditionDownload.
    /// </summary>
    public enum IxvelioMessageDownloadProgressType
    {
        StartEditionDownload,
        FinishEditionDownload,
        EditionProgressUpdated,
        StartDownloadPage,
        FinishDowloadPage,
        InsertPageInDownloadQueue,
        Completed,
        EditionLoaded,
        FinalProgress,
        Prepared,
        Remove,
    }
}
