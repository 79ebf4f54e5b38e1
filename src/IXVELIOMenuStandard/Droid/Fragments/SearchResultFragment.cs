/*
 * Displays search results in a vertical grid and loads them through a delegate that the caller
 * sets before the view is created. OnViewCreated builds a SearchRecycle styled by
 * verticalRecyclerViewStyle and adds it to the generic container. It then sizes the columns,
 * awaits Data and passes the list to Update. Each container layout change recomputes the columns
 * from the search_width dimension.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using IXVELIOMenuStandard.Droid.Views;
using IXVELIOMenuStandard.Model;
using IXVELIOMenuStandard.SharedUtilities;

namespace IXVELIOMenuStandard.Droid.Fragments
{
    public class SearchResultFragment : Fragment
    {
        /// <summary>
        /// Invoked once per view creation; if it is null or yields a null task, no results are
        /// shown.
        /// </summary>
        public Func<Task<List<SearchResultWrapper>>> Data { get; set; }

        private SearchRecycle Recycle { get; set; }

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

        public override void OnResume()
        {
            base.OnResume();

            ActionBar actionBar = (Activity as AppCompatActivity)?.SupportActionBar;
            if (actionBar != null)
            {
                actionBar.Title = UiMessages.MenuItemSearchTitle;
            }
        }

        public override async void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // Passes no XML attributes and takes its default look from the theme's
            // verticalRecyclerViewStyle attribute.
            Recycle = new SearchRecycle(Context, null, Resource.Attribute.verticalRecyclerViewStyle);

            Container = view.FindViewById(Resource.Id.generic_master_container) as LinearLayout;
            if (Container != null)
            {
                Container.LayoutChange += ContainerOnLayoutChange;
            }

            var layoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent) { Gravity = GravityFlags.Center };
            // Fills the container in both directions, so the grid is as wide as the container
            // width that UpdateGridLayout divides.
            Container?.AddView(Recycle, layoutParams);

            UpdateGridLayout();

            Task<List<SearchResultWrapper>> search = Data?.Invoke();
            if (search == null)
            {
                return;
            }

            var result = await search;
            Recycle.Update(result);
        }

        private void UpdateGridLayout()
        {
            int itemWidth = Resources.GetDimensionPixelSize(Resource.Dimension.search_width);
            // For example, 1080 px wide with 500 px items gives 2 columns; the Math.Max below
            // keeps one column when the width is smaller than an item or still 0.
            int numCol = Math.Abs(Container.Width / itemWidth);
            numCol = Math.Max(numCol, 1);

            if (Layout?.SpanCount == numCol)
            {
                return;
            }

            Layout = new GridLayoutManager(Context, numCol);
            // A new manager is attached only when the span count differs from the current one.
            Recycle.SetLayoutManager(Layout);
        }
    }
}
