#pragma warning disable 1591

namespace CalnoTor
{
	public partial class Resource
	{
		public partial class Layout
		{
			
			// aapt resource value: 0x7f040000
			public const int abc_action_bar_title_item = 2130968576;
			
			// aapt resource value: 0x7f040001
			public const int abc_action_bar_up_container = 2130968577;
			
			// aapt resource value: 0x7f040002
			public const int abc_action_menu_item_layout = 2130968578;
			
			// aapt resource value: 0x7f040003
			public const int abc_action_menu_layout = 2130968579;
			
			// aapt resource value: 0x7f040004
			public const int abc_action_mode_bar = 2130968580;
			
			// aapt resource value: 0x7f040005
			public const int abc_action_mode_close_item_material = 2130968581;
			
			// aapt resource value: 0x7f040006
			public const int abc_activity_chooser_view = 2130968582;
			
			// aapt resource value: 0x7f040007
			public const int abc_activity_chooser_view_list_item = 2130968583;
			
			// aapt resource value: 0x7f040008
			public const int abc_alert_dialog_button_bar_material = 2130968584;
			
			// aapt resource value: 0x7f040009
			public const int abc_alert_dialog_material = 2130968585;
			
			// aapt resource value: 0x7f04000a
			public const int abc_alert_dialog_title_material = 2130968586;
			
			// aapt resource value: 0x7f04000b
			public const int abc_cascading_menu_item_layout = 2130968587;
			
			// aapt resource value: 0x7f04000c
			public const int abc_dialog_title_material = 2130968588;
			
			// aapt resource value: 0x7f04000d
			public const int abc_expanded_menu_layout = 2130968589;
			
			// aapt resource value: 0x7f04000e
			public const int abc_list_menu_item_checkbox = 2130968590;
			
			// aapt resource value: 0x7f04000f
			public const int abc_list_menu_item_icon = 2130968591;
			
			// aapt resource value: 0x7f040010
			public const int abc_list_menu_item_layout = 2130968592;
			
			// aapt resource value: 0x7f040011
			public const int abc_list_menu_item_radio = 2130968593;
			
			// aapt resource value: 0x7f040012
			public const int abc_popup_menu_header_item_layout = 2130968594;
			
			// aapt resource value: 0x7f040013
			public const int abc_popup_menu_item_layout = 2130968595;
			
			// aapt resource value: 0x7f040014
			public const int abc_screen_content_include = 2130968596;
			
			// aapt resource value: 0x7f040015
			public const int abc_screen_simple = 2130968597;
			
			// aapt resource value: 0x7f040016
			public const int abc_screen_simple_overlay_action_mode = 2130968598;
			
			// aapt resource value: 0x7f040017
			public const int abc_screen_toolbar = 2130968599;
			
			// aapt resource value: 0x7f040018
			public const int abc_search_dropdown_item_icons_2line = 2130968600;
			
			// aapt resource value: 0x7f040019
			public const int abc_search_view = 2130968601;
			
			// aapt resource value: 0x7f04001a
			public const int abc_select_dialog_material = 2130968602;
			
			// aapt resource value: 0x7f04001b
			public const int abc_tooltip = 2130968603;
			
			// aapt resource value: 0x7f04001c
			public const int activity_webview = 2130968604;
			
			// aapt resource value: 0x7f04001d
			public const int AndroidPageChoice = 2130968605;
			
			// aapt resource value: 0x7f04001e
			public const int AnnotationItem = 2130968606;
			
			// aapt resource value: 0x7f04001f
			public const int bar_act = 2130968607;
			
			// aapt resource value: 0x7f040020
			public const int bar_annot = 2130968608;
			
			// aapt resource value: 0x7f040021
			public const int bar_cmd = 2130968609;
			
			// aapt resource value: 0x7f040022
			public const int bar_find = 2130968610;
			
			// aapt resource value: 0x7f040023
			public const int bar_seek = 2130968611;
			
			// aapt resource value: 0x7f040024
			public const int browser_actions_context_menu_page = 2130968612;
			
