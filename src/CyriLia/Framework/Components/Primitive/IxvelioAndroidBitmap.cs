/*
 * Holds one Android Bitmap behind a lock and replaces it through SetBitmap, which disposes the old
 * one and tells listeners whether a bitmap is now present. Loading by uri or path goes through an
 * ICoreBitmapCommon resolved from the MvvmCross container, with this instance set as its
 * CoreBitmap. A stream is decoded twice, first for bounds and then downsampled to AdjustSize.
 * Retain and Release count holders; when the count is zero or below, VerifyRetainCount removes the
 * bitmap from the memory cache and recycles it. After Dispose, any bitmap handed to SetBitmap is
 * disposed rather than kept.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.Graphics;
using Android.OS;
using MvvmCross;
using CyriLia.Framework.Log;
using CyriLia.Framework.Manager.Cache;

namespace CyriLia.Framework.Components.Primitive
{
    /// <summary>
    /// The platform bitmap: an Android Bitmap loaded from a uri or path (through CoreBitmapCommon),
    /// a stream or a native bitmap. It is shared by reference count: Retain and Release pair up,
    /// and the native bitmap is recycled when the count comes back to zero.
    /// </summary>
    [InstanceIoC(SpecificType = typeof(ICoreBitmap))]
    public class IxvelioAndroidBitmap : ICoreBitmap
    {
        static readonly ILog log = LogManager.GetLogger(typeof(IxvelioAndroidBitmap));

        /// <summary>
        /// Guards bitmap, retainCount and disposed. Recycling, disposing and cache removal happen
        /// after the lock is left.
        /// </summary>
        private readonly object objLock = new object();
        private Bitmap bitmap;
        /// <summary>
        /// Starts at 0, so a bitmap nobody retained is recycled by the first VerifyRetainCount.
        /// </summary>
        private int retainCount;
        private bool disposed;

        public event CoreBitmapStatusHandler BitmapStatusListener;

        /// <summary>
        /// The size the bitmap is shown at; 0 by 0 keeps the decoded size.
        /// </summary>
        public ICoreSize AdjustSize { get; set; }

        public bool IsCacheEnabled { get; set; }

        public string Hash => CoreBitmapCommon.CreateBitmapHash(Uri, AdjustSize?.Width ?? 0, AdjustSize?.Height ?? 0);

        public string Uri { get; private set; }

        public bool IsLoaded { get; set; }

        public IxvelioAndroidBitmap()
        {
            // A 0 by 0 size makes SampleSize return 1, so images decode at full size.
            AdjustSize = CoreSize.Make(0, 0);
            IsCacheEnabled = true;
        }

        public async Task Load(string uriOrPath, string preferredCacheFile = null)
        {
            // Uri is set before loading, so Hash reflects the requested source even if the load
            // fails.
            Uri = uriOrPath;

            // A fresh helper serves each load and is disposed in the finally block, whether the
            // load succeeds or throws.
            ICoreBitmapCommon common = Mvx.IoCProvider.Resolve<ICoreBitmapCommon>();
            common.CoreBitmap = this;
            try
            {
                await common.Load(uriOrPath, preferredCacheFile);
            }
            finally
            {
                common.Dispose();
            }
        }

        /// <summary>
        /// Decodes the stream down to AdjustSize: the sample size is the largest power of two
        /// that keeps the image at least as large as the size shown.
        /// </summary>
        public void Load(Stream stream)
        {
            Bitmap decoded = null;
            try
            {
                // A null stream or Stream.Null leaves decoded null, so SetBitmap clears the bitmap
                // and reports false.
                if (stream != null && stream != Stream.Null)
                {
                    Stream source = stream;
                    // Both decodes read from the start, so a stream that cannot seek is first
                    // copied into a MemoryStream.
                    if (!source.CanSeek)
                    {
                        source = new MemoryStream();
                        stream.CopyTo(source);
                    }

                    source.Seek(0, SeekOrigin.Begin);
                    // A bounds-only decode fills OutWidth and OutHeight without allocating pixels.
                    var options = new BitmapFactory.Options { InJustDecodeBounds = true };
                    BitmapFactory.DecodeStream(source, null, options);

                    options.InJustDecodeBounds = false;
                    options.InSampleSize = SampleSize(options.OutWidth, options.OutHeight);

                    source.Seek(0, SeekOrigin.Begin);
                    decoded = BitmapFactory.DecodeStream(source, null, options);

                    if (source != stream)
                        source.Dispose();
                }
            }
            catch (Exception e)
            {
                // After an error decoded stays null, so the current bitmap is replaced by nothing
                // and listeners get false.
                log.Error(e);
            }
            finally
            {
                // The stream is disposed in every case; the caller gives it up.
                stream?.Dispose();
            }

            SetBitmap(decoded);
        }

        private int SampleSize(int width, int height)
        {
            int targetWidth = AdjustSize?.Width ?? 0;
            int targetHeight = AdjustSize?.Height ?? 0;
            int sampleSize = 1;

            if (targetWidth <= 0 || targetHeight <= 0)
                return sampleSize;

            // Example: 4000x3000 shown at 1000x700: 2 gives 2000x1500 and 4 gives 1000x750, both
            // large enough, but 8 gives 500, too narrow, so 4 is used.
            while (width / (sampleSize * 2) >= targetWidth && height / (sampleSize * 2) >= targetHeight)
                sampleSize *= 2;

            return sampleSize;
        }

        /// <summary>
        /// Takes a native Bitmap, a stream, or a uri or path.
        /// </summary>
        public void Load(object obj)
        {
            switch (obj)
            {
                case Bitmap native:
                    NativeLoad(native);
                    break;
                case Stream stream:
                    Load(stream);
                    break;
                case string uri:
                    // The uri load is not awaited; this call returns before it finishes.
                    _ = Load(uri);
                    break;
                default:
                    // Any other object, including null, clears the bitmap.
                    SetBitmap(null);
                    break;
            }
        }

        public void NativeLoad<T>(T nativeBitmap)
        {
            // A T that is not an Android Bitmap becomes null and clears the bitmap.
            SetBitmap(nativeBitmap as Bitmap);
        }

        /// <summary>
        /// With getAndRemove the bitmap is handed over and this instance lets go of it.
        /// </summary>
        public T NativeBitmap<T>(bool getAndRemove = false)
        {
            lock (objLock)
            {
                object native = bitmap;
                // The caller then owns the bitmap. This instance will neither recycle nor dispose
                // it, and listeners are not told.
                if (getAndRemove)
                {
                    bitmap = null;
                    IsLoaded = false;
                }
                return (T)native;
            }
        }

        public Task<bool> Save(string path)
        {
            // Reads the bitmap without retaining it. Compression runs on a pool thread, and the
            // task gives Compress's result, or false on any exception.
            Bitmap native = NativeBitmap<Bitmap>();
            if (native == null || native.IsRecycled || string.IsNullOrEmpty(path))
                return Task.FromResult(false);

            return Task.Run(() =>
            {
                try
                {
                    string folder = System.IO.Path.GetDirectoryName(path);
                    // A bare file name gives an empty folder, so no directory is created.
                    if (!string.IsNullOrEmpty(folder))
                        Directory.CreateDirectory(folder);

                    using (FileStream file = File.Create(path))
                        return native.Compress(Bitmap.CompressFormat.Png, 100, file);
                }
                catch (Exception e)
                {
                    log.Error(e);
                    return false;
                }
            });
        }

        public void Retain()
        {
            lock (objLock)
                retainCount++;
        }

        public void Release()
        {
            lock (objLock)
                retainCount--;

            // Every Release checks the count, so the last one frees the bitmap.
            VerifyRetainCount();
        }

        /// <summary>
        /// Once nobody holds the bitmap any more, it leaves the memory cache and is recycled.
        /// </summary>
        public void VerifyRetainCount()
        {
            Bitmap recycle;
            lock (objLock)
            {
                // No bitmap means there is nothing to free; a positive count means someone still
                // holds it.
                if (retainCount > 0 || bitmap == null)
                    return;

                recycle = bitmap;
                bitmap = null;
                IsLoaded = false;
            }

            RemoveFromCache();
            recycle.Recycle();
            recycle.Dispose();
        }

        private void RemoveFromCache()
        {
            if (Mvx.IoCProvider.CanResolve<IMemoryCache>())
                Mvx.IoCProvider.Resolve<IMemoryCache>().RemoveBitmap(this);
        }

        private void SetBitmap(Bitmap native)
        {
            Bitmap old;
            lock (objLock)
            {
                // A bitmap arriving after Dispose is disposed at once, and no status is sent.
                if (disposed)
                {
                    native?.Dispose();
                    return;
                }

                old = bitmap;
                bitmap = native;
                IsLoaded = native != null;
            }

            // Setting the same bitmap again must not dispose the one just stored.
            if (old != null && old != native)
                old.Dispose();

            NotifyStatus(native != null);
        }

        /// <summary>
        /// Listeners update views, so they are told on the main thread.
        /// </summary>
        private void NotifyStatus(bool status)
        {
            // On the main thread listeners run right away; from other threads they are posted and
            // run later.
            if (Looper.MyLooper() == Looper.MainLooper)
            {
                BitmapStatusListener?.Invoke(status);
                return;
            }

            new Handler(Looper.MainLooper).Post(() => BitmapStatusListener?.Invoke(status));
        }

        public void Dispose()
        {
            Bitmap native;
            lock (objLock)
            {
                // A second Dispose does nothing.
                if (disposed)
                    return;

                disposed = true;
                native = bitmap;
                bitmap = null;
                IsLoaded = false;
            }

            RemoveFromCache();
            BitmapStatusListener = null;
            native?.Dispose();
        }
    }
}
