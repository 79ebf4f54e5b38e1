/*
 * Holds a text selection as a pair of inclusive character indices plus optional positions;
 * AndroidPdfPage creates these selections and reads the indices back.
 */
using Android.Graphics;
using CyriLia.Framework.Components.Pdf;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework;
using Android.Runtime;

namespace ZenvaLix.Android
{
	[Preserve(AllMembers = true)]
	[IxvelioModuleAttributeIoC(SpecificType = typeof(ICorePdfSel))]
	public class AndroidPdfSel : ICorePdfSel
	{
		public AndroidPdfSel()
		{
		}

		/// <summary>
		/// Equality compares only the two indices; StartPosition and EndPosition are ignored.
		/// </summary>
		public override bool Equals(object other)
		{
			AndroidPdfSel o = other as AndroidPdfSel;
			if (o == null) return false;
			return (o.StartIndex == StartIndex) && (o.EndIndex == EndIndex);
		}

		public void Dispose()
		{
		}

		public int StartIndex { get; set; }
		public int EndIndex { get; set; }
		public ICorePoint StartPosition { get; set; }
		public ICorePoint EndPosition { get; set; }
	}
}
