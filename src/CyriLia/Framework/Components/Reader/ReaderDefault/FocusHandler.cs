/*
 * Declares a delegate for callbacks that receive a default-reader group view, one page view and
 * that page's model; it returns nothing, so handlers can only react.
 */
using CyriLia.Framework.Components.Page;
using CyriLia.Framework.Manager.RichPacks.SubElements;
using CyriLia.Framework.Model;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Components.Gestures;
using Android.Views;
using Android.Runtime;
using CyriLia.Framework.Manager.ViewManager.Interfaces;
using CyriLia.Framework.Manager.ViewManager;
using CyriLia.Framework.Manager.RichPacks;

namespace CyriLia.Framework.Components.Reader.ReaderDefault
{
    public delegate void FocusHandler(ReaderDefaultGroupView groupView, IPageView page, IPageModel model);
}
