/*
 * Presents an editor for an existing highlight. Setup binds a model, fills in the quoted passage
 * and the note, colors the buttons from the palette that fits the model type, and puts the model
 * into edit mode; Show then wraps the view in a modal. Save, delete and close all lead into
 * OnTapClose, which pops the top Android activity, clears edit mode and sends the model through
 * Update and then SyncNow. Share hands the text to the system chooser. Speak reads text aloud
 * through Android's TextToSpeech and creates the engine on first use.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Speech.Tts;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using MvvmCross;
using CyriLia.Framework.Components.Highlight;
using CyriLia.Framework.Components.Modal;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Components.Reader;
using CyriLia.Framework.Manager.HighLight;
using CyriLia.Framework.Manager.Views;
using CyriLia.Framework.Model;
using CyriLia.Framework.Utilities;
using IXVELIOMenuStandard.SharedUtilities;
using Math = System.Math;

namespace CyriLia.Framework.Components.Pdf {
	[InstanceIoC(SpecificType = typeof(IHighlightEditModal))]
	public class HighlightAndroidView : LinearLayout, IHighlightEditModal {

		private IHighlightEpubService HighlightEpubService = Mvx.IoCProvider.Resolve<IHighlightEpubService>();
		private IHighlightService HighlightService = Mvx.IoCProvider.Resolve<IHighlightService>();

		private ImageButton ibtClose;
		private ImageButton ibtPlay;
		private ImageButton ibtDelete;
		private Button btnSave;
		private View btnShare;
		private EditText txtContent;
		private TextView txtHighlight;
		private string[] colorOptions;
		private Button[] btnColors;
		private View colorView;
		private Speak speak;
		private string activeColor;

		/// <summary>
		/// Set by Setup. The save, delete and close handlers all dereference it, so Setup must run
		/// before any of those buttons is tapped.
		/// </summary>
		private IHighlightBaseModel Model { get; set; }

		public HighlightAndroidView() : base(global::Android.App.Application.Context)
		{
			Initialize(global::Android.App.Application.Context);
		}

		private void Initialize(Context context)
		{
			speak = new Speak(Context);

			// Inflates the layout into this LinearLayout itself; the FindViewById lookups below
			// depend on this having run first.
			Inflate(context, Resource.Layout.HighlightEditAndroid, this);

			ibtDelete = FindViewById<ImageButton>(Resource.Id.btiDelete);
			btnSave = FindViewById<Button>(Resource.Id.btnSave);
			txtContent = FindViewById<EditText>(Resource.Id.ContentText);
			txtHighlight = FindViewById<TextView>(Resource.Id.SelectedText);
			colorView = FindViewById<View>(Resource.Id.colorView);
			btnShare = FindViewById<View>(Resource.Id.btnShare);
			// Five fixed slots. Setup colors them from a palette that may have fewer entries.
			btnColors = new Button[] { 
				FindViewById<Button>(Resource.Id.btnColor1),
				FindViewById<Button>(Resource.Id.btnColor2), 
				FindViewById<Button>(Resource.Id.btnColor3), 
				FindViewById<Button>(Resource.Id.btnColor4), 
				FindViewById<Button>(Resource.Id.btnColor5), 
			};

			ibtDelete.Click += OnDelete;
			btnSave.Click += OnSave;
			btnShare.Click += OnShare;
		}

		void OnSave(object sender, EventArgs e)
		{
			// Copies the edited note and the color last picked in OnSelectColor onto the model,
			// then leaves through OnTapClose, which runs the Update and sync.
			Model.UserContent = txtContent.Text;
			Model.Color = activeColor;
			Model.RegisterUpdate();
			OnTapClose(sender, e);
		}

		private async void OnDelete(object sender, EventArgs e)
		{
			// Turns the alert's callback into an awaitable result. Any button other than Positive
			// resolves to false, which cancels the delete.
			TaskCompletionSource<bool> task = new TaskCompletionSource<bool>();
			ICoreAlertView alert = Mvx.IoCProvider.Resolve<ICoreAlertView>();
			alert.PositiveLabel = "Sim";
			alert.NegativeLabel = "Não";
			alert.Title = "";
			alert.Message = "Deseja remover?";
			alert.OptionListen += (a, button) => {
				bool result = false;
				if (button == AlertButtonResult.Positive)
					result = true;
				else if (button == AlertButtonResult.Negative)
					result = false;
				task.SetResult(result);
			};
			alert.Show();
			if (await task.Task == false) return;
			var mdl = Model;

			// OnTapClose is async void, so its Update and SyncNow are not awaited here and may
			// still be running when Delete starts.
			OnTapClose(sender, e);

			await mdl.Delete().ConfigureAwait(false);
		}

		private void OnShare(object sender, EventArgs e)
		{
			var parentModel = Mvx.IoCProvider.Resolve<IGlobalInstances>().Get<IReaderViewer>().Edition;

			var sendIntent = new Intent(Intent.ActionSend);
			sendIntent.SetType("text/plain");
			sendIntent.SetFlags(ActivityFlags.NewTask);
			sendIntent.PutExtra(Intent.ExtraSubject, UiMessages.ShareAnnotationMailSubject + " " + parentModel.Title + ".");
			// The body is the highlighted passage in double quotes, a blank line, then the user's
			// note.
			sendIntent.PutExtra(Intent.ExtraText, "\"" + txtHighlight.Text + "\"" + "\n\n" + txtContent.Text);

			var shareIntent = Intent.CreateChooser(sendIntent, UiMessages.ShareTitle);
			// Needed because the chooser is started from the application context, which has no
			// activity task of its own.
			shareIntent.SetFlags(ActivityFlags.NewTask);
			global::Android.App.Application.Context.StartActivity(shareIntent);
		}

		private void OnTapPlay(object sender, EventArgs e)
		{
			speak.TextToSpeak(txtContent.Text);
		}

		private async void OnTapClose(object sender, EventArgs e)
		{
			var model = Model;

			// Dismissal happens through a back press on the top activity, and only when the
			// application context is an IController; otherwise the model is still updated but
			// nothing closes.
			if (global::Android.App.Application.Context is IController controller)
				((global::Android.App.Activity)controller.TopController).OnBackPressed();
			// Edit mode is cleared and registered before Update, and SyncNow starts only after
			// Update completes.
			model.EditMode = false;
			model.RegisterUpdate();
			await model.Update();
			await model.SyncNow();
		}

		/// <summary>
		/// Matches the sender by reference. The matching button goes to full opacity, its palette
		/// entry becomes activeColor and tints colorView, and every other button dims to 0.2. A
		/// sender not in btnColors leaves all of them dimmed.
		/// </summary>
		private void OnSelectColor(object sender, EventArgs e)
		{
			Button b = (Button)sender;
			for (int i = 0; i < btnColors.Length; i++) {
				Button loop = btnColors[i];
				if (loop == sender) {
					b.Alpha = 1;
					try {
						string color = colorOptions[i];
						colorView.SetBackgroundColor(Color.ParseColor(color));
						activeColor = color;
					}
					catch (IndexOutOfRangeException) {
						break;
					}
				}
				else
					loop.Alpha = 0.2f;
			}
		}

		public async void Setup(IHighlightBaseModel model)
		{
			Model = model;

			// Epub highlights use the palette of their own service; every other model uses the
			// general highlight palette.
			if (Model is IHighlightEpubModel)
				colorOptions = HighlightEpubService.ColorOptions;
			else
				colorOptions = HighlightService.ColorOptions;

			// Slots past the end of the palette get no click handler and no color. With three
			// colors, for example, slots four and five stay unwired.
			for (int i = 0; i < btnColors.Length; i++) {
				try {
					View v = btnColors[i];
					v.Click += OnSelectColor;
					v.SetBackgroundColor(Color.ParseColor(colorOptions[i]));
				}
				catch (IndexOutOfRangeException) {
					break;
				}
			}

			txtContent.Text = Model.UserContent;
			txtHighlight.Text = Model.ReferenceContent;
			// Preselects the first slot whose color string equals the model's color exactly. If
			// none matches, no button is highlighted and activeColor keeps its previous value.
			for (int i = 0; i < btnColors.Length && i < colorOptions.Length; i++)
				if (colorOptions[i].Equals(model.Color)) {
					OnSelectColor(btnColors[i], null);
					break;
				}

			// Edit mode is set and saved through Update here; OnTapClose reverses it.
			Model.EditMode = true;
			await Model.Update();
		}

		public void Show()
		{
			// The view is wrapped, sized to the full screen and added to a modal before the view
			// service presents it.
			IxvelioAndroidView view = new IxvelioAndroidView(this);
			var modal = Mvx.IoCProvider.Resolve<ICoreModal>();
			modal.AddView(view);
			view.Rect = view.FullRect();
			Mvx.IoCProvider.Resolve<IViewService>().PresentModal(modal);
		}

	}

	/// <summary>
	/// Creates its TextToSpeech engine lazily and speaks the pending text once the engine reports
	/// that it is ready.
	/// </summary>
	public class Speak : Java.Lang.Object, TextToSpeech.IOnInitListener {
		TextToSpeech speaker;
		string toSpeak;
		Context context;

		public OperationResult status;

		public Speak(Context context)
		{
			this.context = context;
			status = OperationResult.Success;
		}

		public void TextToSpeak(String text)
		{
			if (string.IsNullOrEmpty(text) || string.IsNullOrWhiteSpace(text) || !status.Equals(OperationResult.Success))
				return;

			toSpeak = text;
			// The first call only creates the engine and stores the text. For example,
			// TextToSpeak("hi") stores "hi", OnInit(Success) calls back with it, and the engine,
			// now non-null, speaks it.
			if (speaker == null) {
				speaker = new TextToSpeech(context, this);
			}
			else {

				var p = new Dictionary<string, string>();

				// Flush drops anything still queued, so only the newest text is heard.
				speaker.Speak(toSpeak, QueueMode.Flush, p);
			}
		}

		public void OnInit(OperationResult status)
		{
			if (status.Equals(OperationResult.Success)) {
				this.status = status;
				TextToSpeak(toSpeak);
			}
		}
	}
}
