/*
 * Bit flags: Portrait is 1 and Landscape is 2, so both together are 3; Undefined is 0.
 */
namespace CyriLia.Framework.Utilities.Enum
{
    using System;

    [Flags]
    public enum InterfaceOrientation
    {
        Undefined = 0,
        Portrait = 1 << 0,
        Landscape = 1 << 1
    }
}
