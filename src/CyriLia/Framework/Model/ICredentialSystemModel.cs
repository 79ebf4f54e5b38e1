/*
 * Links a credential to a system and an institution, with name and thumb each stored as a field
 * with the Crypto prefix and as a plain one. It fetches its credential and its credential levels
 * asynchronously, and adds or removes levels singly or as lists.
 */
using System.Threading.Tasks;
using CyriLia.Framework.Repository;

namespace CyriLia.Framework.Model
{
    public interface ICredentialSystemModel : IModel
    {
        int CredentialId { get; set; }
        bool Active { get; set; }
        int SystemId { get; set; }
        int InstitutionId { get; set; }
        string CryptoName { get; set; }
        string Name { get; set; }
        string CryptoThumb { get; set; }
        string Thumb { get; set; }

        Task<ICredentialModel> Credential();
        Task<System.Collections.Generic.List<ICredentialLevelModel>> Levels();
        Task AddCredentialLevels(System.Collections.Generic.List<ICredentialLevelModel> models);
        Task RemoveCredentialLevels(System.Collections.Generic.List<ICredentialLevelModel> models);
        Task AddCredentialLevel(ICredentialLevelModel model);
        Task RemoveCredentialLevel(ICredentialLevelModel model);
    }
}
