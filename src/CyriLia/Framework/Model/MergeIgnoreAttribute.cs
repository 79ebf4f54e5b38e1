/*
 * A marker attribute for properties, carrying no data of its own.
 */
using System;

namespace CyriLia.Framework.Model
{
    [AttributeUsage(AttributeTargets.Property)]
    public class MergeIgnoreAttribute : Attribute
    {
    }
}
