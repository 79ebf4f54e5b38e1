/*
 * Contract for a view controller that shows one chapter in an IEpubWebView and raises
 * string-valued events as pages, chapters or colors change. Every lifecycle member returns a Task
 * except Unload. The interface also inherits IDisposable, so whoever holds the controller must
 * dispose it.
 */
using System;
using System.Threading.Tasks;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Components.Reader;

namespace CyriLia.Framework.Manager.Epub
{
    /// <summary>
    /// None is the first member and so has value zero, which makes it the value of an unset
    /// EpubColorStyle.
    /// </summary>
    public enum EpubColorStyle
    {
        None,
        White,
        Black,
        Sepia
    };

    /// <summary>
    /// These delegates pass progress and colors as strings, so a listener that needs numbers has to
    /// parse them itself.
    /// </summary>
    public delegate void OnNavigatePage(string readingTrack, string pageProgress);
    public delegate void OnNavigateChapter(string chapterTitle, string chapterProgress);
    public delegate void OnVisualChange(string fontColor, string backgroundColor);

    public interface IEpubChapterViewController : ICoreViewController, IDisposable
    {
        event OnNavigatePage OnNavigatePage;

        event OnNavigateChapter OnNavigateChapter;

        event OnVisualChange OnVisualChange;

        int CurrentIndex { get; set; }

        IEpubWebView WebView { get; set; }

        Task PrePrepare(int currentIndex, int totalIndex);

        Task Prepare(string baseUri, IEpubContent content, IEpubChapter chapter);

        Task Load(float percent = 0f);

        Task ShowChapter(string chapter);

        Task ViewDidAppear();

        Task ViewDidDisappear();

        void Unload();
    }
}
