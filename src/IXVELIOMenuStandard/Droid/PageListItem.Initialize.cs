using Android.Widget;

namespace IXVELIOMenuStandard.Droid
{
    public partial class PageListItem
    {
        /// <summary>
        /// Builds the row (page thumbnail and title) and opens the page on a tap.
        /// </summary>
        private void Initialize()
        {
            Inflate(Context, Resource.Layout.PageItem, this);
            Title = FindViewById<TextView>(Resource.Id.pageTitle);
            Image = FindViewById<ImageView>(Resource.Id.pageImage);
            Click += OnClick;
        }
    }
}
