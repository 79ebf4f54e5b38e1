/*
 * Describes the view model of a learning player: it holds an offer and receives rotation, unload
 * and close calls.
 */
using CyriLia.Framework.Model;
using CyriLia.Framework.Utilities.Enum;

namespace CyriLia.Framework.Manager.ViewManager
{
    public interface ILearningPlayerViewModel
    {
        IOfferModel Offer { get; set; }

        void WillRotation(InterfaceOrientation toOrientation, InterfaceOrientation fromOrientation);
        void DidRotation();

        void Unload();
        void Close();
    }
}
