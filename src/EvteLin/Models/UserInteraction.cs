using System;
using CyriLia.Framework.Repository;
using SQLite;

namespace EvteLin.Models
{
    /// <summary>
    /// One tracked interaction, such as a page view: which page of which edition, by which user,
    /// whether online, and when it started and finished (DateTime.MinValue while not reached).
    /// </summary>
    public class UserInteraction : IModelBase
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Ignore]
        public bool IsStoraged => Id > 0;

        public InteractionType Type { get; set; }

        public int EditionId { get; set; }

        public string PageLabel { get; set; }

        public string PageSection { get; set; }

        public string UserId { get; set; }

        public string UserToken { get; set; }

        public bool WithInternet { get; set; }

        /// <summary>
        /// Identifies the page viewed (PageUtil.Token).
        /// </summary>
        public string PageToken { get; set; }

        public DateTime Started { get; set; }

        public DateTime Finished { get; set; }

        /// <summary>
        /// When the row was synchronised with the library; DateTime.MinValue until then.
        /// </summary>
        public DateTime LibrarySync { get; set; }
    }
}
