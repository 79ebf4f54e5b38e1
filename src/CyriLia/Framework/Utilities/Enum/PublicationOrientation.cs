/*
 * Not flags: Undefined is 3, not 0, so an unset value reads as Portrait.
 */
namespace CyriLia.Framework.Utilities.Enum
{
    public enum PublicationOrientation
    {
        Portrait,
        Landscape,
        PortraitAndLandscape,
        Undefined,
        LandscapeDoublePage,
        Automatic,
        Universal,
    }
}
