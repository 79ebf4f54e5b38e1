/*
 * SQLite row that places one edition at RankPosition within a most-read ranking. Both foreign keys
 * are marked MergeIgnore.
 */
using CyriLia.Framework.Repository;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace CyriLia.Framework.Model
{
  public class MostReadEditionRankingRelationshipEdition : Repository.Model
  {
    #region Properties
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }

    public int RankPosition { get; set; }

    [ForeignKey(typeof(EditionModel)), MergeIgnore]
    public int EditionFk { get; set; }

    [ForeignKey(typeof(MostReadEditionRanking)), MergeIgnore]
    public int MostReadEditionRankingFk { get; set; }
    #endregion
  }
}
