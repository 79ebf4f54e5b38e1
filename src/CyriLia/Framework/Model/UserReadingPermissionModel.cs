/*
 * SQLite row that pairs an edition with a user credential level through two foreign keys.
 */
using CyriLia.Framework.Repository;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace CyriLia.Framework.Model
{
  public class UserReadingPermissionModel : Repository.Model
  {
    #region Properties
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }

    [ForeignKey(typeof(EditionModel))]
    public int EditionId { get; set; }

    [ForeignKey(typeof(CredentialLevelModel))]
    public int UserLevelId { get; set; }
    #endregion
  }
}
