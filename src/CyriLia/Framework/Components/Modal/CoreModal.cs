/*
 * Builds a modal as one container view resolved from the IoC container and named "Modal", then
 * collects child views and controllers into it. Dispose releases the children first and the
 * container last.
 */
using CyriLia.Framework.Components.Primitive;
using MvvmCross;
using System.Collections.Generic;

namespace CyriLia.Framework.Components.Modal
{
    [InstanceIoC(SpecificType = typeof(ICoreModal))]
    public class CoreModal : ICoreModal
    {

        private ICoreView masterView;
        private List<ICoreView> views;
        private List<ICoreViewController> controllers;
        private bool disposed;

        public CoreModal()
        {
            views = new List<ICoreView>();
            controllers = new List<ICoreViewController>();
            masterView = Mvx.Resolve<ICoreView>();
            masterView.Name = "Modal";
        }

        public void Dispose()
        {
            // The flag makes repeated Dispose calls do nothing.
            if (disposed) return;
            disposed = true;

            foreach (var view in views)
                view?.Dispose();

            foreach (ICoreViewController controller in controllers)
                controller?.Dispose();

            views.Clear();
            controllers.Clear();

            masterView.Dispose();
        }

        public async void AddView(ICoreView view)
        {
            if (masterView == null) return;
            // Because AddView is async void, AddController and other callers return before
            // PrepareView finishes and cannot await it. If preparation yields false, the view is
            // neither attached nor tracked, so this modal never disposes it.
            if(!await masterView.PrepareView) return;
            masterView.AddSubView(view);
            views.Add(view);
        }

        public void AddController(ICoreViewController controller)
        {
            // The controller is tracked before its view is attached, so Dispose still releases it
            // even when attaching the view is skipped.
            controllers.Add(controller);
            AddView(controller.View);
        }

        public void WillAppear() { }
        public void WillDisappear() { }

        public string Title { get; set; }
        public ICoreView View => masterView;
    }
}