			// aapt resource value: 0x7f040025
			public const int browser_actions_context_menu_row = 2130968613;
			
			// aapt resource value: 0x7f040026
			public const int ColorOptions = 2130968614;
			
			// aapt resource value: 0x7f040027
			public const int Configurations = 2130968615;
			
			// aapt resource value: 0x7f040028
			public const int ContainerGeneric = 2130968616;
			
			// aapt resource value: 0x7f040029
			public const int ContainerSummary = 2130968617;
			
			// aapt resource value: 0x7f04002a
			public const int CustomSplash = 2130968618;
			
			// aapt resource value: 0x7f04002b
			public const int design_bottom_navigation_item = 2130968619;
			
			// aapt resource value: 0x7f04002c
			public const int design_bottom_sheet_dialog = 2130968620;
			
			// aapt resource value: 0x7f04002d
			public const int design_layout_snackbar = 2130968621;
			
			// aapt resource value: 0x7f04002e
			public const int design_layout_snackbar_include = 2130968622;
			
			// aapt resource value: 0x7f04002f
			public const int design_layout_tab_icon = 2130968623;
			
			// aapt resource value: 0x7f040030
			public const int design_layout_tab_text = 2130968624;
			
			// aapt resource value: 0x7f040031
			public const int design_menu_item_action_area = 2130968625;
			
			// aapt resource value: 0x7f040032
			public const int design_navigation_item = 2130968626;
			
			// aapt resource value: 0x7f040033
			public const int design_navigation_item_header = 2130968627;
			
			// aapt resource value: 0x7f040034
			public const int design_navigation_item_separator = 2130968628;
			
			// aapt resource value: 0x7f040035
			public const int design_navigation_item_subheader = 2130968629;
			
			// aapt resource value: 0x7f040036
			public const int design_navigation_menu = 2130968630;
			
			// aapt resource value: 0x7f040037
			public const int design_navigation_menu_item = 2130968631;
			
			// aapt resource value: 0x7f040038
			public const int design_text_input_password_icon = 2130968632;
			
			// aapt resource value: 0x7f040039
			public const int DeviceInfo = 2130968633;
			
			// aapt resource value: 0x7f04003a
			public const int dlg_note = 2130968634;
			
			// aapt resource value: 0x7f04003b
			public const int dlg_outline = 2130968635;
			
			// aapt resource value: 0x7f04003c
			public const int dlg_pswd = 2130968636;
			
			// aapt resource value: 0x7f04003d
			public const int dlg_text = 2130968637;
			
			// aapt resource value: 0x7f04003e
			public const int EpubSettings = 2130968638;
			
			// aapt resource value: 0x7f04003f
			public const int HighlightEditAndroid = 2130968639;
			
			// aapt resource value: 0x7f040040
			public const int IIxvelioApplication = 2130968640;
			
			// aapt resource value: 0x7f040041
			public const int item_outline = 2130968641;
			
			// aapt resource value: 0x7f040042
			public const int MenuFull = 2130968642;
			
			// aapt resource value: 0x7f040043
			public const int MenuHeader = 2130968643;
			
			// aapt resource value: 0x7f040044
			public const int mtrl_layout_snackbar = 2130968644;
			
			// aapt resource value: 0x7f040045
			public const int mtrl_layout_snackbar_include = 2130968645;
			
			// aapt resource value: 0x7f040046
			public const int NoteItem = 2130968646;
			
			// aapt resource value: 0x7f040047
			public const int NoteLayout = 2130968647;
			
			// aapt resource value: 0x7f040048
			public const int notification_action = 2130968648;
			
			// aapt resource value: 0x7f040049
			public const int notification_action_tombstone = 2130968649;
			
			// aapt resource value: 0x7f04004a
			public const int notification_media_action = 2130968650;
			
			// aapt resource value: 0x7f04004b
			public const int notification_media_cancel_action = 2130968651;
			
			// aapt resource value: 0x7f04004c
			public const int notification_template_big_media = 2130968652;
			
			// aapt resource value: 0x7f04004d
			public const int notification_template_big_media_custom = 2130968653;
			
