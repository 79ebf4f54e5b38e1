using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.OS;

namespace CyriLia.Framework.Views.Custom
{
	public delegate void CustomViewHandler(CustomViewGroup viewGroup);

	/// <summary>
	/// Receives the zoom scale of the group as it changes.
	/// </summary>
	public delegate void CustomViewZoomHandler(CustomViewGroup viewGroup, float scale);

	public delegate void CustomViewTapHandler(CustomViewGroup viewGroup, MotionEvent e);

	/// <summary>
	/// willDecelerate tells whether motion goes on after the drag ends.
	/// </summary>
	public delegate void CustomViewHandlerEndDrag(CustomViewGroup viewGroup, bool willDecelerate);
}
