using System;
using Android.Runtime;
using Android.Support.V4.View;
using Android.Views;
using Java.Lang;

namespace CyriLia.Framework.Components.Reader
{
    public class PageZoomOutTransform : Java.Lang.Object, ViewPager.IPageTransformer
    {
        private static float MIN_SCALE = 0.85f;
        private static float MIN_ALPHA = 0.5f;

        public void TransformPage(View view, float position)
        {
            var pageWidth = view.Width;
            var pageHeight = view.Height;

            if (position < -1){ // [-Infinity,-1)
                // This page is way off-screen to the left.
                view.Alpha = 0.1f;
            }else if (position <= 1){ // [-1,1]
                // Modify the default slide transition to shrink the page as well
                var scaleFactor = System.Math.Max(MIN_SCALE, 1 - System.Math.Abs(position));
                // Margins are half the shrunk size; at scale 0.85 a 1000-pixel-wide page gets 75
                // pixels.
                var vertMargin = pageHeight * (1 - scaleFactor) / 2;
                var horzMargin = pageWidth * (1 - scaleFactor) / 2;
                if (position < 0){
                    // Shifting toward the centre keeps shrinking pages next to each other instead
                    // of leaving gaps.
                    view.TranslationX = horzMargin - vertMargin / 2;
                }else{
                    view.TranslationX = -horzMargin + vertMargin / 2;
                }
                // Scale the page down (between MIN_SCALE and 1)
                view.ScaleX = scaleFactor;
                // Alpha maps scale 0.85 to 0.5 and scale 1 to 1, so a half-swiped page is 0.5.
                view.ScaleY = scaleFactor;
                // Fade the page relative to its size.
                view.Alpha = MIN_ALPHA + (scaleFactor - MIN_SCALE) / (1 - MIN_SCALE) * (1 - MIN_ALPHA);
            }else { // (1,+Infinity]
                // This page is way off-screen to the right.
                view.Alpha = 0f;
            }
        }

        public new void Dispose()
        {
        }
    }
}
