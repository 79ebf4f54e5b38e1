/*
 * Shows one annotation in an inflated note layout with a text field and save and delete buttons.
 * Assigning AnnotationModel copies its Content into the field; save writes the field's text back
 * into that same model and raises DidSaveAnnotation, while delete raises DidDeleteAnnotation
 * without changing the model. Each constructor inflates the layout, hooks both button handlers,
 * then starts an asynchronous lookup of the configured highlight color for the buttons.
 */
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using System;
using IXVELIOPinNotes.Core;
using CyriLia.Framework.Config;
using CyriLia.Framework.Model;
using Color = Android.Graphics.Color;

namespace IXVELIOPinNotes.Droid.Views
{
    public class NoteInfo : LinearLayout
    {
        private IAnnotationModel annotationModel;

        public event EventHandler<IAnnotationModel> DidSaveAnnotation;
        public event EventHandler<IAnnotationModel> DidDeleteAnnotation;

        public IAnnotationModel AnnotationModel
        {
            get
            {
                return annotationModel;
            }
            set
            {
                annotationModel = value;
                // The field is assigned first so the refresh reads the new model, whose Content is
                // read at once, so the value must be non-null.
                UpdateAnnotationContent();
            }
        }

        private void UpdateAnnotationContent()
        {
            TextView annotationContent =
                FindViewById<TextView>(Resource.Id.annotationContent);
            annotationContent.Text = annotationModel.Content;
		}

        public NoteInfo(Context context)
        : base(context)
        {
            Initialize();
        }

        public NoteInfo(Context context, Android.Util.IAttributeSet attrs)
        : base(context, attrs)
        {
            Initialize();
        }

        public NoteInfo(Context context, Android.Util.IAttributeSet attrs, int defStyle)
        : base(context, attrs, defStyle)
        {
            Initialize();
        }

        private void Initialize()
        {
            var context = Android.App.Application.Context.ApplicationContext;
            // Attaches the inflated layout to this view, so the FindViewById calls below find the
            // buttons and text field.
            Inflate(context, Resource.Layout.NoteLayout, this);
            SetupEvents();
            SetupButtonColor();
        }

        private async void SetupEvents()
        {
            Button buttonSave =
                FindViewById<Button>(Resource.Id.buttonSave);

            Button buttonDelete =
                FindViewById<Button>(Resource.Id.buttonDelete);
            
            buttonSave.Click += SaveEvent;
            buttonDelete.Click += DeleteEvent;
        }

        public async void SetupButtonColor() {
            var configManager = NoteService.InstanceService.Resolve<IConfigManager>();
            // The await hands control back to Initialize, so the buttons keep their layout colors
            // until the config value arrives.
            string htmlcolor = await configManager.GetValue<string>(
                    ConfigType.HighlightColor, true);

			
			// With no value set, the buttons keep the layout's own colors.
			if (string.IsNullOrEmpty(htmlcolor)) return;

			// Convert 0xFFFFFF to #FFFFFF.
			if(htmlcolor.StartsWith("0x", StringComparison.InvariantCulture)) {
				htmlcolor = "#" + htmlcolor.Substring(2);
			} else if(htmlcolor[0] != '#') {
				htmlcolor = "#" + htmlcolor;
			}
			
			Color color;
			try
			{
				// ParseColor throws on unreadable text such as #GG0000, and the catch falls back
				// to black.
				color = Color.ParseColor(htmlcolor);
			}
			catch (Exception e)
			{
                Console.WriteLine(e);

                // Black default
                color = Color.ParseColor("#000000");
			}
			
			Button buttonSave =
				FindViewById<Button>(Resource.Id.buttonSave);
			
			Button buttonDelete =
				FindViewById<Button>(Resource.Id.buttonDelete);

			buttonSave.SetBackgroundColor(color);
			buttonDelete.SetBackgroundColor(color);
        }

        void DeleteEvent(object sender, System.EventArgs eventArgs)
        {
            DidDeleteAnnotation?.Invoke(this, AnnotationModel);
        }

        void SaveEvent(object sender, System.EventArgs eventArgs)
        {
            TextView annotationContent =
                FindViewById<TextView>(Resource.Id.annotationContent);
            // The model is edited in place, so handlers receive the instance the caller assigned,
            // now holding the edited text.
            AnnotationModel.Content = annotationContent.Text;
            DidSaveAnnotation?.Invoke(this, AnnotationModel);
        }
    }
}
