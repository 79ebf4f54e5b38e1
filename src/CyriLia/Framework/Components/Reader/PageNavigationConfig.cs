/*
 * Holds a settable, statically shared factory that returns the current FragmentActivity.
 */
using System;
using System.Runtime.CompilerServices;
using Android.Runtime;
using Android.Support.V4.App;
using MvvmCross;

namespace CyriLia.Framework.Components.Reader
{
    public static class PageNavigationConfig
    {
        public static Func<FragmentActivity> CurrentActivity { get; set; }
    }
}
