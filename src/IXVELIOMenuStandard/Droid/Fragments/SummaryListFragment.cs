/*
 * Lists the active edition's summary sections in a grid sized from the container width.
 * OnViewCreated builds the SummaryRecycle, places it in the generic container and sets the
 * columns. It then awaits DataUtilities.ActiveSections and passes the sections to Update.
 * LayoutChange on the container recomputes the column count, and the action bar Home button is
 * routed to the activity's back handling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using IXVELIOMenuStandard.Droid.Views;
using IXVELIOMenuStandard.Model;
using IXVELIOMenuStandard.SharedUtilities;

namespace IXVELIOMenuStandard.Droid.Fragments
{
    public class SummaryListFragment : Fragment
    {
        private SummaryRecycle Recycle { get; set; }

        private LinearLayout Container { get; set; }

        private GridLayoutManager Layout { get; set; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.ContainerGeneric, container, false);

            return view;
        }

        private void ContainerOnLayoutChange(object sender, View.LayoutChangeEventArgs layoutChangeEventArgs)
        {
            UpdateGridLayout();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Home is the action bar's up arrow, and here it acts like the device back button.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Activity.OnBackPressed();
            }

            // The base call still runs after Home is handled, and its result is what this method
            // returns.
            return base.OnOptionsItemSelected(item);
        }

        public override void OnResume()
        {
            base.OnResume();

            // The title is set only when the host is an AppCompatActivity with a support action
            // bar; otherwise the current title is left unchanged.
            ActionBar actionBar = (Activity as AppCompatActivity)?.SupportActionBar;
            if (actionBar != null)
            {
                actionBar.Title = UiMessages.MenuItemSummaryTitle;
            }
        }

        public override async void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            Recycle = new SummaryRecycle(Context);

            Container = view.FindViewById(Resource.Id.generic_master_container) as LinearLayout;
            if (Container != null)
            {
                Container.LayoutChange += ContainerOnLayoutChange;
            }

            var layoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent) { Gravity = GravityFlags.Center };
            Container?.AddView(Recycle, layoutParams);

            UpdateGridLayout();

            // Awaited after UpdateGridLayout, so the list has a layout manager before the sections
            // arrive.
            List<SummarySectionWrapper> data = await DataUtilities.ActiveSections();
            Recycle.Update(data);
        }

        private void UpdateGridLayout()
        {
            // Sections use the note_width dimension as their cell width; for example, a 900 px
            // container over 280 px gives 3 columns, and anything narrower than one cell still
            // gets 1.
            int sectionWidth = Resources.GetDimensionPixelSize(Resource.Dimension.note_width);
            int columns = Math.Abs(Container.Width / sectionWidth);
            columns = Math.Max(columns, 1);

            if (Layout?.SpanCount == columns)
            {
                return;
            }

            Layout = new GridLayoutManager(Context, columns);
            Recycle.SetLayoutManager(Layout);
        }
    }
}
