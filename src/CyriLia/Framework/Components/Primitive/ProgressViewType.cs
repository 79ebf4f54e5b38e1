/*
 * The two ways a progress view can be drawn: spinner or horizontal bar.
 */
namespace CyriLia.Framework.Components.Primitive
{
    public enum ProgressViewType
    {
        Spinner,
        HorizontalBar
    }
}
