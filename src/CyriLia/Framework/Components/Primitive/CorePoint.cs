/*
 * Mutable integer point with a Percentage flag, plus factory helpers that build points, copy them
 * and parse them from JSON with Newtonsoft.Json.
 */
using Newtonsoft.Json;
using System;

namespace CyriLia.Framework.Components.Primitive
{
		[InstanceIoC(SpecificType = typeof(ICorePoint))]
		public class CorePoint : ICorePoint
		{

			public int X { get; set; }
			public int Y { get; set; }
			public bool Percentage { get; set; }

		public static ICorePoint MakePoint(int x = 0, int y = 0, bool percentage = false)
		{
			return new CorePoint(x, y, percentage);
		}

		public static ICorePoint Zero()
		{
			return new CorePoint(0, 0, false);
		}

		/// <summary>
		/// Any deserialization exception yields a zero point instead of propagating.
		/// </summary>
		public static ICorePoint MakePoint(string pointJson)
			{
				ICorePoint point = null;
				try
				{
					point = JsonConvert.DeserializeObject<CorePoint>(pointJson);

				}
				catch (Exception)
				{
					point = CorePoint.Zero();
				}

				return point;
			}

			public static ICorePoint Copy(ICorePoint point)
			{
			if (point == null)
				return CorePoint.Zero();

			return Copy(point, new CorePoint());
			}

			/// <summary>
			/// When either argument is null a new zero point is returned instead of target, so
			/// callers should use the return value.
			/// </summary>
			public static ICorePoint Copy(ICorePoint point, ICorePoint target)
			{
			if (point == null || target == null)
				return CorePoint.Zero();

				target.X = point.X;
				target.Y = point.Y;
				target.Percentage = point.Percentage;
				return target;
			}

        public CorePoint(int x = 0, int y = 0, bool percentage = false)
        {
            this.X = x;
            this.Y = y;
            Percentage = percentage;
        }

        /// <summary>
        /// Each product is truncated toward zero: X = 5 with scale 1.5 gives 7.
        /// </summary>
        public void ApplyScale(float scale)
			{
				X = (int)(X * scale);
				Y = (int)(Y * scale);
			}

			public string ToJson()
			{
				return JsonConvert.SerializeObject(this);
			}

			public override string ToString()
			{
				return $"x: {X} y {Y}";
			}

			/// <summary>
			/// Equal when it is the same instance, or when X, Y and Percentage all match; null is
			/// never equal.
			/// </summary>
			public bool IsEqual(ICorePoint obj)
			{
				var point = obj;

				if (point == null)
					return false;

				if (this == obj)
					return true;

				var status = X == point.X;

				if (Y != point.Y)
					status = false;

                if (Percentage != point.Percentage)
                    status = false;

                return status;
			}
		}
	}
