/*
 * SQLite join row that links an interest to an author through two foreign keys, both marked
 * MergeIgnore.
 */
using CyriLia.Framework.Repository;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace CyriLia.Framework.Model.Relationships
{
  public class InterestRelationshipAuthor : Repository.Model
  {
    #region Properties
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }

    [ForeignKey(typeof(InterestModel)), MergeIgnore]
    public int InterestFk { get; set; }

    [ForeignKey(typeof(AuthorModel)), MergeIgnore]
    public int AuthorFk { get; set; }

    #endregion Properties
  }
}
