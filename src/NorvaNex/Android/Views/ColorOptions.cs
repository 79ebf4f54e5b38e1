/*
 * Shows a grid of round color swatches, and acts as the list adapter for its own embedded
 * GridView. It starts with six primary swatches plus one gradient button. Tapping that button
 * swaps in the primary and secondary lists together and marks the control open. Tapping a plain
 * swatch reports its hex string through ColorSelected. Any change to the open state, and any
 * relayout of the grid, fires SizeUpdate so a host can resize its container from PreferredWidth
 * and PreferredHeight.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Database;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using NorvaNex.Android.Utility;

namespace NorvaNex.Android.Views
{
    /// <summary>
    /// Serves as the GridView's IListAdapter itself, so items are read straight from ActiveColors
    /// and changes are announced through the one stored DataSetObserver.
    /// </summary>
    public class ColorOptions : LinearLayout, IListAdapter
    {
        bool isOpen;
        /// <summary>
        /// Holds the list the grid currently shows; ShowPrimaryColors and ShowSecondyColors clear
        /// and refill it in place rather than replacing it.
        /// </summary>
        List<string> ActiveColors { get; set; }
        List<string> PrimaryColors { get; set; }
        List<string> SecondyColors { get; set; }
        public System.Action<string> ColorSelected { get; set; }
        public int PreferredWidth => UiUtility.AdjustDpi(310);
        /// <summary>
        /// Closed shows a single row and open shows the full palette, so the height is 60 or 220
        /// density-adjusted units while the width stays at 310.
        /// </summary>
        public int PreferredHeight => UiUtility.AdjustDpi(IsOpen ? 220 : 60);
        public System.Action SizeUpdate { get; set; }
        public bool IsOpen
        {
            get => isOpen;
            set
            {
                // Setting the same value again returns early, so SizeUpdate fires only on a real
                // change between open and closed.
                if (value == isOpen)
                    return;

                isOpen = value;
                SizeUpdate?.Invoke();
            }
        }

        public ColorOptions(Context context) : base(context)
        {
            LayoutInflater li = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            global::Android.Views.View view = li.Inflate(Resource.Layout.ColorOptions, null);
            AddView(view, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);

            // PopulateColors must run before BindViews, because assigning the adapter lets the
            // grid read Count, which dereferences ActiveColors.
            PopulateColors();
            BindViews();
            // isOpen is already false here, so the IsOpen assignment inside does not fire
            // SizeUpdate; only the observer refresh has an effect.
            ShowPrimaryColors();
        }

        void PopulateColors()
        {
            ActiveColors = new List<string>();
            PrimaryColors = new List<string>
            {
                "#ffffff",
                "#000000",
                "#029dde",
                "#70c050",
                "#fd8d32",
                "#d10869"
            };

            SecondyColors = new List<string>
            {
                "#d0021b",
                "#f4a490",
                "#c25753",
                "#983935",
                "#8c350c",
                "#511b05",

                "#4c2614",
                "#2e1303",
                "#ff5505",
                "#ff9700",
                "#ffc100",
                "#ffea06",



                "#bbd060",
                "#88c440",
                "#46b04a",
                "#005029",
                "#ff2323",
                "#eb1485",


                "#b44175",
                "#8a196f",
                "#944dc9",
                "#682b9a",
                "#340073",
                "#001e46",
                "#363f46",
                "#9c9d9d",
                "#bcbbbb",
                "#5e7b8b",
                "#7096ce",
            };
        }

        void BindViews()
        {
            GridView = FindViewById<GridView>(Resource.Id.gridView);
            // Grid relayouts, such as after the palette grows, are forwarded as SizeUpdate so the
            // host can recheck the preferred size.
            GridView.LayoutChange += GridView_LayoutChange;
            // Assigning this as the adapter lets the grid register its observer through
            // RegisterDataSetObserver.
            GridView.Adapter = this;
        }

        private void GridView_LayoutChange(object sender, LayoutChangeEventArgs e)
        {
            SizeUpdate?.Invoke();
        }

        void ShowPrimaryColors()
        {
            ActiveColors.Clear();
            ActiveColors.AddRange(PrimaryColors);
            // GetView draws any entry that does not start with '#' as the gradient expand button,
            // so this marker adds a seventh item after the six primaries.
            ActiveColors.Add("secondy");
            IsOpen = false;
            Observer?.OnChanged();
        }

        void ShowSecondyColors()
        {
            ActiveColors.Clear();
            ActiveColors.AddRange(PrimaryColors);
            // The open palette holds the 6 primaries followed by the 29 secondaries, 35 swatches
            // in all, with no expand button.
            ActiveColors.AddRange(SecondyColors);
            IsOpen = true;
            // Without this notification the grid would keep drawing the old item count.
            Observer?.OnChanged();
        }

        Button CircleButton()
        {
            var size = UiUtility.AdjustDpi(35f);
            var btnDrawable = new global::Android.Graphics.Drawables.GradientDrawable();
            // A corner radius of half the side length turns the square 35-unit drawable into a
            // circle, outlined by a 1-pixel light gray stroke.
            btnDrawable.SetCornerRadius(size / 2);
            btnDrawable.SetStroke(1, global::Android.Graphics.Color.LightGray);

            var circleButton = new Button(Context);
            var referenceMetrics = new ViewGroup.MarginLayoutParams(size, size);

            circleButton.Background = btnDrawable;
            circleButton.LayoutParameters = referenceMetrics;

            return circleButton;
        }

        #region IListAdapter
        DataSetObserver Observer { get; set; }
        GridView GridView { get; set; }

        public int Count => ActiveColors.Count;

        public bool HasStableIds => true;

        public bool IsEmpty => ActiveColors.Count == 0;

        public int ViewTypeCount => 1;

        public bool AreAllItemsEnabled()
        {
            return true;
        }

        public bool IsEnabled(int position)
        {
            return true;
        }

        public Java.Lang.Object GetItem(int position)
        {
            // Positions past the end yield null instead of throwing.
            if (position < ActiveColors.Count)
                return new Java.Lang.String(ActiveColors[position]);

            return null;
        }

        public long GetItemId(int position)
        {
            return 0;
        }

        public int GetItemViewType(int position)
        {
            return 0;
        }

        public global::Android.Views.View GetView(int position, global::Android.Views.View convertView, ViewGroup parent)
        {
            // convertView is ignored, so every call builds a fresh button with its own click
            // handler and no handler carries over from another position.
            var color = GetItem(position).ToString();
            var button = CircleButton();
            if (color.StartsWith("#", StringComparison.InvariantCulture))
            {
                var drawable = button.Background as global::Android.Graphics.Drawables.GradientDrawable;
                if (drawable != null)
                {
                    drawable.SetColor(global::Android.Graphics.Color.ParseColor(color));
                }

                button.Click += (s, e) =>
                {
                    // Listeners receive the captured hex string, including the leading '#'.
                    ColorSelected?.Invoke(color);
                };
            }
            else
            {
                var drawable = button.Background as global::Android.Graphics.Drawables.GradientDrawable;
                // The expand button gets a seven-color gradient fill instead of a single color.
                drawable.SetColors
                (
                    new int[]
                    {
                        global::Android.Graphics.Color.ParseColor("#F60000").ToArgb(),
                        global::Android.Graphics.Color.ParseColor("#FF8C00").ToArgb(),
                        global::Android.Graphics.Color.ParseColor("#FFEE00").ToArgb(),
                        global::Android.Graphics.Color.ParseColor("#4DE94C").ToArgb(),
                        global::Android.Graphics.Color.ParseColor("#17D2EA").ToArgb(),
                        global::Android.Graphics.Color.ParseColor("#0266CC").ToArgb(),
                        global::Android.Graphics.Color.ParseColor("#983598").ToArgb(),
                    }
                );

                button.Click += (s, e) =>
                {
                    // Expanding replaces the grid contents and sets IsOpen, which in turn fires
                    // SizeUpdate.
                    ShowSecondyColors();
                };
            }


            return button;
        }

        public void RegisterDataSetObserver(DataSetObserver observer)
        {
            // Only one observer is held, so registering another replaces it.
            Observer = observer;
        }

        public void UnregisterDataSetObserver(DataSetObserver observer)
        {
            // Clears the stored observer, whichever instance is passed in.
            Observer = null;
        }
        #endregion
    }
}
