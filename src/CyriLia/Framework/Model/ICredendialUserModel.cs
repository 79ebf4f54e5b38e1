/*
 * Describes the user profile of a credential. Name, Cpf, phone and email each appear twice, as a
 * field with the Crypto prefix and as a plain one, alongside birth, terms-acceptance, creation and
 * update dates.
 */
using System;
using CyriLia.Framework.Repository;

namespace CyriLia.Framework.Model
{
    public interface ICredendialUserModel : IModel
    {
        int CredentialId { get; set; }

        int UserId { get; set; }

        string CryptoName { get; set; }

        string Name { get; set; }

        string CryptoCpf { get; set; }

        string Cpf { get; set; }

        string CryptoPhone { get; set; }

        string Phone { get; set; }

        string CryptoEmail { get; set; }

        string Email { get; set; }

        DateTime Birth { get; set; }

        DateTime AcceptedTerms { get; set; }

        DateTime Created { get; set; }

        DateTime Updated { get; set; }
    }
}
