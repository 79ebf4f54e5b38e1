/*
 * SQLite row that pairs an edition with a user credential level. EditionId is marked Obsolete, and
 * EditionFk holds the foreign key.
 */
using CyriLia.Framework.Repository;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;

namespace CyriLia.Framework.Model
{
    public class UserVisualizationPermissionModel : Repository.Model
    {
        #region Properties
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Obsolete]
        public int EditionId { get; set; }

        [ForeignKey(typeof(EditionModel))]
        public int EditionFk { get; set; }

        [ForeignKey(typeof(CredentialLevelModel))]
        public int UserLevelFk { get; set; }
        #endregion
    }
}
