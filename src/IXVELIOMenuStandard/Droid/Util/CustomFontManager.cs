/*
 * Caches one Typeface per CustomFont for the whole process. Instance hands out a single shared
 * manager, and GetTypeface loads a font from the assets the first time it is asked for. Later
 * requests for that font return the stored Typeface.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;

namespace IXVELIOMenuStandard.Droid.Util
{
    /// <summary>
    /// The icon fonts, each read once from the app's assets (fonts/&lt;name&gt;.ttf) and kept.
    /// </summary>
    public class CustomFontManager
    {
        private static CustomFontManager instance;
        private readonly Context context;
        private readonly Dictionary<CustomFont, Typeface> typefaces = new Dictionary<CustomFont, Typeface>();

        private CustomFontManager(Context context)
        {
            // Holding the application context means the static instance does not reference the
            // caller's activity; the given context is used only when ApplicationContext is null.
            this.context = context.ApplicationContext ?? context;
        }

        public static CustomFontManager Instance(Context context)
        {
            // Only the first call's context is kept; later calls return that same instance
            // whatever context they pass.
            return instance ?? (instance = new CustomFontManager(context));
        }

        public Typeface GetTypeface(CustomFont font)
        {
            // The lock makes lookup and insert one step, so concurrent requests for one font load
            // it once.
            lock (typefaces)
            {
                if (!typefaces.TryGetValue(font, out var typeface))
                {
                    typeface = Typeface.CreateFromAsset(context.Assets, "fonts/" + font + ".ttf");
                    typefaces[font] = typeface;
                }

                return typeface;
            }
        }
    }
}
