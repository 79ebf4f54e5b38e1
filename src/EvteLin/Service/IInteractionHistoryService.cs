using System.Threading.Tasks;
using CyriLia.Framework.Notification;

namespace EvteLin.Service
{
    /// <summary>
    /// Records page views and rich-pack downloads as local rows while library tracking is enabled.
    /// </summary>
    public interface IInteractionHistoryService
    {
        void RegisterListener();

        void UnregisterListener();

        Task RegisterNewInteraction(IIxvelioMessageUserInteraction interaction);
    }
}
