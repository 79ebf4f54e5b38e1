/*
 * Shows pages in a grid whose data comes from a loader supplied by the caller rather than from a
 * fixed query. The owner assigns Data before the view is created. OnViewCreated then builds the
 * PagesRecycle list, places it in the generic container, sets the column count and awaits the
 * loader's result. Container layout changes call UpdateGridLayout again, so the columns track the
 * available width.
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
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using IXVELIOMenuStandard.Droid.Views;
using IXVELIOMenuStandard.SharedUtilities;
using CyriLia.Framework.Model;

namespace IXVELIOMenuStandard.Droid.Fragments
{
    public class PageListFragment : Fragment
    {
        /// <summary>
        /// Read once, in OnViewCreated; assigning it later does not reload the list.
        /// </summary>
        public Func<Task<List<IPageModel>>> Data { get; set; }

        private PagesRecycle Recycle { get; set; }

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
                actionBar.Title = UiMessages.MenuItemPagesTitle;
                int num = actionBar.NavigationItemCount;
            }
        }

        public override async void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            Recycle = new PagesRecycle(Context);

            Container = view.FindViewById(Resource.Id.generic_master_container) as LinearLayout;
            if (Container != null)
            {
                Container.LayoutChange += ContainerOnLayoutChange;
            }

            var layoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent) { Gravity = GravityFlags.Center };
            Container?.AddView(Recycle, layoutParams);

            UpdateGridLayout();

            Task<List<IPageModel>> data = Data?.Invoke();
            // An unset Data and a loader that returns null both end here, leaving the grid empty
            // without calling Update.
            if (data == null)
            {
                return;
            }

            var result = await data;
            Recycle.Update(result);
        }

        private void UpdateGridLayout()
        {
            int pageWidth = Resources.GetDimensionPixelSize(Resource.Dimension.page_width);
            // The column count is the container width divided by page_width, truncated; for
            // example, 700 px over 320 px gives 2. A width below one page width gives 0, which the
            // next line raises to 1.
            int numCol = Math.Abs(Container.Width / pageWidth);
            numCol = Math.Max(numCol, 1);

            // Keeps the existing manager when the count is unchanged, so repeated layout passes do
            // not reset the list's layout.
            if (Layout?.SpanCount == numCol)
            {
                return;
            }

            Layout = new GridLayoutManager(Context, numCol);
            Recycle.SetLayoutManager(Layout);
        }
    }
}
