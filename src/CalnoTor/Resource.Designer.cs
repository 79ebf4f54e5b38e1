#pragma warning disable 1591

namespace CalnoTor {
	
	
	/// <summary>
	///  Resource
	///</summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public partial class Resource {
		
		public partial class Drawable {
			
			// aapt resource value: 0x7f020000
			public const int abc_ab_share_pack_mtrl_alpha = 2130837504;
			
			// aapt resource value: 0x7f020001
			public const int abc_action_bar_item_background_material = 2130837505;
			
			// aapt resource value: 0x7f020002
			public const int abc_btn_borderless_material = 2130837506;
			
			// aapt resource value: 0x7f020003
			public const int abc_btn_check_material = 2130837507;
			
			// aapt resource value: 0x7f020004
			public const int abc_btn_check_to_on_mtrl_000 = 2130837508;
			
			// aapt resource value: 0x7f020005
			public const int abc_btn_check_to_on_mtrl_015 = 2130837509;
			
			// aapt resource value: 0x7f020006
			public const int abc_btn_colored_material = 2130837510;
			
			// aapt resource value: 0x7f020007
			public const int abc_btn_default_mtrl_shape = 2130837511;
			
			// aapt resource value: 0x7f020008
			public const int abc_btn_radio_material = 2130837512;
			
			// aapt resource value: 0x7f020009
			public const int abc_btn_radio_to_on_mtrl_000 = 2130837513;
			
			// aapt resource value: 0x7f02000a
			public const int abc_btn_radio_to_on_mtrl_015 = 2130837514;
			
			// aapt resource value: 0x7f02000b
			public const int abc_btn_switch_to_on_mtrl_00001 = 2130837515;
			
			// aapt resource value: 0x7f02000c
			public const int abc_btn_switch_to_on_mtrl_00012 = 2130837516;
			
			// aapt resource value: 0x7f02000d
			public const int abc_cab_background_internal_bg = 2130837517;
			
			// aapt resource value: 0x7f02000e
			public const int abc_cab_background_top_material = 2130837518;
			
			// aapt resource value: 0x7f02000f
			public const int abc_cab_background_top_mtrl_alpha = 2130837519;
			
			// aapt resource value: 0x7f020010
			public const int abc_control_background_material = 2130837520;
			
			// aapt resource value: 0x7f020011
			public const int abc_dialog_material_background = 2130837521;
			
			// aapt resource value: 0x7f020012
			public const int abc_edit_text_material = 2130837522;
			
			// aapt resource value: 0x7f020013
			public const int abc_ic_ab_back_material = 2130837523;
			
			// aapt resource value: 0x7f020014
			public const int abc_ic_arrow_drop_right_black_24dp = 2130837524;
			
			// aapt resource value: 0x7f020015
			public const int abc_ic_clear_material = 2130837525;
			
			// aapt resource value: 0x7f020016
			public const int abc_ic_commit_search_api_mtrl_alpha = 2130837526;
			
			// aapt resource value: 0x7f020017
			public const int abc_ic_go_search_api_material = 2130837527;
			
			// aapt resource value: 0x7f020018
			public const int abc_ic_menu_copy_mtrl_am_alpha = 2130837528;
			
			// aapt resource value: 0x7f020019
			public const int abc_ic_menu_cut_mtrl_alpha = 2130837529;
			
			// aapt resource value: 0x7f02001a
			public const int abc_ic_menu_overflow_material = 2130837530;
			
			// aapt resource value: 0x7f02001b
			public const int abc_ic_menu_paste_mtrl_am_alpha = 2130837531;
			
			// aapt resource value: 0x7f02001c
			public const int abc_ic_menu_selectall_mtrl_alpha = 2130837532;
			
			// aapt resource value: 0x7f02001d
			public const int abc_ic_menu_share_mtrl_alpha = 2130837533;
			
			// aapt resource value: 0x7f02001e
			public const int abc_ic_search_api_material = 2130837534;
			
			// aapt resource value: 0x7f02001f
			public const int abc_ic_star_black_16dp = 2130837535;
			
			// aapt resource value: 0x7f020020
			public const int abc_ic_star_black_36dp = 2130837536;
			
			// aapt resource value: 0x7f020021
			public const int abc_ic_star_black_48dp = 2130837537;
			
			// aapt resource value: 0x7f020022
			public const int abc_ic_star_half_black_16dp = 2130837538;
			
			// aapt resource value: 0x7f020023
			public const int abc_ic_star_half_black_36dp = 2130837539;
			
			// aapt resource value: 0x7f020024
			public const int abc_ic_star_half_black_48dp = 2130837540;
			
			// aapt resource value: 0x7f020025
			public const int abc_ic_voice_search_api_material = 2130837541;
			
			// aapt resource value: 0x7f020026
			public const int abc_item_background_holo_dark = 2130837542;
			
			// aapt resource value: 0x7f020027
			public const int abc_item_background_holo_light = 2130837543;
			
			// aapt resource value: 0x7f020028
			public const int abc_list_divider_material = 2130837544;
			
			// aapt resource value: 0x7f020029
			public const int abc_list_divider_mtrl_alpha = 2130837545;
			
			// aapt resource value: 0x7f02002a
			public const int abc_list_focused_holo = 2130837546;
			
			// aapt resource value: 0x7f02002b
			public const int abc_list_longpressed_holo = 2130837547;
			
			// aapt resource value: 0x7f02002c
			public const int abc_list_pressed_holo_dark = 2130837548;
			
			// aapt resource value: 0x7f02002d
			public const int abc_list_pressed_holo_light = 2130837549;
			
			// aapt resource value: 0x7f02002e
			public const int abc_list_selector_background_transition_holo_dark = 2130837550;
			
			// aapt resource value: 0x7f02002f
			public const int abc_list_selector_background_transition_holo_light = 2130837551;
			
			// aapt resource value: 0x7f020030
			public const int abc_list_selector_disabled_holo_dark = 2130837552;
			
			// aapt resource value: 0x7f020031
			public const int abc_list_selector_disabled_holo_light = 2130837553;
			
			// aapt resource value: 0x7f020032
			public const int abc_list_selector_holo_dark = 2130837554;
			
			// aapt resource value: 0x7f020033
			public const int abc_list_selector_holo_light = 2130837555;
			
			// aapt resource value: 0x7f020034
			public const int abc_menu_hardkey_panel_mtrl_mult = 2130837556;
			
			// aapt resource value: 0x7f020035
			public const int abc_popup_background_mtrl_mult = 2130837557;
			
			// aapt resource value: 0x7f020036
			public const int abc_ratingbar_indicator_material = 2130837558;
			
			// aapt resource value: 0x7f020037
			public const int abc_ratingbar_material = 2130837559;
			
			// aapt resource value: 0x7f020038
			public const int abc_ratingbar_small_material = 2130837560;
			
			// aapt resource value: 0x7f020039
			public const int abc_scrubber_control_off_mtrl_alpha = 2130837561;
			
			// aapt resource value: 0x7f02003a
			public const int abc_scrubber_control_to_pressed_mtrl_000 = 2130837562;
			
			// aapt resource value: 0x7f02003b
			public const int abc_scrubber_control_to_pressed_mtrl_005 = 2130837563;
			
			// aapt resource value: 0x7f02003c
			public const int abc_scrubber_primary_mtrl_alpha = 2130837564;
			
			// aapt resource value: 0x7f02003d
			public const int abc_scrubber_track_mtrl_alpha = 2130837565;
			
			// aapt resource value: 0x7f02003e
			public const int abc_seekbar_thumb_material = 2130837566;
			
			// aapt resource value: 0x7f02003f
			public const int abc_seekbar_tick_mark_material = 2130837567;
			
