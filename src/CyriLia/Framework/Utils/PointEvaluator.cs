/*
 * Interpolates between two Android Point values for property animation, moving each coordinate
 * linearly by the fraction. Example: from (0,0) to (100,50) at 0.5 gives (50,25), truncated to
 * int. Both values must be Points, or the casts throw.
 */
using Android.Animation;
using Android.Graphics;
using Android.Util;
using Java.Lang;

namespace CyriLia.Framework.Utils
{
    public class PointEvaluator : Object, ITypeEvaluator
    {
        public Object Evaluate(float fraction, Object startValue, Object endValue)
        {
            Point startPoint = (Point)startValue;
            Point endPoint = (Point)endValue;
            return new Point((int)(startPoint.X + (fraction * (endPoint.X - startPoint.X))), (int)(startPoint.Y + (fraction * (endPoint.Y - startPoint.Y))));
        }
    }
}
