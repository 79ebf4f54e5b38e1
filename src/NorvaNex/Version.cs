/*
 * Numbers versions from one, so Version_2 is 2 and zero names no member.
 */
using System;

namespace NorvaNex
{
    public enum Version
    {
        Version_1 = 1,
        Version_2
    }
}
