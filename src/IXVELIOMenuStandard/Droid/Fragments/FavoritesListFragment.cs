/*
 * Shows favorite pages in a grid, with the pages supplied by the caller through an async source.
 * When the view is created, a FavoritesRecycle is added to the inflated container and the grid
 * column count is set from the container width. Data is then awaited and its pages are handed to
 * the list. Each later layout change of the container recomputes the column count, and each resume
 * sets the action bar title.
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
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyriLia.Framework.Model;
using Fragment = Android.Support.V4.App.Fragment;

namespace IXVELIOMenuStandard.Droid.Fragments
{
    public class FavoritesListFragment : Fragment
    {
        private Views.FavoritesRecycle Recycle { get; set; }

        private LinearLayout Container { get; set; }
        private GridLayoutManager Layout { get; set; }

        /// <summary>
        /// Must be set before the view is created. If it is null or returns a null task, the list
        /// is never filled.
        /// </summary>
        public Func<Task<List<IPageModel>>> Data { get; set; }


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
                actionbar.Title = UiMessages.MenuItemFavoritesTitle;
            }
        }

        public override async void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // Created before UpdateGridLayout runs, because that method sets the layout manager on
            // it.
            Recycle = new FavoritesRecycle(Context);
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
            // Computed now from the current width. The LayoutChange handler subscribed above
            // recomputes it whenever the container is laid out again.
            UpdateGridLayout();
            // Carrega os dados conforme a fonte configurada
            var asyncResult = Data?.Invoke();
            if (asyncResult == null) return;
            var pages = await asyncResult;
            // Seta os dados na view de listagem
            Recycle.Update(pages);
        }

        private void UpdateGridLayout()
        {
            var pageWidth = Resources.GetDimensionPixelSize(Resource.Dimension.page_width);
            // Columns are the number of whole page widths that fit: a 1080 px container with a 300
            // px page width gives 3. Max keeps at least 1 column when the container is narrower,
            // for example 0 before layout.
            int spancount = Math.Abs(Container.Width / pageWidth);
            spancount = Math.Max(spancount, 1);

            // On the first call Layout is null, so the comparison fails and a manager is created.
            // After that, it is replaced only when the count changes.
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
