
/*
 * Delegate types for view load, scroll, alert, video, size and view callbacks; the scroll
 * delegates all take the ICoreScroll as their first argument, and ICoreScroll declares its events
 * with them.
 */
namespace CyriLia.Framework.Components.Primitive
{	
	public delegate void ViewDidLoadHandler();

	public delegate void ScrollHandler(ICoreScroll scroll);
	
	public delegate void ScrollOffsetHandler(ICoreScroll scroll, ICorePoint offser);

    public delegate void ScrollOffsetHandlerVertHoriOption(ICoreScroll scroll, ICorePoint offser, bool VerticalScroll);
	
	public delegate void ScrollEndDragHandler(ICoreScroll scroll, bool willDecelerate);
	
	public delegate void OptionSelected(ICoreAlertView alert, AlertButtonResult button);
	
	public delegate void VideoHandler();

    public delegate void NewSizeHandler();

    public delegate void ViewHandler(ICoreView view);
}