			// aapt resource value: 0x7f020040
			public const int abc_seekbar_track_material = 2130837568;
			
			// aapt resource value: 0x7f020041
			public const int abc_spinner_mtrl_am_alpha = 2130837569;
			
			// aapt resource value: 0x7f020042
			public const int abc_spinner_textfield_background_material = 2130837570;
			
			// aapt resource value: 0x7f020043
			public const int abc_switch_thumb_material = 2130837571;
			
			// aapt resource value: 0x7f020044
			public const int abc_switch_track_mtrl_alpha = 2130837572;
			
			// aapt resource value: 0x7f020045
			public const int abc_tab_indicator_material = 2130837573;
			
			// aapt resource value: 0x7f020046
			public const int abc_tab_indicator_mtrl_alpha = 2130837574;
			
			// aapt resource value: 0x7f020047
			public const int abc_text_cursor_material = 2130837575;
			
			// aapt resource value: 0x7f020048
			public const int abc_text_select_handle_left_mtrl_dark = 2130837576;
			
			// aapt resource value: 0x7f020049
			public const int abc_text_select_handle_left_mtrl_light = 2130837577;
			
			// aapt resource value: 0x7f02004a
			public const int abc_text_select_handle_middle_mtrl_dark = 2130837578;
			
			// aapt resource value: 0x7f02004b
			public const int abc_text_select_handle_middle_mtrl_light = 2130837579;
			
			// aapt resource value: 0x7f02004c
			public const int abc_text_select_handle_right_mtrl_dark = 2130837580;
			
			// aapt resource value: 0x7f02004d
			public const int abc_text_select_handle_right_mtrl_light = 2130837581;
			
			// aapt resource value: 0x7f02004e
			public const int abc_textfield_activated_mtrl_alpha = 2130837582;
			
			// aapt resource value: 0x7f02004f
			public const int abc_textfield_default_mtrl_alpha = 2130837583;
			
			// aapt resource value: 0x7f020050
			public const int abc_textfield_search_activated_mtrl_alpha = 2130837584;
			
			// aapt resource value: 0x7f020051
			public const int abc_textfield_search_default_mtrl_alpha = 2130837585;
			
			// aapt resource value: 0x7f020052
			public const int abc_textfield_search_material = 2130837586;
			
			// aapt resource value: 0x7f020053
			public const int abc_vector_test = 2130837587;
			
			// aapt resource value: 0x7f020054
			public const int avd_hide_password = 2130837588;

			// aapt resource value: 0x7f0200c1
			public const int avd_hide_password_1 = 2130837697;

			// aapt resource value: 0x7f0200c2
			public const int avd_hide_password_2 = 2130837698;

			// aapt resource value: 0x7f0200c3
			public const int avd_hide_password_3 = 2130837699;

			// aapt resource value: 0x7f020055
			public const int avd_show_password = 2130837589;

			// aapt resource value: 0x7f0200c4
			public const int avd_show_password_1 = 2130837700;

			// aapt resource value: 0x7f0200c5
			public const int avd_show_password_2 = 2130837701;

			// aapt resource value: 0x7f0200c6
			public const int avd_show_password_3 = 2130837702;

			// aapt resource value: 0x7f020056
			public const int bar_back = 2130837590;
			
			// aapt resource value: 0x7f020057
			public const int bkgrd_color_button_border = 2130837591;
			
			// aapt resource value: 0x7f020058
			public const int Border = 2130837592;
			
			// aapt resource value: 0x7f020059
			public const int btCancel = 2130837593;
			
			// aapt resource value: 0x7f02005a
			public const int btn_annot_ellipse = 2130837594;
			
			// aapt resource value: 0x7f02005b
			public const int btn_annot_ink = 2130837595;
			
			// aapt resource value: 0x7f02005c
			public const int btn_annot_line = 2130837596;
			
			// aapt resource value: 0x7f02005d
			public const int btn_annot_note = 2130837597;
			
			// aapt resource value: 0x7f02005e
			public const int btn_annot_rect = 2130837598;
			
			// aapt resource value: 0x7f02005f
			public const int btn_back = 2130837599;
			
			// aapt resource value: 0x7f020060
			public const int btn_cancel = 2130837600;
			
			// aapt resource value: 0x7f020061
			public const int btn_done = 2130837601;
			
			// aapt resource value: 0x7f020062
			public const int btn_ink = 2130837602;
			
			// aapt resource value: 0x7f020063
			public const int btn_left = 2130837603;
			
			// aapt resource value: 0x7f020064
			public const int btn_outline = 2130837604;
			
			// aapt resource value: 0x7f020065
			public const int btn_perform = 2130837605;
			
			// aapt resource value: 0x7f020066
			public const int btn_print = 2130837606;
			
			// aapt resource value: 0x7f020067
			public const int btn_redo = 2130837607;
			
			// aapt resource value: 0x7f020068
			public const int btn_remove = 2130837608;
			
			// aapt resource value: 0x7f020069
			public const int btn_right = 2130837609;
			
			// aapt resource value: 0x7f02006a
			public const int btn_search = 2130837610;
			
			// aapt resource value: 0x7f02006b
			public const int btn_select = 2130837611;
			
			// aapt resource value: 0x7f02006c
			public const int btn_undo = 2130837612;
			
			// aapt resource value: 0x7f02006d
			public const int btn_view = 2130837613;
			
			// aapt resource value: 0x7f02006e
			public const int btn_view_dual = 2130837614;
			
			// aapt resource value: 0x7f02006f
			public const int btn_view_single = 2130837615;
			
			// aapt resource value: 0x7f020070
			public const int btn_view_vert = 2130837616;
			
			// aapt resource value: 0x7f020071
			public const int common_full_open_on_phone = 2130837617;
			
			// aapt resource value: 0x7f020072
			public const int common_google_signin_btn_icon_dark = 2130837618;
			
			// aapt resource value: 0x7f020073
			public const int common_google_signin_btn_icon_dark_focused = 2130837619;
			
			// aapt resource value: 0x7f020074
			public const int common_google_signin_btn_icon_dark_normal = 2130837620;
			
			// aapt resource value: 0x7f020075
			public const int common_google_signin_btn_icon_dark_normal_background = 2130837621;
			
			// aapt resource value: 0x7f020076
			public const int common_google_signin_btn_icon_disabled = 2130837622;
			
			// aapt resource value: 0x7f020077
			public const int common_google_signin_btn_icon_light = 2130837623;
			
			// aapt resource value: 0x7f020078
			public const int common_google_signin_btn_icon_light_focused = 2130837624;
			
			// aapt resource value: 0x7f020079
			public const int common_google_signin_btn_icon_light_normal = 2130837625;
			
			// aapt resource value: 0x7f02007a
			public const int common_google_signin_btn_icon_light_normal_background = 2130837626;
			
			// aapt resource value: 0x7f02007b
			public const int common_google_signin_btn_text_dark = 2130837627;
			
			// aapt resource value: 0x7f02007c
			public const int common_google_signin_btn_text_dark_focused = 2130837628;
			
			// aapt resource value: 0x7f02007d
			public const int common_google_signin_btn_text_dark_normal = 2130837629;
			
			// aapt resource value: 0x7f02007e
			public const int common_google_signin_btn_text_dark_normal_background = 2130837630;
			
			// aapt resource value: 0x7f02007f
			public const int common_google_signin_btn_text_disabled = 2130837631;
			
			// aapt resource value: 0x7f020080
			public const int common_google_signin_btn_text_light = 2130837632;
			
			// aapt resource value: 0x7f020081
			public const int common_google_signin_btn_text_light_focused = 2130837633;
			
			// aapt resource value: 0x7f020082
			public const int common_google_signin_btn_text_light_normal = 2130837634;
			