			// aapt resource value: 0x7f04004e
			public const int notification_template_big_media_narrow = 2130968654;
			
			// aapt resource value: 0x7f04004f
			public const int notification_template_big_media_narrow_custom = 2130968655;
			
			// aapt resource value: 0x7f040050
			public const int notification_template_custom_big = 2130968656;
			
			// aapt resource value: 0x7f040051
			public const int notification_template_icon_group = 2130968657;
			
			// aapt resource value: 0x7f040052
			public const int notification_template_lines_media = 2130968658;
			
			// aapt resource value: 0x7f040053
			public const int notification_template_media = 2130968659;
			
			// aapt resource value: 0x7f040054
			public const int notification_template_media_custom = 2130968660;
			
			// aapt resource value: 0x7f040055
			public const int notification_template_part_chronometer = 2130968661;
			
			// aapt resource value: 0x7f040056
			public const int notification_template_part_time = 2130968662;
			
			// aapt resource value: 0x7f040057
			public const int NotificationLayout = 2130968663;
			
			// aapt resource value: 0x7f040058
			public const int PageItem = 2130968664;
			
			// aapt resource value: 0x7f040059
			public const int PageViewStatusDownload = 2130968665;
			
			// aapt resource value: 0x7f04005a
			public const int pdf_curl = 2130968666;
			
			// aapt resource value: 0x7f04005b
			public const int pdf_fragment = 2130968667;
			
			// aapt resource value: 0x7f04005c
			public const int pdf_layout = 2130968668;
			
			// aapt resource value: 0x7f04005d
			public const int pdf_nav = 2130968669;
			
			// aapt resource value: 0x7f04005e
			public const int PdfOptions = 2130968670;
			
			// aapt resource value: 0x7f04005f
			public const int pop_combo = 2130968671;
			
			// aapt resource value: 0x7f040060
			public const int pop_edit = 2130968672;
			
			// aapt resource value: 0x7f040061
			public const int pop_view = 2130968673;
			
			// aapt resource value: 0x7f040062
			public const int popover_showed_view = 2130968674;
			
			// aapt resource value: 0x7f040063
			public const int PreferencesView = 2130968675;
			
			// aapt resource value: 0x7f040064
			public const int RestorePurchase = 2130968676;
			
			// aapt resource value: 0x7f040065
			public const int RestorePurchaseCell = 2130968677;
			
			// aapt resource value: 0x7f040066
			public const int RestorePurchaseHeader = 2130968678;
			
			// aapt resource value: 0x7f040067
			public const int RichAnnotationItem = 2130968679;
			
			// aapt resource value: 0x7f040068
			public const int RichAnnotationOptions = 2130968680;
			
			// aapt resource value: 0x7f040069
			public const int SearchItem = 2130968681;
			
			// aapt resource value: 0x7f04006a
			public const int select_dialog_item_material = 2130968682;
			
			// aapt resource value: 0x7f04006b
			public const int select_dialog_multichoice_material = 2130968683;
			
			// aapt resource value: 0x7f04006c
			public const int select_dialog_singlechoice_material = 2130968684;
			
			// aapt resource value: 0x7f04006d
			public const int SizeOptions = 2130968685;
			
			// aapt resource value: 0x7f04006e
			public const int SummaryItem = 2130968686;
			
			// aapt resource value: 0x7f04006f
			public const int support_simple_spinner_dropdown_item = 2130968687;
			
			// aapt resource value: 0x7f040070
			public const int thumb_view = 2130968688;
			
			// aapt resource value: 0x7f040071
			public const int ThumbLayoutDroid = 2130968689;
			
			// aapt resource value: 0x7f040072
			public const int ThumbListingDroid = 2130968690;
			
			// aapt resource value: 0x7f040073
			public const int Toolbar = 2130968691;
			
			// aapt resource value: 0x7f040074
			public const int video_controls = 2130968692;
			
			// aapt resource value: 0x7f040075
			public const int View_AppConfig = 2130968693;
			
