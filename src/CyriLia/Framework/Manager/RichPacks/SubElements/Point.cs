using System;

namespace CyriLia.Framework.Manager.RichPacks.SubElements
{
	public struct Point
	{
		public int X;
		public int Y;



        /// <summary>
        /// Creates the specified coordinates. If null or empty returns new instance of point with Coordinates at 0,0 
        /// </summary>
        /// <returns>The create x, y.</returns>
        /// <param name="coordinates">Coordinates.</param>
        public static Point Create(string coordinates)
        {
            if (coordinates == null || String.IsNullOrEmpty(coordinates))
            {
                return new Point(0,0);
            }

            string[] coordinate = coordinates.Split(',');

            // Each value must fit a 16-bit short, or this throws; text without a comma throws
            // IndexOutOfRangeException, and parts past the second are ignored.
            return new Point(Convert.ToInt16(coordinate[0]), Convert.ToInt16(coordinate[1]));
        }


		public Point(int x, int y)
		{
			this.X = x;
			this.Y = y;
		}
	}
}
