/*
 * Defines an edition layer that combines layer content, a reader view model and rotation handling.
 * It switches edition by id, string publisher id and URL, and renders an activity with a success
 * flag.
 */
using System.Threading.Tasks;
using CyriLia.Framework.Manager.RichPacks.Content;
using CyriLia.Framework.Manager.ViewManager.Interfaces;
using CyriLia.Framework.Model;
using CyriLia.Framework.ViewModels;

namespace CyriLia.Framework.Manager.ViewManager
{
    public interface ILayerIxvelioContent : ILayerContent, IReaderViewModel, ISupportOrientation
    {
        int EditionId { get; set; }
        Task UpdateEdition(int id, string publisherId, string url);
        Task<bool> Render(IActivityModel model);
    }
}
