/*
 * Mutable integer rectangle with an AdjustDpi flag, plus static helpers to create, copy, merge,
 * compare and test overlap. Rectangles can be built from numbers, from a size placed at the
 * origin, or from an "x,y,w,h" string. Instance methods scale the values or snap them to a
 * multiple in place.
 */
using System;
using System.Linq;
using CyriLia.Framework.Utilities;


namespace CyriLia.Framework.Components.Primitive
{
    [InstanceIoC]
    public class CoreRect : ICoreRect
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }

        public bool AdjustDpi { get; set; }

        public override string ToString()
        {
            return string.Format("IconX:{0} Y:{1} W:{2} H:{3} AdjustDpi:{4}", X, Y, Width, Height, AdjustDpi);
        }
        /// <summary>
        /// Equality goes through IsEqual, which compares only X, Y, Width and Height; AdjustDpi
        /// takes no part, and an argument that is not a rect is unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            ICoreRect current = obj as ICoreRect;
            return CoreRect.IsEqual(this, current);
        }


        /// <summary>The null rectangle, AKA `.zero`, with no x,y offsets</summary>
        public static ICoreRect Zero
        {
            get { return new CoreRect(0, 0, 0, 0,false); }
        }

        /// <summary>
        /// Convenience to create a new rect.
        /// </summary>
        public static ICoreRect Make(int x = 0, int y = 0, int width = 0, int height = 0, bool adjustDpi = false)
        {
            return new CoreRect(x, y, width, height, adjustDpi);
        }


        public static ICoreRect Make(string rect)
        {
            return new CoreRect(rect);
        }


        /// <summary>
        /// The size becomes a rectangle at origin 0,0 and keeps its AdjustDpi.
        /// </summary>
        public static ICoreRect Make(ICoreSize size)
        {
            return new CoreRect(0, 0, size.Width, size.Height, size.AdjustDpi);
        }

        /// <summary>
        /// Creates a copy of a rectangle.
        /// </summary>
        public static ICoreRect Copy(ICoreRect rect)
        {
            
            return new CoreRect(0,0,0,0, false) {
                X = rect.X,
                Y = rect.Y,
                Width = rect.Width,
                Height = rect.Height,
                AdjustDpi = rect.AdjustDpi
            };
        }

        /// <summary>
        /// Adding 0.5 before the cast rounds halves upward for non-negative values: X = 5 with
        /// scale 1.5 gives 7.5 + 0.5 = 8.
        /// </summary>
        public void ApplyScale(float scale)
        {
            X = (int)(X * scale + 0.5f);
            Y = (int)(Y * scale + 0.5f);
            Width = (int)(Width * scale + 0.5f);
            Height = (int)(Height * scale + 0.5f);
        }

        /// <summary>
        /// Copies all five values onto toRect in place, AdjustDpi included.
        /// </summary>
        public static void Merge(ICoreRect toRect, ICoreRect fromRect)
        {
            toRect.X = fromRect.X;
            toRect.Y = fromRect.Y;
            toRect.Width = fromRect.Width;
            toRect.Height = fromRect.Height;

            toRect.AdjustDpi = fromRect.AdjustDpi;
        }

        /// <summary>
        /// Edges are inclusive, so rectangles that only touch count as intersecting. For example,
        /// (0,0,10,10) and (10,0,5,5) give true because 10 lies within 0..10 horizontally and 0
        /// lies within 0..10 vertically.
        /// </summary>
        public static bool Intersect(ICoreRect rect1, ICoreRect rect2)
        {
            var horizIntersect = (rect2.X >= rect1.X && rect2.X <= rect1.X + rect1.Width) || (rect1.X >= rect2.X && rect1.X <= rect2.X + rect2.Width);
            var vertInsersect = (rect2.Y >= rect1.Y && rect2.Y <= rect1.Y + rect1.Height) || (rect1.Y >= rect2.Y && rect1.Y <= rect2.Y + rect2.Height);
            return horizIntersect && vertInsersect;
        }

        public static bool IsEqual(ICoreRect rect1, ICoreRect rect2)
        {
            if (rect1 == null || rect2 == null) return false;
            if (rect1 == null || rect2 == null) return false;
            if (rect1.X != rect2.X) return false;
            if (rect1.Y != rect2.Y) return false;
            if (rect1.Width != rect2.Width) return false;
            if (rect1.Height != rect2.Height) return false;

            return true;
        }

        public CoreRect(int x = 0, int y = 0, int width = 0, int height = 0, bool adjustDpi = false)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;

            AdjustDpi = adjustDpi;
        }

        /// <summary>
        /// Expects exactly four comma-separated integers such as "1,2,3,4". An empty string or a
        /// different count leaves every value at zero, Convert.ToInt32 throws on a part that is not
        /// numeric, and AdjustDpi stays false.
        /// </summary>
        public CoreRect(string rect)
        {
            if (string.IsNullOrEmpty(rect))
                return;

            var points = rect.Split(',');
            if (points.Count() != 4)
                return;

            X = Convert.ToInt32(points[0]);
            Y = Convert.ToInt32(points[1]);
            Width = Convert.ToInt32(points[2]);
            Height = Convert.ToInt32(points[3]);
        }


        public CoreRect(ICoreSize size)
        {
            Width = size.Width;
            Height = size.Height;

            AdjustDpi = size.AdjustDpi;
        }

        /// <summary>
        /// Rounds each value down to a multiple of n in place and returns this for chaining: X = 13
        /// with n = 4 becomes 12. Because % keeps the sign, negative values move toward zero, and n
        /// = 0 throws DivideByZeroException.
        /// </summary>
        public ICoreRect AdjustMultiple(int n)
        {
            X -= (X % n);
            Y -= (Y % n);
            Width -= (Width % n);
            Height -= (Height % n);
            return this;
        }

    }
}
