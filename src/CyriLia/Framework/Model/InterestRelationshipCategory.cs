/*
 * SQLite join row that links an interest to a category and carries an integer Order column.
 * Category() and Interest() load their related row through GetChildrenReference on the first call
 * and keep it, so later calls return the stored object. Neither relation cascades, and both keys
 * are marked MergeIgnore.
 */
using CyriLia.Framework.Manager.Interests;
using CyriLia.Framework.Repository;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;
using System.Threading.Tasks;

namespace CyriLia.Framework.Model
{
  public class InterestRelationshipCategory : Repository.Model
  {
    #region Properties
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }

    [ForeignKey(typeof(CategoryModel)), MergeIgnore]
    public int CategoryFk { get; set; }

    /// <summary>
    /// Stored as a plain column; nothing here reads it.
    /// </summary>
    public int Order { get; set; }
    #endregion Properties

    #region Define Model
    [ManyToOne(CascadeOperations = CascadeOperation.None), MergeIgnore]
    public CategoryModel InternalCategory { get; set; }
    public async Task<ICategoryModel> Category()
    {
      if (InternalCategory == null)
      {
        InternalCategory = await GetChildrenReference<CategoryModel>(nameof(InternalCategory)).ConfigureAwait(false);
      }
      return InternalCategory;
    }

    [ForeignKey(typeof(InterestModel)), MergeIgnore]
    public int InterestFk { get; set; }

    [ManyToOne(CascadeOperations = CascadeOperation.None), MergeIgnore]
    public InterestModel InternalInterest { get; set; }
    public async Task<IInterestModel> Interest()
    {
      if (InternalInterest == null)
      {
        InternalInterest = await GetChildrenReference<InterestModel>(nameof(InternalInterest)).ConfigureAwait(false);
      }
      return InternalInterest;
    }
    #endregion Define Model
  }
}
