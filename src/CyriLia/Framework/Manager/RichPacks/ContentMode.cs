/*
 * How content is placed in its frame: scaled, fitted, filled, centred, pinned to an edge or
 * corner, redrawn, or unknown.
 */
namespace CyriLia.Framework.Manager.RichPacks
{
    public enum ContentMode
    {
        ScaleToFill,
        Center,
        AspectFit,
        AspectFill,
        Top,
        TopLeft,
        TopRight,
        Bottom,
        BottomLeft,
        BottomRight,
        Left,
        Right,
        Redraw,
        Unknown,
    }

}
