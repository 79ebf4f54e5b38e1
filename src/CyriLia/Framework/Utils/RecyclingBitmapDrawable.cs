/*
 * A BitmapDrawable over a reference-counted ICoreBitmap: the constructor calls Retain, and Dispose
 * and UpdateBitmap call Release on the bitmap held. Draw skips recycled bitmaps and uses the base
 * drawing while the held bitmap is the drawable's own Bitmap. A replaced bitmap is drawn scaled
 * into Bounds instead. Drawing errors are sent as a system message instead of thrown.
 */
using Android.Graphics;
using Android.Graphics.Drawables;
using MvvmCross;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Notification;
using System;

namespace CyriLia.Framework.Utils
{
public class RecyclingBitmapDrawable : BitmapDrawable
    {
        private ICoreBitmap bitmap;

        public RecyclingBitmapDrawable(ICoreBitmap bitmap) : base(bitmap.NativeBitmap<Bitmap>(false))
        {
            this.bitmap = bitmap;
            bitmap.Retain();
        }

        public override void Draw(Canvas canvas)
        {
            // The field is read once into a local, so an UpdateBitmap or Dispose that runs
            // meanwhile can't swap it partway through Draw.
            var localCopy = bitmap;

            if(localCopy == null)
                return;

            var inBitmap = localCopy.NativeBitmap<Bitmap>(false);
            if (inBitmap == null)
                return;

            // A recycled bitmap can't be drawn, so nothing is drawn for this frame.
            if (!inBitmap.IsRecycled)
            {
                try
                {
                    if (inBitmap.Equals(Bitmap))
                        base.Draw(canvas);
                    else
                        canvas.DrawBitmap(inBitmap, null, Bounds, Paint);
                }
                catch (Exception ex)
                {
                    IRDPSystemMessage notificationBitmapCanvas = Mvx.IoCProvider.Resolve<IRDPSystemMessage>();
                    notificationBitmapCanvas.Type = SystemMessageType.FillImageFromFileSystem;
                    notificationBitmapCanvas.Data = ex;
                    notificationBitmapCanvas.Send();
                }
            }
        }

        public void UpdateBitmap(ICoreBitmap newBitmap)
        {
            bitmap?.Release();
            bitmap = newBitmap;
            // InvalidateSelf asks for a redraw, and Draw then picks up the new bitmap.
            InvalidateSelf();
        }

       
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            bitmap?.Release();
            bitmap = null;
        }
    }
}
