/*
 * The two video display modes, small and full, with explicit values 0 and 1.
 */
namespace CyriLia.Framework.Components
{
    public enum VideoMode
    {
        Small = 0,
        Full = 1
    }
}
