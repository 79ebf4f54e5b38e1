/*
 * SQLite row that gives an author a RankPosition for a credential level. Both foreign keys are
 * marked MergeIgnore.
 */
using CyriLia.Framework.Repository;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace CyriLia.Framework.Model
{
  public class TopAuthorRankingVisibilityPermission : Repository.Model
  {
    #region Properties
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }

    public int RankPosition { get; set; }

    [ForeignKey(typeof(AuthorModel)), MergeIgnore]
    public int AuthorFk { get; set; }

    [ForeignKey(typeof(CredentialLevelModel)), MergeIgnore]
    public int CredentialLevelFk { get; set; }
    #endregion
  }
}