			// aapt resource value: 0x7f040076
			public const int View_Paywall = 2130968694;
			
			// aapt resource value: 0x7f040077
			public const int View_ReaderWaiting = 2130968695;
			
			// aapt resource value: 0x7f040078
			public const int View_Shelf = 2130968696;
			
			// aapt resource value: 0x7f040079
			public const int View_Splash = 2130968697;
			
			// aapt resource value: 0x7f04007a
			public const int View_Status_Blocked = 2130968698;
			
			// aapt resource value: 0x7f04007b
			public const int WebviewContextMenu = 2130968699;
			
			static Layout()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout()
			{
			}
		}
		
		public partial class Mipmap
		{
			
			// aapt resource value: 0x7f030000
			public const int empty = 2130903040;
			
			// aapt resource value: 0x7f030001
			public const int icon = 2130903041;
			
			// aapt resource value: 0x7f030002
			public const int icon_background = 2130903042;
			
			// aapt resource value: 0x7f030003
			public const int icon_foreground = 2130903043;
			
			// aapt resource value: 0x7f030004
			public const int slider = 2130903044;
			
			// aapt resource value: 0x7f030005
			public const int slider_thumb = 2130903045;
			
			// aapt resource value: 0x7f030006
			public const int temp = 2130903046;
			
			// aapt resource value: 0x7f030007
			public const int tete = 2130903047;
			
			static Mipmap()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Mipmap()
			{
			}
		}
		
		public partial class Raw
		{
			
			// aapt resource value: 0x7f090000
			public const int amiri_regular = 2131296256;
			
			// aapt resource value: 0x7f090001
			public const int arimo = 2131296257;
			
			// aapt resource value: 0x7f090002
			public const int arimob = 2131296258;
			
			// aapt resource value: 0x7f090003
			public const int arimobi = 2131296259;
			
			// aapt resource value: 0x7f090004
			public const int arimoi = 2131296260;
			
			// aapt resource value: 0x7f090005
			public const int cmaps = 2131296261;
			
			// aapt resource value: 0x7f090006
			public const int cmyk_rgb = 2131296262;
			
			// aapt resource value: 0x7f090007
			public const int cousine = 2131296263;
			
			// aapt resource value: 0x7f090008
			public const int cousineb = 2131296264;
			
			// aapt resource value: 0x7f090009
			public const int cousinebi = 2131296265;
			
			// aapt resource value: 0x7f09000a
			public const int cousinei = 2131296266;
			
			// aapt resource value: 0x7f09000b
			public const int rdf008 = 2131296267;
			
			// aapt resource value: 0x7f09000c
			public const int rdf013 = 2131296268;
			
			// aapt resource value: 0x7f09000d
			public const int symbol = 2131296269;
			
			// aapt resource value: 0x7f09000e
			public const int tinos = 2131296270;
			
			// aapt resource value: 0x7f09000f
			public const int tinosb = 2131296271;
			
			// aapt resource value: 0x7f090010
			public const int tinosbi = 2131296272;
			
			// aapt resource value: 0x7f090011
			public const int tinosi = 2131296273;
			
			// aapt resource value: 0x7f090012
			public const int umaps = 2131296274;
			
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
			
			// aapt resource value: 0x7f0a0088
			public const int ApplicationName = 2131361928;
			
			// aapt resource value: 0x7f0a0087
			public const int Hello = 2131361927;
			
			// aapt resource value: 0x7f0a0014
			public const int abc_action_bar_home_description = 2131361812;
			
			// aapt resource value: 0x7f0a0015
			public const int abc_action_bar_up_description = 2131361813;
			
			// aapt resource value: 0x7f0a0016
			public const int abc_action_menu_overflow_description = 2131361814;
			
			// aapt resource value: 0x7f0a0017
			public const int abc_action_mode_done = 2131361815;
			
			// aapt resource value: 0x7f0a0018
			public const int abc_activity_chooser_view_see_all = 2131361816;
			
			// aapt resource value: 0x7f0a0019
			public const int abc_activitychooserview_choose_application = 2131361817;
			
