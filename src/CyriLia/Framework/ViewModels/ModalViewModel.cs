/*
 * Hosts a modal found by the token in its ModalArguments: Initialize looks it up through
 * IViewService, Setup adds its view full-size to a container, the appearance calls are forwarded
 * to it, and Unload disposes it.
 */
using CyriLia.Framework.Components.Modal;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Manager.Views;
using CyriLia.Framework.Utilities;
using System.Threading.Tasks;
using MvvmCross;
using CyriLia.Framework.ViewModels.Arguments;

namespace CyriLia.Framework.ViewModels
{
    public class ModalViewModel : IxvelioViewModel<ModalArguments>
    {
        public ICoreModal Modal;

        public IViewService ViewService;
        public override Task Initialize()
        {
            ViewService = Mvx.IoCProvider.Resolve<IViewService>();
            Modal = ViewService.ModalWithToken(Argument.ModalToken);   
            return base.Initialize();
        }

        public void Setup(ICoreView container)
        {
            // Does nothing when no modal matched the token or after Unload.
            if (Modal == null) return;
            container.AddSubView(Modal.View);
            Modal.View.Rect = Modal.View.FullRect();
        }

        public void WillAppear()
        {
            Modal?.WillAppear();
        }

        public void WillDisappear()
        {
            Modal?.WillDisappear();
        }

        public void Unload()
        {
            Modal?.Dispose();
            // Clearing the field turns later Setup and appearance calls into no-ops.
            Modal = null;
        }
        public void CloseModel()
        {
            Close(this);
        }
    }
}
