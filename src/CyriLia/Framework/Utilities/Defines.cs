/*
 * Static string keys for the framework; the fields are public and not readonly, so any code can
 * reassign them.
 */
namespace CyriLia.Framework.Utilities
{
    public class Defines
    {
        public Defines()
        {
        }

        public static string ModalTokenView = "modalTokenView";

        public static string ModalTitleView = "modalTitleView";

        public static string InterfaceOrientation = "interfaceOrientation";
    }
}
