/*
 * SQLite row for an interest, tied to one credential level and to many categories. All the stored
 * fields shown are marked JsonIgnore, so none of them appear in this type's JSON. Each accessor
 * loads its relation through GetChildrenReference on the first call and keeps the result in its
 * Internal property.
 */
using Newtonsoft.Json;
using CyriLia.Framework.Manager.Interests;
using CyriLia.Framework.Repository;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyriLia.Framework.Model
{
  public class InterestModel : Repository.Model, IInterestModel
  {
    #region Define Model

    [PrimaryKey, AutoIncrement, JsonIgnore]
    public int Id { get; set; }

    [ForeignKey(typeof(CredentialLevelModel)), MergeIgnore, JsonIgnore]
    public int CredentialLevelFk { get; set; }


    [ManyToOne, MergeIgnore, JsonIgnore]
    public CredentialLevelModel InternalCredentialLevel { get; set; }
    public async Task<ICredentialLevelModel> CredentialLevel()
    {
      if(InternalCredentialLevel == null)
      {
        InternalCredentialLevel = await GetChildrenReference<CredentialLevelModel>("InternalCredentialLevel").ConfigureAwait(false);
      }
      return InternalCredentialLevel;
    }

    /// <summary>
    /// The many-to-many link runs through InterestRelationshipCategory rows.
    /// </summary>
    [ManyToMany(typeof(InterestRelationshipCategory)), MergeIgnore, JsonIgnore]
    public List<CategoryModel> InternalCategories { get; set; }
    public async Task<List<CategoryModel>> Categories()
    {
      if (InternalCategories == null)
      {
        // A null list triggers the lookup, while an empty list is kept and returned as it is.
        InternalCategories = await GetChildrenReference<List<CategoryModel>>(nameof(InternalCategories)).ConfigureAwait(false);
      }
      return InternalCategories;
    }
    #endregion Define Model
  }
}
