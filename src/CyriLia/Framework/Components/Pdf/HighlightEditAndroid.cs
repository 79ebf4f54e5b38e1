/*
 * An activity that shows the same highlight-edit layout, looks up its buttons and closes itself by
 * finishing when the close button is tapped.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;

namespace CyriLia.Framework.Components.Pdf {

	/// <summary>
	/// Orientation follows the activity beneath this one. The listed configuration changes are
	/// handled in place instead of recreating the activity, so OnCreate does not run again on
	/// rotation. The window also resizes when the soft keyboard appears.
	/// </summary>
	[Activity(ScreenOrientation = ScreenOrientation.Behind, HardwareAccelerated = true, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize | ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden, Theme = "@android:style/Theme.NoTitleBar", WindowSoftInputMode = global::Android.Views.SoftInput.AdjustResize)]
	public class HighlightEditAndroid : Activity
	{
		private ImageButton btiDelete;
		private ImageButton btiPlay;
		private ImageButton btiClose;
		private Button btnSave;
		private Button[] btnColors;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.HighlightEditAndroid);
			btiDelete = FindViewById<ImageButton>(Resource.Id.btiDelete);
			btiClose = FindViewById<ImageButton>(Resource.Id.btiClose);
			btnSave = FindViewById<Button>(Resource.Id.btnSave);
			btnColors = new Button[] { 
				FindViewById<Button>(Resource.Id.btnColor1),
				FindViewById<Button>(Resource.Id.btnColor2), 
				FindViewById<Button>(Resource.Id.btnColor3), 
				FindViewById<Button>(Resource.Id.btnColor4), 
				FindViewById<Button>(Resource.Id.btnColor5), 
			};

			btiClose.Click += OnTapClose;
		}

		void OnTapClose(object sender, EventArgs e)
		{
			Finish();
		}
	}
}
