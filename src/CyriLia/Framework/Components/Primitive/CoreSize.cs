/*
 * Mutable width/height pair whose setters raise SizeUpdate after every assignment, with helpers to
 * create, copy, compare, parse and scale sizes; Dispose detaches SizeUpdate subscribers through
 * ClassUtilities.
 */
using System;
using System.Linq;
using CyriLia.Framework.Utilities;

namespace CyriLia.Framework.Components.Primitive
{
    [InstanceIoC(SpecificType = typeof(ICoreSize))]
    public class CoreSize : IDisposable, ICoreSize
    {
        public static CoreSize Make(int width, int height, bool adjustDpi = false)
        {
            return new CoreSize(width, height, adjustDpi);
        }

        public static ICoreSize Copy(ICoreSize size)
        {
            if (size == null)
                return CoreSize.Zero();

            return new CoreSize(size.Width, size.Height, size.AdjustDpi);
        }

        public static ICoreSize Zero()
        {
            return new CoreSize(0, 0, false);
        }

        /// <summary>
        /// Only Width and Height are compared and AdjustDpi is ignored; a null on either side gives
        /// false.
        /// </summary>
        public static bool Equal(ICoreSize size1, ICoreSize size2)
        {
            if (size1 == null || size2 == null)
                return false;

            return size1.Width == size2.Width && size2.Height == size1.Height;
        }


        private int width;
        /// <summary>
        /// The event fires on every assignment, even when the value is unchanged; assignments in
        /// the constructor raise nothing because no handler can be attached yet.
        /// </summary>
        public int Width
        {
            set {
                width = value;
                if(SizeUpdate != null)
                    SizeUpdate(); 
            }
            get { return width; }
        }

        private int height;
        public int Height
        {
            set {
                height = value;

                if(SizeUpdate != null)
                    SizeUpdate();
            }
            get { return height; }
        }

        public bool AdjustDpi
        {
            get; set;
        }

        public event Action SizeUpdate;

        public CoreSize(
            int width = 0,
            int height = 0,
            bool adjustDpi = false)
        {
            Width = width;
            Height = height;
            AdjustDpi = adjustDpi;
        }

        /// <summary>
        /// Parses "width, height" with spaces trimmed, such as "100, 50"; a count other than two
        /// leaves 0x0, and AdjustDpi stays false.
        /// </summary>
        public CoreSize(string size)
        {
            var coordinates = size.Split(',');

            if (coordinates.Count() != 2)
                return;

            Width = Convert.ToInt32(coordinates[0].Trim());
            Height = Convert.ToInt32(coordinates[1].Trim());
        }

        /// <summary>
        /// Truncates each product toward zero and, because each setter fires, raises SizeUpdate
        /// twice.
        /// </summary>
        public void ApplyScale(float scale)
        {
            Width = (int)(Width * scale);
            Height = (int)(Height * scale);
        }

        public void Dispose()
        {
            ClassUtilities.UnsubscribeAllEvents(this);
        }

    }
}
