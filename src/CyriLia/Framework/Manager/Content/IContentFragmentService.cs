/*
 * Contract that decides access to pages and editions, and lists an edition's fragments either
 * locally by edition id or remotely from its model.
 */
using CyriLia.Framework.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyriLia.Framework.Manager.Content
{
    public interface IContentFragmentService
    {
        Task<bool> CanAccess(IPageModel model);

        Task<bool> CanAccess(IEditionModel model);

        Task<List<IEditionFragment>> LocalFragments(int editionId);

        Task<List<IEditionFragment>> RemoteFragments(IEditionModel model);
    }
}