			// aapt resource value: 0x7f020083
			public const int common_google_signin_btn_text_light_normal_background = 2130837635;
			
			// aapt resource value: 0x7f020084
			public const int custom_seekbar = 2130837636;
			
			// aapt resource value: 0x7f020085
			public const int custom_thumb = 2130837637;
			
			// aapt resource value: 0x7f020086
			public const int design_bottom_navigation_item_background = 2130837638;
			
			// aapt resource value: 0x7f020087
			public const int design_fab_background = 2130837639;
			
			// aapt resource value: 0x7f020088
			public const int design_ic_visibility = 2130837640;
			
			// aapt resource value: 0x7f020089
			public const int design_ic_visibility_off = 2130837641;
			
			// aapt resource value: 0x7f02008a
			public const int design_password_eye = 2130837642;
			
			// aapt resource value: 0x7f02008b
			public const int design_snackbar_background = 2130837643;
			
			// aapt resource value: 0x7f02008c
			public const int file03 = 2130837644;
			
			// aapt resource value: 0x7f02008d
			public const int folder0 = 2130837645;
			
			// aapt resource value: 0x7f02008e
			public const int folder1 = 2130837646;
			
			// aapt resource value: 0x7f02008f
			public const int folder2 = 2130837647;
			
			// aapt resource value: 0x7f020090
			public const int font_size_button_border = 2130837648;
			
			// aapt resource value: 0x7f020091
			public const int googleg_disabled_color_18 = 2130837649;
			
			// aapt resource value: 0x7f020092
			public const int googleg_standard_color_18 = 2130837650;
			
			// aapt resource value: 0x7f020093
			public const int ic_action_share = 2130837651;
			
			// aapt resource value: 0x7f020094
			public const int ic_arrow_back = 2130837652;
			
			// aapt resource value: 0x7f020095
			public const int ic_close_black_24dp = 2130837653;
			
			// aapt resource value: 0x7f020096
			public const int ic_delete_black_24dp = 2130837654;
			
			// aapt resource value: 0x7f020097
			public const int ic_launcher = 2130837655;
			
			// aapt resource value: 0x7f020098
			public const int ic_mtrl_chip_checked_black = 2130837656;
			
			// aapt resource value: 0x7f020099
			public const int ic_mtrl_chip_checked_circle = 2130837657;
			
			// aapt resource value: 0x7f02009a
			public const int ic_mtrl_chip_close_circle = 2130837658;
			
			// aapt resource value: 0x7f02009b
			public const int ic_play_arrow_black_24dp = 2130837659;
			
			// aapt resource value: 0x7f02009c
			public const int Icon = 2130837660;
			
			// aapt resource value: 0x7f02009d
			public const int init_splash = 2130837661;
			
			// aapt resource value: 0x7f02009e
			public const int menu_back = 2130837662;
			
			// aapt resource value: 0x7f02009f
			public const int mtrl_snackbar_background = 2130837663;
			
			// aapt resource value: 0x7f0200a0
			public const int mtrl_tabs_default_indicator = 2130837664;
			
			// aapt resource value: 0x7f0200a1
			public const int navigation_empty_icon = 2130837665;
			
			// aapt resource value: 0x7f0200a2
			public const int notification_action_background = 2130837666;
			
			// aapt resource value: 0x7f0200a3
			public const int notification_bg = 2130837667;
			
			// aapt resource value: 0x7f0200a4
			public const int notification_bg_low = 2130837668;
			
			// aapt resource value: 0x7f0200a5
			public const int notification_bg_low_normal = 2130837669;
			
			// aapt resource value: 0x7f0200a6
			public const int notification_bg_low_pressed = 2130837670;
			
			// aapt resource value: 0x7f0200a7
			public const int notification_bg_normal = 2130837671;
			
			// aapt resource value: 0x7f0200a8
			public const int notification_bg_normal_pressed = 2130837672;
			
			// aapt resource value: 0x7f0200a9
			public const int notification_icon_background = 2130837673;
			
			// aapt resource value: 0x7f0200bf
			public const int notification_template_icon_bg = 2130837695;
			
			// aapt resource value: 0x7f0200c0
			public const int notification_template_icon_low_bg = 2130837696;
			
			// aapt resource value: 0x7f0200aa
			public const int notification_tile_bg = 2130837674;
			
			// aapt resource value: 0x7f0200ab
			public const int notify_panel_notification_icon_bg = 2130837675;
			
			// aapt resource value: 0x7f0200ac
			public const int pdf_custom_stamp = 2130837676;
			
			// aapt resource value: 0x7f0200ad
			public const int popover_arrow_down = 2130837677;
			
			// aapt resource value: 0x7f0200ae
			public const int popover_arrow_left = 2130837678;
			
			// aapt resource value: 0x7f0200af
			public const int popover_arrow_right = 2130837679;
			
			// aapt resource value: 0x7f0200b0
			public const int popover_arrow_up = 2130837680;
			
			// aapt resource value: 0x7f0200b1
			public const int popover_background = 2130837681;
			
			// aapt resource value: 0x7f0200b2
			public const int pt_end = 2130837682;
			
			// aapt resource value: 0x7f0200b3
			public const int pt_start = 2130837683;
			
			// aapt resource value: 0x7f0200b4
			public const int reader_icon_sectionsx = 2130837684;
			
			// aapt resource value: 0x7f0200b5
			public const int rounded_button = 2130837685;
			
			// aapt resource value: 0x7f0200b6
			public const int rounded_progress_container = 2130837686;
			
			// aapt resource value: 0x7f0200b7
			public const int splash = 2130837687;
			
			// aapt resource value: 0x7f0200b8
			public const int tooltip_frame_dark = 2130837688;
			
			// aapt resource value: 0x7f0200b9
			public const int tooltip_frame_light = 2130837689;
			
			// aapt resource value: 0x7f0200ba
			public const int video_collapse = 2130837690;
			
			// aapt resource value: 0x7f0200bb
			public const int video_expand = 2130837691;
			
			// aapt resource value: 0x7f0200bc
			public const int video_pause = 2130837692;
			
			// aapt resource value: 0x7f0200bd
			public const int video_play = 2130837693;
			
			// aapt resource value: 0x7f0200be
			public const int video_seek_bar = 2130837694;
			
			static Drawable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable() {
			}
		}
		
		public partial class Id {
						
			// aapt resource value: 0x7f0e0043
			public const int ALT = 2131624003;
			
			// aapt resource value: 0x7f0e0044
			public const int CTRL = 2131624004;
			
			// aapt resource value: 0x7f0e0114
			public const int ContentText = 2131624212;
			
			// aapt resource value: 0x7f0e0045
			public const int FUNCTION = 2131624005;
			
			// aapt resource value: 0x7f0e0046
			public const int META = 2131624006;
			
			// aapt resource value: 0x7f0e0024
			public const int MvvmCrossTagId = 2131623972;
			
			// aapt resource value: 0x7f0e0025
			public const int MvxBindingTagUnique = 2131623973;
			
			// aapt resource value: 0x7f0e0140
			public const int NoConnectionMessage = 2131624256;
			
			// aapt resource value: 0x7f0e013f
			public const int PageDownloadMessage = 2131624255;
			
			// aapt resource value: 0x7f0e0141
			public const int PageDownloadProgressBar = 2131624257;
			
			// aapt resource value: 0x7f0e013e
			public const int ProgressContainer = 2131624254;
			
			// aapt resource value: 0x7f0e0047
			public const int SHIFT = 2131624007;
			
			// aapt resource value: 0x7f0e0048
			public const int SYM = 2131624008;
			
			// aapt resource value: 0x7f0e0113
			public const int SelectedText = 2131624211;
			
