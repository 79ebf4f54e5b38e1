/*
 * Wraps a CustomTextView as the platform label behind ICoreLabel, which the IoC container resolves
 * through the InstanceIoC attribute. InitView creates the native view, and each property reads or
 * writes that view directly. Text, FontSize and Alignment skip their writes when no native view
 * exists yet. TextColor normalises its hex string before parsing it into an Android color.
 */
using System;
using Android.Graphics;
using Android.Widget;
using CyriLia.Framework.Views.Custom;

namespace CyriLia.Framework.Components.Primitive
{
    [InstanceIoC(SpecificType = typeof(ICoreLabel))]
    public class IxvelioAndroidAndroidLabel : IxvelioAndroidView, ICoreLabel
    {
        /// <summary>
        /// Null whenever NativeViewComponent is unset or is not a CustomTextView, which is why most
        /// setters check it.
        /// </summary>
        private CustomTextView TextView => this.NativeViewComponent as CustomTextView;

        protected override void InitView()
        {
            base.InitView();
            this.NativeViewComponent = new CustomTextView(Android.App.Application.Context);
        }

        public string Text
        {
            get { return this.TextView?.Text; }
            set
            {
                if (this.TextView == null) return;

                this.TextView.Text = value;
            }
        }

        /// <summary>
        /// Accepts "0xRRGGBB", "RRGGBB" or "#RRGGBB"; the getter returns the normalised form, so
        /// setting "0xFF0000" later reads back "#FF0000".
        /// </summary>
        public string TextColor
        {
            get { return this.textColor; }
            set
            {
                this.textColor = value;
                // Null or empty is stored but leaves the current text color unchanged.
                if (string.IsNullOrEmpty(textColor)) return;
                if (textColor.StartsWith("0x", StringComparison.InvariantCulture)) textColor = "#" + textColor.Substring(2);
                else if (textColor[0] != '#') textColor = "#" + textColor;
                var color = Color.ParseColor(textColor);
                this.TextView.SetTextColor(color);
            }
        }
        private string textColor;

        public float FontSize
        {
            get { return this.TextView.TextSize; }
            set
            {
                if (this.TextView == null) return;

                this.TextView.TextSize = value;
            }
        }

        public CoreLabelAlignment Alignment
        {
            get
            {
                var alignment = this.TextView?.Gravity;
                if (alignment != null)
                {
                    // Exact equality is used, so a gravity holding any other flag combination
                    // falls through to the Left default; the CenterVertical forms match what the
                    // setter writes, so Left and Right read back after a set.
                    if (alignment == Android.Views.GravityFlags.Left || alignment == (Android.Views.GravityFlags.Left | Android.Views.GravityFlags.CenterVertical)) return CoreLabelAlignment.Left;
                    if (alignment == Android.Views.GravityFlags.Right || alignment == (Android.Views.GravityFlags.Right | Android.Views.GravityFlags.CenterVertical)) return CoreLabelAlignment.Right;
                    // GravityFlags.Center centres on both axes, matching what the setter uses for
                    // Center.
                    if (alignment == Android.Views.GravityFlags.Center) return CoreLabelAlignment.Center;
                }

                return CoreLabelAlignment.Left;
            }
            set
            {
                // An alignment value outside the three handled cases falls back to plain Left
                // without vertical centring.
                Android.Views.GravityFlags gravity = Android.Views.GravityFlags.Left;
                switch (value)
                {
                    case CoreLabelAlignment.Left:
                        gravity = Android.Views.GravityFlags.Left | Android.Views.GravityFlags.CenterVertical;
                        break;
                    case CoreLabelAlignment.Right:
                        gravity = Android.Views.GravityFlags.Right | Android.Views.GravityFlags.CenterVertical;
                        break;
                    case CoreLabelAlignment.Center:
                        gravity = Android.Views.GravityFlags.Center;
                        break;
                }

                if (this.TextView == null) return;

                this.TextView.Gravity = gravity;
            }
        }
    }
}
