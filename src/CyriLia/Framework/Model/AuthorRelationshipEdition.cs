/*
 * SQLite join row that links one author to one edition through foreign keys. Edition() and
 * Author() load the related row through GetChildrenReference on their first call and keep it in
 * the Internal property, so later calls return that object. The Internal properties cascade
 * nothing and are marked MergeIgnore.
 */
using CyriLia.Framework.Repository;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;
using System.Threading.Tasks;

namespace CyriLia.Framework.Model
{
  public class AuthorRelationshipEdition : Repository.Model
  {
    #region Properties
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }

    [ForeignKey(typeof(EditionModel))]
    public int EditionFk { get; set; }

    [ManyToOne(CascadeOperations = CascadeOperation.None), MergeIgnore]
    public EditionModel InternalEdition { get; set; }
    /// <summary>
    /// Once InternalEdition is set, the stored object is returned without another lookup.
    /// </summary>
    public async Task<IEditionModel> Edition()
    {
      if (InternalEdition == null)
      {
        InternalEdition = await GetChildrenReference<EditionModel>(nameof(InternalEdition)).ConfigureAwait(false);
      }
      return InternalEdition;
    }

    [ForeignKey(typeof(AuthorModel))]
    public int AuthorFk { get; set; }

    [ManyToOne(CascadeOperations = CascadeOperation.None), MergeIgnore]
    public AuthorModel InternalAuthor { get; set; }
    public async Task<IAuthorModel> Author()
    {
      if (InternalAuthor == null)
      {
        InternalAuthor = await GetChildrenReference<AuthorModel>(nameof(InternalAuthor)).ConfigureAwait(false);
      }
      return InternalAuthor;
    }
    #endregion  
  }
}
