/*
 * A paged navigator, generic over the view type, driven by Func properties the owner assigns.
 * ViewFromIndex builds a view for an index. WillUseView, ViewDidAppear and ViewDidDisappear each
 * receive the view and its index and return Task<bool>. CurrentIndex and TotalIndex hold the page
 * position, and SwipteOutAtStart and SwipteOutAtEnd are plain actions for either end.
 */
using System;
using System.Threading.Tasks;
using CyriLia.Framework.Components.Primitive;

namespace CyriLia.Framework.Components.Reader
{
    public interface IPageNavigation<TView> : ICoreViewController
    {
        Action SwipteOutAtStart { get; set; }

        Action SwipteOutAtEnd { get; set; }

        Func<int, Task<TView>> ViewFromIndex { get; set; }

        Func<TView, int, Task<bool>> WillUseView { get; set; }

        Func<TView, int, Task<bool>> ViewDidDisappear { get; set; }

        Func<TView, int, Task<bool>> ViewDidAppear { get; set; }

        /// <summary>
        /// Synchronous, unlike the other view callbacks: it takes only the view and returns a bool
        /// directly.
        /// </summary>
        Func<TView, bool> DiscartView { get; set; }

        Func<TView, Task<bool>> FocusView { get; set; }

        Func<string> FocusViewDescription { get; set; }

        int CurrentIndex { get; set; }

        int TotalIndex { get; set; }

        /// <summary>
        /// Changes the index asynchronously, with or without animation, unlike setting
        /// CurrentIndex.
        /// </summary>
        Task UpdateCurrentIndex(int index, bool animated);

        Task Initialize();

        void Unload();

        
    }
}
