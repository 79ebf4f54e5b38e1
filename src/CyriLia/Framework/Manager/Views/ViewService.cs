/*
 * Passes modal views to the navigation layer by token: PresentModal stores the modal in a
 * concurrent dictionary under a generated token and navigates to ModalViewModel with it, and
 * ModalWithToken removes and returns it, so a registered modal can be claimed once.
 */
using MvvmCross.Navigation;
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using CyriLia.Framework.Components.Modal;
using CyriLia.Framework.ViewModels;
using CyriLia.Framework.ViewModels.Arguments;

namespace CyriLia.Framework.Manager.Views
{
    [LazySingletonIoC(SpecificType = typeof(IViewService))]
    public class ViewService : IViewService
    {
        private static readonly Log.ILog log = Log.LogManager.GetLogger(typeof(ViewService));

        readonly ConcurrentDictionary<string, ICoreModal> modals;
        private IMvxNavigationService navigationService;

        public ViewService(IMvxNavigationService navigation) 
        {
            modals = new ConcurrentDictionary<string, ICoreModal>();
            navigationService = navigation;
        }

        public void PresentModal(ICoreModal modal)
        {
            ModalArguments arguments = new ModalArguments
            {
                ModalToken = RegisterModal(modal)
            };
            
            // The navigation task is not awaited, so PresentModal returns before the modal
            // appears.
            navigationService.Navigate<ModalViewModel, ModalArguments>(arguments).ConfigureAwait(false);
        }

        /// <summary>
        /// Tokens are "modal:" plus the hash of the current time; TryAdd leaves an existing entry
        /// in place when the token is already present.
        /// </summary>
        private string RegisterModal(ICoreModal viewController)
        {
            string token = string.Format("modal:{0}", DateTime.Now.GetHashCode());
            modals.TryAdd(token, viewController);
            return token;
        }

        private int token;

        /// <summary>
        /// Returns null for a token that is unknown or already claimed.
        /// </summary>
        public ICoreModal ModalWithToken(string token)
        {
            if (!modals.ContainsKey(token))
            {
                return null;
            }
            ICoreModal returnValue;
            modals.TryRemove(token, out returnValue);
            return returnValue;
        }
    }
}
