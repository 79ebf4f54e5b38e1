using System;
using CyriLia.Framework.Repository;
using SQLite;

namespace EvteLin.Models
{
    /// <summary>
    /// One rich-pack download of a page: the page, the user, and when the download started and
    /// finished.
    /// </summary>
    public class RichPackDownloaded : IModelBase
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Ignore]
        public bool IsStoraged => Id > 0;

        public int EditionId { get; set; }

        public DateTime Started { get; set; }

        public DateTime Finished { get; set; }

        public string PageLabel { get; set; }

        public string PageSection { get; set; }

        public string UserId { get; set; }

        public string UserToken { get; set; }
    }
}