			// aapt resource value: 0x7f0e017f
			public const int SplashImageView = 2131624319;
			
			// aapt resource value: 0x7f0e0171
			public const int VideoControls = 2131624305;
			
			// aapt resource value: 0x7f0e0172
			public const int VideoControlsBar = 2131624306;
			
			// aapt resource value: 0x7f0e0176
			public const int VideoControlsDurantion = 2131624310;
			
			// aapt resource value: 0x7f0e0174
			public const int VideoControlsElapsed = 2131624308;
			
			// aapt resource value: 0x7f0e0177
			public const int VideoControlsFullscreen = 2131624311;
			
			// aapt resource value: 0x7f0e0175
			public const int VideoControlsSeekBar = 2131624309;
			
			// aapt resource value: 0x7f0e0173
			public const int VideoPlay = 2131624307;
			
			// aapt resource value: 0x7f0e0184
			public const int VideoSeekBarBackground = 2131624324;
			
			// aapt resource value: 0x7f0e0186
			public const int VideoSeekBarProgress = 2131624326;
			
			// aapt resource value: 0x7f0e0185
			public const int VideoSeekBarSecondaryProgress = 2131624325;
			
			// aapt resource value: 0x7f0e012b
			public const int action0 = 2131624235;
			
			// aapt resource value: 0x7f0e00a2
			public const int action_bar = 2131624098;
			
			// aapt resource value: 0x7f0e0001
			public const int action_bar_activity_content = 2131623937;
			
			// aapt resource value: 0x7f0e00a1
			public const int action_bar_container = 2131624097;
			
			// aapt resource value: 0x7f0e009d
			public const int action_bar_root = 2131624093;
			
			// aapt resource value: 0x7f0e0002
			public const int action_bar_spinner = 2131623938;
			
			// aapt resource value: 0x7f0e007f
			public const int action_bar_subtitle = 2131624063;
			
			// aapt resource value: 0x7f0e007e
			public const int action_bar_title = 2131624062;
			
			// aapt resource value: 0x7f0e0128
			public const int action_container = 2131624232;
			
			// aapt resource value: 0x7f0e00a3
			public const int action_context_bar = 2131624099;
			
			// aapt resource value: 0x7f0e012f
			public const int action_divider = 2131624239;
			
			// aapt resource value: 0x7f0e0129
			public const int action_image = 2131624233;
			
			// aapt resource value: 0x7f0e0003
			public const int action_menu_divider = 2131623939;
			
			// aapt resource value: 0x7f0e0004
			public const int action_menu_presenter = 2131623940;
			
			// aapt resource value: 0x7f0e009f
			public const int action_mode_bar = 2131624095;
			
			// aapt resource value: 0x7f0e009e
			public const int action_mode_bar_stub = 2131624094;
			
			// aapt resource value: 0x7f0e0080
			public const int action_mode_close_button = 2131624064;
			
			// aapt resource value: 0x7f0e012a
			public const int action_text = 2131624234;
			
			// aapt resource value: 0x7f0e0138
			public const int actions = 2131624248;
			
			// aapt resource value: 0x7f0e0081
			public const int activity_chooser_view_content = 2131624065;
			
			// aapt resource value: 0x7f0e0038
			public const int @add = 2131623992;
			
			// aapt resource value: 0x7f0e0026
			public const int adjust_height = 2131623974;
			
			// aapt resource value: 0x7f0e0027
			public const int adjust_width = 2131623975;
			
			// aapt resource value: 0x7f0e0094
			public const int alertTitle = 2131624084;
			
			// aapt resource value: 0x7f0e006d
			public const int all = 2131624045;
			
			// aapt resource value: 0x7f0e0049
			public const int always = 2131624009;
			
			// aapt resource value: 0x7f0e0159
			public const int annotPageImage = 2131624281;
			
			// aapt resource value: 0x7f0e014a
			public const int annot_combo = 2131624266;
			
			// aapt resource value: 0x7f0e014c
			public const int annot_text = 2131624268;
			
			// aapt resource value: 0x7f0e0125
			public const int annotationContent = 2131624229;
			
			// aapt resource value: 0x7f0e00dc
			public const int appTitle = 2131624156;
			
			// aapt resource value: 0x7f0e007a
			public const int @async = 2131624058;
			
			// aapt resource value: 0x7f0e002c
			public const int auto = 2131623980;
			
			// aapt resource value: 0x7f0e015b
			public const int backImage = 2131624283;
			
			// aapt resource value: 0x7f0e0181
			public const int back_shelf = 2131624321;
			
			// aapt resource value: 0x7f0e0076
			public const int barrier = 2131624054;
			
			// aapt resource value: 0x7f0e0040
			public const int beginning = 2131624000;
			
			// aapt resource value: 0x7f0e0106
			public const int blackBackgroundButton = 2131624198;
			
			// aapt resource value: 0x7f0e007b
			public const int blocking = 2131624059;
			
			// aapt resource value: 0x7f0e004e
			public const int bottom = 2131624014;
			
			// aapt resource value: 0x7f0e00d7
			public const int browser_actions_header_text = 2131624151;
			
			// aapt resource value: 0x7f0e00d9
			public const int browser_actions_menu_item_icon = 2131624153;
			
			// aapt resource value: 0x7f0e00da
			public const int browser_actions_menu_item_text = 2131624154;
			
			// aapt resource value: 0x7f0e00d8
			public const int browser_actions_menu_items = 2131624152;
			
			// aapt resource value: 0x7f0e00d6
			public const int browser_actions_menu_view = 2131624150;
			
			// aapt resource value: 0x7f0e010f
			public const int btiDelete = 2131624207;
			
			// aapt resource value: 0x7f0e0116
			public const int btnColor1 = 2131624214;
			
			// aapt resource value: 0x7f0e0117
			public const int btnColor2 = 2131624215;
			
			// aapt resource value: 0x7f0e0118
			public const int btnColor3 = 2131624216;
			
			// aapt resource value: 0x7f0e0119
			public const int btnColor4 = 2131624217;
			
			// aapt resource value: 0x7f0e011a
			public const int btnColor5 = 2131624218;
			
			// aapt resource value: 0x7f0e0111
			public const int btnSave = 2131624209;
			
			// aapt resource value: 0x7f0e0110
			public const int btnShare = 2131624208;
			
			// aapt resource value: 0x7f0e00cb
			public const int btn_annot = 2131624139;
			
			// aapt resource value: 0x7f0e00c7
			public const int btn_annot_ink = 2131624135;
			
			// aapt resource value: 0x7f0e00c4
			public const int btn_annot_line = 2131624132;
			
			// aapt resource value: 0x7f0e00c8
			public const int btn_annot_note = 2131624136;
			
			// aapt resource value: 0x7f0e00c6
			public const int btn_annot_oval = 2131624134;
			
			// aapt resource value: 0x7f0e00c3
			public const int btn_annot_rect = 2131624131;
			
			// aapt resource value: 0x7f0e00c5
			public const int btn_annot_stamp = 2131624133;
			
			// aapt resource value: 0x7f0e00bf
			public const int btn_back = 2131624127;
			
			// aapt resource value: 0x7f0e00c0
			public const int btn_edit = 2131624128;
			
			// aapt resource value: 0x7f0e00ca
			public const int btn_find = 2131624138;
			
			// aapt resource value: 0x7f0e011c
			public const int btn_goto = 2131624220;
			
			// aapt resource value: 0x7f0e00d2
			public const int btn_left = 2131624146;
			
			// aapt resource value: 0x7f0e00cd
			public const int btn_outline = 2131624141;
			
			// aapt resource value: 0x7f0e00c1
			public const int btn_perform = 2131624129;
			
