/*
 * Wraps an Android EditText in a CustomViewGroup to serve as the platform text component. Text,
 * FontSize and IsPassword are kept in backing fields, so they can be set before InitView builds
 * the EditText; InitView then copies them onto it. After that, each setter writes straight through
 * to the field. Pressing the keyboard's Done action runs SaveText. Dispose releases the EditText,
 * after which Text reads from its backing field again.
 */
namespace CyriLia.Framework.Components.Primitive
{
    using global::Android.App;
    using global::Android.Content;
    using global::Android.Views;
    using global::Android.Widget;
    using MvvmCross;
    using CyriLia.Framework.Views.Custom;

    /// <summary>
    /// Class IxvelioAndroidText.
    /// Implements the <see cref="CyriLia.Framework.Components.Primitive.IxvelioAndroidView" />
    /// Implements the <see cref="CyriLia.Framework.Components.Primitive.ICoreText" />
    /// </summary>
    /// <seealso cref="CyriLia.Framework.Components.Primitive.IxvelioAndroidView" />
    /// <seealso cref="CyriLia.Framework.Components.Primitive.ICoreText" />
    [InstanceIoC(SpecificType = typeof(ICoreText))]
    public class IxvelioAndroidText : IxvelioAndroidView, ICoreText
    {
        /// <summary>
        /// The text field
        /// </summary>
        private EditText TextField;
        /// <summary>
        /// Gets the root view.
        /// </summary>
        /// <value>The root view.</value>
        private CustomViewGroup RootView => NativeViewComponent as CustomViewGroup;

        /// <summary>
        /// Holds only values assigned through Text; typing in the field does not update it.
        /// </summary>
        private string text;
        /// <summary>
        /// Zero means no size was set, and InitView applies the size only when it is positive.
        /// </summary>
        private float fontSize;
        private bool isPassword;

        /// <inheritdoc />
        public string Text
        {
            // While the EditText exists, this returns what is in the field, including user edits;
            // otherwise it returns the last value assigned.
            get => TextField != null ? TextField.Text : text;
            set { text = value; if (TextField != null) TextField.Text = value; }
        }

        /// <inheritdoc />

        public float FontSize
        {
            get => fontSize;
            set { fontSize = value; if (TextField != null) TextField.TextSize = value; }
        }

        /// <inheritdoc />
        public bool IsPassword
        {
            get => isPassword;
            set { isPassword = value; ApplyPassword(); }
        }

        /// <summary>
        /// Called from both the setter and InitView, so the mask is applied whichever of the two
        /// runs first; null removes the transformation and shows plain text.
        /// </summary>
        private void ApplyPassword()
        {
            if (TextField != null)
                TextField.TransformationMethod = isPassword ? global::Android.Text.Method.PasswordTransformationMethod.Instance : null;
        }

        /// <inheritdoc />
        /// <summary>
        /// Inits the view.
        /// </summary>
        protected override void InitView()
        {
            base.InitView();

            // Both views are built on the current activity, not the application context.
            this.NativeViewComponent = new CustomViewGroup(IxvelioApplication.CurrentActivity);
            this.RootView.Name = "Container|TextView";

            TextField = new EditText(IxvelioApplication.CurrentActivity)
            {
                InputType = global::Android.Text.InputTypes.ClassText | global::Android.Text.InputTypes.TextFlagMultiLine,
                ImeOptions = global::Android.Views.InputMethods.ImeAction.Done,
                VerticalScrollBarEnabled = true,
                HorizontalScrollBarEnabled = false
            };
            // Sets the raw input type sent to the keyboard to the plain text class without the
            // multi-line flag, while the multi-line layout from InputType stays, so the keyboard
            // can offer the Done action handled in OnEditorAction.
            TextField.SetRawInputType(global::Android.Text.InputTypes.ClassText);
            TextField.SetTextColor(global::Android.Graphics.Color.Black);
            // Copies values that were assigned before the EditText existed.
            TextField.Text = text;
            if (fontSize > 0)
                TextField.TextSize = fontSize;
            ApplyPassword();
            TextField.SetPadding(0, 0, 0, 0);
            TextField.EditorAction += OnEditorAction;
            TextField.SetBackgroundColor(global::Android.Graphics.Color.White);

            RootView.AddView(TextField);
        }

        /// <summary>
        /// Marks the event handled only for Done; any other action is left to the default handling.
        /// </summary>
        private void OnEditorAction(object sender, TextView.EditorActionEventArgs args)
        {
            bool handled = false;
            if (args.ActionId == global::Android.Views.InputMethods.ImeAction.Done)
            {
                SaveText();
                handled = true;
            }
            args.Handled = handled;
        }

        /// <summary>
        /// Saves the text.
        /// </summary>
        private void SaveText()
        {
            // Opens the private "ixvelio.text" preferences file for the current activity.
            IxvelioApplication.CurrentActivity.GetSharedPreferences("ixvelio.text", FileCreationMode.Private);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged
        /// resources.
        /// </param>
        public override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // Clearing the reference makes the property setters skip the native view from here on.
            this.TextField?.Dispose();
            this.TextField = null;
        }
    }
}
