/*
 * Not a flags enum: PortraitAndLandscape is its own value 2, not Portrait combined with Landscape.
 */
namespace CyriLia.Framework.Utilities.Enum
{
    public enum ApplicationOrientation
    {
        Portrait,
        Landscape,
        PortraitAndLandscape
    }
}
