/*
 * MarginLayoutParams subclass that keeps margins and size in its own C# properties, plus helpers
 * converting other params and ICoreRect values. The properties declared here are separate from the
 * inherited members of the same names. Only the constructor taking a ViewGroup.LayoutParams copies
 * source values into them; the other constructors leave them at 0.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Views;
using CyriLia.Framework.Components.Primitive;
using MvvmCross;
using CyriLia.Framework.Utilities;
using static Android.Views.ViewGroup;

namespace CyriLia.Framework.Views.Custom
{
	public class LayoutParams : MarginLayoutParams, IDisposable
	{
		/// <summary>
		/// Hides the inherited member of the same name, so writes here do not reach the base margin
		/// values, and vice versa.
		/// </summary>
		public int LeftMargin { get; set; }

		public int RightMargin { get; set; }

		public int TopMargin { get; set; }

		public int BottomMargin { get; set; }

		public int Width { get; set; }

		public int Height { get; set; }

        protected LayoutParams(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public LayoutParams(Context c, IAttributeSet attrs)
        : base (c, attrs)
        {
        }

        /// <summary>
        /// Runs the base copy first, then copies margins only when the source is a
        /// MarginLayoutParams, and width and height in every case. A null source returns early and
        /// leaves all six at 0.
        /// </summary>
        public LayoutParams (ViewGroup.LayoutParams source)
            : base(source)
        {
            if (source == null)
            {
                return;
            }

            if (source is MarginLayoutParams sourceMarginLayoutParams)
            {
                LeftMargin = sourceMarginLayoutParams.LeftMargin;
                RightMargin = sourceMarginLayoutParams.RightMargin;
                TopMargin = sourceMarginLayoutParams.TopMargin;
                BottomMargin = sourceMarginLayoutParams.BottomMargin;
            }

            Width = source.Width;
            Height = source.Height;
        }

        public LayoutParams(MarginLayoutParams source)
            : base(source)
        {
        }

		public LayoutParams(int width, int height)
            : base(width, height)
        {
        }

        /// <summary>
        /// Returns the same instance when it is already this type, and wraps any other params. A
        /// null input yields a new instance that is MatchParent in both
        /// directions.
        /// </summary>
        public static LayoutParams ToIxvelioLayout(ViewGroup.LayoutParams layoutParams)
        {
            LayoutParams ixvelioLayout = layoutParams as LayoutParams;

            if (ixvelioLayout == null && layoutParams != null)
                ixvelioLayout = new LayoutParams(layoutParams);

            return ixvelioLayout ?? new LayoutParams(MatchParent, MatchParent);
        }

        /// <summary>
        /// Returns a plain MarginLayoutParams, not this type, with X and Y as the left and top
        /// margins. When AdjustDpi is set, positive sizes and both offsets are scaled through
        /// IDeviceInfo.AdjustDpi. Sizes of zero or below, such as MatchParent (-1) and WrapContent
        /// (-2), pass through unchanged; e.g. at density 2, width 100 becomes 200 while -1 stays
        /// -1.
        /// </summary>
        public static Android.Views.ViewGroup.MarginLayoutParams FromCoreRect(ICoreRect rect)
        {
            int width   = rect.Width;
            int height  = rect.Height;
            int x       = rect.X;
            int y       = rect.Y;

            if (rect.AdjustDpi)
            {
                IDeviceInfo deviceInfo = MvvmCross.Mvx.IoCProvider.Resolve<IDeviceInfo>();
                if (width >0 )
                    width = deviceInfo.AdjustDpi(width);
                if (height > 0)
                    height = deviceInfo.AdjustDpi(height);
                x = deviceInfo.AdjustDpi(x);
                y = deviceInfo.AdjustDpi(y);
            }

			return new MarginLayoutParams(width, height)
            {
				LeftMargin = x,
				TopMargin = y
            };
        }

        #region IDisposable implementation

        public void Dispose()
        {

        }

        #endregion
    }
}
