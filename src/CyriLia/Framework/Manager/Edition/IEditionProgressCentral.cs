/*
 * Declares EditionHandler, a delegate that takes an edition and an integer id. It also declares a
 * progress view that exposes whether an edition is downloading and the list of downloading
 * editions.
 */
using CyriLia.Framework.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyriLia.Framework.Manager.Edition
{
    public delegate void EditionHandler(IEditionModel edition, int editionId);

    public interface IEditionProgressCentral
    {
        Task<bool> DownloadingEdition();

        List<IEditionModel> ListEditionsDonnloading();
    }
}
