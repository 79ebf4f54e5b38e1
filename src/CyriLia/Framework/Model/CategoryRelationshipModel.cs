/*
 * SQLite join row that links an edition to a category. Edition() and Category() fetch the related
 * row through GetChildrenReference on their first call and keep it in the matching Internal
 * property, so later calls skip the lookup. Neither relation cascades.
 */
using CyriLia.Framework.Repository;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;
using System.Threading.Tasks;

namespace CyriLia.Framework.Model
{
  public class CategoryRelationshipModel : Repository.Model
  {
    #region Defining Model
    /// <summary>
    /// Unique identifier this table
    /// </summary>
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }

    [ForeignKey(typeof(EditionModel))]
    public int EditionFK { get; set; }

    [ManyToOne(CascadeOperations = CascadeOperation.None), MergeIgnore]
    public EditionModel InternalEdition { get; set; }
    public async Task<IEditionModel> Edition()
    {
      if (InternalEdition == null)
      {
        InternalEdition = await GetChildrenReference<EditionModel>(nameof(InternalEdition)).ConfigureAwait(false);
      }
      return InternalEdition;
    }

    /// <summary>
    /// Unlike EditionFK, this key is marked MergeIgnore.
    /// </summary>
    [ForeignKey(typeof(CategoryModel)), MergeIgnore]
    public int CategoryFK { get; set; }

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
    #endregion Defining Model
  }
}
