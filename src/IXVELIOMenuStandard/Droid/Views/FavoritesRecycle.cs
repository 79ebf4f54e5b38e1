using Android.Content;
using Android.Util;
using CyriLia.Framework.Model;
using IXVELIOMenuStandard.Droid.Base;

namespace IXVELIOMenuStandard.Droid.Views
{
    /// <summary>
    /// The favourite pages: page rows, as in the page list.
    /// </summary>
    public class FavoritesRecycle : BaseRecycle<IPageModel, PageListItem>
    {
        public FavoritesRecycle(Context ctx, IAttributeSet att, int style) : base(ctx, att, style)
        {
        }

        public FavoritesRecycle(Context ctx, IAttributeSet att) : base(ctx, att)
        {
        }

        public FavoritesRecycle(Context ctx) : base(ctx)
        {
        }
    }
}