			// aapt resource value: 0x7f0e00d0
			public const int btn_print = 2131624144;
			
			// aapt resource value: 0x7f0e00cf
			public const int btn_redo = 2131624143;
			
			// aapt resource value: 0x7f0e00c2
			public const int btn_remove = 2131624130;
			
			// aapt resource value: 0x7f0e00d1
			public const int btn_right = 2131624145;
			
			// aapt resource value: 0x7f0e00cc
			public const int btn_select = 2131624140;
			
			// aapt resource value: 0x7f0e00ce
			public const int btn_undo = 2131624142;
			
			// aapt resource value: 0x7f0e00c9
			public const int btn_view = 2131624137;
			
			// aapt resource value: 0x7f0e0126
			public const int buttonDelete = 2131624230;
			
			// aapt resource value: 0x7f0e0087
			public const int buttonPanel = 2131624071;
			
			// aapt resource value: 0x7f0e0127
			public const int buttonSave = 2131624231;
			
			// aapt resource value: 0x7f0e012c
			public const int cancel_action = 2131624236;
			
			// aapt resource value: 0x7f0e0056
			public const int center = 2131624022;
			
			// aapt resource value: 0x7f0e005a
			public const int center_horizontal = 2131624026;
			
			// aapt resource value: 0x7f0e005b
			public const int center_vertical = 2131624027;
			
			// aapt resource value: 0x7f0e0077
			public const int chains = 2131624055;
			
			// aapt resource value: 0x7f0e009b
			public const int checkbox = 2131624091;
			
			// aapt resource value: 0x7f0e00fb
			public const int chk_show = 2131624187;
			
			// aapt resource value: 0x7f0e0134
			public const int chronometer = 2131624244;
			
			// aapt resource value: 0x7f0e006a
			public const int clip_horizontal = 2131624042;
			
			// aapt resource value: 0x7f0e006b
			public const int clip_vertical = 2131624043;
			
			// aapt resource value: 0x7f0e00b5
			public const int closeButton = 2131624117;
			
			// aapt resource value: 0x7f0e004a
			public const int collapseActionView = 2131624010;
			
			// aapt resource value: 0x7f0e00bc
			public const int color = 2131624124;
			
			// aapt resource value: 0x7f0e0160
			public const int colorOptions = 2131624288;
			
			// aapt resource value: 0x7f0e0112
			public const int colorView = 2131624210;
			
			// aapt resource value: 0x7f0e00de
			public const int compilation = 2131624158;
			
			// aapt resource value: 0x7f0e00e0
			public const int configuration = 2131624160;
			
			// aapt resource value: 0x7f0e00e8
			public const int container = 2131624168;
			
			// aapt resource value: 0x7f0e00e4
			public const int containerPagesIcon = 2131624164;
			
			// aapt resource value: 0x7f0e0097
			public const int content = 2131624087;
			
			// aapt resource value: 0x7f0e015a
			public const int contentImage = 2131624282;
			
			// aapt resource value: 0x7f0e008a
			public const int contentPanel = 2131624074;
			
			// aapt resource value: 0x7f0e00e9
			public const int coordinator = 2131624169;
			
			// aapt resource value: 0x7f0e010b
			public const int courierNewCheckmark = 2131624203;
			
			// aapt resource value: 0x7f0e010c
			public const int courierNewFontButton = 2131624204;
			
			// aapt resource value: 0x7f0e0142
			public const int curl_view = 2131624258;
			
			// aapt resource value: 0x7f0e0091
			public const int custom = 2131624081;
			
			// aapt resource value: 0x7f0e0090
			public const int customPanel = 2131624080;
			
			// aapt resource value: 0x7f0e002d
			public const int dark = 2131623981;
			
			// aapt resource value: 0x7f0e00a0
			public const int decor_content_parent = 2131624096;
			
			// aapt resource value: 0x7f0e0102
			public const int decreaseFontButton = 2131624194;
			
			// aapt resource value: 0x7f0e0084
			public const int default_activity_button = 2131624068;
			
			// aapt resource value: 0x7f0e00eb
			public const int design_bottom_sheet = 2131624171;
			
			// aapt resource value: 0x7f0e00f0
			public const int design_menu_item_action_area = 2131624176;
			
			// aapt resource value: 0x7f0e00ef
			public const int design_menu_item_action_area_stub = 2131624175;
			
			// aapt resource value: 0x7f0e00ee
			public const int design_menu_item_text = 2131624174;
			
			// aapt resource value: 0x7f0e00ed
			public const int design_navigation_view = 2131624173;
			
			// aapt resource value: 0x7f0e0078
			public const int dimensions = 2131624056;
			
			// aapt resource value: 0x7f0e0079
			public const int direct = 2131624057;
			
			// aapt resource value: 0x7f0e0032
			public const int disableHome = 2131623986;
			
			// aapt resource value: 0x7f0e00f9
			public const int dlg_input = 2131624185;
			
			// aapt resource value: 0x7f0e00f3
			public const int dlg_show_note = 2131624179;
			
			// aapt resource value: 0x7f0e00a4
			public const int edit_query = 2131624100;
			
			// aapt resource value: 0x7f0e0123
			public const int editionThumb = 2131624227;
			
			// aapt resource value: 0x7f0e0124
			public const int editionTitle = 2131624228;
			
			// aapt resource value: 0x7f0e0041
			public const int end = 2131624001;
			
			// aapt resource value: 0x7f0e013a
			public const int end_padder = 2131624250;
			
			// aapt resource value: 0x7f0e0050
			public const int enterAlways = 2131624016;
			
			// aapt resource value: 0x7f0e0051
			public const int enterAlwaysCollapsed = 2131624017;
			
			// aapt resource value: 0x7f0e015f
			public const int eraserImage = 2131624287;
			
			// aapt resource value: 0x7f0e0052
			public const int exitUntilCollapsed = 2131624018;
			
			// aapt resource value: 0x7f0e0082
			public const int expand_activities_button = 2131624066;
			
			// aapt resource value: 0x7f0e009a
			public const int expanded_menu = 2131624090;
			
			// aapt resource value: 0x7f0e0067
			public const int fill = 2131624039;
			
			// aapt resource value: 0x7f0e006c
			public const int fill_horizontal = 2131624044;
			
			// aapt resource value: 0x7f0e005c
			public const int fill_vertical = 2131624028;
			
			// aapt resource value: 0x7f0e0068
			public const int filled = 2131624040;
			
			// aapt resource value: 0x7f0e0065
			public const int @fixed = 2131624037;
			
			// aapt resource value: 0x7f0e0115
			public const int footer = 2131624213;
			
			// aapt resource value: 0x7f0e007c
			public const int forever = 2131624060;
			
			// aapt resource value: 0x7f0e00dd
			public const int framework = 2131624157;
			
			// aapt resource value: 0x7f0e00e2
			public const int generic_master_container = 2131624162;
			
			// aapt resource value: 0x7f0e000a
			public const int ghost_view = 2131623946;
			
			// aapt resource value: 0x7f0e006e
			public const int gone = 2131624046;
			
			// aapt resource value: 0x7f0e00db
			public const int gridView = 2131624155;
			
			// aapt resource value: 0x7f0e0170
			public const int gridViewThumbs = 2131624304;
			
			// aapt resource value: 0x7f0e0096
			public const int group_divider = 2131624086;
			
			// aapt resource value: 0x7f0e0107
			public const int helveticaCheckmark = 2131624199;
			
			// aapt resource value: 0x7f0e0108
			public const int helveticaFontButton = 2131624200;
			
			// aapt resource value: 0x7f0e0148
			public const int highlight = 2131624264;
			
			// aapt resource value: 0x7f0e0005
			public const int home = 2131623941;
			
