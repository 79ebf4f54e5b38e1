/*
 * SQLite join row that links an interest to a publisher through two foreign keys, both marked
 * MergeIgnore.
 */
using CyriLia.Framework.Repository;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace CyriLia.Framework.Model.Relationships
{
  public class InterestRelationshipPublisher : Repository.Model
  {
    #region Properties
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }

    [ForeignKey(typeof(InterestModel)), MergeIgnore]
    public int InterestFk { get; set; }

    [ForeignKey(typeof(PublisherModel)), MergeIgnore]
    public int PublisherFk { get; set; }
    #endregion Properties
  }
}
