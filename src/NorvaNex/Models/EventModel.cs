using CyriLia.Framework.Repository;
using SQLite;

namespace NorvaNex.Models
{
    /// <summary>
    /// One stored analytics event: its envelope JSON, kept unsent until EventHubService posts it.
    /// </summary>
    public class EventModel : IModelBase, IAnalyticEvent
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Ignore]
        public bool IsStoraged => Id > 0;

        public bool Sended { get; set; }

        /// <summary>
        /// When the event was sent, in milliseconds since 1970 UTC; null while unsent.
        /// </summary>
        public long? SendedAt { get; set; }

        public string Envelope { get; set; }
    }
}
