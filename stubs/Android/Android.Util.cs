// Stand-in for the Android host's Android.Util: the attribute set of layout XML and the screen metrics (a fixed 1080x1920 screen, density 2.0).
using System;

namespace Android.Util
{
    public interface IAttributeSet : Android.Runtime.IJavaObject
    {
        string GetAttributeValue(string @namespace, string name);
        int GetAttributeIntValue(string @namespace, string attribute, int defaultValue);
        bool GetAttributeBooleanValue(string @namespace, string attribute, bool defaultValue);
        float GetAttributeFloatValue(string @namespace, string attribute, float defaultValue);
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 1920;
        public float Density { get; set; } = 2.0f;

        internal void SetTo(DisplayMetrics o) { WidthPixels = o.WidthPixels; HeightPixels = o.HeightPixels; Density = o.Density; }
    }

    public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2, Pt = 3, In = 4, Mm = 5 }

    public static class TypedValue
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics) => unit switch
        {
            ComplexUnitType.Dip or ComplexUnitType.Sp => value * metrics.Density,
            ComplexUnitType.Pt => value * metrics.Density * 160f / 72f,
            ComplexUnitType.In => value * metrics.Density * 160f,
            ComplexUnitType.Mm => value * metrics.Density * 160f / 25.4f,
            _ => value,
        };
    }
}
