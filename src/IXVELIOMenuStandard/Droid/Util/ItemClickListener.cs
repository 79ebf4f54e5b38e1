/*
 * Registers itself as the expand listener of the menu item passed to the constructor, and turns
 * both callbacks into one Collapsed event with a flag. Dispose unregisters it from the item and
 * drops all subscribers.
 */
using System;
using Android.Views;

namespace IXVELIOMenuStandard.Droid.Util
{
    /// <summary>
    /// Listens to a collapsible menu item (such as the search field): Collapsed(true) when it
    /// collapses, Collapsed(false) when it expands.
    /// </summary>
    public class ItemClickListener : Java.Lang.Object, IMenuItemOnActionExpandListener
    {
        private IMenuItem item;

        public event Action<bool> Collapsed;

        public ItemClickListener(IMenuItem item)
        {
            this.item = item;
            item.SetOnActionExpandListener(this);
        }

        public bool OnMenuItemActionCollapse(IMenuItem item)
        {
            Collapsed?.Invoke(true);
            // Returning true lets the collapse go ahead; false would keep the item expanded.
            return true;
        }

        public bool OnMenuItemActionExpand(IMenuItem item)
        {
            Collapsed?.Invoke(false);
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Removing the listener from the item stops Android calling back into this
                // disposed object.
                item?.SetOnActionExpandListener(null);
                item = null;
                Collapsed = null;
            }

            base.Dispose(disposing);
        }
    }
}
