/*
 * A scrollable view. Drag, deceleration, zoom and visible-area changes arrive as events typed by
 * the delegates in Handlers. ContentSize and ContentOffSet describe the scrolled content, and
 * ScrollTo moves it with or without animation. Paging, zoom limits, double-tap zoom and ScrollLock
 * are plain properties.
 */
using System;

namespace CyriLia.Framework.Components.Primitive
{	
	public interface ICoreScroll: ICoreView, IDisposable
	{        
        event ScrollHandler ScrollStartDrag;
        event ScrollHandler ScrollDidEndDecelerating;
        event ScrollHandler ScrollUpdateVisibleArea;
        event ScrollHandler ScrollEndZoom;
        event ScrollOffsetHandler ScrollDidScroll;
        event ScrollEndDragHandler ScrollEndDrag;              
        
        ICoreSize ContentSize    { get; set; }
        /// <summary>
        /// Read-only, so moving the content goes through ScrollTo.
        /// </summary>
        ICorePoint ContentOffSet { get; }
        ICoreRect VisibleArea    { get; }

        void ScrollTo(ICorePoint point, bool animated);

        bool IsDoubleTapZoomEnabled { get; set; }

        bool ScrollEnabled { get; set; }

        bool PagingEnabled { get; set; }

        int CurrentHorizontalPageIndex { get; }

        int CurrentVertitalPageIndex { get; }

        bool ScrollLock { get; set; }                      

	    float ZoomScale { get; set; }

        float MinZoom { get; set; }

        float MaxZoom { get; set; }
	}
}
