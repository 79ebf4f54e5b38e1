/*
 * A reader viewer that navigates to a chapter by index or by IEpubChapter, animated by default, or
 * to a float progress point within an index.
 */
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Manager.Epub;

namespace CyriLia.Framework.Components.Reader
{
    public interface IEpubContentViewer : IReaderViewer
	{
        void NavigateToChapter(int index, bool animated = true);

        void NavigateToChapter(int index, float progress);

        void NavigateToChapter(IEpubChapter chapter, bool animated = true);
    }
}
