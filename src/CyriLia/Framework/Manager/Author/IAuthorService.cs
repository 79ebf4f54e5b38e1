/*
 * Declares the author service, and every member is asynchronous. It covers author lists filtered
 * by a VisibilityType, optionally within a category id, syncing a list of remote authors,
 * resolving a single author, and edition lists selected by filter dictionaries.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CyriLia.Framework.Manager.Tasks;
using CyriLia.Framework.Model;

namespace CyriLia.Framework.Manager.Author
{
    public interface IAuthorService
    {
        Task<List<IAuthorModel>> GetAuthors(Dictionary<string, object> customParams, VisibilityType type);
        Task<List<IAuthorModel>> GetAuthors(int categoryId, Dictionary<string, object> customParams, VisibilityType type);

        Task<List<IAuthorModel>> LocalTopAuthors(VisibilityType type);
        Task<List<IAuthorModel>> SyncLocalAuthors(List<IAuthorModel> remoteAuthors, VisibilityType type);

        Task<IAuthorModel> GetOrCreateAuthor(IAuthorModel remoteAuthor);

        /// <summary>
        /// This is a Func property, not an event. Assigning with = replaces the handler. If several
        /// handlers are combined with +=, invoking returns only the last one's Task.
        /// </summary>
        System.Func<List<IEditionModel>, Task> NewRestrictedContent { get; set; }
        System.Func<List<IEditionModel>, Task> NewPublicContent { get; set; }

        Task<List<IEditionModel>> PublicEditionsByAuthor(Dictionary<string, object> filter);
        Task<List<IEditionModel>> PrivateEditionsByAuthor(Dictionary<string, object> filter);
    }
}
