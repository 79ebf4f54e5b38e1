namespace CyriLia.Framework.Manager.RichPacks.SubElements
{
    /// <summary>
    /// A sub that shows a page of another page set. FullId is "{pageSetId}:{pageId}", e.g.
    /// "1234:dynamicPortrait"; PageId is the rich pack page to show (empty when FullId has no
    /// ':' part, then the page follows the orientation).
    /// </summary>
    public class PageReference : Sub
    {
        public string FullId { get; set; }

        public int PageSetId
        {
            get
            {
                int.TryParse(FullId?.Split(':')[0], out int pageSetId);
                return pageSetId;
            }
        }

        public string PageId
        {
            get
            {
                var index = FullId?.IndexOf(':') ?? -1;
                return index < 0 ? null : FullId.Substring(index + 1);
            }
        }
    }
}
