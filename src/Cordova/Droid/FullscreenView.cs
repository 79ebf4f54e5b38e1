/*
 * Resolves a core view from the container and places the given Android view inside that view's
 * native ViewGroup, so it can be shown full screen.
 */
using System;
using Android.Views;
using CyriLia.Framework.Components.Generic;
using CyriLia.Framework.Components.Primitive;

namespace Cordova.Droid
{
    public class FullscreenView : ICoreComponent
    {
        public Action CloseTrigger { get; set; }
        public ICoreView View { get; private set; }

        public FullscreenView(View view)
        {
			View = InstanceContainer.Instance.Resolve<ICoreView>();
            // The native view must be a ViewGroup, and the given view must not already have a
            // parent, or AddView throws.
            View.NativeView<ViewGroup>().AddView(view);
        }

        public void Dispose()
        {
            this.View?.Dispose();
            this.View = null;
        }

        public void Initialize()
        {

        }
    }
}
