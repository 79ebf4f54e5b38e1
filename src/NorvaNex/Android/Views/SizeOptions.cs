/*
 * Builds the stroke size and opacity pop-up. The constructor inflates the layout, finds the six
 * level buttons and the seek bar, wires their handlers, loads a brush icon into each button, and
 * then shows the starting index and opacity. A tap on a level button is turned into its index 1 to
 * 6 by IndexFromImage, framed by SelectItem and reported through SizeUpdated. Moving the seek bar
 * reports a value from 0 to 1 through OpacityUpdated. The caller subscribes to both actions after
 * construction and decides where the values are stored.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using NorvaNex.Android.Utility;
using NorvaNex.Utilities;

namespace NorvaNex.Android.Views
{
    /// <summary>
    /// Pop-up with six stroke-size buttons (indices 1 to 6) and a seek bar for opacity.
    /// </summary>
    public class SizeOptions : LinearLayout
    {
        ImageView BtnLevel1 { get; set; }
        ImageView BtnLevel2 { get; set; }
        ImageView BtnLevel3 { get; set; }
        ImageView BtnLevel4 { get; set; }
        ImageView BtnLevel5 { get; set; }
        ImageView BtnLevel6 { get; set; }
        SeekBar SeekBar { get; set; }

        /// <summary>
        /// Both actions are invoked with ?., so when nobody subscribes, a size or opacity change
        /// only affects this pop-up and is not passed on.
        /// </summary>
        public System.Action<float> OpacityUpdated { get; set; }
        public System.Action<int> SizeUpdated { get; set; }
        /// <summary>
        /// InitIndexSize and InitOpacity are read only by InitValues in the constructor, so setting
        /// them later does not change what the pop-up shows.
        /// </summary>
        public int InitIndexSize { get; set; }
        public float InitOpacity { get; set; }
        /// <summary>
        /// Sizes are given in dp and scaled by AdjustDpi, for the caller to size the PopupWindow
        /// that hosts this view.
        /// </summary>
        public int PreferredWidth => UiUtility.AdjustDpi(280);
        public int PreferredHeight => UiUtility.AdjustDpi(100);

        /// <summary>
        /// The stored initial values must be set before InitValues runs at the end of the
        /// constructor.
        /// </summary>
        public SizeOptions(Context context, int initIndexSize, float initOpacity) : base(context)
        {
            LayoutInflater li = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            View view = li.Inflate(Resource.Layout.SizeOptions, null);
            InitIndexSize = initIndexSize;
            InitOpacity = initOpacity;
            AddView(view, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);

            // BindViews must run first, because BindActions, PopulateImages and InitValues all use
            // the button and seek bar properties it fills.
            BindViews();
            BindActions();
            PopulateImages();
            // Setting the seek bar here fires ProgressChanged, but OpacityUpdated has no
            // subscriber yet, so the stored opacity is not written back.
            InitValues();
        }

        void BindViews()
        {
            BtnLevel1 = FindViewById<ImageView>(Resource.Id.level1);
            BtnLevel2 = FindViewById < ImageView>(Resource.Id.level2);
            BtnLevel3 = FindViewById < ImageView>(Resource.Id.level3);
            BtnLevel4 = FindViewById < ImageView>(Resource.Id.level4);
            BtnLevel5 = FindViewById < ImageView>(Resource.Id.level5);
            BtnLevel6 = FindViewById < ImageView>(Resource.Id.level6);

            SeekBar = FindViewById<SeekBar>(Resource.Id.seekBar);
        }

        void BindActions()
        {
            // All six buttons share one handler, and SizeSelected tells them apart by the sender.
            BtnLevel1.Click += SizeSelected;
            BtnLevel2.Click += SizeSelected;
            BtnLevel3.Click += SizeSelected;
            BtnLevel4.Click += SizeSelected;
            BtnLevel5.Click += SizeSelected;
            BtnLevel6.Click += SizeSelected;

            // The seek bar event fires both for user drags and for the Progress assignment in
            // InitValues.
            SeekBar.ProgressChanged += ProgresUpdated;
        }

        private void ProgresUpdated(object sender, SeekBar.ProgressChangedEventArgs e)
        {
            // Progress 0..100 maps to opacity 0..1; 45 gives 0.45.
            var progress = e.Progress / 100f;
            OpacityUpdated?.Invoke(progress);
        }

        void SizeSelected(object sender, EventArgs e)
        {
            var image = sender as ImageView;
            var newSize = IndexFromImage(image);
            // 0 means the sender was not one of the six buttons.
            if (newSize == 0)
                return;

            // The frame moves before SizeUpdated is raised, so the shown selection changes even
            // when nobody is subscribed.
            SelectItem(image);
            SizeUpdated?.Invoke(newSize);
        }

        void PopulateImages()
        {
            var backDrawable = new GradientDrawable();
            // The corner radius of 5 and the stroke width of 1 are raw pixels and are not scaled
            // by AdjustDpi, unlike the pop-up size.
            backDrawable.SetCornerRadius(5);
            backDrawable.SetStroke(1, Color.LightGray);

            using (var stream = AssemblyUtility.Resource("brush_1.svg"))
            {
                // Only level 1 starts framed; InitValues then moves the frame to the stored size.
                BtnLevel1.Background = backDrawable;
                stream.LoadSvgIcon(BtnLevel1);
            }

            using (var stream = AssemblyUtility.Resource("brush_2.svg"))
            {
                BtnLevel2.SetBackgroundColor(Color.Transparent);
                stream.LoadSvgIcon(BtnLevel2);
            }

            using (var stream = AssemblyUtility.Resource("brush_3.svg"))
            {
                BtnLevel3.SetBackgroundColor(Color.Transparent);
                stream.LoadSvgIcon(BtnLevel3);
            }

            using (var stream = AssemblyUtility.Resource("brush_4.svg"))
            {
                BtnLevel4.SetBackgroundColor(Color.Transparent);
                stream.LoadSvgIcon(BtnLevel4);
            }

            using (var stream = AssemblyUtility.Resource("brush_5.svg"))
            {
                BtnLevel5.SetBackgroundColor(Color.Transparent);
                stream.LoadSvgIcon(BtnLevel5);
            }

            using (var stream = AssemblyUtility.Resource("brush_6.svg"))
            {
                BtnLevel6.SetBackgroundColor(Color.Transparent);
                stream.LoadSvgIcon(BtnLevel6);
            }
        }

        /// <summary>
        /// Frames the chosen button and clears the rest; a null argument clears all six.
        /// </summary>
        void SelectItem(ImageView selectedImg)
        {
            // The list is in level order, and each entry is compared by reference with the chosen
            // image.
            var images = new System.Collections.Generic.List<ImageView>
                {
                    BtnLevel1,
                    BtnLevel2,
                    BtnLevel3,
                    BtnLevel4,
                    BtnLevel5,
                    BtnLevel6
                };

            foreach (var img in images)
            {
                if (img == selectedImg)
                {
                    // Each framed button gets a new drawable, so no button shares a background
                    // with another.
                    var btnDrawable = new GradientDrawable();
                    btnDrawable.SetCornerRadius(5);
                    btnDrawable.SetStroke(1, Color.LightGray);
                    img.Background = btnDrawable;
                }
                else
                {
                    // A null background removes both the frame and the transparent colour that
                    // PopulateImages set.
                    img.Background = null;
                }
            }
        }

        void InitValues()
        {
            // Opacity 0.456 gives progress 45; the cast drops the fraction.
            SeekBar.Progress = (int)(InitOpacity * 100);
            // An index outside 1..6 gives null, and no button is framed.
            var image = ImageFromIndex(InitIndexSize);
            SelectItem(image);
        }

        int IndexFromImage(ImageView image)
        {
            // Starts at 0, so an image that is not one of the six buttons gives 0, the value
            // SizeSelected ignores. For example, BtnLevel4 gives 4.
            var result = 0;
            if (image == BtnLevel1) result = 1;
            if (image == BtnLevel2) result = 2;
            if (image == BtnLevel3) result = 3;
            if (image == BtnLevel4) result = 4;
            if (image == BtnLevel5) result = 5;
            if (image == BtnLevel6) result = 6;

            return result;
        }

        ImageView ImageFromIndex(int index)
        {
            // Maps in the other direction from IndexFromImage: 3 gives BtnLevel3, while 0, 7 or a
            // negative index give null.
            ImageView result = null;
            if (index == 1) result = BtnLevel1;
            if (index == 2) result = BtnLevel2;
            if (index == 3) result = BtnLevel3;
            if (index == 4) result = BtnLevel4;
            if (index == 5) result = BtnLevel5;
            if (index == 6) result = BtnLevel6;

            return result;
        }
    }
}
