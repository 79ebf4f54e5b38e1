/*
 * Shows rich annotations in a grid that adapts its column count to the container width. When the
 * view is created, a RichNotesRecycle is added to the inflated container and the columns are set.
 * The annotations are then loaded through DataUtilities and passed to the list. Later layout
 * changes of the container recompute the columns, and each resume sets the action bar title.
 */
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using IXVELIOMenuStandard.Droid.Views;
using IXVELIOMenuStandard.SharedUtilities;
using System;
using System.Linq;
using CyriLia.Framework.Model;
using Fragment = Android.Support.V4.App.Fragment;

namespace IXVELIOMenuStandard.Droid.Fragments
{
    public class RichNotesListFragment : Fragment
    {
        private RichNotesRecycle Recycle { get; set; }

        private LinearLayout Container { get; set; }
        private GridLayoutManager Layout { get; set; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.ContainerGeneric, container, false);
            return view;
        }

        private void ContainerOnLayoutChange(object sender, View.LayoutChangeEventArgs layoutChangeEventArgs)
        {
            UpdateGridLayout();
        }

        public override void OnResume()
        {
            base.OnResume();
            // Seta o titulo dessa página na Action bar
            var actionbar = (Activity as AppCompatActivity)?.SupportActionBar;
            if (actionbar != null)
            {
                actionbar.Title = UiMessages.MenuItemRichAnnotationsTitle;
            }
        }

        public override async void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // Created before UpdateGridLayout runs, because that method sets the layout manager on
            // it.
            Recycle = new RichNotesRecycle(Context);
            // pesquisa as views para usar em tempo de execução
            Container = view.FindViewById(Resource.Id.generic_master_container) as LinearLayout;
            if (Container != null) Container.LayoutChange += ContainerOnLayoutChange;

            // Configura os parametros de exibição
            var layoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent,
                ViewGroup.LayoutParams.MatchParent)
            {
                Gravity = GravityFlags.CenterHorizontal,
            };
            Container?.AddView(Recycle, layoutParams);
            // Run once with the current width. Later container layouts call it again through
            // ContainerOnLayoutChange.
            UpdateGridLayout();
            // Carrega os dados conforme a fonte configurada
            var annotations = await DataUtilities.RichAnnotations(null);
            // Seta os dados na view de listagem
            Recycle.Update(annotations);
        }

        private void UpdateGridLayout()
        {
            var pageWidth = Resources.GetDimensionPixelSize(Resource.Dimension.page_width);
            // A 900 px container with a 300 px page width gives 3 columns. A narrower container
            // gives 0, which Max raises to 1.
            int spancount = Math.Abs(Container.Width / pageWidth);
            spancount = Math.Max(spancount, 1);

            // When Layout is still null, the comparison is false and a first manager is created.
            // An unchanged count leaves the current manager in place.
            if (Layout?.SpanCount == spancount)
            {
                // Sem alteração
                return;
            }
            Layout = new GridLayoutManager(Context, spancount);
            Recycle.SetLayoutManager(Layout);
        }
    }
}
