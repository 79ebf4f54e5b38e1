/*
 * Settable pair of counts: total activities and how many of them are downloaded.
 */
namespace CyriLia.Framework.Manager.Learning
{
    public interface ILearningDownloadStatus
    {
        int TotalActivities { get; set; }
        int DownloadedActivities { get; set; }
    }
}
