/*
 * Provides an ICoreProgressView as a horizontal CustomProgress bar. Progress reads from and writes
 * to the native bar, and writes are skipped when no bar exists.
 */
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Widget;
using CyriLia.Framework.Views.Custom;

namespace CyriLia.Framework.Components.Primitive
{
    [InstanceIoC(SpecificType = typeof(ICoreProgressView))]
    public class IxvelioAndroidProgressView : IxvelioAndroidView, ICoreProgressView
    {
        private ProgressBar ProgressComponent => this.NativeViewComponent as ProgressBar;

        protected override void InitView()
        {
            base.InitView();

            // Passing the horizontal progress style as defStyleAttr makes a determinate bar
            // instead of the default spinner.
            int defStyle = Android.Resource.Attribute.ProgressBarStyleHorizontal;
            this.NativeViewComponent = new CustomProgress(Android.App.Application.Context, null, defStyle);
        }

        /// <summary>
        /// The getter has no null guard and needs InitView to have created the native bar.
        /// </summary>
        public int Progress
        {
            get { return this.ProgressComponent.Progress; }
            set
            {
                if (this.ProgressComponent != null)
                {
                    this.ProgressComponent.Progress = value;
                }
            }
        }
    }
}
