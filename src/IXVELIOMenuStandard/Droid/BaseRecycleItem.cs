/*
 * Abstract Android FrameLayout for list rows bound to a TModel. Subclasses override Bind to fill
 * the row, and the Deleted and Updated callbacks are cleared when the view is disposed.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Widget;
using CyriLia.Framework.Utilities;



namespace IXVELIOMenuStandard.Droid
{
    public abstract class BaseRecycleItem<TModel> : FrameLayout
    {
        public Action Deleted { get; set; }
        public Action Updated { get; set; }

        public BaseRecycleItem(Context ctx)
            :base(ctx)
        {
            
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Clearing the callbacks drops this view's references to their targets once it is
            // disposed.
            Deleted = null;
            Updated = null;
        }

        public virtual void Bind(TModel model)
        {
            
        }
    }
}
