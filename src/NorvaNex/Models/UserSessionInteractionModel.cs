namespace NorvaNex.Models
{
    /// <summary>
    /// An analytics session: its id (persisted across runs), the number of events sent in it, a
    /// random id, and its start and last interaction in milliseconds since 1970 UTC.
    /// </summary>
    public class UserSessionInteractionModel
    {
        public int Id { get; set; }

        public int Sequence { get; set; }

        public string Udid { get; set; }

        public long CreateSession { get; set; }

        public long LastInteraction { get; set; }
    }
}