			// aapt resource value: 0x7f0a001a
			public const int abc_capital_off = 2131361818;
			
			// aapt resource value: 0x7f0a001b
			public const int abc_capital_on = 2131361819;
			
			// aapt resource value: 0x7f0a0030
			public const int abc_font_family_body_1_material = 2131361840;
			
			// aapt resource value: 0x7f0a0031
			public const int abc_font_family_body_2_material = 2131361841;
			
			// aapt resource value: 0x7f0a0032
			public const int abc_font_family_button_material = 2131361842;
			
			// aapt resource value: 0x7f0a0033
			public const int abc_font_family_caption_material = 2131361843;
			
			// aapt resource value: 0x7f0a0034
			public const int abc_font_family_display_1_material = 2131361844;
			
			// aapt resource value: 0x7f0a0035
			public const int abc_font_family_display_2_material = 2131361845;
			
			// aapt resource value: 0x7f0a0036
			public const int abc_font_family_display_3_material = 2131361846;
			
			// aapt resource value: 0x7f0a0037
			public const int abc_font_family_display_4_material = 2131361847;
			
			// aapt resource value: 0x7f0a0038
			public const int abc_font_family_headline_material = 2131361848;
			
			// aapt resource value: 0x7f0a0039
			public const int abc_font_family_menu_material = 2131361849;
			
			// aapt resource value: 0x7f0a003a
			public const int abc_font_family_subhead_material = 2131361850;
			
			// aapt resource value: 0x7f0a003b
			public const int abc_font_family_title_material = 2131361851;
			
			// aapt resource value: 0x7f0a001c
			public const int abc_menu_alt_shortcut_label = 2131361820;
			
			// aapt resource value: 0x7f0a001d
			public const int abc_menu_ctrl_shortcut_label = 2131361821;
			
			// aapt resource value: 0x7f0a001e
			public const int abc_menu_delete_shortcut_label = 2131361822;
			
			// aapt resource value: 0x7f0a001f
			public const int abc_menu_enter_shortcut_label = 2131361823;
			
			// aapt resource value: 0x7f0a0020
			public const int abc_menu_function_shortcut_label = 2131361824;
			
			// aapt resource value: 0x7f0a0021
			public const int abc_menu_meta_shortcut_label = 2131361825;
			
			// aapt resource value: 0x7f0a0022
			public const int abc_menu_shift_shortcut_label = 2131361826;
			
			// aapt resource value: 0x7f0a0023
			public const int abc_menu_space_shortcut_label = 2131361827;
			
			// aapt resource value: 0x7f0a0024
			public const int abc_menu_sym_shortcut_label = 2131361828;
			
			// aapt resource value: 0x7f0a0025
			public const int abc_prepend_shortcut_label = 2131361829;
			
			// aapt resource value: 0x7f0a0026
			public const int abc_search_hint = 2131361830;
			
			// aapt resource value: 0x7f0a0027
			public const int abc_searchview_description_clear = 2131361831;
			
			// aapt resource value: 0x7f0a0028
			public const int abc_searchview_description_query = 2131361832;
			
			// aapt resource value: 0x7f0a0029
			public const int abc_searchview_description_search = 2131361833;
			
			// aapt resource value: 0x7f0a002a
			public const int abc_searchview_description_submit = 2131361834;
			
			// aapt resource value: 0x7f0a002b
			public const int abc_searchview_description_voice = 2131361835;
			
			// aapt resource value: 0x7f0a002c
			public const int abc_shareactionprovider_share_with = 2131361836;
			
			// aapt resource value: 0x7f0a002d
			public const int abc_shareactionprovider_share_with_application = 2131361837;
			
			// aapt resource value: 0x7f0a002e
			public const int abc_toolbar_collapse_description = 2131361838;
			
			// aapt resource value: 0x7f0a004b
			public const int about = 2131361867;
			
			// aapt resource value: 0x7f0a004c
			public const int advance = 2131361868;
			
			// aapt resource value: 0x7f0a004d
			public const int annotation_failed = 2131361869;
			
