/*
 * An Android ViewPager adapter that creates one PageNavigationFragment per page index, and takes
 * its page count from PageNavigation.TotalIndex. Fragments are cached by position, so a live
 * position always returns the same instance. DestroyItem drops the cache entry, so the next
 * request for that position builds a fresh fragment. PageNavigation must be assigned before the
 * pager asks for Count or items.
 */
using System;
using System.Collections.Generic;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Views;
using CyriLia.Framework.Components.Primitive;

namespace CyriLia.Framework.Components.Reader
{
    public class PageNavigationAdapter: FragmentStatePagerAdapter
    {
        private Dictionary<Int32, PageNavigationFragment> fragments;
        private FragmentManager manager;
        
        public IPageNavigation<ICoreViewController> PageNavigation { get; set; }

        public PageNavigationAdapter(FragmentManager manager) : base(manager)
        {
            this.manager = manager;
            this.Setup();
        }
        
        /// <summary>
        /// The runtime uses this constructor for an existing Java instance; no manager is stored
        /// here.
        /// </summary>
        public PageNavigationAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            this.Setup();
        }

        private void Setup()
        {
            this.fragments = new Dictionary<int, PageNavigationFragment>();
        }

        protected override void Dispose(bool disposing)
        {
            this.PageNavigation = null;
            // Only the cache is cleared; the fragments themselves are not disposed here.
            this.fragments.Clear();
            this.fragments = null;
            base.Dispose(disposing);
        }

        public override int Count => this.PageNavigation.TotalIndex;

        public override Fragment GetItem(int position)
        {
            PageNavigationFragment fragment = null;
            if (this.fragments.ContainsKey(position)){
                fragment = this.fragments[position];
            }
            if (fragment == null){
                fragment = new PageNavigationFragment(this.PageNavigation, position);
                this.fragments[position] = fragment;
                // Retained fragments keep their instance, and with it their pending controller,
                // across configuration changes.
                fragment.RetainInstance = true;
            }
            return fragment;
        }
        
        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            base.DestroyItem(container, position, @object);
            this.fragments.Remove(position);
        }
    }
}
