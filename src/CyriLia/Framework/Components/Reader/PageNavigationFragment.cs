/*
 * A fragment that shows one navigation page inside a full-size RelativeLayout. The index
 * constructor requests that page's view controller asynchronously and completes InternalController
 * with it. On the first resume after view creation, the controller's view is moved into the
 * container and awaited until prepared. It is then announced through WillUseView and exposed
 * through Controller. OnDestroy hands the controller back through DiscartView and nulls both
 * completion sources. Those nulls tell pending continuations that the fragment is gone. The
 * navigation is held only weakly.
 */
using System;
using System.Threading.Tasks;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Java.Lang;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Notification;

namespace CyriLia.Framework.Components.Reader
{
    public class PageNavigationFragment : Fragment
    {
        /// <summary>
        /// A weak reference lets the fragment avoid keeping the navigation alive; the getter below
        /// returns null once the target is collected.
        /// </summary>
        private WeakReference<IPageNavigation<ICoreViewController>> refPageNavigation;

        private int ContentIndex { get; set; }

        private IPageNavigation<ICoreViewController> pageNavigation
        {
            get
            {
                this.refPageNavigation.TryGetTarget(out IPageNavigation<ICoreViewController> pageNavigation);
                return pageNavigation;
            }
        }

        private RelativeLayout container;
        
        private TaskCompletionSource<ICoreViewController> InternalController { get; set; }
        
        public TaskCompletionSource<ICoreViewController> Controller { get; set; }

        /// <summary>
        /// With this constructor no completion sources exist, so OnResume and OnDestroy have no
        /// controller to attach or return.
        /// </summary>
        public PageNavigationFragment(){
            this.refPageNavigation = new WeakReference<IPageNavigation<ICoreViewController>>(null);
            this.ContentIndex = 0;
        }

        public PageNavigationFragment(IPageNavigation<ICoreViewController> pageNavigation, Int32 index){
            this.refPageNavigation = new WeakReference<IPageNavigation<ICoreViewController>>(pageNavigation);
            this.ContentIndex = index;

            this.InternalController = new TaskCompletionSource<ICoreViewController>();
            this.Controller = new TaskCompletionSource<ICoreViewController>();

            // If the fragment was destroyed before the controller arrived (Controller null), the
            // controller goes straight back to navigation. Otherwise it completes
            // InternalController for OnResume and OnDestroy to pick up.
            pageNavigation.ViewFromIndex(this.ContentIndex).ContinueWith(async controllerTask => {
                var controller = await controllerTask;
                var _pageNavigation = pageNavigation;
                
                if (this.Controller == null){
                    if (_pageNavigation == null){
                        controller?.Dispose();
                    }else{
                        _pageNavigation.DiscartView(controller);
                    }                    
                }else{
                    this.InternalController.SetResult(controller);
                }
            });
        }
        
        /// <summary>
        /// The container is rebuilt each time the view is created, and any previous container is
        /// disposed first.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup vContainer, Bundle savedInstanceState)
        {
            this.container?.Dispose();
            this.container = null;
            
            var matchParent = ViewGroup.LayoutParams.MatchParent;
            this.container = new RelativeLayout(this.Activity);
            this.container.LayoutParameters = new ViewGroup.LayoutParams(matchParent, matchParent);
            
            return this.container;
        }

        /// <summary>
        /// Reset in OnDestroyView, so a recreated view gets the controller's view attached again.
        /// </summary>
        private bool initialized;
        /// <summary>
        /// Attaching happens on the first resume after the view is created; later resumes reuse
        /// the already attached view.
        /// </summary>
        public override async void OnResume()
        {
            base.OnResume();
            if (this.initialized){
                return;
            }
            this.initialized = true;
            
            var controller = this.InternalController == null ? null : await this.InternalController.Task;
            if (controller != null && controller.View != null && this.container != null){
                var nativeView = controller.View.NativeView<View>();

                // An Android view can have only one parent, so it is detached from any previous
                // container before being added here.
                controller.View.RemoveFromSuperView();
                this.container.AddView(nativeView);
                var matchParent = ViewGroup.LayoutParams.MatchParent;
                nativeView.LayoutParameters = new RelativeLayout.LayoutParams(matchParent, matchParent);

                // The view must finish preparing before navigation is told it will be used and
                // before Controller completes. A fragment destroyed meanwhile (Controller null) has
                // handed the view back to navigation for reuse, so it neither uses nor disposes it.
                await controller.View.PrepareView;
                if (this.Controller == null)
                    return;
                await this.pageNavigation.WillUseView(controller, this.ContentIndex);
                
                this.Controller?.TrySetResult(controller);
            }else if (this.Controller != null){
                // When there is no view or container to attach to and the fragment is still alive,
                // the controller is disposed.
                controller?.Dispose();
            }
        }

        /// <summary>
        /// Views are detached, but the container and controller are kept for a later OnCreateView.
        /// </summary>
        public override void OnDestroyView()
        {
            base.OnDestroyView();
            this.container?.RemoveAllViews();
            this.initialized = false;
        }
        
        public override async void OnDestroy()
        {
            base.OnDestroy();
            // This await runs before the completion sources are nulled, so a controller that
            // arrives late still completes InternalController and is returned below.
            var controller = this.InternalController == null ? null : await this.InternalController.Task;
            if (controller != null){
                this.pageNavigation?.DiscartView?.Invoke(controller);
            }
            this.InternalController = null;
            this.Controller = null;
            this.container?.Dispose();
            this.container = null;
        }
    }
}
