// Stand-in for the Android host's android.widget.OverScroller (used by the app's scroll and zoom container): it computes the
// scroll position of a smooth scroll or a fling from the time elapsed, as the real one does; it draws nothing.
using System;

namespace Android.Widget
{
    public class OverScroller : Java.Lang.Object
    {
        // Deceleration of a fling, in pixels per second squared.
        private const float Deceleration = 4000f;

        private int startX, startY, dx, dy;
        private long startTime, duration;
        private bool fling;

        public OverScroller(Android.Content.Context context) { IsFinished = true; }

        public bool IsFinished { get; private set; }
        public int CurrX { get; private set; }
        public int CurrY { get; private set; }
        private int FinalX => startX + dx;
        private int FinalY => startY + dy;

        /// <summary>Scrolls from (startX, startY) by (dx, dy) in duration milliseconds.</summary>
        public void StartScroll(int startX, int startY, int dx, int dy, int duration)
        {
            Begin(startX, startY, dx, dy, Math.Max(1, duration), false);
        }

        /// <summary>A fling at the given velocity (pixels per second) that slows down to a stop, kept within the bounds.</summary>
        public void Fling(int startX, int startY, int velocityX, int velocityY, int minX, int maxX, int minY, int maxY)
        {
            var speed = (float)Math.Sqrt((double)velocityX * velocityX + (double)velocityY * velocityY);
            var seconds = speed / Deceleration;
            var distance = speed * seconds / 2f;
            var endX = speed == 0 ? startX : startX + (int)(distance * velocityX / speed);
            var endY = speed == 0 ? startY : startY + (int)(distance * velocityY / speed);
            endX = Math.Max(minX, Math.Min(maxX, endX));
            endY = Math.Max(minY, Math.Min(maxY, endY));
            Begin(startX, startY, endX - startX, endY - startY, Math.Max(1, (long)(seconds * 1000)), true);
        }

        /// <summary>Moves CurrX/CurrY to where the scroll is now; false once it has ended.</summary>
        public bool ComputeScrollOffset()
        {
            if (IsFinished) return false;
            var t = Math.Min(1f, (Environment.TickCount64 - startTime) / (float)duration);
            // A fling slows down evenly; a smooth scroll eases out.
            var f = fling ? t * (2 - t) : 1 - (1 - t) * (1 - t) * (1 - t);
            CurrX = startX + (int)Math.Round(dx * f);
            CurrY = startY + (int)Math.Round(dy * f);
            if (t >= 1f) IsFinished = true;
            return true;
        }

        public void AbortAnimation()
        {
            CurrX = FinalX;
            CurrY = FinalY;
            IsFinished = true;
        }

        private void Begin(int sx, int sy, int ddx, int ddy, long time, bool isFling)
        {
            startX = CurrX = sx;
            startY = CurrY = sy;
            dx = ddx;
            dy = ddy;
            duration = time;
            fling = isFling;
            startTime = Environment.TickCount64;
            IsFinished = false;
        }
    }
}
