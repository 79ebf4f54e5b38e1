using CyriLia.Framework.Manager.RichPacks.Content;
using CyriLia.Framework.Utilities.Enum;

namespace CyriLia.Framework.Manager.RichPacks.Contents
{
    /// <summary>
    /// A dynamic page of a rich pack, shown over a page by a Dynamic tap with the same Id.
    /// </summary>
    public class Dynamic : Page, IDynamic
    {
        public PublicationOrientation Orientation { get; set; }
    }
}
