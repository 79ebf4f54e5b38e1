/*
 * The two style modes, fullscreen (0) and other (1).
 */
namespace CyriLia.Framework.Manager.RichPacks.SubElements
{
    public enum StyleMode
    {
        Fullscreen = 0,
        Other = 1,
    }
}
