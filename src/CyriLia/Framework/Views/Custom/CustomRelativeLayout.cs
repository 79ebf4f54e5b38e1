/*
 * RelativeLayout that invokes the optional LayoutChanged callback after any layout pass in which
 * its own bounds changed, once the base class has positioned the children.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Widget;

namespace CyriLia.Framework.Views.Custom
{
	public class CustomRelativeLayout : RelativeLayout
	{
		public Action LayoutChanged { get; set; }

		protected CustomRelativeLayout (IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base (javaReference, transfer) {}
		
		public CustomRelativeLayout(Context context) : base(context) { }

		public CustomRelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public CustomRelativeLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }

		protected override void OnDraw(Canvas canvas)
		{
            base.OnDraw(canvas);
		}

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
            base.OnLayout(changed, l, t, r, b);

			// OnLayout runs on every pass, but only passes where this view's bounds changed fire
			// the callback.
			if (changed)
			{
				LayoutChanged?.Invoke();
			}
		}
    }
}
