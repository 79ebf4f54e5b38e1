namespace CyriLia.Framework.Components.Reader
{
    using System;
    using System.Threading.Tasks;
    using Android.Content;
    using Android.Support.V4.App;
    using Android.Support.V4.View;
    using Android.Util;
    using MvvmCross;
    using Primitive;

    /// <summary>
    /// Wraps a ViewPager whose pages come from the adapter and gives focus to the shown page once
    /// it settles.
    /// </summary>
    [InstanceIoC(SpecificType = typeof(IPageNavigation<ICoreViewController>))]
    public class PageNavigation: IPageNavigation<ICoreViewController>
    {
        #region Attributes

        //! native view
        public CustomViewPager NativeView { get; set; }

        //! Navigation Adapter
        public PageNavigationAdapter NavigationAdapter { get; set; }

        //! get Activity
        public FragmentActivity Activity => IxvelioApplication.CurrentActivity;
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public PageNavigation()
        {
            // Needs a current activity when constructed; with none, reading SupportFragmentManager
            // throws.
            var activity = this.Activity;
            var manager = activity.SupportFragmentManager;
            this.NavigationAdapter = new PageNavigationAdapter(manager);
            this.NativeView = new CustomViewPager(activity);
            this.CoreView = new Primitive.IxvelioAndroidView(this.NativeView);
            this.CoreView.Rect = this.CoreView.FullRect();
            this.NavigationAdapter.PageNavigation = this;
            // A view id is set because fragment pager adapters need the pager to have an id to
            // host fragments; the hash code just supplies a value.
            this.NativeView.Id = this.NativeView.GetHashCode();
            this.NativeView.PageScrollStateChanged += this.NativeViewOnPageScrollStateChanged;
            this.NativeView.PageSelected += this.NativeView_PageSelected;
        }

        #endregion

        #region PageNavigation

        //! ICoreView
        public ICoreView CoreView { get; set; }

        private bool disposed = false;
        public void Dispose()
        {
            // The flag stops late scroll-state events from touching released objects after
            // Dispose.
            this.disposed = true;
            this.ViewFromIndex = null;
            this.WillUseView = null;
            this.DiscartView = null;
            this.FocusView = null;
            this.FocusViewDescription = null;
            this.ViewDidDisappear = null;
            this.ViewDidAppear = null;
            this.SwipteOutAtEnd = null;
            this.SwipteOutAtStart = null;
            this.CoreView?.Dispose();
            this.CoreView = null;
            this.NativeView?.Dispose();
            this.NativeView = null;
            this.NavigationAdapter?.Dispose();
            this.NavigationAdapter = null;
        }

        //! native view scroll state
        private async void NativeViewOnPageScrollStateChanged(object sender, ViewPager.PageScrollStateChangedEventArgs pageScrollStateChangedEventArgs)
        {
            if (this.disposed)
                return;
            // check if the animation have finished
            if (pageScrollStateChangedEventArgs.State == 0 && this.NavigationAdapter.Count > this.CurrentIndex)
            {
                await this.FocusCurrentItem();
            }
        }

        private int _lastView = 0;



        private void NativeView_PageSelected(object sender, ViewPager.PageSelectedEventArgs e)
        {
            // User swipes update the index here; programmatic changes go through
            // UpdateCurrentIndex.
            this.LastView = this.CurrentIndex;
            this.CurrentIndex = e.Position;
        }

        public async Task UpdateCurrentIndex(int index, bool animated)
        {
            // An index outside [0, TotalIndex) is not the pager's, so next on the last page and previous
            // on the first leave the index on the page shown.
            if (index < 0 || index >= this.TotalIndex)
                return;
            // LastView is recorded even when the index does not change, making it equal to the
            // current index in that case.
            this.LastView = this.CurrentIndex;
            
            if (this.CurrentIndex == index)
                return;
            this.CurrentIndex = index;
            this.NativeView.SetCurrentItem(index, animated);
            // Animated changes are focused later by the idle scroll-state event; a jump without
            // animation raises no such event, so focus is moved here.
            if (!animated)
            {
                await this.FocusCurrentItem();
            }
        }

        private int LastView
        {
            get
            {
                return this._lastView;
            }
            set
            {
                if (this._lastView != value)
                {
                    this._lastView = value;
                }
            }
        }

        //! do action for swipted out to start
        public Action SwipteOutAtStart
        {
            get => this.NativeView?.SwipteOutAtStart;
            set
            {
                if(this.NativeView!=null)
                    this.NativeView.SwipteOutAtStart = value;
            }
        }

        //! do action for swipted out to end
        public Action SwipteOutAtEnd
        {
            get => this.NativeView?.SwipteOutAtEnd;
            set
            {
                if (this.NativeView != null)
                    this.NativeView.SwipteOutAtEnd = value;
            }
        }
        #endregion

        #region IPageNavigation

        //! filter function to ask to app for instane view 
        public Func<int, Task<ICoreViewController>> ViewFromIndex { get; set; }

        //! filter function to ask to app if item should be reloaded
        public Func<ICoreViewController, int, Task<bool>> WillUseView { get; set; }

        //! filter function to ask to app if item should be discarded
        public Func<ICoreViewController, bool> DiscartView { get; set; }

        //! filter function to ask to app if item was focused
        public Func<ICoreViewController, Task<bool>> FocusView { get; set; }

        //! filter function to get the accessibility description for the current view to focus
        public Func<string> FocusViewDescription { get; set; }

        //! currentview index
        public int CurrentIndex { get; set; }

        private int _totalIndex = 0;
        /// <summary>
        /// Total Index of pages
        /// </summary>
        public int TotalIndex
        {
            get => this._totalIndex;
            set
            {
                this._totalIndex = value;
                // The adapter is told the page count changed so the pager re-queries it.
                this.NavigationAdapter?.NotifyDataSetChanged();
            }
        }

        
        //! Initialize control
        public async Task Initialize()
        {

            if (this.NativeView == null)
                return;
            this.NativeView.Adapter = this.NavigationAdapter;
            // The item is set only when it differs, avoiding a needless reset of the pager.
            if (this.NativeView.CurrentItem != this.CurrentIndex)
            {
                this.NativeView.SetCurrentItem(this.CurrentIndex, false);
                this.NativeView.RequestFocus(Android.Views.FocusSearchDirection.Down);
            }

            await this.FocusCurrentItem();

            
        }

        //! focus on the current item
        private async Task FocusCurrentItem()
        {
            // Returns when the index is at or past the page count.
            if (this.NavigationAdapter.Count <= this.CurrentIndex)
                return;
            var fragment = this.NavigationAdapter.GetItem(this.CurrentIndex) as PageNavigationFragment;
            if (fragment == null || fragment.Controller == null)
                return;
            // Waits until the fragment's controller exists before handing it to FocusView.
            var page = await fragment.Controller.Task;
            var focusTask = this.FocusView?.Invoke(page);
            if (focusTask != null)
                await focusTask;
            // The page that had the focus disappears and the focused one appears (a pooled view may come back at
            // another index).
            var previous = this.focused;
            var previousIndex = this.focusedIndex;
            if (previous == page && previousIndex == this.CurrentIndex)
                return;
            this.focused = page;
            this.focusedIndex = this.CurrentIndex;
            if (previous != null && this.ViewDidDisappear != null)
                await this.ViewDidDisappear(previous, previousIndex);
            if (this.ViewDidAppear != null)
                await this.ViewDidAppear(page, this.focusedIndex);
        }

        private ICoreViewController focused;
        private int focusedIndex;

        //! close the component
        public void Unload()
        {
        }
        #endregion

        //! view for Customview
        public ICoreView View => this.CoreView;

        //! filter function to ask to app if item was disappeared
        public Func<ICoreViewController, int, Task<bool>> ViewDidDisappear { get; set; }

        //! filter function to ask to app if item was showed
        public Func<ICoreViewController, int, Task<bool>> ViewDidAppear { get; set; }
    }
}
