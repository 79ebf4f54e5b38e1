/*
 * Describes a login credential with a password field that has the Crypto prefix, a plain password
 * field, and the last login time. It looks up its user asynchronously, and its systems can be
 * read, added or removed singly or as lists.
 */
using CyriLia.Framework.Repository;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyriLia.Framework.Model
{
    public interface ICredentialModel : IModel
    {
        string Login { get; set; }
        string CryptoPassword { get; set; }
        string Password { get; set; }
        DateTime LastLogin { get; set; }

        Task<ICredendialUserModel> User();

        Task<List<ICredentialSystemModel>> Systems();
        Task AddSystems(List<ICredentialSystemModel> models);
        Task RemoveSystems(List<ICredentialSystemModel> models);

        Task AddSystem(ICredentialSystemModel model);
        Task RemoveSystem(ICredentialSystemModel model);
    }
}
