/*
 * Describes the web player view model: a read-only content manager URL, a settable side menu URL,
 * rotation callbacks, and unload and close.
 */
using CyriLia.Framework.Model;
using CyriLia.Framework.Utilities.Enum;

namespace CyriLia.Framework.Manager.ViewManager
{
    public interface IWebPlayerViewModel
    {
        string ContentManagerUrl { get; }
        string SideMenuUrl { get; set; }

        void WillRotation(InterfaceOrientation toOrientation, InterfaceOrientation fromOrientation);
        void DidRotation();

        void Unload();
        void Close();
    }
}
