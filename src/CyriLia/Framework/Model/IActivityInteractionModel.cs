/*
 * A syncable record of one user's interaction with an activity: performance, progress, status,
 * free-form properties and time spent.
 */
using CyriLia.Framework.Repository;

namespace CyriLia.Framework.Model
{
    public interface IActivityInteractionModel : ISyncModel
    {
        int ActivityId { get; set; }
        int UserId { get; set; }
        float Performance { get; set; }
        float Progress { get; set; }
        string Properties { get; set; }
        string Status { get; set; }
        int TimeSpent { get; set; }
    }
}
