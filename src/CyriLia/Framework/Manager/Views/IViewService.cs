/*
 * Presents a modal and looks up a modal by its token string.
 */
namespace CyriLia.Framework.Manager.Views
{
    using Components.Modal;

    public interface IViewService
    {
        void PresentModal(ICoreModal modal);

        ICoreModal ModalWithToken(string token);
    }
}
