/*
 * Shows an ICoreBitmap inside a CustomImageview and tracks that bitmap's lifetime through Retain
 * and Release. Load either resolves a new bitmap from a URI or embedded resource, or takes one
 * directly, then swaps it into CurrentBitmap. The swap moves the status listener and the retain
 * count from the old bitmap to the new one. When the bitmap reports loaded, it is wrapped in a
 * RecyclingBitmapDrawable on the native view; otherwise the drawable is cleared.
 */
using System;
using Android.Graphics.Drawables;
using Android.Webkit;
using Android.Widget;
using MvvmCross;
using CyriLia.Framework.Utilities;
using CyriLia.Framework.Utils;
using CyriLia.Framework.Views.Custom;

namespace CyriLia.Framework.Components.Primitive
{
    [InstanceIoC(SpecificType = typeof(ICoreImageView))]
    public class IxvelioAndroidImageView : IxvelioAndroidView, ICoreImageView
    {
        private CustomImageview ImageView => this.NativeViewComponent as CustomImageview;
        private ICoreBitmap currentBitmap;

        public bool AdjustSize { get; set; }
        public bool CacheImagesLoadedInMemory { get; set; }

        /// <summary>
        /// Keeps reference counting balanced: the old bitmap is released once and the new one
        /// retained once, so each bitmap held here carries exactly one retain from this view.
        /// </summary>
        public ICoreBitmap CurrentBitmap
        {
            get { return this.currentBitmap; }
            set
            {
                // Reassigning the same bitmap would otherwise release it and then retain it again,
                // and would also clear the view.
                if (this.currentBitmap == value) return;
                this.Unload();
                if (this.currentBitmap != null)
                {
                    // remove handler and release bitmap
                    this.currentBitmap.BitmapStatusListener -= this.BitmapOnStatusListener;
                    this.currentBitmap.Release();
                }
                this.currentBitmap = value;
                if (this.currentBitmap != null)
                {
                    // add handler and retain the bitmap
                    this.currentBitmap.BitmapStatusListener += this.BitmapOnStatusListener;
                    this.currentBitmap.Retain();
                }
            }
        }

        protected override void InitView()
        {
            base.InitView();
            // FitXy stretches the image to fill the view without keeping its aspect ratio, and
            // bounds are not adjusted to the image.
            this.NativeViewComponent = new CustomImageview(Android.App.Application.Context);
            this.ImageView.SetScaleType(Android.Widget.ImageView.ScaleType.FitXy);
            this.ImageView.SetAdjustViewBounds(false);
        }

        public override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Setting null runs the setter, which unhooks the listener and releases the held
            // bitmap.
            this.CurrentBitmap = null;
        }

        public void Load(string uri, string preferredCacheFile = null)
        {
            // Throws for a relative or malformed URI, before any bitmap is resolved.
            this.Name = new Uri(uri, UriKind.Absolute).AbsoluteUri;
            var bitmap = Mvx.IoCProvider.Resolve<ICoreBitmap>();
            bitmap.Load(uri, preferredCacheFile);
            this.Load(bitmap);
        }

        public void Load(ICoreBitmap bitmap)
        {
            if (this.ImageView == null)
            {
                // Without a native view the bitmap will never be owned here, so it is disposed
                // rather than left unreleased.
                bitmap?.Dispose();
                return;
            }

            // switch
            this.CurrentBitmap = bitmap;

            // call status method if bitmap has been already loaded
            if (this.CurrentBitmap != null && this.CurrentBitmap.IsLoaded)
            {
                // A bitmap that has already finished loading will not raise its status event
                // again, so the display step is run directly.
                this.BitmapOnStatusListener(true);
            }
        }

        /// <summary>
        /// The status argument is ignored; the bitmap's IsLoaded flag decides whether to show it or
        /// clear the view.
        /// </summary>
        private void BitmapOnStatusListener(bool status)
        {
            if (this.ImageView == null) return;
            if (this.CurrentBitmap == null || !this.CurrentBitmap.IsLoaded)
            {
                this.Unload();
                return;
            }

            // init drawable or update bitmap reference
            var drawable = this.ImageView.Drawable as RecyclingBitmapDrawable;
            // An existing RecyclingBitmapDrawable is reused by swapping its bitmap instead of
            // creating a new drawable on every load.
            if (drawable == null)
            {
                drawable = new RecyclingBitmapDrawable(this.CurrentBitmap);
                this.ImageView.SetImageDrawable(drawable);
            }
            else
            {
                drawable.UpdateBitmap(this.CurrentBitmap);
            }
        }

        public void LoadFromResource(string resourceName)
        {
            this.Name = resourceName;
            var assets = AssembliesUtility.Resource(resourceName);
            var bitmap = Mvx.IoCProvider.Resolve<ICoreBitmap>();
            bitmap.Load(assets);
            this.Load(bitmap);
        }

        public void LoadFail()
        {
            // do nothing
        }

        public void Unload()
        {
            this.ImageView?.SetImageDrawable(null);
        }
    }
}
