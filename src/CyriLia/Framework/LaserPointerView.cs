/*
 * Draws a round, coloured pointer dot as a core view and moves it. Rect is static, so every
 * LaserPointerView shares one position and size. The first Setup fixes the starting point, and
 * later calls only resize and restyle. Call Setup first: the non-animated move writes to the
 * static Rect, which stays null until Setup creates it.
 */
using System;
using CyriLia.Framework.Components.Primitive;
using MvvmCross;
using System.Collections.Generic;

namespace CyriLia.Framework
{
    [IxvelioModuleAttributeIoC(SpecificType = typeof(ILaserPointerView))]
public class LaserPointerView : ICoreViewController, ILaserPointerView
{
        public ICoreView View  { get; set; }
        public static ICoreRect Rect { get; private set; }
        public bool IsDisposed { get; set; }

        public LaserPointerView()
        {
	        View = Mvx.IoCProvider.Resolve<ICoreView>();
	        View.Name = "LaserPointView";
        }

        public void Setup(int x, int y, string hexColor, int size, float alpha)
        {
            // The position is set only when the shared Rect is first created; later calls keep the
            // current position.
            if (Rect == null)
            {
                Rect = Mvx.IoCProvider.Resolve<ICoreRect>();
                Rect.AdjustDpi = true;
                Rect.X = x;
                Rect.Y = y;
            }
	
	        Rect.Height = Rect.Width = size;

	        View.SetBackgroundColor(hexColor);
	        View.Alpha = alpha;
            View.Rect = Rect;
	        // Half the size rounds the corners into a circle. Odd sizes round down, so a size of
	        // 15 gives a radius of 7.
	        View.CornerRadius = size / 2;
        }

        public void MoveLaser(float x, float y, bool animated=false)
        {
	        // Shifts from the requested centre point to the top-left corner: with size 20, x 100
	        // becomes 90.
	        x -= View.Rect.Width / 2;
	        y -= View.Rect.Height / 2;

	        if (animated)
	        {
		        // The animated path moves only the view, so the shared Rect keeps its old X and Y.
		        View.ApplyAnimations(new List<ICoreViewAnimation>
		        {
			        new CoreViewAnimation
			        {
				        Type = CoreViewAnimationType.AxisX,
				        FloatValue = x

			        },
			        new CoreViewAnimation
			        {
				        Type = CoreViewAnimationType.AxisY,
				        FloatValue = y

			        }
		        },
		        0.2f, 
		        0,
		        null,
		        () => { });
	
		        return;
	        }

	        // The cast drops the fraction, so 90.7 becomes 90.
	        ApplyXY((int)x, (int)y);
        }

        void ApplyXY(int x, int y)
        {
            Rect.X = View.X = x;
	        Rect.Y = View.Y = y;
        }

        public void Dispose()
        {
	        // View is null afterwards, so Setup and MoveLaser must not be called on this instance
	        // again.
	        IsDisposed = true;
	        View?.Dispose();
	        View = null;
        }

        ~LaserPointerView()
        {
            IsDisposed = true;
        } 
    }
}
