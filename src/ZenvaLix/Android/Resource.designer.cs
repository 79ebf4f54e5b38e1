#pragma warning disable 1591

namespace ZenvaLix.Android
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public partial class Resource
	{
		static Resource()
		{
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}

		public Resource()
		{
		}

		public partial class Attribute
		{
			
			static Attribute()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Attribute()
			{
			}
		}
		
		public partial class Drawable
		{
			
			// aapt resource value: 0x7f020000
			public static int bar_back = 0x7f020000;
			
			// aapt resource value: 0x7f020001
			public static int btn_annot_ellipse = 0x7f020001;
			
			// aapt resource value: 0x7f020002
			public static int btn_annot_ink = 0x7f020002;
			
			// aapt resource value: 0x7f020003
			public static int btn_annot_line = 0x7f020003;
			
			// aapt resource value: 0x7f020004
			public static int btn_annot_note = 0x7f020004;
			
			// aapt resource value: 0x7f020005
			public static int btn_annot_rect = 0x7f020005;
			
			// aapt resource value: 0x7f020006
			public static int btn_back = 0x7f020006;
			
			// aapt resource value: 0x7f020007
			public static int btn_cancel = 0x7f020007;
			
			// aapt resource value: 0x7f020008
			public static int btn_done = 0x7f020008;
			
			// aapt resource value: 0x7f020009
			public static int btn_ink = 0x7f020009;
			
			// aapt resource value: 0x7f02000a
			public static int btn_left = 0x7f02000a;
			
			// aapt resource value: 0x7f02000b
			public static int btn_outline = 0x7f02000b;
			
			// aapt resource value: 0x7f02000c
			public static int btn_perform = 0x7f02000c;
			
			// aapt resource value: 0x7f02000d
			public static int btn_print = 0x7f02000d;
			
			// aapt resource value: 0x7f02000e
			public static int btn_redo = 0x7f02000e;
			
			// aapt resource value: 0x7f02000f
			public static int btn_remove = 0x7f02000f;
			
			// aapt resource value: 0x7f020010
			public static int btn_right = 0x7f020010;
			
			// aapt resource value: 0x7f020011
			public static int btn_search = 0x7f020011;
			
			// aapt resource value: 0x7f020012
			public static int btn_select = 0x7f020012;
			
			// aapt resource value: 0x7f020013
			public static int btn_undo = 0x7f020013;
			
			// aapt resource value: 0x7f020014
			public static int btn_view = 0x7f020014;
			
			// aapt resource value: 0x7f020015
			public static int btn_view_dual = 0x7f020015;
			
			// aapt resource value: 0x7f020016
			public static int btn_view_single = 0x7f020016;
			
			// aapt resource value: 0x7f020017
			public static int btn_view_vert = 0x7f020017;
			
			// aapt resource value: 0x7f020018
			public static int file03 = 0x7f020018;
			
			// aapt resource value: 0x7f020019
			public static int folder0 = 0x7f020019;
			
			// aapt resource value: 0x7f02001a
			public static int folder1 = 0x7f02001a;
			
			// aapt resource value: 0x7f02001b
			public static int folder2 = 0x7f02001b;
			
			// aapt resource value: 0x7f02001c
			public static int menu_back = 0x7f02001c;
			
			// aapt resource value: 0x7f02001d
			public static int pdf_custom_stamp = 0x7f02001d;
			
			// aapt resource value: 0x7f02001e
			public static int pt_end = 0x7f02001e;
			
			// aapt resource value: 0x7f02001f
			public static int pt_start = 0x7f02001f;
			
			static Drawable()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Drawable()
			{
			}
		}
		
		public partial class Id
		{
			
			// aapt resource value: 0x7f07002e
			public static int annot_combo = 0x7f07002e;
			
			// aapt resource value: 0x7f070030
			public static int annot_text = 0x7f070030;
			
			// aapt resource value: 0x7f07000c
			public static int btn_annot = 0x7f07000c;
			
			// aapt resource value: 0x7f070008
			public static int btn_annot_ink = 0x7f070008;
			
			// aapt resource value: 0x7f070005
			public static int btn_annot_line = 0x7f070005;
			
			// aapt resource value: 0x7f070009
			public static int btn_annot_note = 0x7f070009;
			
			// aapt resource value: 0x7f070007
			public static int btn_annot_oval = 0x7f070007;
			
			// aapt resource value: 0x7f070004
			public static int btn_annot_rect = 0x7f070004;
			
			// aapt resource value: 0x7f070006
			public static int btn_annot_stamp = 0x7f070006;
			
			// aapt resource value: 0x7f070000
			public static int btn_back = 0x7f070000;
			
			// aapt resource value: 0x7f070001
			public static int btn_edit = 0x7f070001;
			
			// aapt resource value: 0x7f07000b
			public static int btn_find = 0x7f07000b;
			
			// aapt resource value: 0x7f070027
			public static int btn_goto = 0x7f070027;
			
			// aapt resource value: 0x7f070013
			public static int btn_left = 0x7f070013;
			
			// aapt resource value: 0x7f07000e
			public static int btn_outline = 0x7f07000e;
			
			// aapt resource value: 0x7f070002
			public static int btn_perform = 0x7f070002;
			
			// aapt resource value: 0x7f070011
			public static int btn_print = 0x7f070011;
			
			// aapt resource value: 0x7f070010
			public static int btn_redo = 0x7f070010;
			
			// aapt resource value: 0x7f070003
			public static int btn_remove = 0x7f070003;
			
			// aapt resource value: 0x7f070012
			public static int btn_right = 0x7f070012;
			
			// aapt resource value: 0x7f07000d
			public static int btn_select = 0x7f07000d;
			
			// aapt resource value: 0x7f07000f
			public static int btn_undo = 0x7f07000f;
			
			// aapt resource value: 0x7f07000a
			public static int btn_view = 0x7f07000a;
			
			// aapt resource value: 0x7f07001f
			public static int chk_show = 0x7f07001f;
			
			// aapt resource value: 0x7f070028
			public static int curl_view = 0x7f070028;
			
			// aapt resource value: 0x7f07001d
			public static int dlg_input = 0x7f07001d;
			
			// aapt resource value: 0x7f070017
			public static int dlg_show_note = 0x7f070017;
			
			// aapt resource value: 0x7f070032
			public static int imageView1 = 0x7f070032;
			
			// aapt resource value: 0x7f070034
			public static int imageView2 = 0x7f070034;
			
			// aapt resource value: 0x7f070036
			public static int imageView3 = 0x7f070036;
			
			// aapt resource value: 0x7f07001a
			public static int lab_content = 0x7f07001a;
			
			// aapt resource value: 0x7f070016
			public static int lab_page = 0x7f070016;
			
			// aapt resource value: 0x7f070018
			public static int lab_subj = 0x7f070018;
			
			// aapt resource value: 0x7f07002f
			public static int lay_root = 0x7f07002f;
			
			// aapt resource value: 0x7f07001c
			public static int lst_outline = 0x7f07001c;
			
			// aapt resource value: 0x7f07002d
			public static int pdf_nav = 0x7f07002d;
			
			// aapt resource value: 0x7f070029
			public static int pdf_pager = 0x7f070029;
			
			// aapt resource value: 0x7f07002a
			public static int pdf_view = 0x7f07002a;
			
			// aapt resource value: 0x7f07002b
			public static int progress = 0x7f07002b;
			
			// aapt resource value: 0x7f070021
			public static int rad_copy = 0x7f070021;
			
			// aapt resource value: 0x7f070020
			public static int rad_group = 0x7f070020;
			
			// aapt resource value: 0x7f070022
			public static int rad_highlight = 0x7f070022;
			
			// aapt resource value: 0x7f070025
			public static int rad_squiggly = 0x7f070025;
			
			// aapt resource value: 0x7f070024
			public static int rad_strikeout = 0x7f070024;
			
			// aapt resource value: 0x7f070023
			public static int rad_underline = 0x7f070023;
			
			// aapt resource value: 0x7f070015
			public static int seek_page = 0x7f070015;
			
			// aapt resource value: 0x7f070037
			public static int thumb_view = 0x7f070037;
			
			// aapt resource value: 0x7f07001b
			public static int txt_content = 0x7f07001b;
			
			// aapt resource value: 0x7f070014
			public static int txt_find = 0x7f070014;
			
			// aapt resource value: 0x7f070026
			public static int txt_name = 0x7f070026;
			
			// aapt resource value: 0x7f07001e
			public static int txt_password = 0x7f07001e;
			
			// aapt resource value: 0x7f07002c
			public static int txt_path = 0x7f07002c;
			
			// aapt resource value: 0x7f070019
			public static int txt_subj = 0x7f070019;
			
			// aapt resource value: 0x7f070035
			public static int view_dual = 0x7f070035;
			
			// aapt resource value: 0x7f070033
			public static int view_single = 0x7f070033;
			
			// aapt resource value: 0x7f070031
			public static int view_vert = 0x7f070031;
			
			static Id()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Id()
			{
			}
		}
		
		public partial class Layout
		{
			
			// aapt resource value: 0x7f030000
			public static int bar_act = 0x7f030000;
			
			// aapt resource value: 0x7f030001
			public static int bar_annot = 0x7f030001;
			
			// aapt resource value: 0x7f030002
			public static int bar_cmd = 0x7f030002;
			
			// aapt resource value: 0x7f030003
			public static int bar_find = 0x7f030003;
			
			// aapt resource value: 0x7f030004
			public static int bar_seek = 0x7f030004;
			
			// aapt resource value: 0x7f030005
			public static int dlg_note = 0x7f030005;
			
			// aapt resource value: 0x7f030006
			public static int dlg_outline = 0x7f030006;
			
			// aapt resource value: 0x7f030007
			public static int dlg_pswd = 0x7f030007;
			
			// aapt resource value: 0x7f030008
			public static int dlg_text = 0x7f030008;
			
			// aapt resource value: 0x7f030009
			public static int item_outline = 0x7f030009;
			
			// aapt resource value: 0x7f03000a
			public static int pdf_curl = 0x7f03000a;
			
			// aapt resource value: 0x7f03000b
			public static int pdf_fragment = 0x7f03000b;
			
			// aapt resource value: 0x7f03000c
			public static int pdf_layout = 0x7f03000c;
			
			// aapt resource value: 0x7f03000d
			public static int pdf_nav = 0x7f03000d;
			
			// aapt resource value: 0x7f03000e
			public static int pop_combo = 0x7f03000e;
			
			// aapt resource value: 0x7f03000f
			public static int pop_edit = 0x7f03000f;
			
			// aapt resource value: 0x7f030010
			public static int pop_view = 0x7f030010;
			
			// aapt resource value: 0x7f030011
			public static int thumb_view = 0x7f030011;
			
			static Layout()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Layout()
			{
			}
		}
		
		public partial class Raw
		{
			
			// aapt resource value: 0x7f040000
			public static int amiri_regular = 0x7f040000;
			
			// aapt resource value: 0x7f040001
			public static int arimo = 0x7f040001;
			
			// aapt resource value: 0x7f040002
			public static int arimob = 0x7f040002;
			
			// aapt resource value: 0x7f040003
			public static int arimobi = 0x7f040003;
			
			// aapt resource value: 0x7f040004
			public static int arimoi = 0x7f040004;
			
			// aapt resource value: 0x7f040005
			public static int cmaps = 0x7f040005;
			
			// aapt resource value: 0x7f040006
			public static int cmyk_rgb = 0x7f040006;
			
			// aapt resource value: 0x7f040007
			public static int cousine = 0x7f040007;
			
			// aapt resource value: 0x7f040008
			public static int cousineb = 0x7f040008;
			
			// aapt resource value: 0x7f040009
			public static int cousinebi = 0x7f040009;
			
			// aapt resource value: 0x7f04000a
			public static int cousinei = 0x7f04000a;
			
			// aapt resource value: 0x7f04000b
			public static int rdf008 = 0x7f04000b;
			
			// aapt resource value: 0x7f04000c
			public static int rdf013 = 0x7f04000c;
			
			// aapt resource value: 0x7f04000d
			public static int symbol = 0x7f04000d;
			
			// aapt resource value: 0x7f04000e
			public static int tinos = 0x7f04000e;
			
			// aapt resource value: 0x7f04000f
			public static int tinosb = 0x7f04000f;
			
			// aapt resource value: 0x7f040010
			public static int tinosbi = 0x7f040010;
			
			// aapt resource value: 0x7f040011
			public static int tinosi = 0x7f040011;
			
			// aapt resource value: 0x7f040012
			public static int umaps = 0x7f040012;
			
			static Raw()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Raw()
			{
			}
		}
		
		public partial class String
		{
			
			// aapt resource value: 0x7f06003e
			public static int ApplicationName = 0x7f06003e;
			
			// aapt resource value: 0x7f06003d
			public static int Hello = 0x7f06003d;
			
			// aapt resource value: 0x7f060000
			public static int about = 0x7f060000;
			
			// aapt resource value: 0x7f060001
			public static int advance = 0x7f060001;
			
			// aapt resource value: 0x7f060002
			public static int annotation_failed = 0x7f060002;
			
			// aapt resource value: 0x7f060003
			public static int app_name = 0x7f060003;
			
			// aapt resource value: 0x7f060004
			public static int browse_open_file = 0x7f060004;
			
			// aapt resource value: 0x7f060005
			public static int cancel = 0x7f060005;
			
			// aapt resource value: 0x7f060006
			public static int cannot_write_or_encrypted = 0x7f060006;
			
			// aapt resource value: 0x7f060007
			public static int catalog_not_found = 0x7f060007;
			
			// aapt resource value: 0x7f060008
			public static int copy_text = 0x7f060008;
			
			// aapt resource value: 0x7f060009
			public static int copy_text_to_clipboard = 0x7f060009;
			
			// aapt resource value: 0x7f06000a
			public static int create_pdf = 0x7f06000a;
			
			// aapt resource value: 0x7f06000b
			public static int curl_pages = 0x7f06000b;
			
			// aapt resource value: 0x7f06000c
			public static int dual_page = 0x7f06000c;
			
			// aapt resource value: 0x7f06000d
			public static int edit_catalog_failed = 0x7f06000d;
			
			// aapt resource value: 0x7f06000e
			public static int exiting = 0x7f06000e;
			
			// aapt resource value: 0x7f06000f
			public static int failed_encryption = 0x7f06000f;
			
			// aapt resource value: 0x7f060010
			public static int failed_invalid_format = 0x7f060010;
			
			// aapt resource value: 0x7f060011
			public static int failed_invalid_password = 0x7f060011;
			
			// aapt resource value: 0x7f060012
			public static int failed_invalid_path = 0x7f060012;
			
			// aapt resource value: 0x7f060013
			public static int failed_unknown = 0x7f060013;
			
			// aapt resource value: 0x7f060014
			public static int file_not_exist = 0x7f060014;
			
			// aapt resource value: 0x7f060015
			public static int file_not_exist_error = 0x7f060015;
			
			// aapt resource value: 0x7f060016
			public static int file_not_opened = 0x7f060016;
			
			// aapt resource value: 0x7f060017
			public static int highlight_texts = 0x7f060017;
			
			// aapt resource value: 0x7f060018
			public static int input_password = 0x7f060018;
			
			// aapt resource value: 0x7f060019
			public static int javascript = 0x7f060019;
			
			// aapt resource value: 0x7f06001a
			public static int loading_pdf = 0x7f06001a;
			
			// aapt resource value: 0x7f06001b
			public static int no = 0x7f06001b;
			
			// aapt resource value: 0x7f06001c
			public static int no_more_found = 0x7f06001c;
			
			// aapt resource value: 0x7f06001d
			public static int no_more_redo = 0x7f06001d;
			
			// aapt resource value: 0x7f06001e
			public static int no_more_undo = 0x7f06001e;
			
			// aapt resource value: 0x7f06001f
			public static int no_pdf_outlines = 0x7f06001f;
			
			// aapt resource value: 0x7f060020
			public static int note_content = 0x7f060020;
			
			// aapt resource value: 0x7f060021
			public static int ok = 0x7f060021;
			
			// aapt resource value: 0x7f060022
			public static int open_asset = 0x7f060022;
			
			// aapt resource value: 0x7f060023
			public static int open_http = 0x7f060023;
			
			// aapt resource value: 0x7f060024
			public static int open_sdcard = 0x7f060024;
			
			// aapt resource value: 0x7f060025
			public static int page_change_block = 0x7f060025;
			
			// aapt resource value: 0x7f060026
			public static int pdf_outline = 0x7f060026;
			
			// aapt resource value: 0x7f060027
			public static int pdf_print_calculation_failed = 0x7f060027;
			
			// aapt resource value: 0x7f060028
			public static int pdf_print_not_available = 0x7f060028;
			
			// aapt resource value: 0x7f060029
			public static int please_wait = 0x7f060029;
			
			// aapt resource value: 0x7f06002a
			public static int process_selected_text = 0x7f06002a;
			
			// aapt resource value: 0x7f06002b
			public static int save_msg = 0x7f06002b;
			
			// aapt resource value: 0x7f06002c
			public static int simple_open_gl = 0x7f06002c;
			
			// aapt resource value: 0x7f06002d
			public static int single_page = 0x7f06002d;
			
			// aapt resource value: 0x7f06002e
			public static int squiggly = 0x7f06002e;
			
			// aapt resource value: 0x7f06002f
			public static int strikeout = 0x7f06002f;
			
			// aapt resource value: 0x7f060030
			public static int thumbnail_creation_running = 0x7f060030;
			
			// aapt resource value: 0x7f060031
			public static int todo_3d = 0x7f060031;
			
			// aapt resource value: 0x7f060032
			public static int todo_attachment = 0x7f060032;
			
			// aapt resource value: 0x7f060033
			public static int todo_java_script = 0x7f060033;
			
			// aapt resource value: 0x7f060034
			public static int todo_open_url = 0x7f060034;
			
			// aapt resource value: 0x7f060035
			public static int todo_play_movie = 0x7f060035;
			
			// aapt resource value: 0x7f060036
			public static int todo_play_sound = 0x7f060036;
			
			// aapt resource value: 0x7f060037
			public static int underline = 0x7f060037;
			
			// aapt resource value: 0x7f060038
			public static int using_RGB_4444 = 0x7f060038;
			
			// aapt resource value: 0x7f060039
			public static int using_RGB_565 = 0x7f060039;
			
			// aapt resource value: 0x7f06003a
			public static int vertical = 0x7f06003a;
			
			// aapt resource value: 0x7f06003b
			public static int view_pager = 0x7f06003b;
			
			// aapt resource value: 0x7f06003c
			public static int yes = 0x7f06003c;
			
			static String()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private String()
			{
			}
		}
		
		public partial class Style
		{
			
			// aapt resource value: 0x7f050000
			public static int AppBaseTheme = 0x7f050000;
			
			// aapt resource value: 0x7f050002
			public static int AppTheme = 0x7f050002;
			
			// aapt resource value: 0x7f050001
			public static int ProgressBar = 0x7f050001;
			
			static Style()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Style()
			{
			}
		}
	}
}
#pragma warning restore 1591