			// aapt resource value: 0x7f0a0012
			public const int app_name = 2131361810;
			
			// aapt resource value: 0x7f0a003c
			public const int appbar_scrolling_view_behavior = 2131361852;
			
			// aapt resource value: 0x7f0a003d
			public const int bottom_sheet_behavior = 2131361853;
			
			// aapt resource value: 0x7f0a004e
			public const int browse_open_file = 2131361870;
			
			// aapt resource value: 0x7f0a004f
			public const int cancel = 2131361871;
			
			// aapt resource value: 0x7f0a0050
			public const int cannot_write_or_encrypted = 2131361872;
			
			// aapt resource value: 0x7f0a0051
			public const int catalog_not_found = 2131361873;
			
			// aapt resource value: 0x7f0a003e
			public const int character_counter_content_description = 2131361854;
			
			// aapt resource value: 0x7f0a003f
			public const int character_counter_pattern = 2131361855;
			
			// aapt resource value: 0x7f0a0002
			public const int common_google_play_services_enable_button = 2131361794;
			
			// aapt resource value: 0x7f0a0003
			public const int common_google_play_services_enable_text = 2131361795;
			
			// aapt resource value: 0x7f0a0004
			public const int common_google_play_services_enable_title = 2131361796;
			
			// aapt resource value: 0x7f0a0005
			public const int common_google_play_services_install_button = 2131361797;
			
			// aapt resource value: 0x7f0a0006
			public const int common_google_play_services_install_text = 2131361798;
			
			// aapt resource value: 0x7f0a0007
			public const int common_google_play_services_install_title = 2131361799;
			
			// aapt resource value: 0x7f0a0008
			public const int common_google_play_services_notification_ticker = 2131361800;
			
			// aapt resource value: 0x7f0a0001
			public const int common_google_play_services_unknown_issue = 2131361793;
			
			// aapt resource value: 0x7f0a0009
			public const int common_google_play_services_unsupported_text = 2131361801;
			
			// aapt resource value: 0x7f0a000a
			public const int common_google_play_services_update_button = 2131361802;
			
			// aapt resource value: 0x7f0a000b
			public const int common_google_play_services_update_text = 2131361803;
			
			// aapt resource value: 0x7f0a000c
			public const int common_google_play_services_update_title = 2131361804;
			
			// aapt resource value: 0x7f0a000d
			public const int common_google_play_services_updating_text = 2131361805;
			
			// aapt resource value: 0x7f0a000e
			public const int common_google_play_services_wear_update_text = 2131361806;
			
			// aapt resource value: 0x7f0a000f
			public const int common_open_on_phone = 2131361807;
			
			// aapt resource value: 0x7f0a0010
			public const int common_signin_button_text = 2131361808;
			
			// aapt resource value: 0x7f0a0011
			public const int common_signin_button_text_long = 2131361809;
			
			// aapt resource value: 0x7f0a0052
			public const int copy_text = 2131361874;
			
			// aapt resource value: 0x7f0a0053
			public const int copy_text_to_clipboard = 2131361875;
			
			// aapt resource value: 0x7f0a0054
			public const int create_pdf = 2131361876;
			
			// aapt resource value: 0x7f0a0055
			public const int curl_pages = 2131361877;
			
			// aapt resource value: 0x7f0a00a0
			public const int ddssx = 2131361952;
			
			// aapt resource value: 0x7f0a0056
			public const int dual_page = 2131361878;
			
			// aapt resource value: 0x7f0a0057
			public const int edit_catalog_failed = 2131361879;
			
			// aapt resource value: 0x7f0a0058
			public const int exiting = 2131361880;
			
			// aapt resource value: 0x7f0a009e
			public const int fab_scroll_shrink_grow_autohide_behavior = 2131361950;
			
			// aapt resource value: 0x7f0a0040
			public const int fab_transformation_scrim_behavior = 2131361856;
			
			// aapt resource value: 0x7f0a0041
			public const int fab_transformation_sheet_behavior = 2131361857;
			