			// aapt resource value: 0x7f0e0033
			public const int homeAsUp = 2131623987;
			
			// aapt resource value: 0x7f0e0086
			public const int icon = 2131624070;
			
			// aapt resource value: 0x7f0e0139
			public const int icon_group = 2131624249;
			
			// aapt resource value: 0x7f0e0029
			public const int icon_only = 2131623977;
			
			// aapt resource value: 0x7f0e004b
			public const int ifRoom = 2131624011;
			
			// aapt resource value: 0x7f0e0083
			public const int image = 2131624067;
			
			// aapt resource value: 0x7f0e00b6
			public const int imageLeft = 2131624118;
			
			// aapt resource value: 0x7f0e00b7
			public const int imageRight = 2131624119;
			
			// aapt resource value: 0x7f0e014e
			public const int imageView1 = 2131624270;
			
			// aapt resource value: 0x7f0e0150
			public const int imageView2 = 2131624272;
			
			// aapt resource value: 0x7f0e0152
			public const int imageView3 = 2131624274;
			
			// aapt resource value: 0x7f0e00e5
			public const int imgLogo = 2131624165;
			
			// aapt resource value: 0x7f0e0103
			public const int increaseFontButton = 2131624195;
			
			// aapt resource value: 0x7f0e0135
			public const int info = 2131624245;
			
			// aapt resource value: 0x7f0e006f
			public const int invisible = 2131624047;
			
			// aapt resource value: 0x7f0e007d
			public const int italic = 2131624061;
			
			// aapt resource value: 0x7f0e0000
			public const int item_touch_helper_previous_elevation = 2131623936;
			
			// aapt resource value: 0x7f0e00f6
			public const int lab_content = 2131624182;
			
			// aapt resource value: 0x7f0e00d5
			public const int lab_page = 2131624149;
			
			// aapt resource value: 0x7f0e00f4
			public const int lab_subj = 2131624180;
			
			// aapt resource value: 0x7f0e0057
			public const int labeled = 2131624023;
			
			// aapt resource value: 0x7f0e00e7
			public const int largeLabel = 2131624167;
			
			// aapt resource value: 0x7f0e014b
			public const int lay_root = 2131624267;
			
			// aapt resource value: 0x7f0e005d
			public const int left = 2131624029;
			
			// aapt resource value: 0x7f0e0163
			public const int level1 = 2131624291;
			
			// aapt resource value: 0x7f0e0164
			public const int level2 = 2131624292;
			
			// aapt resource value: 0x7f0e0165
			public const int level3 = 2131624293;
			
			// aapt resource value: 0x7f0e0166
			public const int level4 = 2131624294;
			
			// aapt resource value: 0x7f0e0167
			public const int level5 = 2131624295;
			
			// aapt resource value: 0x7f0e0168
			public const int level6 = 2131624296;
			
			// aapt resource value: 0x7f0e002e
			public const int light = 2131623982;
			
			// aapt resource value: 0x7f0e001c
			public const int line1 = 2131623964;
			
			// aapt resource value: 0x7f0e001d
			public const int line3 = 2131623965;
			
			// aapt resource value: 0x7f0e0178
			public const int linearContainer = 2131624312;
			
			// aapt resource value: 0x7f0e002f
			public const int listMode = 2131623983;
			
			// aapt resource value: 0x7f0e0085
			public const int list_item = 2131624069;
			
			// aapt resource value: 0x7f0e00f8
			public const int lst_outline = 2131624184;
			
			// aapt resource value: 0x7f0e017e
			public const int mainLayout = 2131624318;
			
			// aapt resource value: 0x7f0e0153
			public const int mainScrollView = 2131624275;
			
			// aapt resource value: 0x7f0e015e
			public const int markImage = 2131624286;
			
			// aapt resource value: 0x7f0e0183
			public const int masked = 2131624323;
			
			// aapt resource value: 0x7f0e011f
			public const int masterContainer = 2131624223;
			
			// aapt resource value: 0x7f0e017d
			public const int masterLayout = 2131624317;
			
			// aapt resource value: 0x7f0e012e
			public const int media_actions = 2131624238;
			
			// aapt resource value: 0x7f0e011d
			public const int menuDrawerLayout = 2131624221;
			
			// aapt resource value: 0x7f0e0122
			public const int menuHeaderBackground = 2131624226;
			
			// aapt resource value: 0x7f0e00b1
			public const int message = 2131624113;
			
			// aapt resource value: 0x7f0e0042
			public const int middle = 2131624002;
			
			// aapt resource value: 0x7f0e0062
			public const int mini = 2131624034;
			
			// aapt resource value: 0x7f0e0161
			public const int moveImage = 2131624289;
			
			// aapt resource value: 0x7f0e0014
			public const int mtrl_child_content_container = 2131623956;
			
			// aapt resource value: 0x7f0e0015
			public const int mtrl_internal_children_alpha_tag = 2131623957;
			
			// aapt resource value: 0x7f0e0039
			public const int multiply = 2131623993;
			
			// aapt resource value: 0x7f0e0120
			public const int nav_view = 2131624224;
			
			// aapt resource value: 0x7f0e00ec
			public const int navigation_header_container = 2131624172;
			
			// aapt resource value: 0x7f0e004c
			public const int never = 2131624012;
			
			// aapt resource value: 0x7f0e0180
			public const int next_chapter = 2131624320;
			
			// aapt resource value: 0x7f0e0028
			public const int none = 2131623976;
			
			// aapt resource value: 0x7f0e0030
			public const int normal = 2131623984;
			
			// aapt resource value: 0x7f0e0149
			public const int note = 2131624265;
			
			// aapt resource value: 0x7f0e00bb
			public const int note_btn_remove = 2131624123;
			
			// aapt resource value: 0x7f0e00ba
			public const int note_btn_view = 2131624122;
			
			// aapt resource value: 0x7f0e00b9
			public const int note_page_label = 2131624121;
			
			// aapt resource value: 0x7f0e0137
			public const int notification_background = 2131624247;
			
			// aapt resource value: 0x7f0e0131
			public const int notification_main_column = 2131624241;
			
			// aapt resource value: 0x7f0e0130
			public const int notification_main_column_container = 2131624240;
			
			// aapt resource value: 0x7f0e0069
			public const int outline = 2131624041;
			
			// aapt resource value: 0x7f0e0074
			public const int packed = 2131624052;
			
			// aapt resource value: 0x7f0e00b4
			public const int pageChoiceContainer = 2131624116;
			
			// aapt resource value: 0x7f0e00b3
			public const int pageChoiceMask = 2131624115;
			
			// aapt resource value: 0x7f0e013c
			public const int pageImage = 2131624252;
			
			// aapt resource value: 0x7f0e00e3
			public const int pageListContainer = 2131624163;
			
			// aapt resource value: 0x7f0e013d
			public const int pageTitle = 2131624253;
			
			// aapt resource value: 0x7f0e0060
			public const int parallax = 2131624032;
			
			// aapt resource value: 0x7f0e0070
			public const int parent = 2131624048;
			
			// aapt resource value: 0x7f0e0089
			public const int parentPanel = 2131624073;
			
			// aapt resource value: 0x7f0e000b
			public const int parent_matrix = 2131623947;
			
			// aapt resource value: 0x7f0e0147
			public const int pdf_nav = 2131624263;
			
			// aapt resource value: 0x7f0e0143
			public const int pdf_pager = 2131624259;
			
			// aapt resource value: 0x7f0e0144
			public const int pdf_view = 2131624260;
			
			// aapt resource value: 0x7f0e015d
			public const int penImage = 2131624285;
			
			// aapt resource value: 0x7f0e0071
			public const int percent = 2131624049;
			
			// aapt resource value: 0x7f0e0061
			public const int pin = 2131624033;
			
