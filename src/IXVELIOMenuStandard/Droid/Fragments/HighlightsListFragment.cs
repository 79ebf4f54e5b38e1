/*
 * Shows the active edition's highlights as a grid of cards inside the generic container layout.
 * Once the view exists, OnViewCreated builds the HighlightsRecycle list and places it in the
 * container. It then sizes the grid and awaits the edition and its highlights before handing them
 * to the list. UpdateGridLayout works out the column count from the container width, and the
 * container's LayoutChange handler calls it again whenever that width changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using IXVELIOMenuStandard.Droid.Views;
using IXVELIOMenuStandard.SharedUtilities;
using CyriLia.Framework.Model;

namespace IXVELIOMenuStandard.Droid.Fragments
{
    public class HighlightsListFragment : Fragment
    {
        private HighlightsRecycle Recycle { get; set; }

        private LinearLayout Container { get; set; }

        private GridLayoutManager Layout { get; set; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Inflated with attachToRoot false, because the fragment manager attaches the returned
            // view itself.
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
                actionBar.Title = UiMessages.MenuItemHighlightsTitle;
            }
        }

        public override async void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            Recycle = new HighlightsRecycle(Context);

            Container = view.FindViewById(Resource.Id.generic_master_container) as LinearLayout;
            if (Container != null)
            {
                // Re-runs the column calculation after each layout pass, so the grid follows
                // rotation and resizing.
                Container.LayoutChange += ContainerOnLayoutChange;
            }

            var layoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent) { Gravity = GravityFlags.Center };
            Container?.AddView(Recycle, layoutParams);

            // Runs before the awaits below so the list already has a layout manager when Update
            // fills it; the width is often still 0 here, which gives one column until LayoutChange
            // corrects it.
            UpdateGridLayout();

            // For any content type other than Pdf, Ixvelio or Epub, this list stays empty and Update still
            // runs with no items.
            var data = new List<IHighlightBaseModel>();

            IEditionModel edition = await DataUtilities.ActiveEdition();
            // Pdf and Ixvelio editions share the PDF highlight query, Epub uses its own, and both
            // results are gathered as IHighlightBaseModel.
            if (edition.ContentType == CyriLia.Framework.Utilities.Enum.ContentType.Pdf || edition.ContentType == CyriLia.Framework.Utilities.Enum.ContentType.Ixvelio)
            {
                List<IHighlightPdfModel> pdf = await DataUtilities.EditionHighlights(edition);
                data.AddRange(pdf);
            }
            else if (edition.ContentType == CyriLia.Framework.Utilities.Enum.ContentType.Epub)
            {
                List<IHighlightEpubModel> epub = await DataUtilities.EpubHighlights(edition);
                data.AddRange(epub);
            }

            Recycle.Update(data);
        }

        private void UpdateGridLayout()
        {
            int noteWidth = Resources.GetDimensionPixelSize(Resource.Dimension.note_width);
            // Integer division truncates: a 1000 px container with a 300 px note width gives 3
            // columns.
            int columns = Math.Abs(Container.Width / noteWidth);
            columns = Math.Max(columns, 1);

            // On the first call Layout is null, so the comparison is false and a manager is
            // created; later calls replace it only when the column count actually changes.
            if (Layout?.SpanCount == columns)
            {
                return;
            }

            Layout = new GridLayoutManager(Context, columns);
            Recycle.SetLayoutManager(Layout);
        }
    }
}
