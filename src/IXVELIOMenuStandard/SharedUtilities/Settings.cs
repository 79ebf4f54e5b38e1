/*
 * Static feature switches and the primary colour read by the menu. These defaults hold until
 * MenuService's config load overwrites them.
 */
namespace IXVELIOMenuStandard.SharedUtilities
{
    public static class Settings
    {
        public static string PrimaryColorHex = "#FC2049";
        public static bool RichAnnotationEnabled = false;
        public static bool SearchOnIxvelioContentEnabled = false;
        public static bool SummaryOnIxvelioContentEnabled = false;
        /// <summary>
        /// The config load always sets this to true instead of reading a value.
        /// </summary>
        public static bool SummaryOnEpubContentEnabled = false;
        public static bool FavoritesOnIxvelioContentEnabled = false;
        public static bool PdfHighLightEnabled = false;
        public static bool EpubHighLightEnabled = false;
        public static bool PdfNoteEnabled = false;
    }
}
