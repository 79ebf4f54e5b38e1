/*
 * Hosts the reader screen in an Android drawer layout and keeps its navigation drawer, toolbar
 * actions and EPUB settings popup in step with the open edition. Initialize builds the views and
 * subscribes to events. Setting the static ActiveViewModel then fills the drawer and toolbar for
 * that edition. Page-visibility messages and annotation-visibility events recolour the toolbar
 * icons. Drawer entries and toolbar buttons are matched by title text and either push list
 * fragments onto masterContainer or change annotation, favorite and EPUB settings state. Dispose
 * removes every subscription made in Initialize and SubscribeMessages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content.Res;
using Android.Views;
using Android.Widget;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Components.Primitive;
using CyriLia.Framework.Components.Reader;
using CyriLia.Framework.Config;
using CyriLia.Framework.Model;
using CyriLia.Framework.Utilities.Enum;
using CyriLia.Framework.Manager.Annotation;
using CyriLia.Framework.Manager.Epub;
using CyriLia.Framework.Utilities;
using CyriLia.Framework.ViewModels;
using Android.Graphics.Drawables;
using Android.Support.V7.Widget;
using Android.Support.V7.App;
using Android.Widget;
using Android.Graphics;
using Android.Support.V4.Widget;
using Android.Support.Design.Widget;
using CyriLia.Framework.IO;
using Android.OS;
using IXVELIOMenuStandard.Service;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Runtime;
using CyriLia.Framework;
using IXVELIOMenuStandard.SharedUtilities;

namespace IXVELIOMenuStandard.Droid.Integration
{
    #region Reader Container
    /// <summary>
    /// Implements IReaderContainer for an AppCompatActivity and acts as click listener for its own
    /// toolbar items. OnMenuItemClick and NavigationView_NavigationItemSelected both tell items
    /// apart only by title text, so every title set here must equal the matching UiMessages string
    /// exactly.
    /// </summary>
    [Preserve(AllMembers = true)]
    [IxvelioModuleAttributeIoCAttribute(SpecificType = typeof(IReaderContainer<AppCompatActivity>))]
    public class CustomReaderContainer : Java.Lang.Object, IReaderContainer<AppCompatActivity>, IMenuItemOnMenuItemClickListener
    {
        /// <summary>
        /// Resolved once by SubscribeMessages and set back to null by UnsubscribeMessages, so a
        /// null value means the container is not listening for messages.
        /// </summary>
        IRDPMessageInteraction messageInteraction;

        /// <summary>
        /// Header views found by SetupHeader. ReaderViewModelUpdated writes the edition title and
        /// thumbnail into them, so SetupHeader must run first.
        /// </summary>
        TextView editionTitleTextView;
        ImageView editionThumb;

        #region Private Helpers
        /// <summary>
        /// All of these views are found or created in Initialize. Every other method assumes
        /// Initialize has already run.
        /// </summary>
        private AppCompatActivity Activity { get; set; }
        private DrawerLayout Layout { get; set; }
        private Android.Support.V7.Widget.Toolbar Toolbar { get; set; }
        private NavigationView NavigationView { get; set; }
        private ActionBarDrawerToggle DrawerToggle { get; set; }
        private Util.ItemClickListener SearchListener { get; set; }
        private Android.Support.V7.Widget.SearchView SearchContentView { get; set; }
        /// <summary>
        /// Set while ReaderViewModelUpdated is rebuilding the menus. Any update that arrives during
        /// that time, or within two seconds after it, is ignored.
        /// </summary>
        private bool Initiated = false;
        /// <summary>
        /// Created on first use by ToggleEpubSettingsPopupView and kept for later opens, so its
        /// controls and their handlers are built only once.
        /// </summary>
        private PopupWindow popupWindow;
        // Avoid PopWindow to issue dismiss Event and then handle the same as a click action
        // That's why we don't rely only on IsShowing property 
        private bool PopupIsShowing = false;
        /// <summary>
        /// Toolbar icons recreated by each PopulateToolbarMenu call. CheckBookmarkStatus and
        /// SetRichAnnotationButtonStatus do nothing while the matching field is still null.
        /// </summary>
        private Util.IconDrawable bookmarkIcon;
        private Util.IconDrawable epubSettingsIcon;
        private Util.IconDrawable visibilityRichAnnotsIcon;
        private Util.IconDrawable richAnnotationsIcon;
        /// <summary>
        /// Has a setter only. Assigning a value raises ViewModelUpdated, so every live container
        /// that subscribed in Initialize receives the new view model.
        /// </summary>
        public static IReaderViewModel ActiveViewModel
        {
            set
            {
                ViewModelUpdated?.Invoke(value);
            }
        }
        /// <summary>
        /// Edition from the last accepted view model. PopulateToolbarMenu and the favorite checks
        /// read it, so they assume a view model has already arrived.
        /// </summary>
        private IEditionModel ActiveEdition { get; set; }
        private IMenu NativeMenu { get; set; }
        /// <summary>
        /// Page last passed to CheckBookmarkStatus. UpdateStatusBarInfo uses it to recolour the
        /// bookmark icon again after the fragment back stack empties.
        /// </summary>
        private IPageModel LastVisiblePage { get; set; }
        private IAnnotationService AnnService { get; set; } = MenuService.InstanceService.Resolve<IAnnotationService>();
        private IConfigManager ConfigManager { get; set; } = MenuService.InstanceService.Resolve<IConfigManager>();
        private IDeviceInfo DeviceInfo { get; set; } = MenuService.InstanceService.Resolve<IDeviceInfo>();
        /// <summary>
        /// Loaded once from IEpubService the first time the popup opens. The font and style
        /// handlers change it and call Update to store each change.
        /// </summary>
        private IEpubSettingsModel SettingsModel { get; set; }
        /// <summary>
        /// Parallel lists filled while the popup view is built. ResetButtonsStyle pairs Backgrounds
        /// by index with its colour table (white, sepia, black), so the order of these adds
        /// matters.
        /// </summary>
        private List<TextView> Checkmarks { get; set; }
        private List<Button> Backgrounds { get; set; }
        /// <summary>
        /// Static event shared by all instances. Dispose removes this instance's handler so a
        /// disposed container no longer gets updates.
        /// </summary>
        private static System.Action<IReaderViewModel> ViewModelUpdated { get; set; }

        /// <summary>
        /// Releases views and handlers. Setting ActiveViewModel to null raises the static event
        /// with null before this handler is removed, and ReaderViewModelUpdated ignores null, so
        /// that step changes no menus.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            Checkmarks?.Clear();
            Backgrounds?.Clear();
            Activity = null;
            Layout?.Dispose();
            Layout = null;
            Toolbar?.Dispose();
            Toolbar = null;
            NavigationView?.Dispose();
            NavigationView = null;
            DrawerToggle?.Dispose();
            DrawerToggle = null;
            SearchListener?.Dispose();
            SearchListener = null;
            SearchContentView?.Dispose();
            SearchContentView = null;
            NativeMenu = null;
            ActiveViewModel = null;
            SystemUtilities.HandleMenuVisibleStatus -= HandleMenuVisibleStatus;
            ViewModelUpdated -= ReaderViewModelUpdated;
            UnsubscribeMessages();
        }
        #endregion

        // APP CONTROLS
        public void Initialize(AppCompatActivity activity)
        {
            // Sets the theme before SetContentView so the layout is inflated with it. The action
            // bar is empty until ReaderViewModelUpdated and UpdateStatusBarInfo run.
            Activity = activity;
            Activity.Title = "";
            Activity.SetTheme(Resource.Style.ReaderAppTheme_NoActionBar);

            // cannot be initiated before Root was initialized
            // this Action will be raised in app's Profile inherited constructor
            SystemUtilities.HandleMenuVisibleStatus += HandleMenuVisibleStatus;
            ViewModelUpdated += ReaderViewModelUpdated;

            // The layout must provide menuDrawerLayout, toolbar, nav_view and, for RootContent and
            // ChangeContent, masterContainer.
            Activity.SetContentView(Resource.Layout.MenuFull);
            Layout = Activity.FindViewById<DrawerLayout>(Resource.Id.menuDrawerLayout);
            Toolbar = Activity.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            NavigationView = Activity.FindViewById<NavigationView>(Resource.Id.nav_view);

            // SetSupportActionBar must come before the SupportActionBar calls below, which would
            // find no action bar without it.
            Activity.SetSupportActionBar(Toolbar);
            Android.Graphics.Color toolbarColor = Android.Graphics.Color.ParseColor("#555555");
            Toolbar.SetTitleTextColor(toolbarColor);
            Toolbar.SetSubtitleTextColor(toolbarColor);
            Toolbar.Click += ((sender, args) =>
            {
                Activity.FragmentManager.PopBackStack();
            });

            var logoImgView = Activity.FindViewById<TextView>(Resource.Id.cyriLiaIcon);
            logoImgView.Click += (sender, e) =>
            {
                SystemUtilities.ShowVellaRenSite();
            };

            // The toggle listens to the drawer so the home icon tracks its open state.
            // ProcessNativeElement forwards saved-state and configuration calls to it.
            DrawerToggle = new ActionBarDrawerToggle(Activity, Layout, Resource.String.navigation_drawer_open, Resource.String.navigation_drawer_close);
            Layout.AddDrawerListener(DrawerToggle);
            Activity.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            Activity.SupportActionBar.SetHomeButtonEnabled(true);
            // Each back stack change runs UpdateStatusBarInfo, which swaps the toolbar between the
            // reader actions and the fragment view.
            activity.SupportFragmentManager.BackStackChanged += UpdateStatusBarInfo;
            NavigationView.NavigationItemSelected += NavigationView_NavigationItemSelected;

            // SetupHeader must run before any view model arrives, because ReaderViewModelUpdated
            // writes into the header views it finds.
            SetupHeader();
            SubscribeMessages();
        }

        #region Window Menu
        /// <summary>
        /// Inflates the drawer header and paints its background with the primary colour from
        /// Settings.
        /// </summary>
        private void SetupHeader()
        {
            View headerView = NavigationView.InflateHeaderView(Resource.Layout.MenuHeader);
            editionTitleTextView = headerView.FindViewById<TextView>(Resource.Id.editionTitle);
            editionThumb = headerView.FindViewById<ImageView>(Resource.Id.editionThumb);
            LinearLayout headerBackground = headerView.FindViewById<LinearLayout>(Resource.Id.menuHeaderBackground);
            headerBackground.SetBackgroundColor(Android.Graphics.Color.ParseColor(Settings.PrimaryColorHex));
        }

        /// <summary>
        /// The messageInteraction guard stops the message handler being added twice. The annotation
        /// visibility handler has no such guard, so each call adds it once more.
        /// </summary>
        private void SubscribeMessages()
        {
            if (messageInteraction == null)
            {
                messageInteraction = MenuService.InstanceService.Resolve<IRDPMessageInteraction>();
                messageInteraction.NewMessage += MessageInteraction_Event;
                messageInteraction.Subscribe();
            }

            AnnService.RichAnnotationVisibleUpdate += SetRichAnnotationButtonStatus;
        }

        /// <summary>
        /// Reverses SubscribeMessages and clears messageInteraction, so a later SubscribeMessages
        /// call resolves and subscribes again.
        /// </summary>
        private void UnsubscribeMessages()
        {
            if (messageInteraction != null)
            {
                messageInteraction.NewMessage -= MessageInteraction_Event;
                messageInteraction.UnSubscribe();
                messageInteraction = null;
            }

            AnnService.RichAnnotationVisibleUpdate -= SetRichAnnotationButtonStatus;
        }

        /// <summary>
        /// Handles only VisiblePages messages. If Data is not an IPageModel the cast yields null,
        /// CheckBookmarkStatus returns at once, and only the rich annotation icon is refreshed.
        /// </summary>
        private void MessageInteraction_Event(object obj)
        {
            if (!(obj is IRDPMessageInteraction message))
            {
                return;
            }

            switch (message.Type)
            {
                case IXVELIOMessageType.VisiblePages:
                    CheckBookmarkStatus(message.Data as IPageModel);
                    SetRichAnnotationButtonStatus(AnnService.RichAnnotationVisible);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Colours the toolbar bookmark icon to match the page: primary colour when the page is
        /// favorited, dark gray when it is not. It does nothing until the bookmark item exists,
        /// which is only for Ixvelio content with favorites enabled.
        /// </summary>
        private async Task CheckBookmarkStatus(IPageModel pageModel)
        {
            // Returning before LastVisiblePage is set means pages reported before the bookmark
            // item exists are not remembered.
            if (pageModel == null || bookmarkIcon == null)
            {
                return;
            }
            LastVisiblePage = pageModel;

            bool status = await SharedUtilities.SharedUtilities.CurrentPageIsFavorited(ActiveEdition, pageModel);
            if (status)
            {
                // active
                var primaryColor = Android.Graphics.Color.ParseColor(Settings.PrimaryColorHex);
                bookmarkIcon.SetColor(primaryColor);
            }
            else
            {
                // inactive
                bookmarkIcon.SetColor(Android.Graphics.Color.DarkGray);
            }
            // Forces the drawable to redraw so the new colour shows without rebuilding the menu.
            bookmarkIcon.InvalidateSelf();
        }

        /// <summary>
        /// Rebuilds the drawer and toolbar for a new edition. The drawer order follows the adds
        /// below, with "back to shelf" always last. Example: Ixvelio content with only summary enabled
        /// gives Summary, Pages, Back to shelf.
        /// </summary>
        private async void ReaderViewModelUpdated(IReaderViewModel readerViewModel)
        {
            // The Initiated flag makes this run once per burst of updates. A second view model set
            // while the thumbnail loads, or during the two-second wait at the end, is dropped.
            if (readerViewModel == null || Initiated)
            {
                return;
            }
            Initiated = true;

            ActiveEdition = readerViewModel.Edition;
            // Clears the drawer so entries from an earlier edition do not stay. Titles are
            // gathered first so each one can get its icon in the same loop.
            NavigationView.Menu.Clear();
            List<string> menuItemsTitle = new List<string>();
            if (ActiveEdition.ContentType == ContentType.Ixvelio)
            {
                if (Settings.SummaryOnIxvelioContentEnabled)
                {
                    menuItemsTitle.Add(SharedUtilities.UiMessages.MenuItemSummaryTitle);
                }
                menuItemsTitle.Add(SharedUtilities.UiMessages.MenuItemPagesTitle);
                if (Settings.RichAnnotationEnabled)
                {
                    menuItemsTitle.Add(SharedUtilities.UiMessages.MenuItemRichAnnotationsTitle);
                }
                if (Settings.FavoritesOnIxvelioContentEnabled)
                {
                    menuItemsTitle.Add(SharedUtilities.UiMessages.MenuItemFavoritesTitle);
                }
                if (Settings.PdfNoteEnabled)
                {
                    menuItemsTitle.Add(SharedUtilities.UiMessages.MenuNotesTitle);
                }
            }
            else if (Settings.SummaryOnEpubContentEnabled)
            {
                menuItemsTitle.Add(SharedUtilities.UiMessages.MenuItemSummaryTitle);
            }

            // Highlights are listed for Ixvelio content when PdfHighLightEnabled is set, and for
            // EPUB content when EpubHighLightEnabled is set. Other content types never get them.
            if ((ActiveEdition.ContentType == ContentType.Ixvelio && Settings.PdfHighLightEnabled) ||
                (ActiveEdition.ContentType == ContentType.Epub && Settings.EpubHighLightEnabled))
            {
                menuItemsTitle.Add(SharedUtilities.UiMessages.MenuItemHighlightsTitle);
            }

            menuItemsTitle.Add(SharedUtilities.UiMessages.MenuItemBackToShelf);
            foreach (var menuItemTitle in menuItemsTitle)
            {
                Util.IconDrawable icon = null;
                // Rich annotations, notes and highlights take their glyphs from the IXVELIOIcons font.
                // Every other entry uses BVIcons, so CorrectIcon's string must exist in the
                // matching font.
                if (menuItemTitle == SharedUtilities.UiMessages.MenuItemRichAnnotationsTitle ||
                    menuItemTitle == SharedUtilities.UiMessages.MenuNotesTitle ||
                    menuItemTitle == SharedUtilities.UiMessages.MenuItemHighlightsTitle)
                {
                    icon = new Util.IconDrawable(Activity, CorrectIcon(menuItemTitle), Util.CustomFont.IXVELIOIcons);
                }
                else
                {
                    icon = new Util.IconDrawable(Activity, CorrectIcon(menuItemTitle), Util.CustomFont.BVIcons);
                }
                var item = NavigationView.Menu.Add(menuItemTitle);
                // Every entry is black except back to shelf, which is repainted in the primary
                // colour before the icon is attached.
                icon.SetColor(Android.Graphics.Color.Black);
                if (menuItemTitle == SharedUtilities.UiMessages.MenuItemBackToShelf)
                {
                    Android.Graphics.Color primaryColor = Android.Graphics.Color.ParseColor(Settings.PrimaryColorHex);
                    icon.SetColor(primaryColor);
                }
                item.SetIcon(icon);
            }
            // Adds an item with an empty title after back to shelf.
            // NavigationView_NavigationItemSelected matches no title for it, so selecting it
            // leaves the event unhandled.
            NavigationView.Menu.Add("");
            editionTitleTextView.Text = this.ActiveEdition.Title;
            // Toolbar items depend on NativeMenu, which is set only through ProcessNativeElement.
            // Before that, PopulateToolbarMenu returns without changes.
            this.PopulateToolbarMenu();
            this.UpdateStatusBarInfo(null, null);

            {
                // thumb setup
                var ed = ActiveEdition;
                // Keeps the edition in ed across the await. The Equals check then stops a
                // thumbnail from being shown once ActiveEdition has changed, or when no local file
                // was resolved.
                var cache = MenuService.InstanceService.Resolve<ICacheFileNameBuilder>();
                await cache.Resolve(ed, true, true);

                if (ed.Equals(ActiveEdition) && ed.ThumbLocal != null)
                {
                    var bitmap = BitmapFactory.DecodeFile(ed.ThumbLocal);
                    editionThumb.SetImageBitmap(bitmap);
                }
            }

            // Holds Initiated true for two more seconds after the thumbnail step. Example: view
            // models set one second apart lead to only the first being applied.
            await Task.Delay(TimeSpan.FromSeconds(2));
            Initiated = false;
        }

        /// <summary>
        /// Rebuilds the toolbar actions from scratch for the active content type. Ixvelio content
        /// can get, in order, rich annotation visibility, rich annotations, search and bookmark.
        /// EPUB content gets only the settings button, and other types get nothing.
        /// </summary>
        private void PopulateToolbarMenu()
        {
            if (NativeMenu == null)
            {
                return;
            }
            NativeMenu.Clear();
            if (ActiveEdition.ContentType == ContentType.Ixvelio)
            {
                if (Settings.RichAnnotationEnabled)
                {
                    IMenuItem visibilityRichAnnotsItem = NativeMenu.Add(SharedUtilities.UiMessages.MenuItemRichAnnotationsVisibilityTitle);
                    visibilityRichAnnotsIcon = new Util.IconDrawable(Activity, CorrectIcon(UiMessages.MenuItemRichAnnotationsVisibilityTitle), Util.CustomFont.DPAnotacoes);
                    visibilityRichAnnotsIcon.SetColor(Android.Graphics.Color.ParseColor("#555555"));
                    visibilityRichAnnotsIcon.SetTextSize(16);
                    visibilityRichAnnotsIcon.VerticalPadding = 22;
                    visibilityRichAnnotsIcon.HorizontalPadding = 0;
                    visibilityRichAnnotsItem.SetIcon(visibilityRichAnnotsIcon);
                    visibilityRichAnnotsItem.SetShowAsAction(ShowAsAction.Always);
                    visibilityRichAnnotsItem.SetOnMenuItemClickListener(this);

                    IMenuItem annItem = NativeMenu.Add(SharedUtilities.UiMessages.MenuItemRichAnnotationsTitle);
                    richAnnotationsIcon = new Util.IconDrawable(Activity, CorrectIcon(UiMessages.MenuItemRichAnnotationsTitle), Util.CustomFont.IXVELIOIcons);
                    richAnnotationsIcon.SetColor(Android.Graphics.Color.ParseColor("#555555"));
                    richAnnotationsIcon.SetTextSize(19);
                    richAnnotationsIcon.VerticalPadding = 22;
                    richAnnotationsIcon.HorizontalPadding = 0;
                    annItem.SetIcon(richAnnotationsIcon);
                    annItem.SetShowAsAction(ShowAsAction.Always);
                    annItem.SetOnMenuItemClickListener(this);
                }

                // search
                if (Settings.SearchOnIxvelioContentEnabled)
                {
                    // The SearchView takes its searchable configuration from the system
                    // SearchManager for this activity's component.
                    var manager = Activity.GetSystemService(Android.Content.Context.SearchService) as Android.App.SearchManager;

                    this.SearchContentView = new Android.Support.V7.Widget.SearchView(Activity);
                    this.SearchContentView.SetSearchableInfo(manager.GetSearchableInfo(Activity.ComponentName));
                    // will perform any action, like open a fragment
                    this.SearchContentView.QueryTextSubmit += SearchContentView_QueryTextSubmit;

                    var item = NativeMenu.Add("Busca");
                    item.SetIcon(Resource.Drawable.abc_ic_search_api_material);
                    item.SetShowAsAction(ShowAsAction.Always | ShowAsAction.CollapseActionView);
                    item.SetActionView(this.SearchContentView);
                    // When SearchListener reports a collapse with true, the top back stack entry,
                    // such as the search results fragment, is popped.
                    this.SearchListener = new Util.ItemClickListener(item);

                    this.SearchListener.Collapsed += (obj) =>
                    {
                        if (obj)
                        {
                            RemoveFragments();
                        }
                    };
                }

                // favorites
                if (Settings.FavoritesOnIxvelioContentEnabled)
                {
                    IMenuItem item = NativeMenu.Add(SharedUtilities.UiMessages.MenuItemBookmarkTitle);
                    bookmarkIcon = new Util.IconDrawable(Activity, CorrectIcon(UiMessages.MenuItemBookmarkTitle), Util.CustomFont.BVIcons);
                    bookmarkIcon.SetColor(Android.Graphics.Color.ParseColor("#555555"));
                    bookmarkIcon.SetTextSize(19);
                    bookmarkIcon.VerticalPadding = 22;
                    bookmarkIcon.HorizontalPadding = 0;
                    item.SetIcon(bookmarkIcon);
                    item.SetShowAsAction(ShowAsAction.Always);
                    item.SetOnMenuItemClickListener(this);
                }
            }
            else if (ActiveEdition.ContentType == ContentType.Epub)
            {
                IMenuItem item = NativeMenu.Add(SharedUtilities.UiMessages.MenuItemEpubSettings);
                epubSettingsIcon = new Util.IconDrawable(Activity, CorrectIcon(UiMessages.MenuItemEpubSettings), Util.CustomFont.BVIcons);
                epubSettingsIcon.SetColor(Android.Graphics.Color.ParseColor("#555555"));
                epubSettingsIcon.SetTextSize(18);
                epubSettingsIcon.VerticalPadding = 22;
                epubSettingsIcon.HorizontalPadding = 0;
                item.SetIcon(epubSettingsIcon);
                item.SetShowAsAction(ShowAsAction.Always);
                item.SetOnMenuItemClickListener(this);
            }
        }

        /// <summary>
        /// The results fragment reads the query only when it calls its Data delegate, so it sees
        /// the SearchView text at that moment, not at submit time.
        /// </summary>
        private void SearchContentView_QueryTextSubmit(object sender, Android.Support.V7.Widget.SearchView.QueryTextSubmitEventArgs e)
        {
            Fragments.SearchResultFragment fragment = new Fragments.SearchResultFragment();
            fragment.Data += () =>
            {
                return DataUtilities.SearchContent(SearchContentView.Query);
            };
            this.ChangeContent(fragment, "Busca");
        }

        /// <summary>
        /// An empty back stack means the reader itself is showing. The drawer indicator and toolbar
        /// actions come back, and the bookmark colour is checked again for LastVisiblePage.
        /// Otherwise the toolbar actions are cleared while a fragment is on top.
        /// </summary>
        private async void UpdateStatusBarInfo(object sender, EventArgs eventArgs)
        {
            var backStackEntryCount = Activity.SupportFragmentManager.BackStackEntryCount;

            if (backStackEntryCount <= 0)
            {
                this.DrawerToggle.DrawerIndicatorEnabled = true;
                Activity.SupportActionBar.Title = "";
                this.PopulateToolbarMenu();
                await this.CheckBookmarkStatus(LastVisiblePage);
            }
            else
            {
                this.DrawerToggle.DrawerIndicatorEnabled = false;
                this.NativeMenu.Clear();
            }
        }

        /// <summary>
        /// Opens the start drawer when status is true and it is closed, and closes it when status
        /// is false and it is open. In every case the top fragment is then popped.
        /// </summary>
        private void HandleMenuVisibleStatus(bool status)
        {
            var menuIsOpened = Layout.IsDrawerOpen(GravityCompat.Start);
            if (status && !menuIsOpened)
            {
                Layout.OpenDrawer(GravityCompat.Start);
            }
            else if (!status & menuIsOpened)
            {
                Layout.CloseDrawer(GravityCompat.Start);
            }
            // each time a menu is toggled should reset any current fragment
            RemoveFragments();
        }

        /// <summary>
        /// Maps a menu title to the icon glyph string in resources. Titles not listed fall back to
        /// iconShare. Example: the empty filler title, or a title whose text differs from
        /// UiMessages, gets the share glyph.
        /// </summary>
        private string CorrectIcon(string title)
        {
            int id = Resource.String.iconShare;
            if (title == SharedUtilities.UiMessages.MenuItemSummaryTitle)
            {
                id = Resource.String.iconSummary;
            }
            else if (title == SharedUtilities.UiMessages.MenuItemPagesTitle)
            {
                id = Resource.String.iconPages;
            }
            else if (title == SharedUtilities.UiMessages.MenuItemFavoritesTitle)
            {
                id = Resource.String.iconBookmark;
            }
            else if (title == SharedUtilities.UiMessages.MenuItemHighlightsTitle)
            {
                id = Resource.String.iconHighlights;
            }
            else if (title == SharedUtilities.UiMessages.MenuItemShare)
            {
                id = Resource.String.iconShare;
            }
            else if (title == SharedUtilities.UiMessages.MenuItemBackToShelf)
            {
                id = Resource.String.iconLeftChevron;
            }
            else if (title == SharedUtilities.UiMessages.MenuItemBookmarkTitle)
            {
                id = Resource.String.iconBookmark;
            }
            else if (title == SharedUtilities.UiMessages.MenuItemEpubSettings)
            {
                id = Resource.String.iconEpubSettings;
            }
            else if (title == SharedUtilities.UiMessages.MenuItemRichAnnotationsTitle)
            {
                id = Resource.String.iconRichAnnotations;
            }
            else if (title == SharedUtilities.UiMessages.MenuItemRichAnnotationsVisibilityTitle)
            {
                id = Resource.String.iconRichAnnotationsVisibility;
            }
            else if (title == SharedUtilities.UiMessages.MenuNotesTitle)
            {
                id = Resource.String.iconNote;
            }
            return Activity.Resources.GetString(id);
        }
        #endregion

        #region IReaderContainer
        /// <summary>
        /// Adds the content's native view to masterContainer filling it in both directions. If the
        /// view is null, or the layout has no FrameLayout with that id, nothing is added.
        /// </summary>
        public void RootContent(ICoreView content)
        {
            var rootView = content.NativeView<View>();
            if (rootView == null)
            {
                return;
            }

            if (Layout.FindViewById(Resource.Id.masterContainer) is FrameLayout mainContainer)
            {
                // MatchParent, applied to both width and height.
                int matchParent = ViewGroup.LayoutParams.MatchParent;
                mainContainer.AddView(rootView, matchParent, matchParent);
            }
        }

        /// <summary>
        /// Matches on exact type only. For example NativeElement&lt;View&gt;() returns null even
        /// though DrawerLayout is a View, and any unlisted T returns its default.
        /// </summary>
        public T NativeElement<T>()
        {
            T element = default;
            if (typeof(DrawerLayout) == typeof(T))
            {
                element = (T)(object)Layout;
            }
            else if (typeof(ActionBarDrawerToggle) == typeof(T))
            {
                element = (T)(object)DrawerToggle;
            }
            if (typeof(AppCompatActivity) == typeof(T))
            {
                element = (T)(object)Activity;
            }
            return element;
        }

        /// <summary>
        /// Returns true only for the three handled types. The test is exact, so T must be IMenu
        /// itself and not a concrete menu class. The IMenu case stores the menu for
        /// PopulateToolbarMenu, the Bundle case only syncs the toggle, and the Configuration case
        /// forwards the new configuration to the toggle.
        /// </summary>
        public bool ProcessNativeElement<T>(T element)
        {
            if (typeof(IMenu) == typeof(T))
            {
                NativeMenu = element as IMenu;
                return true;
            }
            if (typeof(Bundle) == typeof(T))
            {
                this.DrawerToggle?.SyncState();
                return true;
            }
            if (typeof(Configuration) == typeof(T))
            {
                var config = element as Configuration;
                this.DrawerToggle.OnConfigurationChanged(config);
                return true;
            }
            return false;
        }
        #endregion

        #region MenuItemSelected
        /// <summary>
        /// Chooses a fragment by the selected item's title. Share and back to shelf act directly
        /// and create no fragment, so they and any unmatched title reach the Handled = false path,
        /// and the drawer stays open.
        /// </summary>
        private async void NavigationView_NavigationItemSelected(object sender, NavigationView.NavigationItemSelectedEventArgs e)
        {
            Android.Support.V4.App.Fragment fragment = null;
            var title = e.MenuItem.TitleFormatted.ToString();
            if (title == SharedUtilities.UiMessages.MenuItemSummaryTitle)
            {
                fragment = new Fragments.SummaryListFragment();
            }
            else if (title == SharedUtilities.UiMessages.MenuItemPagesTitle)
            {
                var pageFragment = new Fragments.PageListFragment();
                pageFragment.Data += DataUtilities.VisiblePages;
                fragment = pageFragment;
            }
            else if (title == SharedUtilities.UiMessages.MenuItemHighlightsTitle)
            {
                fragment = new Fragments.HighlightsListFragment();
            }
            else if (title == SharedUtilities.UiMessages.MenuItemRichAnnotationsTitle)
            {
                fragment = new Fragments.RichNotesListFragment();
            }
            else if (title == SharedUtilities.UiMessages.MenuItemShare)
            {
                var edition = await DataUtilities.ActiveEdition();

                // NewTask is set on both intents because the chooser is started from the
                // application context rather than from an Activity.
                var i = new Android.Content.Intent(Android.Content.Intent.ActionSend);
                i.SetType("text/plain");
                i.SetFlags(Android.Content.ActivityFlags.NewTask);
                i.PutExtra(Android.Content.Intent.ExtraSubject, SharedUtilities.UiMessages.ShareEditionMailSubject + " " + edition.Title + ".");
                i.PutExtra(Android.Content.Intent.ExtraText, string.Format("Achei interessante a edição \"{0}\" do aplicativo {1}.", edition.Title, await SystemUtilities.ApplicationName()));

                // Create intent to show chooser
                var chooser = Android.Content.Intent.CreateChooser(i, "Compartilhar");
                chooser.SetFlags(Android.Content.ActivityFlags.NewTask);

                // Try to invoke the intent.
                Android.App.Application.Context.StartActivity(chooser);
            }
            else if (title == SharedUtilities.UiMessages.MenuItemFavoritesTitle)
            {
                var favFragment = new Fragments.FavoritesListFragment();
                favFragment.Data += () =>
                {
                    return DataUtilities.FavoritedPages();
                };
                fragment = favFragment;
            }
            else if (title == SharedUtilities.UiMessages.MenuNotesTitle)
            {
                var noteFragment = new Fragments.NotesListFragment();
                noteFragment.Data += () =>
                {
                    // The notes fragment receives all annotations, since null is passed to
                    // DataUtilities.Annotations.
                    return DataUtilities.Annotations(null);
                };
                fragment = noteFragment;
            }
            else if (title == SharedUtilities.UiMessages.MenuItemBackToShelf)
            {
                // Resolves its own message instance instead of using the messageInteraction field,
                // and sends a BackToShelf message through it.
                var messageInteraction = MenuService.InstanceService.Resolve<IRDPMessageInteraction>();
                messageInteraction.Type = IXVELIOMessageType.BackToShelf;
                messageInteraction.Send();
            }

            if (fragment == null)
            {
                e.Handled = false;
                return;
            }
            // The fragment is stacked on masterContainer. The item is then marked checked and the
            // drawer closed.
            this.ChangeContent(fragment, title);
            NavigationView.SetCheckedItem(e.MenuItem.ItemId);

            Layout.CloseDrawer(GravityCompat.Start);
        }

        /// <summary>
        /// Always returns true, so the click counts as consumed even when no title matches.
        /// </summary>
        public bool OnMenuItemClick(IMenuItem menuItem)
        {
            if (menuItem.TitleFormatted.ToString() == SharedUtilities.UiMessages.MenuItemBookmarkTitle)
            {
                ToggleBookmark();
            }
            else if (menuItem.TitleFormatted.ToString() == SharedUtilities.UiMessages.MenuItemEpubSettings)
            {
                ToggleEpubSettingsPopupView();
            }
            else if (menuItem.TitleFormatted.ToString() == SharedUtilities.UiMessages.MenuItemRichAnnotationsVisibilityTitle)
            {
                ToggleRichAnnotationVisibility();
            }
            else if (menuItem.TitleFormatted.ToString() == SharedUtilities.UiMessages.MenuItemRichAnnotationsTitle)
            {
                LoadRichAnnotation();
            }
            return true;
        }

        void ToggleRichAnnotationVisibility()
        {
            AnnService.RichAnnotationVisible = !AnnService.RichAnnotationVisible;
        }

        void LoadRichAnnotation()
        {
            AnnService.RichAnnotationEditMode = !AnnService.RichAnnotationEditMode;
        }

        /// <summary>
        /// After the favorite state changes, the icon is recoloured only when exactly one page is
        /// active. Example: with two pages visible, listPages.Count is 2 and the colour waits for
        /// the next VisiblePages message.
        /// </summary>
        async void ToggleBookmark()
        {
            await SharedUtilities.SharedUtilities.ToggleFavoriteEdition(ActiveEdition);
            var listPages = SharedUtilities.SharedUtilities.ActivePages();
            if (listPages != null && listPages.Count == 1)
            {
                var pageModel = listPages.First();
                await CheckBookmarkStatus(pageModel);
            }
        }

        /// <summary>
        /// Works as a toggle. PopupIsShowing stays true for 150 ms after a dismiss, so a toolbar
        /// tap that first dismisses the popup by touching outside it hits the first branch instead
        /// of reopening it at once.
        /// </summary>
        async void ToggleEpubSettingsPopupView()
        {
            if (PopupIsShowing)
            {
                PopupIsShowing = false;
                popupWindow.Dismiss();
                return;
            }

            // SettingsModel must be loaded before the popup view is built, because the font and
            // style setup read its stored values.
            if (SettingsModel == null)
            {
                var epubService = MenuService.InstanceService.Resolve<IEpubService>();
                SettingsModel = await epubService.Settings();
            }
            
            if (popupWindow == null)
            {
                // The popup is 200 units wide, scaled by DeviceInfo.AdjustDpi, and as tall as its
                // content. It is anchored under the toolbar on the right.
                var width = DeviceInfo.AdjustDpi(200);
                var contentView = CreateEpubSettingsPopupWindow();
                popupWindow = new PopupWindow(contentView, width, ViewGroup.LayoutParams.WrapContent);
                popupWindow.OutsideTouchable = true;
                popupWindow.Elevation = 20f;
                popupWindow.SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.White));
                popupWindow.DismissEvent += async (sender, e) => {
                    await Task.Delay(150);
                    PopupIsShowing = false;
                };
            }
            popupWindow.ShowAsDropDown(Toolbar, 0, 0, GravityFlags.Right);
            PopupIsShowing = true;
        }

        /// <summary>
        /// Inflates the EpubSettings layout and wires its controls. Each font-size tap changes
        /// FontLevel by one and calls Update.
        /// </summary>
        View CreateEpubSettingsPopupWindow() {
            var layoutInflater = (LayoutInflater)Activity.GetSystemService(Android.Content.Context.LayoutInflaterService);
            var popupView = layoutInflater.Inflate(Resource.Layout.EpubSettings, null);

            var decFontButton = (Button)popupView.FindViewById(Resource.Id.decreaseFontButton);
            decFontButton.Click += (sender, e) =>
            {
                SettingsModel.FontLevel -= 1;
                SettingsModel.Update();
            };

            var incFontButton = (Button)popupView.FindViewById(Resource.Id.increaseFontButton);
            incFontButton.Click += (sender, e) =>
            {
                SettingsModel.FontLevel += 1;
                SettingsModel.Update();
            };

            SetupFontFamily(popupView);
            SetupBackgroundStyle(popupView);

            return popupView;
        }

        /// <summary>
        /// Creates the Backgrounds list and wires the three style buttons.
        /// </summary>
        void SetupBackgroundStyle(View parent)
        {
            var whiteButton = (Button)parent.FindViewById(Resource.Id.whiteBackgroundButton);
            var sepiaButton = (Button)parent.FindViewById(Resource.Id.sepiaBackgroundButton);
            var blackButton = (Button)parent.FindViewById(Resource.Id.blackBackgroundButton);

            this.Backgrounds = new List<Button>();
            this.Backgrounds.Add(whiteButton);
            this.Backgrounds.Add(sepiaButton);
            this.Backgrounds.Add(blackButton);

            whiteButton.Click += (sender, e) => {
                this.ChangeStyle(EpubColorStyle.White, whiteButton);
            };

            sepiaButton.Click += (sender, e) => {
                this.ChangeStyle(EpubColorStyle.Sepia, sepiaButton);
            };

            blackButton.Click += (sender, e) => {
                this.ChangeStyle(EpubColorStyle.Black, blackButton);
            };

            View selectedView = null;
            switch (this.SettingsModel.ColorStyle) {
                case EpubColorStyle.Black:
                    selectedView = blackButton;
                    break;
                case EpubColorStyle.White:
                    selectedView = whiteButton;
                    break;
                case EpubColorStyle.Sepia:
                    selectedView = sepiaButton;
                    break;
            }
            // removeIfEquals is false, so the stored style is highlighted at startup instead of
            // toggled off. A None style, or one with no button, highlights nothing.
            this.ChangeStyle(SettingsModel.ColorStyle, selectedView, false);
        }

        /// <summary>
        /// Builds the checkmark list in the same order as the font buttons and gives the checkmarks
        /// the BVIcons font. The stored family is matched without regard to case. Example:
        /// "HELVETICA" shows the Helvetica checkmark but stays stored as "HELVETICA", so a later
        /// tap on Helvetica, which passes "Helvetica", selects it rather than clearing it.
        /// </summary>
        void SetupFontFamily(View parent)
        {
            // icons
            var helveticaCheckmark = (TextView)parent.FindViewById(Resource.Id.helveticaCheckmark);
            var timesNewRomanCheckmark = (TextView)parent.FindViewById(Resource.Id.timesNewRomanCheckmark);
            var courierNewCheckmark = (TextView)parent.FindViewById(Resource.Id.courierNewCheckmark);
            var verdanaCheckmark = (TextView)parent.FindViewById(Resource.Id.verdanaCheckmark);
            helveticaCheckmark.SetTypeface(Util.CustomFontManager.Instance(Activity).GetTypeface(Util.CustomFont.BVIcons), TypefaceStyle.Normal);
            timesNewRomanCheckmark.SetTypeface(Util.CustomFontManager.Instance(Activity).GetTypeface(Util.CustomFont.BVIcons), TypefaceStyle.Normal);
            courierNewCheckmark.SetTypeface(Util.CustomFontManager.Instance(Activity).GetTypeface(Util.CustomFont.BVIcons), TypefaceStyle.Normal);
            verdanaCheckmark.SetTypeface(Util.CustomFontManager.Instance(Activity).GetTypeface(Util.CustomFont.BVIcons), TypefaceStyle.Normal);
            this.Checkmarks = new List<TextView>();
            this.Checkmarks.Add(helveticaCheckmark);
            this.Checkmarks.Add(timesNewRomanCheckmark);
            this.Checkmarks.Add(courierNewCheckmark);
            this.Checkmarks.Add(verdanaCheckmark);

            // texts
            var helvetica = (Button)parent.FindViewById(Resource.Id.helveticaFontButton);
            helvetica.SetTypeface(Typeface.CreateFromAsset(Activity.Resources.Assets, "fonts/helvetica-normal.ttf"), TypefaceStyle.Normal);
            helvetica.Click += (sender, e) => {
                this.ChangeFont("Helvetica", helveticaCheckmark, true);
            };

            var timesNewRoman = (Button)parent.FindViewById(Resource.Id.timesNewRomanFontButton);
            timesNewRoman.SetTypeface(Typeface.Create("times new roman", TypefaceStyle.Normal), TypefaceStyle.Normal);
            timesNewRoman.Click += (sender, e) => {
                this.ChangeFont("Times New Roman", timesNewRomanCheckmark, true);
            };

            var courierNew = (Button)parent.FindViewById(Resource.Id.courierNewFontButton);
            courierNew.SetTypeface(Typeface.Create("courier new", TypefaceStyle.Normal), TypefaceStyle.Normal);
            courierNew.Click += (sender, e) => {
                this.ChangeFont("Courier New", courierNewCheckmark, true);
            };

            var verdana = (Button)parent.FindViewById(Resource.Id.verdanaFontButton);
            verdana.SetTypeface(Typeface.CreateFromAsset(Activity.Resources.Assets, "fonts/Verdana.ttf"), TypefaceStyle.Normal);
            verdana.Click += (sender, e) => {
                this.ChangeFont("Verdana", verdanaCheckmark, true);
            };

            View selectedView = null;
            switch (this.SettingsModel.FontFamily.ToLower())
            {
                case "courier new":
                    selectedView = courierNewCheckmark;
                    break;
                case "helvetica":
                    selectedView = helveticaCheckmark;
                    break;
                case "times new roman":
                    selectedView = timesNewRomanCheckmark;
                    break;
                case "verdana":
                    selectedView = verdanaCheckmark;
                    break;
            }
            // removeIfEquals is false, so the stored font is shown rather than toggled off. An
            // unmatched family leaves selectedView null, which hides every checkmark.
            this.ChangeFont(SettingsModel.FontFamily, selectedView, false);
        }

        /// <summary>
        /// Uses the primary colour when rich annotations are visible and dark gray when they are
        /// not. Does nothing until PopulateToolbarMenu has created the visibility icon.
        /// </summary>
        void SetRichAnnotationButtonStatus(bool status)
        {
            if (visibilityRichAnnotsIcon == null)
            {
                return;
            }
            var color = Android.Graphics.Color.ParseColor(Settings.PrimaryColorHex);
            if (!status)
            {
                color = Android.Graphics.Color.DarkGray;
            }
            visibilityRichAnnotsIcon.SetColor(color);
            visibilityRichAnnotsIcon.InvalidateSelf();
        }

        /// <summary>
        /// Tapping the style that is already selected clears the choice and stores None. Any
        /// other style gets a 3 px border in the primary colour.
        /// </summary>
        async void ChangeStyle(EpubColorStyle style, View target, bool removeIfEquals = true) {
            // Deselect when the current style is tapped again, or when the requested style is
            // None.
            var deselect = (this.SettingsModel.ColorStyle == style && removeIfEquals) || style == EpubColorStyle.None;
            // Reset must come first. It gives every button a fresh GradientDrawable, so the cast
            // below finds one and only the chosen button keeps the thicker stroke.
            this.ResetButtonsStyle();
            if (!deselect)
            {
                var gDrawable = target.Background as GradientDrawable;
                gDrawable.SetStroke(3, Android.Graphics.Color.ParseColor(Settings.PrimaryColorHex));
                target.Background = gDrawable;
            }
            SettingsModel.ColorStyle = deselect ? EpubColorStyle.None : style;
            await SettingsModel.Update().ConfigureAwait(false);
        }

        /// <summary>
        /// Hides all checkmarks, then shows the target unless the font is deselected. Example: with
        /// "Verdana" stored, tapping Verdana stores "" and the next tap selects it again. An empty
        /// font always stores "".
        /// </summary>
        async void ChangeFont(string font, View target, bool removeIfEquals = true) {
            var deselect = (this.SettingsModel.FontFamily == font && removeIfEquals) || string.IsNullOrEmpty(font);
            this.Checkmarks.ForEach(m => {
                m.Visibility = ViewStates.Invisible;
            });
            if (!deselect && target != null)
            {
                target.Visibility = ViewStates.Visible;
            }
            SettingsModel.FontFamily = deselect ? "" : font;
            await SettingsModel.Update().ConfigureAwait(false);
        }

        /// <summary>
        /// Index i follows the Backgrounds order set in SetupBackgroundStyle, so the three buttons
        /// get the white, sepia and black fills. Clearing BackgroundTintList keeps a tint from
        /// covering those colours.
        /// </summary>
        private void ResetButtonsStyle()
        {
            string[] colors = { "#ffffff", "#B9AE9A", "#000000" };
            int i = 0;

            foreach (var m in this.Backgrounds)
            {
                GradientDrawable gDrawable = new GradientDrawable();
                gDrawable.SetColor(Android.Graphics.Color.ParseColor(colors[i]));
                gDrawable.SetCornerRadius(5);
                gDrawable.SetStroke(1, Android.Graphics.Color.Black);
                m.Background = gDrawable;
                m.BackgroundTintList = null;
                ++i;
            }
        }

        /// <summary>
        /// Adds the fragment over masterContainer instead of replacing its content, and records the
        /// step on the back stack so popping it reveals the reader again.
        /// </summary>
        private void ChangeContent(Android.Support.V4.App.Fragment frag, string title)
        {
            if (frag == null) {
                return;
            }

            var transaction = this.Activity.SupportFragmentManager
                 .BeginTransaction()
                 .Add(Resource.Id.masterContainer, frag, frag.Tag)
                 .AddToBackStack(frag.Tag)
                 .SetTransition(FragmentTransaction.TransitFragmentOpen);
            transaction.Commit();
        }

        /// <summary>
        /// Pops only the top back stack entry, and does so at once, so the BackStackChanged handler
        /// updates the toolbar.
        /// </summary>
        private void RemoveFragments()
        {
            var fragmentManager = Activity.SupportFragmentManager;

            try
            {
                fragmentManager.PopBackStackImmediate();
            }
            catch (Exception exception)
            {

            }
        }
        #endregion
    }
    #endregion
}
