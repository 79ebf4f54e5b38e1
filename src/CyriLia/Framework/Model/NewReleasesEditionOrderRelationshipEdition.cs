/*
 * SQLite row that places one edition at OrderPosition within a new-releases ordering. Both foreign
 * keys are marked MergeIgnore.
 */
using CyriLia.Framework.Repository;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace CyriLia.Framework.Model
{
  public class NewReleasesEditionOrderRelationshipEdition : Repository.Model
  {
    #region Properties
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }

    public int OrderPosition { get; set; }

    [ForeignKey(typeof(EditionModel)), MergeIgnore]
    public int EditionFk { get; set; }

    [ForeignKey(typeof(NewReleasesEditionOrder)), MergeIgnore]
    public int NewReleasesEditionOrderFk { get; set; }
    #endregion
  }
}
