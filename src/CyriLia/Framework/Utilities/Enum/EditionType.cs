/*
 * Edition kinds; Undefined is 0 and therefore the default value.
 */
namespace CyriLia.Framework.Utilities.Enum
{
    public enum EditionType
    {
        Undefined, Tablet, Facsimilar
    }
}
