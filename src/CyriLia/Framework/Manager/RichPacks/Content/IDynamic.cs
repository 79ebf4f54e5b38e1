/*
 * Extends the page contract with one settable publication orientation.
 */
using CyriLia.Framework.Utilities.Enum;

namespace CyriLia.Framework.Manager.RichPacks.Content
{
    public interface IDynamic : IPage
    {
        PublicationOrientation Orientation { get; set; }
    }
}