			// aapt resource value: 0x7f0e0155
			public const int price = 2131624277;
			
			// aapt resource value: 0x7f0e0158
			public const int productCategory = 2131624280;
			
			// aapt resource value: 0x7f0e0154
			public const int productsList = 2131624276;
			
			// aapt resource value: 0x7f0e0145
			public const int progress = 2131624261;
			
			// aapt resource value: 0x7f0e017a
			public const int progressBar1 = 2131624314;
			
			// aapt resource value: 0x7f0e017c
			public const int progressMessage = 2131624316;
			
			// aapt resource value: 0x7f0e0006
			public const int progress_circular = 2131623942;
			
			// aapt resource value: 0x7f0e0007
			public const int progress_horizontal = 2131623943;
			
			// aapt resource value: 0x7f0e00fd
			public const int rad_copy = 2131624189;
			
			// aapt resource value: 0x7f0e00fc
			public const int rad_group = 2131624188;
			
			// aapt resource value: 0x7f0e00fe
			public const int rad_highlight = 2131624190;
			
			// aapt resource value: 0x7f0e0101
			public const int rad_squiggly = 2131624193;
			
			// aapt resource value: 0x7f0e0100
			public const int rad_strikeout = 2131624192;
			
			// aapt resource value: 0x7f0e00ff
			public const int rad_underline = 2131624191;
			
			// aapt resource value: 0x7f0e009c
			public const int radio = 2131624092;
			
			// aapt resource value: 0x7f0e0121
			public const int cyriLiaIcon = 2131624225;
			
			// aapt resource value: 0x7f0e00bd
			public const int referenceContent = 2131624125;
			
			// aapt resource value: 0x7f0e016c
			public const int relative_container = 2131624300;
			
			// aapt resource value: 0x7f0e00b8
			public const int resultButton = 2131624120;
			
			// aapt resource value: 0x7f0e005e
			public const int right = 2131624030;
			
			// aapt resource value: 0x7f0e0136
			public const int right_icon = 2131624246;
			
			// aapt resource value: 0x7f0e0132
			public const int right_side = 2131624242;
			
			// aapt resource value: 0x7f0e000c
			public const int save_image_matrix = 2131623948;
			
			// aapt resource value: 0x7f0e000d
			public const int save_non_transition_alpha = 2131623949;
			
			// aapt resource value: 0x7f0e000e
			public const int save_scale_type = 2131623950;
			
			// aapt resource value: 0x7f0e003a
			public const int screen = 2131623994;
			
			// aapt resource value: 0x7f0e0053
			public const int scroll = 2131624019;
			
			// aapt resource value: 0x7f0e008f
			public const int scrollIndicatorDown = 2131624079;
			
			// aapt resource value: 0x7f0e008b
			public const int scrollIndicatorUp = 2131624075;
			
			// aapt resource value: 0x7f0e008c
			public const int scrollView = 2131624076;
			
			// aapt resource value: 0x7f0e0066
			public const int scrollable = 2131624038;
			
			// aapt resource value: 0x7f0e0162
			public const int searchContent = 2131624290;
			
			// aapt resource value: 0x7f0e00a6
			public const int search_badge = 2131624102;
			
			// aapt resource value: 0x7f0e00a5
			public const int search_bar = 2131624101;
			
			// aapt resource value: 0x7f0e00a7
			public const int search_button = 2131624103;
			
			// aapt resource value: 0x7f0e00ac
			public const int search_close_btn = 2131624108;
			
			// aapt resource value: 0x7f0e00a8
			public const int search_edit_frame = 2131624104;
			
			// aapt resource value: 0x7f0e00ae
			public const int search_go_btn = 2131624110;
			
			// aapt resource value: 0x7f0e00a9
			public const int search_mag_icon = 2131624105;
			
			// aapt resource value: 0x7f0e00aa
			public const int search_plate = 2131624106;
			
			// aapt resource value: 0x7f0e00ab
			public const int search_src_text = 2131624107;
			
			// aapt resource value: 0x7f0e00af
			public const int search_voice_btn = 2131624111;
			
			// aapt resource value: 0x7f0e0169
			public const int seekBar = 2131624297;
			
			// aapt resource value: 0x7f0e00d4
			public const int seek_page = 2131624148;
			
			// aapt resource value: 0x7f0e00b0
			public const int select_dialog_listview = 2131624112;
			
			// aapt resource value: 0x7f0e0058
			public const int selected = 2131624024;
			
			// aapt resource value: 0x7f0e0105
			public const int sepiaBackgroundButton = 2131624197;
			
			// aapt resource value: 0x7f0e00df
			public const int servicesTitle = 2131624159;
			
			// aapt resource value: 0x7f0e0098
			public const int shortcut = 2131624088;
			
			// aapt resource value: 0x7f0e0034
			public const int showCustom = 2131623988;
			
			// aapt resource value: 0x7f0e0035
			public const int showHome = 2131623989;
			
			// aapt resource value: 0x7f0e0036
			public const int showTitle = 2131623990;
			
			// aapt resource value: 0x7f0e00e6
			public const int smallLabel = 2131624166;
			
			// aapt resource value: 0x7f0e0016
			public const int snackbar_action = 2131623958;
			
			// aapt resource value: 0x7f0e0017
			public const int snackbar_text = 2131623959;
			
			// aapt resource value: 0x7f0e0054
			public const int snap = 2131624020;
			
			// aapt resource value: 0x7f0e0055
			public const int snapMargins = 2131624021;
			
			// aapt resource value: 0x7f0e0088
			public const int spacer = 2131624072;
			
			// aapt resource value: 0x7f0e016e
			public const int spinnerThumbDroid = 2131624302;
			
			// aapt resource value: 0x7f0e0008
			public const int split_action_bar = 2131623944;
			
			// aapt resource value: 0x7f0e0072
			public const int spread = 2131624050;
			
			// aapt resource value: 0x7f0e0075
			public const int spread_inside = 2131624053;
			
			// aapt resource value: 0x7f0e003b
			public const int src_atop = 2131623995;
			
			// aapt resource value: 0x7f0e003c
			public const int src_in = 2131623996;
			
			// aapt resource value: 0x7f0e003d
			public const int src_over = 2131623997;
			
			// aapt resource value: 0x7f0e002a
			public const int standard = 2131623978;
			
			// aapt resource value: 0x7f0e005f
			public const int start = 2131624031;
			
			// aapt resource value: 0x7f0e0157
			public const int status = 2131624279;
			
			// aapt resource value: 0x7f0e0179
			public const int statusLayout = 2131624313;
			
			// aapt resource value: 0x7f0e017b
			public const int statusMessage = 2131624315;
			
			// aapt resource value: 0x7f0e012d
			public const int status_bar_latest_event_content = 2131624237;
			
			// aapt resource value: 0x7f0e0064
			public const int stretch = 2131624036;
			
			// aapt resource value: 0x7f0e0099
			public const int submenuarrow = 2131624089;
			
			// aapt resource value: 0x7f0e00ad
			public const int submit_area = 2131624109;
			
			// aapt resource value: 0x7f0e0156
			public const int subsPeriod = 2131624278;
			
			// aapt resource value: 0x7f0e016a
			public const int summary_text = 2131624298;
			
			// aapt resource value: 0x7f0e0031
			public const int tabMode = 2131623985;
			
			// aapt resource value: 0x7f0e001e
			public const int tag_transition_group = 2131623966;
			
			// aapt resource value: 0x7f0e001f
			public const int tag_unhandled_key_event_manager = 2131623967;
			
			// aapt resource value: 0x7f0e0020
			public const int tag_unhandled_key_listeners = 2131623968;
			
			// aapt resource value: 0x7f0e00e1
			public const int template1 = 2131624161;
			
