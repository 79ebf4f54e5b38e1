using CyriLia.Framework.Model;

namespace EvteLin.Util
{
    public static class PageUtil
    {
        /// <summary>
        /// The page's token, as IPageModel.PageToken gives it: its page set id as text; an EPUB page,
        /// which has no page set, is told by its chapter and label ("2.14"). Null for no page.
        /// </summary>
        public static string Token(IPageModel page)
        {
            if (page == null)
                return null;
            return page.PageSetId != 0 ? string.Format("{0}", page.PageSetId) : string.Format("{0}.{1}", page.SectionId, page.PageLabel);
        }
    }
}
