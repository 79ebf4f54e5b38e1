/*
 * SQLite row that pairs a publisher with a credential level through two foreign keys, both marked
 * MergeIgnore.
 */
using CyriLia.Framework.Repository;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace CyriLia.Framework.Model.Relationships
{
  public class PublisherVisibilityPermissionModel : Repository.Model
  {
    #region Properties
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }

    [ForeignKey(typeof(PublisherModel)), MergeIgnore]
    public int PublisherFk { get; set; }

    [ForeignKey(typeof(CredentialLevelModel)), MergeIgnore]
    public int CredentialLevelFk { get; set; }
    #endregion Properties
  }
}
