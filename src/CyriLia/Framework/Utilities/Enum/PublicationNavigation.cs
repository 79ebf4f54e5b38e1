/*
 * Flags enum in which Portrait is 0, so a value means Portrait exactly when the Landscape bit is
 * clear.
 */
namespace CyriLia.Framework.Utilities.Enum
{
    using System;

    [Flags]
    public enum PublicationNavigation
    {
        Portrait = 0,
        Landscape = 1 << 0
    }
}
