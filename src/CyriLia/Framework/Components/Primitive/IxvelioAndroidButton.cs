/*
 * Builds a tappable button from an IoC-resolved ICoreLabel and ICoreImageView layered inside this
 * view. InitView creates both children, and SetupViews adds them as subviews and sizes each one
 * with FullRect. InitDelegates attaches one single-tap recognizer whose handler raises
 * ButtonSelected. Text, FontSize and Alignment pass through to the inner label, and Image is
 * forwarded to the icon.
 */
using System;
using CyriLia.Framework.Components.Gestures;
using Android.Widget;
using Android.Webkit;
using MvvmCross;

namespace CyriLia.Framework.Components.Primitive
{
    [InstanceIoC(SpecificType = typeof(ICoreButton))]
    public class IxvelioAndroidButton : IxvelioAndroidView, ICoreButton
    {
        private ICoreTapGestureRecognizer TapGesture;
        private ICoreLabel buttonLabel;
        private ICoreImageView buttonIcon;
        private float _buttonFontSize;
        private bool disposed = false;
        private ICoreBitmap image;

        /// <summary>
        /// Stored even while the icon does not exist yet; it is only pushed to the icon when the
        /// icon is present at set time.
        /// </summary>
        public ICoreBitmap Image
        {
            get { return this.image; }
            set
            {
                this.image = value;
                if (this.buttonIcon != null)
                {
                    this.buttonIcon.Load(this.Image);
                }
            }
        }

        public IxvelioAndroidButton()
        {
            this.UserInteraction = true;
        }

        /// <summary>
        /// Disposes the base view first, then each owned child; fields are nulled so a repeated
        /// Dispose finds nothing left to release.
        /// </summary>
        public override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            this.TapGesture?.Dispose();
            this.TapGesture = null;

            this.buttonLabel?.Dispose();
            this.buttonLabel = null;

            this.buttonIcon?.Dispose();
            this.buttonIcon = null;

            this.Image?.Dispose();
            this.Image = null;
        }

        /// <summary>
        /// Relies on InitView having already resolved buttonIcon and buttonLabel, since both are
        /// dereferenced here without null checks.
        /// </summary>
        public override void SetupViews()
        {
            base.SetupViews();
            this.AddSubView(this.buttonIcon);
            this.AddSubView(this.buttonLabel);

            this.buttonIcon.Rect = this.buttonIcon.FullRect();
            this.buttonLabel.Rect = this.buttonLabel.FullRect();
        }

        protected override void InitView()
        {
            base.InitView();
            this.buttonLabel = Mvx.IoCProvider.Resolve<ICoreLabel>();
            this.buttonIcon = Mvx.IoCProvider.Resolve<ICoreImageView>();
            // FitCenter scales the icon to fit inside its bounds while keeping its aspect ratio.
            this.buttonIcon.NativeView<ImageView>().SetScaleType(ImageView.ScaleType.FitCenter);
        }

        protected override void InitDelegates()
        {
            base.InitDelegates();
            // The null guard keeps repeated InitDelegates calls from attaching a second
            // recognizer, which would raise ButtonSelected twice per tap.
            if (this.TapGesture == null)
            {
                this.TapGesture = Mvx.IoCProvider.Resolve<ICoreTapGestureRecognizer>();
                this.TapGesture.Name = "GestureButton";
                this.TapGesture.NumberOfTapsRequired = 1;
                this.TapGesture.Handler += (gesture) =>
                {
                    this.DispatchButtonSelectedEvent();
                };
                this.AddGesture(this.TapGesture);
            }
        }

        private void NativeViewComponent_Click(object sender, EventArgs e)
        {
            this.DispatchButtonSelectedEvent();
        }

        public string Text
        {
            get { return this.buttonLabel?.Text; }
            set
            {
                if (this.buttonLabel != null)
                {
                    this.buttonLabel.Text = value;
                }
            }
        }

        /// <summary>
        /// Unlike Text, this has no null guard and needs the label that InitView creates.
        /// </summary>
        public float FontSize
        {
            get { return this.buttonLabel.FontSize; }
            set { this.buttonLabel.FontSize = value; }
        }

        public CoreLabelAlignment Alignment
        {
            get { return this.buttonLabel.Alignment; }
            set { this.buttonLabel.Alignment = value; }
        }

        public event ButtonHandler ButtonSelected;

        private void DispatchButtonSelectedEvent()
        {
            this.ButtonSelected?.Invoke(this);
        }
    }
}
