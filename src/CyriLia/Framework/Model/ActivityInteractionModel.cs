/*
 * Holds one user's interaction with an activity as a sqlite-net row, with performance, progress,
 * status and time spent. It inherits its sync behaviour from SyncModel.
 */
using CyriLia.Framework.Repository;
using SQLite;

namespace CyriLia.Framework.Model
{
    [InstanceIoC(SpecificType = typeof(IActivityInteractionModel))]
    public class ActivityInteractionModel : SyncModel<IActivityInteractionModel>, IActivityInteractionModel
    {
        /// <summary>
        /// The key has no AutoIncrement, so the Id must be assigned before insert.
        /// </summary>
        [PrimaryKey, MergeIgnore]
        public int Id { get; set; }
        [MergeIgnore]
        public int ActivityId { get; set; }
        public int UserId { get; set; }
        public float Performance { get; set; }
        public float Progress { get; set; }
        public string Properties { get; set; }
        public string Status { get; set; }
        public int TimeSpent { get; set; }
        
    }
}
