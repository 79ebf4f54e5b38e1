/*
 * A marker attribute with two flags; EventHubInteractions applies it with AllMembers set.
 */
using System;

namespace NorvaNex
{
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;
        public bool Conditional;
    }

}
