/*
 * Supplies an ICoreInfiniteProgressView backed by a CustomProgress view that InitView creates with
 * the application context. IsRunning is a plain auto-property, and the style and background calls
 * leave the native view untouched. The view is registered with the IoC container through the
 * InstanceIoC attribute.
 */
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using Android.Widget;
using CyriLia.Framework.Views;
using CyriLia.Framework.Views.Custom;

namespace CyriLia.Framework.Components.Primitive
{
    [InstanceIoC(SpecificType = typeof(ICoreInfiniteProgressView))]
    public class IxvelioAndroidInfiniteProgressView : IxvelioAndroidView, ICoreInfiniteProgressView
    {
        /// <summary>
        /// Null until InitView has run, or if the native component is not a CustomProgress.
        /// </summary>
        private CustomProgress ProgressBar => this.NativeViewComponent as CustomProgress;

        public bool IsRunning { get; set; }

        protected override void InitView()
        {
            base.InitView();
            this.NativeViewComponent = new CustomProgress(Android.App.Application.Context);
        }

        public override void SetBackgroundColor(string hex)
        {
        }

        public void SetDarkStyle()
        {
        }

        private void draw(string hex)
        {
            var component = this.ProgressBar;
            var drawable = new ShapeDrawable(new RoundRectShape(new float[] {5, 5, 5, 5, 5, 5, 5, 5}, null, null));
            drawable.Paint.Color = Color.ParseColor(hex);
            var clip = new Android.Graphics.Drawables.ClipDrawable(drawable, Android.Views.GravityFlags.Left,
                ClipDrawableOrientation.Horizontal);
            component.ProgressDrawable = clip;
            component.SetBackgroundDrawable(Android.App.Application.Context.Resources.GetDrawable(Android.Resource.Drawable.ProgressHorizontal));
        }

        public void SetLightStyle()
        {
        }
    }
}
