using CyriLia.Framework.Model;

namespace EvteLin.Util
{
    public static class PageUtil
    {
        /// <summary>
        /// The page's token, as IPageModel.PageToken gives it: its page set id as text; null for no
        /// page.
        /// </summary>
        public static string Token(IPageModel page)
        {
            return page == null ? null : string.Format("{0}", page.PageSetId);
        }
    }
}
