/*
 * Describes a thumbnail by one settable path string.
 */
namespace CyriLia.Framework.Manager.RichPacks
{
    public interface IThumb
    {
        string Path { get; set; }
    }
}
