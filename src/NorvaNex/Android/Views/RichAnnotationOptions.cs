/*
 * A fragment toolbar for annotation tools: pen, marker, eraser, move, undo and a color swatch. It
 * reads and writes the shared RichOptions state and redraws whenever RichOptions.OptionsUpdated
 * fires, raising the active tool, tinting the pen and marker icons and recoloring the swatch.
 * Tapping an already active pen or marker opens a SizeOptions popup, and tapping the swatch opens
 * a ColorOptions popup; ShowInfo anchors both under the tapped view. Views and click handlers are
 * wired once, on the first OnResume. The OptionsUpdated subscription is dropped on each pause and
 * restored on each later resume.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using NorvaNex.Android.Utility;
using NorvaNex.Utilities;

namespace NorvaNex.Android.Views
{
    public class RichAnnotationOptions : global::Android.App.Fragment
    {
        /// <summary>
        /// Set on the first OnResume, and tells a first setup apart from a return after OnPause.
        /// </summary>
        bool initialized;

        GridLayout Container { get; set; }
        ImageView BackImage { get; set; }
        ImageView MoveImage { get; set; }
        ImageView PenImage { get; set; }
        ImageView MarkImage { get; set; }
        ImageView EraserImage { get; set; }
        RelativeLayout ColorOptions { get; set; }
        ViewGroup RootContainer { get; set; }
        ViewGroup MasterView { get; set; }

        public override global::Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            RootContainer = container;
            // attachToRoot is false, so the inflated view is handed back to the fragment rather
            // than added to container directly.
            MasterView = inflater.Inflate(Resource.Layout.RichAnnotationOptions, container, false) as ViewGroup;
            return MasterView;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // Removes this fragment's handler from RichOptions.OptionsUpdated so further updates
            // no longer reach this instance.
            BindActions(false);
            RootContainer = null;
            MasterView = null;
        }

        public override void OnResume()
        {
            base.OnResume();

            if (initialized)
            {
                // Later resumes only resubscribe to OptionsUpdated, which OnPause removed. The
                // click handlers from the first resume are still attached, and binding them again
                // would make each tap run its handler twice.
                RichOptions.OptionsUpdated += UpdateWithOptionsValues;
                UpdateWithOptionsValues();
                return;
            }

            initialized = true;

            // Order matters: views must be found before BindActions attaches handlers to them and
            // before UpdateWithOptionsValues animates and recolors them.
            BindViews();
            BindActions(true);
            InitPosition();
            UpdateWithOptionsValues();
        }

        public override void OnAttachFragment(global::Android.App.Fragment childFragment)
        {
            base.OnAttachFragment(childFragment);
        }

        public override void OnAttach(global::Android.App.Activity activity)
        {
            base.OnAttach(activity);
        }

        public override void OnAttach(Context context)
        {
            base.OnAttach(context);
        }

        public override void OnStart()
        {
            base.OnStart();
        }

        public override void OnPause()
        {
            // Only the OptionsUpdated subscription is removed here; the click handlers stay
            // attached.
            BindActions(false);
            base.OnPause();
        }

        void BindViews()
        {
            // Stops repeated calls from looking the views up again.
            if (Container != null)
                return;

            Container = View.FindViewById<GridLayout>(Resource.Id.masterContainer);
            BackImage = View.FindViewById<ImageView>(Resource.Id.backImage);
            MoveImage = View.FindViewById<ImageView>(Resource.Id.moveImage);
            PenImage = View.FindViewById<ImageView>(Resource.Id.penImage);
            MarkImage = View.FindViewById<ImageView>(Resource.Id.markImage);
            EraserImage = View.FindViewById<ImageView>(Resource.Id.eraserImage);
            ColorOptions = View.FindViewById<RelativeLayout>(Resource.Id.colorOptions);
        }

        /// <summary>
        /// Called on every options refresh, so the pen and marker icons always show the current
        /// RichOptions colors.
        /// </summary>
        public void LoadIconsWithSvg()
        {
            // Each icon is read from an embedded resource stream that is disposed once drawn; only
            // pen and marker get a tint color.
            using (var stream = AssemblyUtility.Resource("pen.svg"))
            {
                PenImage.SetBackgroundColor(global::Android.Graphics.Color.Transparent);
                stream.LoadSvgIcon(PenImage, RichOptions.PenColorHex);
            }

            using (var stream = AssemblyUtility.Resource("mark.svg"))
            {
                MarkImage.SetBackgroundColor(global::Android.Graphics.Color.Transparent);
                stream.LoadSvgIcon(MarkImage, RichOptions.MarkColorHex);
            }

            using (var stream = AssemblyUtility.Resource("back.svg"))
            {
                BackImage.SetBackgroundColor(global::Android.Graphics.Color.Transparent);
                stream.LoadSvgIcon(BackImage);
            }

            using (var stream = AssemblyUtility.Resource("zoom.svg"))
            {
                MoveImage.SetBackgroundColor(global::Android.Graphics.Color.Transparent);
                stream.LoadSvgIcon(MoveImage);
            }

            using (var stream = AssemblyUtility.Resource("eraser.svg"))
            {
                EraserImage.SetBackgroundColor(global::Android.Graphics.Color.Transparent);
                stream.LoadSvgIcon(EraserImage);
            }
            
        }

        void BindActions(bool status)
        {
            if (!status)
            {
                RichOptions.OptionsUpdated -= UpdateWithOptionsValues;
                return;
            }

            RichOptions.OptionsUpdated += UpdateWithOptionsValues;

            // Pen, marker and eraser share one handler, which tells them apart by sender.
            Container.Click += Container_Click;
            MoveImage.Click += MoveImage_Click;
            PenImage.Click += PathToolSelected;
            MarkImage.Click += PathToolSelected;
            EraserImage.Click += PathToolSelected;
            ColorOptions.Click += ColorOptions_Click;
            BackImage.Click += BackImage_Click;
        }

        private void Container_Click(object sender, EventArgs e)
        {
        }

        private void BackImage_Click(object sender, EventArgs e)
        {
            RichOptions.CancelLastDraw?.Invoke();
        }

        private void ColorOptions_Click(object sender, EventArgs e)
        {
            var content = new ColorOptions(global::Android.App.Application.Context);
            // The chosen color goes to the pen when the pen is active, and to the marker in every
            // other mode.
            content.ColorSelected += (hex) =>
            {
                if (RichOptions.RichMode == RichMode.Pen)
                {
                    RichOptions.PenColorHex = hex;
                    return;
                }

                RichOptions.MarkColorHex = hex;
            };

            // The popup opens at the closed size, and the SizeUpdate handler below grows it when
            // the palette expands, for example from 60 to 220 density-adjusted units of height.
            var popup = ShowInfo(content, content.PreferredWidth, content.PreferredHeight, sender as View);
            content.SizeUpdate += () =>
            {
                // Skips the update when the popup already matches, since grid relayouts fire
                // SizeUpdate even when nothing changed size.
                if (content.PreferredHeight == popup.Height && content.PreferredWidth == popup.Width)
                    return;

                popup.Update(sender as View, content.PreferredWidth, content.PreferredHeight);
            };
        }

        void PathToolSelected(object sender, EventArgs e)
        {
            // Any sender other than the three path tools leaves the mode at Disabled.
            var mode = RichMode.Disabled;
            if (sender == PenImage) mode = RichMode.Pen;
            if (sender == MarkImage) mode = RichMode.Mark;
            if (sender == EraserImage) mode = RichMode.Erase;

            // A second tap on the already active pen or marker opens its size and opacity popup
            // instead of changing mode. For example, with Pen active, tapping PenImage shows
            // PenSize and PenOpcacity and writes edits back to them, while tapping MarkImage
            // switches to Mark.
            if (RichOptions.RichMode == mode)
            {
                if (mode == RichMode.Pen || mode == RichMode.Mark)
                {
                    SizeOptions content = null;
                    // RichOptions.RichMode equals mode here, so this checks which of the two tools
                    // was tapped.
                    if (RichOptions.RichMode == RichMode.Pen)
                    {
                        content = new SizeOptions(global::Android.App.Application.Context, RichOptions.PenSize, RichOptions.PenOpcacity);
                        content.SizeUpdated += (size) => { RichOptions.PenSize = size; };
                        content.OpacityUpdated += (value) => { RichOptions.PenOpcacity = value; };
                    }
                    else
                    {
                        content = new SizeOptions(global::Android.App.Application.Context, RichOptions.MarkSize, RichOptions.MarkOpcacity);
                        content.SizeUpdated += (size) => { RichOptions.MarkSize = size; };
                        content.OpacityUpdated += (value) => { RichOptions.MarkOpcacity = value; };
                    }

                    var popup = ShowInfo(content, content.PreferredWidth, content.PreferredHeight, sender as View);
                    return;
                }
            }

            // Reached for a mode change, or for a repeat tap on the eraser, which sets the same
            // mode again.
            RichOptions.RichMode = mode;
        }

        private void MoveImage_Click(object sender, EventArgs e)
        {
            // Disables drawing, which UpdateWithOptionsValues shows by leaving the move icon at
            // full opacity.
            RichOptions.RichMode = RichMode.Disabled;
        }

        PopupWindow ShowInfo(global::Android.Views.View content, int width, int height, View origin)
        {
            var popupWindow = new global::Android.Widget.PopupWindow(content, width, height);
            popupWindow.SetBackgroundDrawable(new global::Android.Graphics.Drawables.ColorDrawable(global::Android.Graphics.Color.White));
            popupWindow.OutsideTouchable = true;
            // The negative x offset shifts the popup left by half its width minus half the anchor
            // width, centering it under the anchor. For example, a 600-wide popup under a 100-wide
            // icon gets -(300 - 50) = -250.
            popupWindow.ShowAsDropDown(origin, ((width / 2) - (origin.Width / 2)) * -1, 0, GravityFlags.Center);
            return popupWindow;
        }

        void UpdateWithOptionsValues()
        {
            // All three path tools start in the unselected list, and the selected one, if any, is
            // moved out before animating.
            var views = new System.Collections.Generic.List<View>();
            views.Add(PenImage);
            views.Add(MarkImage);
            views.Add(EraserImage);


            View viewSelected = null;
            switch (RichOptions.RichMode)
            {
                case RichMode.Erase:
                    viewSelected = EraserImage;
                    break;

                case RichMode.Pen:
                    viewSelected = PenImage;
                    break;

                case RichMode.Mark:
                    viewSelected = MarkImage;
                    break;
            }

            // Disabled selects no tool, so all three drop to the unselected position.
            if (viewSelected != null)
            {
                var selectedViews = new System.Collections.Generic.List<View>();
                selectedViews.Add(viewSelected);

                ChangeToolsStatus(selectedViews, true);
                views.Remove(viewSelected);
            }

            ChangeToolsStatus(views, false);
            // The swatch comes into view only for pen and marker, the modes that use a color.
            ChangeColorStatus(RichOptions.RichMode == RichMode.Pen || RichOptions.RichMode == RichMode.Mark);

            LoadIconsWithSvg();
            LoadCorrectColor();

            // The move icon is dimmed to 0.3 unless drawing is disabled, and the back icon is
            // dimmed unless RichOptions.BackEnabled is set.
            MoveImage.Alpha = RichOptions.RichMode == RichMode.Disabled ? 1f : 0.3f;
            BackImage.Alpha = RichOptions.BackEnabled ? 1f : 0.3f;
        }

        void LoadCorrectColor()
        {
            // Outside pen mode the marker color is shown, including in erase and disabled modes.
            var hex = RichOptions.RichMode == RichMode.Pen ? RichOptions.PenColorHex : RichOptions.MarkColorHex;

            var background = new global::Android.Graphics.Drawables.GradientDrawable();
            background.SetColor(global::Android.Graphics.Color.ParseColor(hex));
            // Using half the current width as corner radius draws the swatch as a circle. The
            // width is read at call time and is 0 before layout.
            background.SetCornerRadius(ColorOptions.Width / 2);
            background.SetStroke(1, global::Android.Graphics.Color.LightGray);
            ColorOptions.Background = background;
        }

        Task ChangeToolsStatus(System.Collections.Generic.List<View> views, bool status)
        {
            // The selected tool sits 5 density-adjusted units down and the others sit 20, so the
            // active one appears raised.
            var newValue = UiUtility.AdjustDpi(status ? 5 : 20);
            foreach (var view in views)
            {
                view.Animate()
                    .SetDuration(100)
                    .SetInterpolator(new global::Android.Views.Animations.AccelerateDecelerateInterpolator())
                    .TranslationY(newValue)
                    .Start();

            }

            // The returned task is already complete and does not wait for the 100 ms animations.
            return Task.CompletedTask;
        }

        Task ChangeColorStatus(bool status)
        {
            // The swatch sits at its natural position when shown, or is pushed 50 density-adjusted
            // units down when hidden.
            var newValue = UiUtility.AdjustDpi(status ? 0 : 50);
            var animation = ColorOptions.Animate();

            animation.SetDuration(100);
            animation.SetInterpolator(new global::Android.Views.Animations.AccelerateDecelerateInterpolator());
            animation.TranslationY(newValue);
            animation.Start();

            return Task.CompletedTask;
        }

        void InitPosition()
        {
            var hex = RichOptions.RichMode == RichMode.Pen ? RichOptions.PenColorHex : RichOptions.MarkColorHex;
        }
    }
}
