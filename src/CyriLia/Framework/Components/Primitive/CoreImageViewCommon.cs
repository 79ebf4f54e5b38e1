/*
 * Keeps one ICoreBitmap attached to an image view and reuses bitmaps through a size-aware key.
 * Load builds the key from the URI and, when the view adjusts size, from its current rect.
 * LoadBitmap then takes a cached bitmap for that key, or creates one and starts loading it, and
 * the Bitmap setter swaps it in. These steps share objLock through SafeLock with a 5000 ms
 * timeout. The setter keeps Retain/Release and the status-listener subscription in step with the
 * bitmap held.
 */
using System;
using CyriLia.Framework.Log;
using CyriLia.Framework.Manager.Cache;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Extensions;
using CyriLia.Framework.Utilities;
using CyriLia.Framework.Manager.Assets;
using CyriLia.Framework.Net;
using CyriLia.Framework.IO;
using MvvmCross;

namespace CyriLia.Framework.Components.Primitive
{
    public class CoreImageViewCommon : IDisposable
    {
        private ICoreImageView baseImageView;
        static readonly ILog log = LogManager.GetLogger(typeof(CoreImageViewCommon));

        readonly IMemoryCache memoryCache;

        private object objLock = new object();

        private ICoreBitmap bitmap;
        public ICoreBitmap Bitmap
        {
            get
            {
                return this.SafeLock(() =>
                {

                    return bitmap;

                }, timeOut: 5000, objName: nameof(Bitmap), objLock: objLock);

            }
            // The swap runs in this order: unsubscribe and release the old bitmap, clear the view,
            // then retain and subscribe the new one. A new bitmap that is already loaded is pushed
            // to the view at once; otherwise the status listener does this when loading finishes.
            set
            {

                this.SafeLock(() =>
                {

                    if (bitmap == value)
                        return;

                    ReleaseBitmap();

                    bitmap = null;
                    baseImageView?.Load (null, null);


                    bitmap = value;

                    RetainBitmap();

                    BitmapOnBitmapStatusListener(bitmap != null && bitmap.IsLoaded);



                }, timeOut: 5000, objName: nameof(Bitmap), objLock: objLock);
            }
        }

        public void Dispose()
        {
            // The view is cleared first so that setting Bitmap to null releases the old bitmap
            // without calling back into the view.
            baseImageView = null;
            Bitmap = null;
        }

        private void ReleaseBitmap()
        {
            if (bitmap != null)
            {
                bitmap.BitmapStatusListener -= BitmapOnBitmapStatusListener;
                bitmap.Release();
            }
        }

        private void RetainBitmap()
        {
            if (bitmap != null)
            {
                bitmap.BitmapStatusListener += BitmapOnBitmapStatusListener;
                bitmap.Retain();
            }
        }

        /// <summary>
        /// Only a true status draws; false is ignored and leaves whatever the view already shows.
        /// </summary>
        private void BitmapOnBitmapStatusListener(bool status)
        {
            if (status)
            {
                baseImageView.Load(Bitmap);
            }
        }

        public string BitmapHash
        {
            get;set;
        }

        public CoreImageViewCommon(ICoreImageView baseImageView)
        {
            this.baseImageView = baseImageView;
            memoryCache = Mvx.IoCProvider.Resolve<IMemoryCache>();

            this.baseImageView.AdjustSize = true;
        }


        public void Load(string uri, string preferredCacheFile = null)
        {
            string currentUri = null;
            string localPath = null;

            if (uri != null)
                currentUri = string.Copy(uri);

            if (preferredCacheFile != null)
                localPath = string.Copy(preferredCacheFile);

            this.SafeLock(()=> {

                if (string.IsNullOrEmpty(currentUri) || baseImageView == null)
                    return;

                var size = new CoreSize();

                var baseRect = baseImageView.Rect;

                // With AdjustSize off the size stays 0x0, so the key for a URI is the same
                // whatever the view's rect is.
                if (baseImageView.AdjustSize) {
                    size.Width = baseRect.Width;
                    size.Height = baseRect.Height;
                }

                var newHash = CoreBitmapCommon.CreateBitmapHash(currentUri, width: size.Width, height: size.Height);

                // A repeated call for the same URI and view size returns early while a bitmap is
                // attached; for example, "x" on a 200x100 view gives "u:x|w:200|h:100" both times.
                if (BitmapHash == newHash && Bitmap != null)
                    return;

                LoadBitmap(currentUri, newHash, localPath);

            }, timeOut: 5000, objName: nameof(Load), objLock: objLock);



        }

        private void LoadBitmap(string uri, string hash, string preferredCacheFile)
        {
            // The memory cache is looked up by the same key. On a miss, a new bitmap gets the
            // view's size as its AdjustSize, so its own BitmapHash matches this key, and its Load
            // is started with the preferred cache file.
            var currentBitmap = memoryCache.Bitmap(hash);
            if (currentBitmap != null)
            {
                Bitmap = currentBitmap;

            }
            else
            {
                currentBitmap = Mvx.IoCProvider.Resolve<ICoreBitmap>();

                if (baseImageView.AdjustSize) {

                    var rect = baseImageView.Rect;

                    currentBitmap.AdjustSize = CoreSize.Make(rect.Width, rect.Height);

                 }


                currentBitmap.Load(uri, preferredCacheFile);
                Bitmap = currentBitmap;
            }

            // The key is recorded on both paths so that the next Load with the same URI and size
            // can return early.
            BitmapHash = hash;

        }
    }
}
