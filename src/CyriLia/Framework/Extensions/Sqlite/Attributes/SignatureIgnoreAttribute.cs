/*
 * Marker attribute with no data that may be placed on any kind of target.
 */
using System;

namespace CyriLia.Framework.Extensions.Sqlite.Attributes
{
    [AttributeUsage(AttributeTargets.All)]
    public class SignatureIgnoreAttribute : Attribute
    {
        public SignatureIgnoreAttribute() { }
    }
}
