/*
 * Fragment that inflates a generic container layout, adds a NotesRecycle list to it and fills the
 * list from Data. The number of grid columns is the container width divided by the note_width
 * dimension. It is recomputed on every layout change of the container, and the GridLayoutManager
 * is replaced only when the count actually changes. OnResume sets the action bar title each time
 * the fragment returns.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using IXVELIOMenuStandard.Droid.Views;
using IXVELIOMenuStandard.SharedUtilities;
using CyriLia.Framework.Model;
using Fragment = Android.Support.V4.App.Fragment;

namespace IXVELIOMenuStandard.Droid.Fragments
{
    /// <summary>
    /// Grid of the edition's pin notes whose column count follows the container width. The caller
    /// sets Data before the view is created.
    /// </summary>
    public class NotesListFragment : Fragment
    {
        /// <summary>
        /// Invoked once in OnViewCreated; when it is null or returns null the grid stays empty.
        /// </summary>
        public Func<Task<List<IAnnotationModel>>> Data { get; set; }

        private NotesRecycle Recycle { get; set; }

        private LinearLayout Container { get; set; }
        private GridLayoutManager Layout { get; set; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.ContainerGeneric, container, false);
        }

        /// <summary>
        /// This runs on every layout pass of the container, including the first one that gives it a
        /// real width.
        /// </summary>
        private void ContainerOnLayoutChange(object sender, View.LayoutChangeEventArgs layoutChangeEventArgs)
        {
            UpdateGridLayout();
        }

        public override void OnResume()
        {
            base.OnResume();
            var actionbar = (Activity as AppCompatActivity)?.SupportActionBar;
            if (actionbar != null)
            {
                actionbar.Title = UiMessages.MenuNotesTitle;
            }
        }

        public override async void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            Recycle = new NotesRecycle(Context);
            Container = view.FindViewById(Resource.Id.generic_master_container) as LinearLayout;
            if (Container != null) Container.LayoutChange += ContainerOnLayoutChange;

            var layoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent,
                ViewGroup.LayoutParams.MatchParent)
            {
                Gravity = GravityFlags.CenterHorizontal,
            };
            Container?.AddView(Recycle, layoutParams);
            // If the container has not been measured yet, its width is 0 and this yields one
            // column; the layout-change handler corrects it later.
            UpdateGridLayout();

            // The notes are awaited only after the list is attached, so the empty grid is shown
            // while they load.
            var notes = Data?.Invoke();
            if (notes == null) return;
            Recycle.Update(await notes);
        }

        private void UpdateGridLayout()
        {
            // For example, a width of 1000 px and a note width of 300 px give 3 columns; a width
            // of 200 px gives 0, which is raised to 1.
            var noteWidth = Resources.GetDimensionPixelSize(Resource.Dimension.note_width);
            // Whole notes that fit, at least one column.
            int spancount = Math.Max(Math.Abs(Container.Width / noteWidth), 1);
            // Keeping the existing manager when the count is unchanged avoids resetting the grid
            // on every layout pass. On the first call Layout is null, so a manager is always
            // created.
            if (Layout?.SpanCount == spancount)
            {
                return;
            }
            Layout = new GridLayoutManager(Context, spancount);
            Recycle.SetLayoutManager(Layout);
        }
    }
}
