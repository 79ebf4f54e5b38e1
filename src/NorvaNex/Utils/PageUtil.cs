using CyriLia.Framework.Model;

namespace NorvaNex.Utils
{
    public static class PageUtil
    {
        /// <summary>
        /// Two page models are the same page when they belong to the same edition and page set and
        /// have the same section and label (an EPUB page has no page set: its chapter and label tell
        /// it), whichever instances they are.
        /// </summary>
        public static bool Equal(IPageModel first, IPageModel second)
        {
            if (ReferenceEquals(first, second))
                return true;
            if (first == null || second == null)
                return false;
            return first.EditionFK == second.EditionFK && first.PageSetId == second.PageSetId
                && first.SectionId == second.SectionId && first.PageLabel == second.PageLabel;
        }
    }
}
