#pragma warning disable 1591

namespace CalnoTor
{
	public partial class Resource
	{
		public partial class Style
		{
			
			static Style()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style()
			{
			}
		}
		
		public class Xml
		{
			
			// aapt resource value: 0x7f080000
			public const int config = 2131230720;
			
			// aapt resource value: 0x7f080001
			public const int Empty = 2131230721;
			
			// aapt resource value: 0x7f080002
			public const int preferences = 2131230722;
			
			// aapt resource value: 0x7f080003
			public const int searchable = 2131230723;
			
			// aapt resource value: 0x7f080004
			public const int shared_file_paths = 2131230724;
			
			static Xml()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Xml()
			{
			}
		}
		
		// Resources the PDF, drawing and reader-menu parts look up that the generated lists lack.
		public partial class Id
		{
			
			public const int btiClose = 2131625984;
			
			public const int copy = 2131625985;
		}
		
		public partial class Attribute
		{
			
			public const int verticalRecyclerViewStyle = 2130774016;
		}
		
		public partial class Dimension
		{
			
			public const int note_width = 2131493888;
			
			public const int page_width = 2131493889;
			
			public const int search_width = 2131493890;
		}
		
		public partial class Style
		{
			
			public const int ReaderAppTheme_NoActionBar = 2131691520;
		}
	}
}
#pragma warning restore 1591
