/*
 * Marker attribute with two public flags and no behavior of its own.
 */
using System;

namespace IXVELIOMobileCenter
{
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;
        public bool Conditional;
    }
}
