using System.Threading.Tasks;
using CyriLia.Framework.Repository;

namespace CyriLia.Framework.Model
{
    /// <summary>
    /// User access at a given level within a credential system.
    /// </summary>
    public interface ICredentialLevelModel : IModel
    {
        int SystemId { get; set; }
        
        //Type of limitation to be displayed for the user. Available in premium credential levels
        int Limitation { get; set; }
        bool Active { get; set; }
        /// <summary>
        /// Each Crypto field pairs with the plain field after it.
        /// </summary>
        string CryptoTypeId { get; set; }
        string UserId { get; set; }
        string TypeId { get; set; }
        string CryptoTypeName { get; set; }
        string TypeName { get; set; }
        string CryptoData { get; set; }
        string Data { get; set; }
        bool B2c { get; set; }
        string Subdomain { get; set; }
        string CryptoCredentials { get; set; }
        string Credentials { get; set; }
        string CryptoMetadata { get; set; }
        string Metadata { get; set; }
        string CryptoToken { get; set; }
        string Token { get; set; }

        /// <summary>
        /// Token fields with no Crypto pair.
        /// </summary>
        string TokenLibrary { get; set; }
        string TokenManager { get; set; }
        string TokenType { get; set; }

        string CryptoGroup { get; set; }
        string Group { get; set; }
        int CreditsToDownload { get; set; }

        Task<ICredentialSystemModel> System();

        /// <summary>
        /// Server response held as raw text.
        /// </summary>
        string ServerResponse { get; set; }

        bool Subscriber { get; set; }

        // User's role on institution
        string RoleTitle {get; set;}
        
        // Defines whether a credential allows unlimited number of login sessions with a particular credential.
        bool Multisession { get; set; }

        // Auth Token for multisession credential level authentication
        string CryptoMultisessionLoginToken { get; set; }
        string MultisessionLoginToken { get; set; }

        // Auth Token for single-session credential level authentication
        string CryptoLoginToken { get; set; }
        string LoginToken { get; set; }
    }
}
