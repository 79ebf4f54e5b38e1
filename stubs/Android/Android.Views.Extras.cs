// Stand-in for the Android host's Android.Views: the listener of a collapsible menu item (action view), which the reader
// menu's search field uses. The item calls it when the user expands or collapses the action view.
using Android.Runtime;

namespace Android.Views
{
    public interface IMenuItemOnActionExpandListener : IJavaObject
    {
        bool OnMenuItemActionCollapse(IMenuItem item);

        bool OnMenuItemActionExpand(IMenuItem item);
    }
}
