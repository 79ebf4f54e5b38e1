/*
 * Encodes a bitmap as PNG, which ignores the quality value, into a new MemoryStream rewound to the
 * start so the caller can read it.
 */
using System;
using System.IO;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace ZenvaLix.Android
{
	public class AndroidUtilities
	{
		public static MemoryStream Convert(Bitmap bm)
		{
			var memoryStreamBitmap = new MemoryStream();
			bm.Compress(Bitmap.CompressFormat.Png, 100, memoryStreamBitmap);
			memoryStreamBitmap.Seek(0, SeekOrigin.Begin);
			return memoryStreamBitmap;
		}
	}
}
