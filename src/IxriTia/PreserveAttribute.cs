/*
 * Marker attribute with two flags and no logic of its own.
 */
using System;

namespace IxriTia
{
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;
        public bool Conditional;

        public PreserveAttribute()
        {
        }
    }
}