			// aapt resource value: 0x7f0e0021
			public const int text = 2131623969;
			
			// aapt resource value: 0x7f0e0022
			public const int text2 = 2131623970;
			
			// aapt resource value: 0x7f0e008e
			public const int textSpacerNoButtons = 2131624078;
			
			// aapt resource value: 0x7f0e008d
			public const int textSpacerNoTitle = 2131624077;
			
			// aapt resource value: 0x7f0e0063
			public const int textStart = 2131624035;
			
			// aapt resource value: 0x7f0e013b
			public const int textView1 = 2131624251;
			
			// aapt resource value: 0x7f0e00f1
			public const int text_input_password_toggle = 2131624177;
			
			// aapt resource value: 0x7f0e0018
			public const int textinput_counter = 2131623960;
			
			// aapt resource value: 0x7f0e0019
			public const int textinput_error = 2131623961;
			
			// aapt resource value: 0x7f0e001a
			public const int textinput_helper_text = 2131623962;
			
			// aapt resource value: 0x7f0e016d
			public const int thumbImageDroid = 2131624301;
			
			// aapt resource value: 0x7f0e016f
			public const int thumbTitleDroid = 2131624303;
			
			// aapt resource value: 0x7f0e016b
			public const int thumb_view = 2131624299;
			
			// aapt resource value: 0x7f0e0133
			public const int time = 2131624243;
			
			// aapt resource value: 0x7f0e0109
			public const int timesNewRomanCheckmark = 2131624201;
			
			// aapt resource value: 0x7f0e010a
			public const int timesNewRomanFontButton = 2131624202;
			
			// aapt resource value: 0x7f0e0023
			public const int title = 2131623971;
			
			// aapt resource value: 0x7f0e0095
			public const int titleDividerNoCustom = 2131624085;
			
			// aapt resource value: 0x7f0e0093
			public const int title_template = 2131624083;
			
			// aapt resource value: 0x7f0e011e
			public const int toolbar = 2131624222;
			
			// aapt resource value: 0x7f0e015c
			public const int toolsContainer = 2131624284;
			
			// aapt resource value: 0x7f0e004f
			public const int top = 2131624015;
			
			// aapt resource value: 0x7f0e0092
			public const int topPanel = 2131624082;
			
			// aapt resource value: 0x7f0e00ea
			public const int touch_outside = 2131624170;
			
			// aapt resource value: 0x7f0e000f
			public const int transition_current_scene = 2131623951;
			
			// aapt resource value: 0x7f0e0010
			public const int transition_layout_save = 2131623952;
			
			// aapt resource value: 0x7f0e0011
			public const int transition_position = 2131623953;
			
			// aapt resource value: 0x7f0e0012
			public const int transition_scene_layoutid_cache = 2131623954;
			
			// aapt resource value: 0x7f0e0013
			public const int transition_transform = 2131623955;
			
			// aapt resource value: 0x7f0e00f7
			public const int txt_content = 2131624183;
			
			// aapt resource value: 0x7f0e00d3
			public const int txt_find = 2131624147;
			
			// aapt resource value: 0x7f0e011b
			public const int txt_name = 2131624219;
			
			// aapt resource value: 0x7f0e00fa
			public const int txt_password = 2131624186;
			
			// aapt resource value: 0x7f0e0146
			public const int txt_path = 2131624262;
			
			// aapt resource value: 0x7f0e00f5
			public const int txt_subj = 2131624181;
			
			// aapt resource value: 0x7f0e00f2
			public const int udid = 2131624178;
			
			// aapt resource value: 0x7f0e003e
			public const int uniform = 2131623998;
			
			// aapt resource value: 0x7f0e0059
			public const int unlabeled = 2131624025;
			
			// aapt resource value: 0x7f0e0009
			public const int up = 2131623945;
			
			// aapt resource value: 0x7f0e0037
			public const int useLogo = 2131623991;
			
			// aapt resource value: 0x7f0e00be
			public const int userContent = 2131624126;
			
			// aapt resource value: 0x7f0e010d
			public const int verdanaCheckmark = 2131624205;
			
			// aapt resource value: 0x7f0e010e
			public const int verdanaFontButton = 2131624206;
			
			// aapt resource value: 0x7f0e0151
			public const int view_dual = 2131624273;
			
			// aapt resource value: 0x7f0e001b
			public const int view_offset_helper = 2131623963;
			
			// aapt resource value: 0x7f0e014f
			public const int view_single = 2131624271;
			
			// aapt resource value: 0x7f0e014d
			public const int view_vert = 2131624269;
			
			// aapt resource value: 0x7f0e0182
			public const int visible = 2131624322;
			
			// aapt resource value: 0x7f0e00b2
			public const int webview = 2131624114;
			
			// aapt resource value: 0x7f0e0104
			public const int whiteBackgroundButton = 2131624196;
			
			// aapt resource value: 0x7f0e002b
			public const int wide = 2131623979;
			
			// aapt resource value: 0x7f0e004d
			public const int withText = 2131624013;
			
			// aapt resource value: 0x7f0e0073
			public const int wrap = 2131624051;
			
			// aapt resource value: 0x7f0e003f
			public const int wrap_content = 2131623999;
			
			static Id() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id() {
			}
		}
		
		public partial class Integer {
			
			// aapt resource value: 0x7f0b0001
			public const int abc_config_activityDefaultDur = 2131427329;
			
			// aapt resource value: 0x7f0b0002
			public const int abc_config_activityShortDur = 2131427330;
			
			// aapt resource value: 0x7f0b0006
			public const int app_bar_elevation_anim_duration = 2131427334;
			
			// aapt resource value: 0x7f0b0007
			public const int bottom_sheet_slide_duration = 2131427335;
			
			// aapt resource value: 0x7f0b0003
			public const int cancel_button_image_alpha = 2131427331;
			
			// aapt resource value: 0x7f0b0004
			public const int config_tooltipAnimTime = 2131427332;
			
			// aapt resource value: 0x7f0b0005
			public const int design_snackbar_text_max_lines = 2131427333;
			
			// aapt resource value: 0x7f0b0008
			public const int design_tab_indicator_anim_duration_ms = 2131427336;
			
			// aapt resource value: 0x7f0b0000
			public const int google_play_services_version = 2131427328;
			
			// aapt resource value: 0x7f0b0009
			public const int hide_password_duration = 2131427337;
			
			// aapt resource value: 0x7f0b000a
			public const int mtrl_btn_anim_delay_ms = 2131427338;
			
			// aapt resource value: 0x7f0b000b
			public const int mtrl_btn_anim_duration_ms = 2131427339;
			
			// aapt resource value: 0x7f0b000c
			public const int mtrl_chip_anim_duration = 2131427340;
			
			// aapt resource value: 0x7f0b000d
			public const int mtrl_tab_indicator_anim_duration_ms = 2131427341;
			
			// aapt resource value: 0x7f0b000e
			public const int show_password_duration = 2131427342;
			
			// aapt resource value: 0x7f0b000f
			public const int status_bar_notification_info_maxnum = 2131427343;
			
			static Integer() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Integer() {
			}
		}
		
		public partial class Interpolator {
			
			// aapt resource value: 0x7f070000
			public const int mtrl_fast_out_linear_in = 2131165184;
			
			// aapt resource value: 0x7f070001
			public const int mtrl_fast_out_slow_in = 2131165185;
			
			// aapt resource value: 0x7f070002
			public const int mtrl_linear = 2131165186;
			
			// aapt resource value: 0x7f070003
			public const int mtrl_linear_out_slow_in = 2131165187;
			
			static Interpolator() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Interpolator() {
			}
		}
	}
}
#pragma warning restore 1591
