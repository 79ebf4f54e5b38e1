/*
 * Declares rotation callbacks: WillRotation takes the target orientation first and the current one
 * second, and DidRotation takes no arguments.
 */
using CyriLia.Framework.Utilities.Enum;

namespace CyriLia.Framework.Manager.ViewManager.Interfaces
{
    public interface ISupportOrientation
    {
        void WillRotation(InterfaceOrientation to, InterfaceOrientation from);
        void DidRotation();
    }
}