			// aapt resource value: 0x7f0a0059
			public const int failed_encryption = 2131361881;
			
			// aapt resource value: 0x7f0a005a
			public const int failed_invalid_format = 2131361882;
			
			// aapt resource value: 0x7f0a005b
			public const int failed_invalid_password = 2131361883;
			
			// aapt resource value: 0x7f0a005c
			public const int failed_invalid_path = 2131361884;
			
			// aapt resource value: 0x7f0a005d
			public const int failed_unknown = 2131361885;
			
			// aapt resource value: 0x7f0a005e
			public const int file_not_exist = 2131361886;
			
			// aapt resource value: 0x7f0a005f
			public const int file_not_exist_error = 2131361887;
			
			// aapt resource value: 0x7f0a0060
			public const int file_not_opened = 2131361888;
			
			// aapt resource value: 0x7f0a0000
			public const int gcm_fallback_notification_channel_label = 2131361792;
			
			// aapt resource value: 0x7f0a009d
			public const int hello = 2131361949;
			
			// aapt resource value: 0x7f0a0042
			public const int hide_bottom_view_on_scroll_behavior = 2131361858;
			
			// aapt resource value: 0x7f0a0061
			public const int highlight_texts = 2131361889;
			
			// aapt resource value: 0x7f0a0094
			public const int iconBookmark = 2131361940;
			
			// aapt resource value: 0x7f0a0097
			public const int iconCheckmark = 2131361943;
			
			// aapt resource value: 0x7f0a0095
			public const int iconClose = 2131361941;
			
			// aapt resource value: 0x7f0a0093
			public const int iconEpubSettings = 2131361939;
			
			// aapt resource value: 0x7f0a008e
			public const int iconFavorites = 2131361934;
			
			// aapt resource value: 0x7f0a0090
			public const int iconHighlightEdit = 2131361936;
			
			// aapt resource value: 0x7f0a0092
			public const int iconHighlightRemove = 2131361938;
			
			// aapt resource value: 0x7f0a0091
			public const int iconHighlightView = 2131361937;
			
			// aapt resource value: 0x7f0a008c
			public const int iconHighlights = 2131361932;
			
			// aapt resource value: 0x7f0a008f
			public const int iconLeftChevron = 2131361935;
			
			// aapt resource value: 0x7f0a009a
			public const int iconNote = 2131361946;
			
			// aapt resource value: 0x7f0a008b
			public const int iconPages = 2131361931;
			
			// aapt resource value: 0x7f0a0096
			public const int iconCyriLia = 2131361942;
			
			// aapt resource value: 0x7f0a0099
			public const int iconRichAnnotations = 2131361945;
			
			// aapt resource value: 0x7f0a0098
			public const int iconRichAnnotationsVisibility = 2131361944;
			
			// aapt resource value: 0x7f0a0089
			public const int iconSearch = 2131361929;
			
			// aapt resource value: 0x7f0a008d
			public const int iconShare = 2131361933;
			
			// aapt resource value: 0x7f0a008a
			public const int iconSummary = 2131361930;
			
			// aapt resource value: 0x7f0a0062
			public const int input_password = 2131361890;
			
			// aapt resource value: 0x7f0a0063
			public const int javascript = 2131361891;
			
			// aapt resource value: 0x7f0a004a
			public const int library_name = 2131361866;
			
			// aapt resource value: 0x7f0a0064
			public const int loading_pdf = 2131361892;
			
			// aapt resource value: 0x7f0a0043
			public const int mtrl_chip_close_icon_content_description = 2131361859;
			
			// aapt resource value: 0x7f0a009c
			public const int navigation_drawer_close = 2131361948;
			
			// aapt resource value: 0x7f0a009b
			public const int navigation_drawer_open = 2131361947;
			
			// aapt resource value: 0x7f0a0065
			public const int no = 2131361893;
			
			// aapt resource value: 0x7f0a0066
			public const int no_more_found = 2131361894;
			
			// aapt resource value: 0x7f0a0067
			public const int no_more_redo = 2131361895;
			
