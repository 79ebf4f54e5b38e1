using System;
using System.Collections.Generic;
using CyriLia.Framework.Manager.Cache;

namespace CyriLia.Framework.Components.Primitive
{
    /// <summary>
    /// One bitmap cache for the app, keyed by the bitmap hash (uri and size). It holds the bitmaps
    /// weakly: a bitmap stays found while something still uses it, and leaves the cache when it is
    /// recycled or collected.
    /// </summary>
    [LazySingletonIoC(SpecificType = typeof(IMemoryCache))]
    public class IxvelioAndroidMemoryCache : IMemoryCache
    {
        private readonly object objLock = new object();
        private readonly Dictionary<string, WeakReference<ICoreBitmap>> bitmaps = new Dictionary<string, WeakReference<ICoreBitmap>>();

        public void CleanCache()
        {
            lock (objLock)
                bitmaps.Clear();
        }

        public void AddBitmap(ICoreBitmap bitmap)
        {
            string hash = bitmap?.Hash;
            if (string.IsNullOrEmpty(hash))
                return;

            lock (objLock)
                bitmaps[hash] = new WeakReference<ICoreBitmap>(bitmap);
        }

        /// <summary>
        /// Removes the entry only when it is this very bitmap, so an older bitmap of the same hash
        /// does not drop the newer one.
        /// </summary>
        public void RemoveBitmap(ICoreBitmap bitmap)
        {
            string hash = bitmap?.Hash;
            if (string.IsNullOrEmpty(hash))
                return;

            lock (objLock)
            {
                if (bitmaps.TryGetValue(hash, out WeakReference<ICoreBitmap> reference)
                    && (!reference.TryGetTarget(out ICoreBitmap cached) || cached == bitmap))
                    bitmaps.Remove(hash);
            }
        }

        public void RemoveBitmap(string bitmapHash)
        {
            if (string.IsNullOrEmpty(bitmapHash))
                return;

            lock (objLock)
                bitmaps.Remove(bitmapHash);
        }

        public ICoreBitmap Bitmap(string hash)
        {
            if (string.IsNullOrEmpty(hash))
                return null;

            lock (objLock)
            {
                if (!bitmaps.TryGetValue(hash, out WeakReference<ICoreBitmap> reference))
                    return null;

                if (reference.TryGetTarget(out ICoreBitmap bitmap))
                    return bitmap;

                bitmaps.Remove(hash);
                return null;
            }
        }

        public bool HasBitamp(string hash)
        {
            return Bitmap(hash) != null;
        }

        public void Dispose()
        {
            CleanCache();
        }
    }
}
