using Android.Widget;

namespace IXVELIOMenuStandard.Droid
{
    public partial class RichNoteItem
    {
        /// <summary>
        /// Builds the row (page thumbnail with the drawing over it) and opens the page on a tap.
        /// </summary>
        private void Initialize()
        {
            Inflate(Context, Resource.Layout.RichAnnotationItem, this);
            PageImage = FindViewById<ImageView>(Resource.Id.annotPageImage);
            ContentImage = FindViewById<ImageView>(Resource.Id.contentImage);
            Click += OnClick;
        }
    }
}