			// aapt resource value: 0x7f0a0068
			public const int no_more_undo = 2131361896;
			
			// aapt resource value: 0x7f0a0069
			public const int no_pdf_outlines = 2131361897;
			
			// aapt resource value: 0x7f0a006a
			public const int note_content = 2131361898;
			
			// aapt resource value: 0x7f0a006b
			public const int ok = 2131361899;
			
			// aapt resource value: 0x7f0a006c
			public const int open_asset = 2131361900;
			
			// aapt resource value: 0x7f0a006d
			public const int open_http = 2131361901;
			
			// aapt resource value: 0x7f0a006e
			public const int open_sdcard = 2131361902;
			
			// aapt resource value: 0x7f0a006f
			public const int page_change_block = 2131361903;
			
			// aapt resource value: 0x7f0a0044
			public const int password_toggle_content_description = 2131361860;
			
			// aapt resource value: 0x7f0a0045
			public const int path_password_eye = 2131361861;
			
			// aapt resource value: 0x7f0a0046
			public const int path_password_eye_mask_strike_through = 2131361862;
			
			// aapt resource value: 0x7f0a0047
			public const int path_password_eye_mask_visible = 2131361863;
			
			// aapt resource value: 0x7f0a0048
			public const int path_password_strike_through = 2131361864;
			
			// aapt resource value: 0x7f0a0070
			public const int pdf_outline = 2131361904;
			
			// aapt resource value: 0x7f0a0071
			public const int pdf_print_calculation_failed = 2131361905;
			
			// aapt resource value: 0x7f0a0072
			public const int pdf_print_not_available = 2131361906;
			
			// aapt resource value: 0x7f0a0073
			public const int please_wait = 2131361907;
			
			// aapt resource value: 0x7f0a0074
			public const int process_selected_text = 2131361908;
			
			// aapt resource value: 0x7f0a0075
			public const int save_msg = 2131361909;
			
			// aapt resource value: 0x7f0a002f
			public const int search_menu_title = 2131361839;
			
			// aapt resource value: 0x7f0a0076
			public const int simple_open_gl = 2131361910;
			
			// aapt resource value: 0x7f0a0077
			public const int single_page = 2131361911;
			
			// aapt resource value: 0x7f0a0078
			public const int squiggly = 2131361912;
			
			// aapt resource value: 0x7f0a0049
			public const int status_bar_notification_info_overflow = 2131361865;
			
			// aapt resource value: 0x7f0a0079
			public const int strikeout = 2131361913;
			
			// aapt resource value: 0x7f0a007a
			public const int thumbnail_creation_running = 2131361914;
			
			// aapt resource value: 0x7f0a0013
			public const int title_activity_webview = 2131361811;
			
			// aapt resource value: 0x7f0a007b
			public const int todo_3d = 2131361915;
			
			// aapt resource value: 0x7f0a007c
			public const int todo_attachment = 2131361916;
			
			// aapt resource value: 0x7f0a007d
			public const int todo_java_script = 2131361917;
			
			// aapt resource value: 0x7f0a007e
			public const int todo_open_url = 2131361918;
			
			// aapt resource value: 0x7f0a007f
			public const int todo_play_movie = 2131361919;
			
			// aapt resource value: 0x7f0a0080
			public const int todo_play_sound = 2131361920;
			
			// aapt resource value: 0x7f0a0081
			public const int underline = 2131361921;
			
			// aapt resource value: 0x7f0a0082
			public const int using_RGB_4444 = 2131361922;
			
			// aapt resource value: 0x7f0a0083
			public const int using_RGB_565 = 2131361923;
			
			// aapt resource value: 0x7f0a0084
			public const int vertical = 2131361924;
			
			// aapt resource value: 0x7f0a0085
			public const int view_pager = 2131361925;
			
			// aapt resource value: 0x7f0a009f
			public const int view_scroll_translation_autohide_behavior = 2131361951;
			
			// aapt resource value: 0x7f0a0086
			public const int yes = 2131361926;
			
			static String()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private String()
			{
			}
		}
	}
}
#pragma warning restore 1591
