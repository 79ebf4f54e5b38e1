/*
 * Shows a pop-up that lets the user pick among the first two pages in Options and hands the picked
 * pages back through the SelectionResult task. Setup inflates the layout, wires the close and
 * confirm buttons, creates the one TaskCompletionSource behind SelectionResult and hides the view.
 * The caller then sets Options, InitSelection and ChoiceType and calls Initialize, which loads
 * colours, decodes both thumbnails and maps each image view to its page model. Taps on an image
 * toggle that model in pagesSelected and redraw the borders. Confirm completes the task with
 * pagesSelected and Close completes it with InitSelection; both then run CloseTrigger.
 */
namespace CyriLia.Framework.Components.Reader
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Android.App;
    using Android.Content;
    using Android.Graphics;
    using Android.OS;
    using Android.Runtime;
    using Android.Util;
    using Android.Views;
    using Android.Widget;
    using MvvmCross;
    using Framework.Config;
    using Framework.IO;
    using Framework.Model;
    using Framework.Views.Custom;
    using CyriLia.Framework.Utilities;
    using Resource = CalnoTor.Resource;

    /// <summary>
    /// Preserve keeps every member when the app is linked, and InstanceIoC registers the class for
    /// IReaderPageChoice.
    /// </summary>
    [Preserve(AllMembers = true)][InstanceIoC(SpecificType =typeof(IReaderPageChoice))]
    public class AndroidPageChoice : LinearLayout,IReaderPageChoice
    {
        #region Attributes

        //! cachefilename
        private ICacheFileNameBuilder cacheFileName;

        //! cachefilename
        private ICacheFileNameBuilder CacheFileName =>
            this.cacheFileName ?? (this.cacheFileName = Mvx.IoCProvider.Resolve<ICacheFileNameBuilder>());

        //! configmanager
        private CyriLia.Framework.Config.IConfigManager configManager;

        //! taskSource
        private TaskCompletionSource<List<IPageModel>> TaskSource;

        //! close
        private Button closeButton;

        //! confirm
        private Button confirmButton;

        //! container
        private View container;

        //! mask
        private View maskView;

        //! first image
        private CustomImageview firstView;

        //! secondImage
        private CustomImageview secondView;

        //! page selected
        private List<IPageModel> pagesSelected;

        //! dictionary ImageView-Model
        private Dictionary<CustomImageview, IPageModel> modelMap = new Dictionary<CustomImageview, IPageModel>();

        //! BorderView Color
        private Color borderImageColor;
        #endregion

        #region constructor

        //! AndroidPageChoice constructor
        public AndroidPageChoice() : base(Application.Context.ApplicationContext)
        {
            // With no context given, the application context is used both for the base layout and
            // for inflation.
            this.Setup(Application.Context.ApplicationContext);
        }

        //! AndroidPageChoice constructor
        public AndroidPageChoice(Context context) : base(context)
        {
            this.Setup(context);
        }

        //! AndroidPageChoice constructor
        public AndroidPageChoice(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            this.Setup(context);
        }

        //! AndroidPageChoice constructor
        public AndroidPageChoice(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            this.Setup(context);
        }

        //! AndroidPageChoice constructor
        public AndroidPageChoice(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            this.Setup(context);
        }
        #endregion

        /// <summary>
        /// has two values to choice
        /// </summary>
        public List<IPageModel> Options { get; set; }

        //! preselectPage
        public List<IPageModel> InitSelection { get; set; }

        //! selection Type
        public ChoiceType ChoiceType { get; set; }

        //! result for the selection
        public Task<List<IPageModel>> SelectionResult { get; private set; }


        //! closeTrigger
        public Action CloseTrigger { get; set; }

        #region Core
        //! ICoreView Container
        public Framework.Components.Primitive.ICoreView View { get; private set; }

        //! setup
        private void Setup(Context context)
        {
            // Inflation attaches the layout's children to this view, so every FindViewById below
            // depends on this call coming first.
            Android.Views.View.Inflate(context, Resource.Layout.AndroidPageChoice, this);
            this.View = new Framework.Components.Primitive.IxvelioAndroidView(this);
            // The completion source exists once per instance, so SelectionResult can be awaited
            // before Initialize runs but can complete only once.
            this.TaskSource = new TaskCompletionSource<List<IPageModel>>();
            this.SelectionResult = this.TaskSource.Task;
            this.Options = new List<IPageModel>();
            this.InitSelection = new List<IPageModel>();
            this.configManager = Mvx.IoCProvider.Resolve<IConfigManager>();
            this.closeButton = this.FindViewById<Button>(Resource.Id.closeButton);
            this.confirmButton = this.FindViewById<Button>(Resource.Id.resultButton);
            this.container = this.FindViewById<View>(Resource.Id.pageChoiceContainer);
            this.maskView = this.FindViewById<View>(Resource.Id.pageChoiceMask);
            this.closeButton.Click += this.Close;
            this.confirmButton.Click += this.Confirm;
            this.firstView = this.FindViewById<CustomImageview>(Resource.Id.imageLeft);
            this.secondView = this.FindViewById<CustomImageview>(Resource.Id.imageRight);
            // The pop-up stays hidden until Initialize has loaded both images.
            this.View.Hidden(true);
        }



        //! load color configuration
        private async Task LoadColor()
        {
            // Each lookup falls back to a hex default only when the config value is null; an
            // unparsable string makes Color.ParseColor throw, which ends Initialize through its
            // catch.
            var colorSelected = await this.configManager.GetValue<string>(ConfigType.PageChoiceButtonBackgroundDefault, true) ?? "#007AFF";
            this.confirmButton.SetBackgroundColor(Color.ParseColor(colorSelected));
            colorSelected =
                    await this.configManager.GetValue<string>(ConfigType.PageChoiceButtonTextColorDefault, true) ?? "#FFFFFF";
            this.confirmButton.SetTextColor(Color.ParseColor(colorSelected));
            colorSelected = await this.configManager.GetValue<string>(ConfigType.PageChoiceImageBorderColor, true) ?? "#007AFF";
            // The border colour is only stored here; SetupViews applies it, so LoadColor must
            // finish before SetupViews runs.
            this.borderImageColor = Color.ParseColor(colorSelected);


        }
        #endregion

        #region Implementation

        //! Initialize
        public async void Initialize()
        {
            // Any failure here (fewer than two options, a missing thumbnail file, a bad colour)
            // closes the pop-up as Close does: SelectionResult gets the initial selection.
            try
            {
                // Colours load first because SetupViews reads borderImageColor further down.
                await this.LoadColor();
                // Only indices 0 and 1 are used; any later options are ignored.
                await this.CacheFileName.Resolve(this.Options[0], true);
                await this.CacheFileName.Resolve(this.Options[1], true);
                // A copy is made so that toggling never changes the InitSelection list that Close
                // returns.
                this.pagesSelected = new List<IPageModel>(this.InitSelection);
                var firstModel = this.Options[0];
                // ThumbLocal is used when it is not null and ThumbUri otherwise; the chosen string
                // is decoded as a file path.
                var firstImage = await BitmapFactory.DecodeFileAsync(firstModel.ThumbLocal ?? firstModel.ThumbUri);
                this.firstView.SetImageBitmap(firstImage);
                this.modelMap.Add(this.firstView, firstModel);
                var secondModel = this.Options[1];
                var secondImage = await BitmapFactory.DecodeFileAsync(secondModel.ThumbLocal ?? secondModel.ThumbUri);
                this.secondView.SetImageBitmap(secondImage);
                this.modelMap.Add(this.secondView, secondModel);
                // Handlers and borders are attached only after both image views are in modelMap,
                // because SetupViews iterates its keys.
                this.SetupViews();
                this.UpdateSelection();
                // The mask starts transparent and the container one view-height below its place,
                // then both animate back over 1 ms.
                this.maskView.Alpha = 0f;
                this.container.TranslationY = this.Height;
                this.View.Hidden(false);
                this.maskView.Animate().Alpha(1f).SetDuration(1).Start();

                this.container.Animate().TranslationY(0f).SetDuration(1).Start();
            }catch(Exception)
            {
                this.TaskSource.TrySetResult(this.InitSelection);
                this.CloseTrigger?.Invoke();
            }
            


        }

        //! confirm action
        private void Confirm(object sender, EventArgs e)
        {
            this.TaskSource.SetResult(this.pagesSelected);
            this.CloseTrigger?.Invoke();
        }

        //! close action
        private void Close(object sender, EventArgs e)
        {
            this.TaskSource.SetResult(this.InitSelection);
            this.CloseTrigger?.Invoke();
        }

        //! itenSelected
        private void itemSelected(object sender, EventArgs e)
        {
            // Only image views that SetupViews wired reach this handler; the map check ignores any
            // others.
            var imageSelected = (CustomImageview)sender;
            if (!this.modelMap.ContainsKey(imageSelected))
            {
                return;
            }

            var model = this.modelMap[imageSelected];
            // Remove returning true means the model was selected and is now deselected. Otherwise
            // it is added, and in Single mode the list is cleared first. Example: Single with [A],
            // tap B gives [B], and tapping B again gives []. With any other ChoiceType, [A] and a
            // tap on B gives [A, B].
            if (!this.pagesSelected.Remove(model))
            {
                if (this.ChoiceType == ChoiceType.Single)
                {
                    this.pagesSelected.Clear();
                }

                this.pagesSelected.Add(model);
            }

            this.UpdateSelection();
        }

        //! Setup Views
        private void SetupViews()
        {
            foreach (var x in this.modelMap.Keys)
            {
                x.BorderColor = this.borderImageColor;
                x.Click += this.itemSelected;
            }
        }

        //! Update Selection
        private void UpdateSelection()
        {
            foreach (var x in this.modelMap.Keys)
            {
                var model = this.modelMap[x];
                // Contains uses the models' equality, so the border shows for any selected entry
                // equal to this view's model.
                var selected = this.pagesSelected.Contains(model);
                x.Border = selected;
            }
        }

        //! ontouch
        public override bool OnTouchEvent(MotionEvent e)
        {
            // Returning true consumes every touch, so touches on the pop-up do not reach views
            // behind it.
            base.OnTouchEvent(e);
            return true;
        }
        #endregion
    }
}
