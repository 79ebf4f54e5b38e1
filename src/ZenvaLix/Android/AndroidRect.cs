/*
 * Mutable integer rectangle implementing ICoreRect for Android, with a helper that scales it in
 * place.
 */
namespace ZenvaLix.Android
{
    using CyriLia.Framework.Components.Primitive;
    using System;

    public class AndroidRect : ICoreRect
    {
		#region Public Methods and Operators

		/// <summary>
		/// Each field is multiplied and rounded up. For example, X 3 and Width 5 scaled by 1.5
		/// become 5 and 8. AdjustDpi is not consulted.
		/// </summary>
		public void ApplyScale(float scale)
		{
			this.X = (int)Math.Ceiling(this.X * scale);
			this.Y = (int)Math.Ceiling(this.Y * scale);
			this.Width = (int)Math.Ceiling(this.Width * scale);
			this.Height = (int)Math.Ceiling(this.Height * scale);
		}

		#endregion

		#region Public Properties

		public bool AdjustDpi { get; set; }

		public int Height { get; set; }

		public int Width { get; set; }

		public int X { get; set; }

		public int Y { get; set; }

		#endregion

		public AndroidRect()
		{
		}

		public AndroidRect(int x, int y, int w, int h)
		{
			this.X = x;
			this.Y = y;
			this.Width = w;
			this.Height = h;
		}
	}
}
