using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace IXVELIOMenuStandard.Droid.Util
{
    /// <summary>
    /// A drawable of one glyph of an icon font (menu and toolbar icons), in a colour and a text size
    /// (in sp), with padding around it.
    /// </summary>
    public class IconDrawable : Drawable
    {
        private const int DefaultTextSize = 24;

        private readonly Context context;
        private readonly Paint paint;

        public string Icon { get; }

        public int VerticalPadding { get; set; }

        public int HorizontalPadding { get; set; }

        public IconDrawable(Context context, string icon, CustomFont font)
        {
            this.context = context;
            Icon = icon;
            paint = new Paint { Color = Color.Black };
            paint.SetTypeface(CustomFontManager.Instance(context).GetTypeface(font));
            SetTextSize(DefaultTextSize);
        }

        public void SetColor(Color color)
        {
            paint.Color = color;
            InvalidateSelf();
        }

        /// <summary>
        /// The glyph's size in dp.
        /// </summary>
        public void SetTextSize(int size)
        {
            paint.TextSize = size * context.Resources.DisplayMetrics.Density;
            InvalidateSelf();
        }

        public override void Draw(Canvas canvas)
        {
            // The glyph sits inside the padding, on the bottom padding's line.
            var bounds = Bounds;
            canvas.DrawText(Icon, bounds.Left + HorizontalPadding, bounds.Bottom - VerticalPadding, paint);
        }
    }
}
