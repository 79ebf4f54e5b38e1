/*
 * Stores one queued outgoing request as a SQLite row, stamping creation and change dates through
 * the repository's insert and update hooks.
 */
#region

using CyriLia.Framework.iOS.Linked.Model;
using CyriLia.Framework.Model;
using CyriLia.Framework.Net;
using CyriLia.Framework.Repository;
using SQLite;
using System;

#endregion

namespace CyriLia.Framework.iOS.Linked.Model
{
    [InstanceIoC(SpecificType = typeof(IPublishModel))]
    public class PublishModel : Repository.Model, IPublishModel
    {
        [PrimaryKey]
        [AutoIncrement]
        [MergeIgnore]
        public int Id { get; set; }

        public int FailCount {get;set;}

        public string Url { get; set; }

        public string Parameters { get; set; }

        public DownloadMethod Method { get; set; }

        public string Group { get; set; }

        public string Created { get; set; }

        public string LastUpdate { get; set; }

        /// <summary>
        /// Stays null until the request is sent successfully.
        /// </summary>
        public string LastSync { get; set; }

        /// <summary>
        /// Created and LastUpdate hold DateTime.Now.ToLongDateString(), which carries the date
        /// only, so rows queued on the same day share one Created value.
        /// </summary>
        public override void PreInsert()
        {
            base.PreInsert();
            Created = DateTime.Now.ToLongDateString();
            LastUpdate = DateTime.Now.ToLongDateString();
        }

        public override void PreUpdate()
        {
            base.PreUpdate();
            LastUpdate = DateTime.Now.ToLongDateString();
        }
    }
}
