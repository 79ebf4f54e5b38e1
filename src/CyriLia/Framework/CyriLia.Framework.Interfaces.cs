/*
 * Declares the framework's shared contracts: marker attributes for classes, modules and
 * properties; the enums and delegates the contracts use; and interfaces for global instances,
 * authentication, page rendering and layers, gestures, PDF handling, popovers and primitive views.
 * Almost nothing here runs code. The only executable bodies are the IxvelioModuleAttribute
 * constructor, which defaults the load order to AfterSetup, the empty attribute constructors and
 * the empty virtual Load of IxvelioModuleBootstrap. The interfaces refer to one another. Page
 * elements and render views build on ICoreViewController and ICoreView. Layers attach to an
 * IPageRenderView through IPageLayerManager. The PDF service and pages hand back ICorePdfSel
 * selections and ICoreBitmap renders.
 */
using System;
using System.Collections.Generic;

namespace CyriLia.Framework
{
    /// <summary>
    /// Marker attribute with no members. AttributeUsage limits it to classes, and with the default
    /// AllowMultiple of false a class can carry it at most once.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class CustomInitShelfAttribute : Attribute
    {
    }

    /// <summary>
    /// Member-less class marker with the same AttributeUsage defaults as CustomInitShelfAttribute,
    /// so it is inherited by subclasses when reflection is asked to include inherited attributes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class InitShelfAttribute : Attribute
    {
    }

    /// <summary>
    /// Another class-only marker with no data; only its presence on a class can be detected.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class InitViewModelAttribute : Attribute
    {
    }
    /// <summary>
    /// Derives from IxvelioModuleAttribute, so it carries SpecificType and order, and a reflection
    /// lookup for IxvelioModuleAttribute also returns instances of this subclass.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class IxvelioModuleAttributeIoCAttribute : IxvelioModuleAttribute
    {
    }
    /// <summary>
    /// Singleton counterpart of the IoC variant, with the same inherited SpecificType and order
    /// members and the same match on a base-type attribute lookup.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class IxvelioModuleAttributeSingletonIoCAttribute : IxvelioModuleAttribute
    {
    }
    /// <summary>
    /// This has no AttributeUsage, so it can be placed on any target. Its IoC and singleton IoC
    /// subclasses are limited to classes by their own AttributeUsage.
    /// </summary>
    public class IxvelioModuleAttribute : Attribute
	{
		/// <summary>
		/// Type is a legal attribute argument type, so this can be given as a named argument such
		/// as SpecificType = typeof(X); otherwise it stays null.
		/// </summary>
		public Type SpecificType { get; set; }
		/// <summary>
		/// Named arguments are assigned after the constructor runs, so writing order =
		/// ModuleLoadOrder.BeforSetup in the attribute usage overrides the AfterSetup default.
		/// </summary>
		public ModuleLoadOrder order { get; set; }
        public IxvelioModuleAttribute()
        {
            // Needed because BeforSetup is the enum's first member (value 0), so without this
            // assignment every module attribute would default to BeforSetup.
            this.order = ModuleLoadOrder.AfterSetup;
        }
		
	}
    /// <summary>
    /// Generic base whose Load is a virtual no-op, so subclasses override only what they need and
    /// calling Load on the base itself does nothing.
    /// </summary>
    public class IxvelioModuleBootstrap<TModule>
    {
        public virtual void Load() { }
    }
}

namespace CyriLia.Framework
{
    /// <summary>
    /// A class despite its name prefix. All three properties are private, so code outside this
    /// class cannot read or set them.
    /// </summary>
    public class IMemoryDiskUsageModel
    {

        private string FreeDisk { get; set; }
        private string TotalDisk { get; set; }
        private string BusyDisk { get; set; }
    }
}
namespace CyriLia.Framework
{
    /// <summary>
    /// Inherited = false means a subclass of a marked class does not report this attribute, even
    /// when reflection is asked for inherited attributes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class IxvelioIgnoreModelAttribute : Attribute
    {
        public IxvelioIgnoreModelAttribute() { }
    }

    /// <summary>
    /// Property-only marker with no arguments; it can be detected only by reflecting over a type's
    /// properties.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class CryptedPropertyAttribute : Attribute
    {
        public CryptedPropertyAttribute() { }
    }
}

namespace CyriLia.Framework.iOS.Linked.Model
{
    [AttributeUsage(AttributeTargets.Property)]
    public partial class MergeLevelAttribute : global::System.Attribute
    {
        /// <summary>
        /// Stays 0 unless set as a named argument, for example [MergeLevel(Level = 2)].
        /// </summary>
        public int Level { get; set; }
        public MergeLevelAttribute() { }
    }
}

namespace CyriLia.Framework
{

    /// <summary>
    /// Members take the implicit values BeforSetup = 0 and AfterSetup = 1, so
    /// default(ModuleLoadOrder) is BeforSetup.
    /// </summary>
    public enum ModuleLoadOrder
    {
        BeforSetup,
        AfterSetup
    }

    /// <summary>
    /// Pairs a plugin and a view, both freely replaceable through setters, and extends IDisposable
    /// so owners can release them together.
    /// </summary>
    public interface IBaseCordovaPlugin : IDisposable
    {
        Components.ServicesBridge.Plugins.ICDVPlugin plugin
        {
            set;
            get;
        }

        Components.ServicesBridge.Views.ICDVView view
        {
            set;
            get;
        }
    }

    /// <summary>
    /// Each accessor is keyed only by its type argument, so its signature offers no way to address
    /// two different values of the same T.
    /// </summary>
    public interface IGlobalInstances
    {

        T Get<T>();
        void Set<T>(T value);
        void SetWeak<T>(T value);
        void Remove<T>();
    }

    /// <summary>
    /// Holds a list of cart models. The list itself is settable and can therefore be swapped whole.
    /// </summary>
    public interface IEditionFragmentCartHolder
    {
        IList<IEditionFragmentCartModel> Publications { get; set; }
    }

    /// <summary>
    /// Pairs an int Id with the list of fragment ids that belong to it.
    /// </summary>
    public interface IEditionFragmentCartModel
    {
        int Id { get; set; }
        IList<int> FragmentsId { get; set; }
    }

    /// <summary>
    /// MoveLaser takes float coordinates and animates only when asked, since animated defaults to
    /// false. Setup takes int coordinates plus a hex colour string, a size and a float alpha.
    /// </summary>
    public interface ILaserPointerView : IDisposable
    {
        Components.Primitive.ICoreView View { get; set; }
        void MoveLaser(float x, float y, bool animated = false);

        void Setup(int x, int y, string hexColor, int size, float alpha);

        bool IsDisposed { get; set; }
    }
}

namespace CyriLia.Framework
{
    /// <summary>
    /// Combines three model contracts. EditionFK is a plain int property, while Edition() returns
    /// the related IEditionModel asynchronously.
    /// </summary>
    public interface IFavoriteEditionModel : Model.ISyncModel, Repository.IModel, Repository.IModelBase
    {
        int EditionFK { get; set; }

        System.Threading.Tasks.Task<Model.IEditionModel> Edition();
    }
}

namespace CyriLia.Framework
{
    /// <summary>
    /// Initialize returns a Task, so callers can await module start-up before using the singleton.
    /// </summary>
    public interface IIxvelioSingletonModule {
        System.Threading.Tasks.Task Initialize();
    }
}

namespace CyriLia.Framework
{
    /// <summary>
    /// Values are pinned explicitly, so stored numbers keep their meaning if members are reordered.
    /// default(ProductType) is NoConsumable.
    /// </summary>
    public enum ProductType
    {
        NoConsumable = 0,
        Consumable = 1,
        Subscription = 2
    }

    /// <summary>
    /// OrderCreated and OrderClosed are non-nullable DateTime, so an order that was never set reads
    /// as DateTime.MinValue rather than null.
    /// </summary>
    public interface IInAppProductModel : Repository.IModel, Repository.IModelBase
    {
        String Product { get; set; }
        ProductType Type { get; set; }
        int OrderId { get; set; }
        DateTime OrderCreated { get; set; }
        DateTime OrderClosed { get; set; }
        String Ticket { get; set; }
    }
}
namespace CyriLia.Framework.Authentication
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Model;
    using Net;

    public delegate void OnAuthSuccess(ICredentialLevelModel currentLevel);
    public delegate void OnAuthLogout();
    public delegate void OnShowLevelOptions(ICredentialSystemModel system);
    public delegate void OnShowSystemOptions(ICredentialModel credential);
    /// <summary>
    /// statuscode is optional on the delegate, so a raiser can invoke it with only a message and
    /// handlers then receive 0.
    /// </summary>
    public delegate void OnAuthFailed(string message, int statuscode = 0);
    /// <summary>
    /// Receives each page URI as it starts loading during an OAuth2 flow.
    /// </summary>
    public interface IIxvelioOAuth2Authenticator
    {
        void OnPageLoading(Uri url);
    }

    public partial interface IAuthService
    {
        /// <summary>
        /// Settable hook that turns download arguments into an awaited download result. Assigning
        /// it replaces any earlier function, since it is a property rather than an event.
        /// </summary>
        Func<IDownloadArgs, Task<IDownloadResult>> CustomLoginOnlineRequest { get; set; }
        /// <summary>
        /// Settable hook that maps two strings to a credential level asynchronously.
        /// </summary>
        Func<string, string, Task<ICredentialLevelModel>> CustomLoginOfflineRequest { get; set; }

        event OnAuthSuccess AuthenticationSuccess;
        /// <summary>
        /// Marked Obsolete with no error flag, so subscribing still compiles with only a warning.
        /// It has the same delegate type as AuthenticationSuccess.
        /// </summary>
        [Obsolete]
        event OnAuthSuccess AuthenticationSucess;
        event OnAuthFailed AuthenticationFail;
        event OnAuthLogout AuthenticationLogout;
        event OnShowLevelOptions ShowLevelOptions;
        event OnShowSystemOptions ShowSystemOptions;

        /// <summary>
        /// Settable status code of the last failed login, kept beside the message and raw server
        /// response.
        /// </summary>
        int LastLoginErrorStatusCode { get; set; }
        string LastLoginErrorMessage { get; set; }
        string LastLoginServerResponse { get; set; }
        Task<ICredentialLevelModel> ActiveLevel();
        Task<ICredentialModel> LoggedUser();
        Task<bool> IsLogged();
        Task<ICredentialLevelModel> EveryoneLevel();
        Task<List<ICredentialLevelModel>> ActiveLevels();

        Task<ICredentialLevelModel> StartLogin(string login, string password, bool onlyLocal);

        /// <summary>
        /// Same as the three-argument overload plus a dictionary of extra parameters keyed by
        /// string.
        /// </summary>
        Task<ICredentialLevelModel> StartLogin(string login, string password, bool onlyLocal, Dictionary <string,object> customParameters);

        Task Logout();

        Task<bool> ResetPassword(string email);

        Task<List<IInstitutionModel>> ListLocalInstitutions();

        Task<List<IInstitutionModel>> ListRemoteInstitutions();

        Task<List<IInstitutionModel>> GetInstitutions();

        /// <summary>
        /// The Task carries no result; the credit list is delivered through the callback.
        /// </summary>
        Task ListRemoteCreditsForDownload(Action<List<ICreditModel>> callback);

        Task<int> GetUserCredits();

        /// <summary>
        /// Takes a JSON string and reports success only through the bool callback.
        /// </summary>
        Task RentFragments(Action<bool> callback, string json);

        Task<ICredentialLevelModel> Authenticate(string login, string password, string response);

        Task<ICredentialLevelModel> RefreshUserInfo();

        /// <summary>
        /// level defaults to null, so callers may omit it.
        /// </summary>
        Task<bool> InsertAuthorization( IDownloadArgs args, ICredentialLevelModel level = null );
        
        /// <summary>
        /// Takes string key/value data and returns a string asynchronously.
        /// </summary>
        Task<String> OAuthAuthorize( Dictionary <String,String> data);
        
        IIxvelioOAuth2Authenticator Authenticator
        {
            set;
            get;
        }
        /// <summary>
        /// Three OAuth2 and session calls. OAuth2Login yields a string, while forwarding a token
        /// and validating the multisession token yield bools.
        /// </summary>
        Task <String> OAuth2Login();
        Task <bool> OAuth2ForwardToken( String data);
        Task <bool> ValidMultisessionToken();
    }

}
namespace CyriLia.Framework.Components.Pdf {
    using System;
    using System.Collections.Generic;

    internal class RectangleF {
    }
}
namespace SyviTec
{
    using System;

    /// <summary>
    /// Three settable timestamps around a page interaction. LoadTime and ElapsedTime return long
    /// values and take no arguments.
    /// </summary>
    public interface IPageVisualization
    {
        global::CyriLia.Framework.Model.IPageModel Page { get; set; }

        DateTime InitializedInteraction { get; set; }

        DateTime FinishedInteraction { get; set; }

        DateTime FinishedLoadPage { get; set; }

        long LoadTime();

        long ElapsedTime();
    }
}
namespace CyriLia.Framework.Components.Accessibility
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    using global::CyriLia.Framework.Components.Primitive;
    public partial interface ICoreAccessibilityItem
    {
        string Description { get; set; }
        string Content { get; set; }
        ICoreRect Rect { get; set; }

        /// <summary>
        /// Setup is asynchronous and takes the view the item is attached to.
        /// </summary>
        Task Setup(ICoreView view);

        /// <summary>
        /// Generic accessor for the platform object behind the item, with the caller choosing the
        /// type.
        /// </summary>
        T NativeObject<T>();
    }
}
namespace CyriLia.Framework.Components.Generic
{
    using System;

    using global::CyriLia.Framework.Components.Primitive;

    public partial interface ICoreComponent: IDisposable
    {
        /// <summary>
        /// Settable close callback. Because it is a property, assigning it replaces the previous
        /// callback.
        /// </summary>
        Action CloseTrigger { get; set; }

        ICoreView View { get; }

        void Initialize();
    }
}
namespace CyriLia.Framework.Components.Gestures
{
    using System;
    using System.Collections.Generic;

    using global::CyriLia.Framework.Components.Primitive;

    public partial interface ICoreGestureTouch
    {
        /// <summary>
        /// Read-only coordinates. MasterX/MasterY and X/Y are separate pairs of ints.
        /// </summary>
        int MasterX { get; }

        int MasterY { get; }

        int X { get; }

        int Y { get; }

        List<ICoreGestureRecognizer> Gestures { get; set; }

        List<ICorePoint> Touches { get; set; }
    }

    /// <summary>
    /// Not a Flags enum, so Both is its own value (5) rather than a combination of other members.
    /// Undefined is 0 and the default.
    /// </summary>
    public enum SwipeDirection
    {
        Undefined,
        Up,
        Down,
        Left,
        Right,
        Both
    }
    /// <summary>
    /// Returns bool, letting a handler accept or refuse a touch for a given recognizer.
    /// </summary>
    public delegate bool ReceiveTouch(ICoreGestureTouch touch, ICoreGestureRecognizer gesture);

    /// <summary>
    /// Asked with two recognizers at once; its bool result decides for that pair.
    /// </summary>
    public delegate bool RecognizeSimultaneously(ICoreGestureRecognizer gesture1, ICoreGestureRecognizer gesture2);

    public delegate void GestureHandler(ICoreGestureRecognizer gesture);

    public partial interface ICoreGestureRecognizer : IDisposable
    {
        /// <summary>
        /// These callbacks are delegate-typed properties rather than events, so each slot holds one
        /// assigned delegate and a new assignment replaces the old one.
        /// </summary>
        ReceiveTouch ShouldBeginTouch { get; set; }

        ReceiveTouch ShouldBegin { get; set; }

        RecognizeSimultaneously RecognizeSimultaneously { get; set; }

        GestureHandler EndGestureListen { get; set; }

        GestureHandler StartGestureListen { get; set; }

        ICoreGestureTouch Touch { get; set; }

        GestureHandler Handler { get; set; }

        ICorePoint TouchOffset { get; set; }

        ICoreView View { get; set; }

        T NativeGesture<T>();

        /// <summary>
        /// Float scale value, settable independently of Enabled and Name.
        /// </summary>
        float ScaleFactory { get; set; }

        bool Enabled { get; set; }

        string Name { get; set; }

        /// <summary>
        /// Dispatch methods take the current touch. The two returning bool answer a question, while
        /// DispatchAction and DispatchEndGesture only notify.
        /// </summary>
        bool DispatchShouldBegin(ICoreGestureTouch touch);

        bool DispatchShouldReceiveTouch(ICoreGestureTouch touch);

        void DispatchAction(ICoreGestureTouch touch);

        void DispatchEndGesture(ICoreGestureTouch touch);
    }
    public partial interface ICoreLongPressGestureRecognizer : ICoreGestureRecognizer, IDisposable
    {
        /// <summary>
        /// MinimumPressDuration is a long and NumberOfTouchesRequired an int. Both are settable
        /// before the recognizer is used.
        /// </summary>
        long MinimumPressDuration { get; set; }

        int NumberOfTouchesRequired { get; set; }
    }

    public partial interface ICoreTapGestureRecognizer : ICoreGestureRecognizer, IDisposable
    {
        int NumberOfTapsRequired { get; set; }
    }

    public partial interface ICoreSwipeGestureRecognizer : ICoreGestureRecognizer, IDisposable
    {
        /// <summary>
        /// Declared separately from the long-press member of the same name, so the two interfaces
        /// do not share it.
        /// </summary>
        int NumberOfTouchesRequired { get; set; }

        SwipeDirection Direction { get; set; }
    }

    public partial interface ICorePanGestureRecognizer : ICoreGestureRecognizer, IDisposable
    {
        /// <summary>
        /// Pan recognizer exposes a settable touch-count range, while Span and the two velocities
        /// are read-only outputs.
        /// </summary>
        int MaximumNumberOfTouches { get; set; }

        int MinimumNumberOfTouches { get; set; }

        ICorePoint Span { get; }

        float VelocityX { get; }

        float VelocityY { get; }
    }

    public partial interface ICorePinchGestureRecognizer : ICoreGestureRecognizer, IDisposable
    {
        /// <summary>
        /// Read-only float output of the pinch.
        /// </summary>
        float Scale { get; }
    }
}
namespace CyriLia.Framework.Components.Highlight
{
    using CyriLia.Framework.Model;

    public partial interface IHighlightEditModal
    {
        /// <summary>
        /// Show takes no arguments, so what it displays can come only from Setup or other instance
        /// state.
        /// </summary>
        void Setup(IHighlightBaseModel model);

        void Show();

    }
}
namespace CyriLia.Framework.Components.Modal
{
    using System;

    using global::CyriLia.Framework.Components.Primitive;
    public partial interface ICoreModal : ICoreViewController, IDisposable
    {
        /// <summary>
        /// Adds a title, a way to add child views, and appearance callbacks on top of
        /// ICoreViewController.
        /// </summary>
        string Title { get; set; }

        void AddView(ICoreView view);

        
        void WillAppear();

        void WillDisappear();

    }
}
namespace CyriLia.Framework.Components.Page
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using global::CyriLia.Framework.Components.Primitive;
    using global::CyriLia.Framework.Manager.RichPacks.SubElements;
    using global::CyriLia.Framework.Utilities.Enum;
    /// <summary>
    /// Undefined is 0, the default, and the type CreateAction uses when none is given.
    /// </summary>
    public enum ActionType
    {
        Undefined,
        LongPress,
        DoubleTap,
        Touch
    }

    /// <summary>
    /// Touch-driven variant that also passes the touch location, unlike ActionHandler.
    /// </summary>
    public delegate void ActionFromTouchHandler(IElementAction action, ICorePoint location);
    public delegate void ActionHandler(IElementAction action);
    public delegate void ElementHandler(IElementBase element);
    /// <summary>
    /// Returns bool, unlike the other handler delegates here.
    /// </summary>
    public delegate bool ReceiveHandler(IElementAction action);

    public delegate void PageRender();

    public partial interface IElementBase : ICoreViewController, IDisposable
    {
        /// <summary>
        /// ListViews and ListViewsRef are separate read-only lists. References are changed through
        /// AddViewReference and RemoveViewReference, which report success as Task&lt;bool&gt;.
        /// </summary>
        List<ICoreView> ListViews { get; }

        List<ICoreView> ListViewsRef { get; }

        List<IElementBase> ListSubElements { get; }

        List<IElementAction> ElementActions { get; }

        IPageRenderView PageRender { get; set; }

        ISub ElementInfo { get; set; }

        bool ElementWithFocus { get; set; }

        ICoreRect ElementRect { get; set; }

        IElementBase ParentElement { get; set; }

        bool AcceptSubElement { get; set; }

        /// <summary>
        /// Public Dispose(bool) sits beside IDisposable.Dispose, so callers can invoke either.
        /// </summary>
        void Dispose(bool disposing);

        void Focus(bool withFocus);

        void Focus(ICoreRect focusRect);

        /// <summary>
        /// T must be a reference type implementing ICoreView. waitingInitialize is true unless
        /// passed false.
        /// </summary>
        T CreateView<T>(bool waitingInitialize = true) where T : class, ICoreView;

        Task<bool> AddSubElement(IElementBase element);

        Task<bool> AddViewReference(ICoreView view);

        Task<bool> RemoveViewReference(ICoreView view);

        Task LoadContent();

        Task Prepare();

        /// <summary>
        /// With no arguments this creates an action of type Undefined with a null name.
        /// </summary>
        IElementAction CreateAction(ActionType type = ActionType.Undefined, String name = null);

        List<IElementAction> Actions(ActionType type);
    }

    public partial interface IElementAction : IDisposable
    {
        String Name { get; set; }

        ActionType Type { get; set; }

        event ActionFromTouchHandler ActionTouchListen;

        event ActionHandler ActionListen;

        /// <summary>
        /// ReceiveHandler returns bool. With several subscribers, a plain multicast invoke returns
        /// only the last handler's result.
        /// </summary>
        event ReceiveHandler ReceiveListen;
        
        IElementBase Element { get; set; }
        
        /// <summary>
        /// location defaults to null, so an action can be invoked without a touch point.
        /// </summary>
        void InvokeAction(ICorePoint location = null);

        bool Enabled();
    }

    public partial interface IPageRenderView : ICoreViewController, IDisposable
    {
        /// <summary>
        /// Combines a view controller with a page model, element list, dynamic child pages and an
        /// optional RootPage link. The render-completed event fires through the PageRender
        /// delegate.
        /// </summary>
        ICoreView MasterContainer { get; }

        IPageRenderView RootPage { get; set; }

        PublicationOrientation Orientation { get; }

        List<IElementBase> Elements { get; set; }

        List<IPageRenderView> Dynamics { get; }

        event PageRender PageRenderCompleted;

        IElementBase RenderContainer { get; set; }

        global::CyriLia.Framework.Manager.RichPacks.Content.IRichPack RichPack { get; }

        global::CyriLia.Framework.Model.IPageModel Model { get; set; }

        ICoreRect PageRect { get; set; }

        ICoreRect RenderArea { get; set; }

        bool LayerManagerDisabled { set; get; }

        bool HasFocus { get; }

        void Focus(bool withFocus);

        void Focus(ICoreRect rect);

        String CustomPageConfigId { get; set; }

        String CustomPageId { get; set; }

        PublicationOrientation CustomOrientation { get; set; }

        /// <summary>
        /// Two render entry points: from a page model with a bool result, or from a list of
        /// sub-elements with no result.
        /// </summary>
        Task<bool> StartRender(global::CyriLia.Framework.Model.IPageModel page);

        Task StartRender(List<ISub> subElements);

        bool HasDynamic(IPageRenderView pageView);

        void AddDynamic(IPageRenderView pageView);

        /// <summary>
        /// By default these removals use no animation and destroy the removed view. Pass
        /// destroyView false to keep it.
        /// </summary>
        void RemoveDynamic(IPageRenderView pageView, ICoreViewAnimation animation = null, bool destroyView = true);

        void RemoveFromContext(ICoreViewAnimation animation = null, bool destroyView = true);

        void RemoveAllDynamics(ICoreViewAnimation animation = null, bool destroyView = true);

        /// <summary>
        /// Async and destroys views unless destroyViews is false.
        /// </summary>
        Task RemoveAllElements(bool destroyViews = true);

        void Dispose(bool disposing);

        List<IElementAction> Actions(ActionType type);
    }

    public partial interface IPageView : ICoreViewController, IDisposable, IPageRenderView
    {
        Action PageInitialized { get; set; }

        /// <summary>
        /// Same type as IPageRenderView.Model, so one public Model property in an implementing
        /// class satisfies both interfaces.
        /// </summary>
        global::CyriLia.Framework.Model.IPageModel Model { get; set; }

        ICoreSize ThumbSize { get; set; }

        ICorePoint PageCenter { get; set; }

        bool Initialized { get; }

        void LoadContent();

        void LoadPreview();

        void UnloadContent();

        void UnLoadPreview();

        /// <summary>
        /// Read-only int ids, one for the left and one for the right page set.
        /// </summary>
        int LeftPageSetId { get; }

        int RightPageSetId { get; }
    }

    public partial interface IPageViewStatus: ICoreViewController, IDisposable
    {
        /// <summary>
        /// Setup binds the status view to a render view and reports success. Show and Hidden are
        /// async and take no arguments.
        /// </summary>
        Task<bool> Setup(IPageRenderView pageview);

        Task Show();

        Task Hidden();
    }

    public partial interface IPageViewStatusDownload : IPageViewStatus, ICoreViewController, IDisposable
    {
        /// <summary>
        /// Adds an overload that takes a container view and a download progress token string
        /// instead of a render view.
        /// </summary>
        Task<bool> Setup(ICoreView viewContainer, String downloadProgressToken);
    }

    public partial interface IPageViewStatusBlocked : IPageViewStatus, ICoreViewController, IDisposable
    {
        /// <summary>
        /// These new members share the signatures of the inherited ones. A class may implement both
        /// sets with one public member or with separate explicit implementations.
        /// </summary>
        new Task Show();

        new Task<bool> Setup(IPageRenderView pageview);

        new Task Hidden();
    }
}
namespace CyriLia.Framework.Components.Page.Layers
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    using global::CyriLia.Framework.Components.Primitive;

    /// <summary>
    /// Values are pinned, with High at -1, Normal at 0 and Window at 3. Normal is therefore the
    /// default, and High sorts below Normal numerically.
    /// </summary>
    public enum LayerPriority
    {
        High = -1,
        Normal = 0,
        Low = 1,
        Second = 2,
        Window = 3
    }

    public partial interface IPageLayerManager : IDisposable
    {
        bool AddLayer(IPageLayer layer);

        bool RemoveLayer(IPageLayer layer);

        /// <summary>
        /// Exposed as a HashSet, so a given layer appears at most once under its equality.
        /// </summary>
        HashSet<IPageLayer> ActiveLayers { get; }

        IPageRenderView Page { get; }

        ICoreView Container { get; }

        void LoadLayers();

        void UnloadLayers();

        void DisposeLayers();

        /// <summary>
        /// Takes the render view the manager works for, which Page and Container expose read-only.
        /// </summary>
        void Setup(IPageRenderView pageRender);

        void InitializeLayers();

        void Dispose(bool disposing);

        void Focus(ICoreRect focusRect);

        event EventHandler OnLongPressGesture;
    }

    public partial interface IPageLayer : IDisposable
    {
        /// <summary>
        /// Settable back-reference from a layer to its manager, next to its priority. Load is async
        /// while Unload is synchronous.
        /// </summary>
        IPageLayerManager LayerManager { get; set; }

        LayerPriority Priority { get; set; }

        Task Load();

        void Unload();

        void Focus(ICoreRect focusRect);
    }
}
namespace CyriLia.Framework.Components.Pdf
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    using global::CyriLia.Framework.Components.Primitive;
    using global::CyriLia.Framework.Model;

    /// <summary>
    /// Error is 0, so an uninitialized result reads as Error.
    /// </summary>
    public enum OpenDocumentReturn
    {
        Error,
        OK,
        InvalidPasswordError
    }

    public partial interface ICorePdfPage : IDisposable
    {
        int Number { get; }

        int Width { get; }

        int Height { get; }

        /// <summary>
        /// Drawing calls return object, so callers cast to the platform type. Area drawing takes a
        /// rect and a float scale.
        /// </summary>
        Task<object> DrawArea(ICoreRect rect, float scale);

        Task<ICoreRect> ObjectRect(int index);

        Task<ICorePdfSel> Select(ICorePoint start, ICorePoint end);

        Task<ICorePdfAnnotation> AddHighlight(ICorePdfSel selection, string color);

        Task<object> DrawSelection(ICorePdfSel selection, string color, float scale);

        Task<string> TextFromSelection(ICorePdfSel selection);

        Task<int> ObjectsCount();

        /// <summary>
        /// Takes a from/to pair of ints and returns the matching word list asynchronously.
        /// </summary>
        Task<List<ICorePdfWord>> Words(int from, int to);

        Task<bool> AssignContent(string content);

        Task<bool> AssignContentWithDots(int content);

        Task<bool> InsertContentRandomPosition(string content);
    }

    public partial interface ICorePdfDoc : IDisposable
    {
        /// <summary>
        /// Stream overloads are synchronous and return bool. The second takes autoCloseStream,
        /// while the file-path overload is async.
        /// </summary>
        bool OpenDocument(System.IO.Stream stream);

        bool OpenDocument(System.IO.Stream stream, bool autoCloseStream);

        Task<bool> OpenDocument(string filePath);

        /// <summary>
        /// Pages are fetched by int number; IsOpened reports state without throwing.
        /// </summary>
        ICorePdfPage GetPage(int pageNumber);

        bool IsOpened { get; }

        void CloseDocument();

        Task<bool> AddMetadata(string key, string value);

        Task<string> GetMetadata(string key);

        Task<bool> Save();
    }

    public partial interface ICorePdfWord
    {
        string Text { get; set; }

        ICoreRect Rect { get; set; }

        /// <summary>
        /// InitPosition and EndPosition are int offsets stored alongside the word's text and rect.
        /// </summary>
        int InitPosition { get; set; }

        int EndPosition { get; set; }
    }
    public partial interface ICorePdfService : IDisposable
    {
        Task<bool> Initialized();

        Task<bool> Load(string uri);

        Task<bool> Unload();

        Task<ICorePdfSel> Select(ICorePoint start, ICorePoint end, int page);

        Task<ICoreBitmap> RenderSelection(ICorePdfSel selection, string color, int page, float scale);

        Task<ICorePdfAnnotation> AddHighlight(ICorePdfSel selection, string color, int page);

        Task<object> GetRawViewFromSelection(ICorePdfSel selection, string color, int page, float scale);

        Task<ICoreRect> SelectionArea(ICorePdfSel selection, int page);

        Task<string> TextSelected(ICorePdfSel selection, int page);

        Task<ICoreBitmap> RenderPage(ICoreRect rect, float scale);

        /// <summary>
        /// Two RenderPage overloads: one with an explicit page and one without.
        /// </summary>
        Task<ICoreBitmap> RenderPage(ICoreRect rect, float scale, int page);

        Task<int> ObjectsCount(int page);

        Task<List<ICorePdfWord>> Words(int from, int to, int page);

        Task<string> Thumb(int page);

        /// <summary>
        /// Thumb takes the page as either an int or a string.
        /// </summary>
        Task<string> Thumb(string page);

        Task<ICoreSize> PageSize(int page);
    }

    public partial interface ICorePdfMaker : IDisposable
    {
        Task Load(ICorePdfService service, int page);

        Task Load(string uri);

        void LoadFail();

        void Unload();

        Task<ICoreSize> Size();

        void RenderArea(ICoreRect focusRect);

        bool AcceptNewSelection();

        void InitSelection(ICorePoint point);

        /// <summary>
        /// Settable async hooks that receive a new annotation or highlight model and return a
        /// model. Being properties, each holds one function.
        /// </summary>
        Func<IAnnotationModel, Task<IAnnotationModel>> NewAnnotation { get; set; }

        Task<bool> Load(IAnnotationModel model);

        void Edit(IAnnotationModel model);

        Func<IHighlightPdfModel, Task<IHighlightPdfModel>> NewHighlight { get; set; }

        Task<bool> Load(IHighlightPdfModel model);

        /// <summary>
        /// Highlights load one at a time or as a list, each reporting success as Task&lt;bool&gt;.
        /// </summary>
        Task<bool> Load(List<IHighlightPdfModel> models);

        void Edit(IHighlightPdfModel model);
    }
}
namespace CyriLia.Framework.Components.Pdf
{
    using System.Threading.Tasks;
    

    public partial interface ICorePdfAnnotation
    {
        /// <summary>
        /// Synchronous and reports its outcome as bool.
        /// </summary>
        bool Remove();
    }

    public partial interface ICorePdfSel : System.IDisposable
    {
        /// <summary>
        /// A selection holds a start index and position and an end index and position, all
        /// settable.
        /// </summary>
        int StartIndex { get; set; }

        Primitive.ICorePoint StartPosition { get; set; }

        int EndIndex { get; set; }

        Primitive.ICorePoint EndPosition { get; set; }
    }
}
namespace CyriLia.Framework.Components.Popover
{
    using System;

    using global::CyriLia.Framework.Components.Primitive;

    public partial interface IPopoverRender
    {
        /// <summary>
        /// DissmissPopover is spelled as declared here and on ICorePopover, so implementations must
        /// match that name.
        /// </summary>
        void SetContentSizeForViewInPopover(ICorePoint position, bool animated);

        void ShowPopoverFromRect(ICoreRect rect, object view, bool animated);

        void DissmissPopover(bool animated);
    }

    public partial interface ICorePopover : IDisposable
    {
        /// <summary>
        /// Four Action events bracket showing and dismissing, with will/did pairs.
        /// </summary>
        event Action PopoverWillShow;

        event Action PopoverDidShow;

        event Action PopoverWillDismiss;

        event Action PopoverDidDismiss;

        void Setup(object data);

        void SetContentSize(int width, int height);

        void ShowPopover(ICoreRect originRect, PopoverArrow arrowDirections, bool animated);

        void DissmissPopover(bool animated);
    }

    /// <summary>
    /// Flags bits are Up 1, Down 2, Left 4 and Right 8, so DirectionAny is 15 and Up | Left is 5.
    /// No member is 0, so default(PopoverArrow) has no name.
    /// </summary>
    [Flags]
    public enum PopoverArrow
    {
        DirectionUp = 1 << 0,
        DirectionDown = 1 << 1,
        DirectionLeft = 1 << 2,
        DirectionRight = 1 << 3,
        DirectionAny = DirectionUp | DirectionDown | DirectionLeft | DirectionRight
    }
}
namespace CyriLia.Framework.Components.Primitive
{
    using System;
    
    /// <summary>
    /// Positive is 0 and the default value.
    /// </summary>
    public enum AlertButtonResult
    {
        Positive,
        Cancel,
        Negative
    }
    
    public partial interface ICoreAlertView : IDisposable
    {
        string Title { get; set; }

        string Message { get; set; }

        string PositiveLabel { get; set; }

        string NegativeLabel { get; set; }

        string CancelLabel { get; set; }

        OptionSelected OptionListen { get; set; }
        
        void Show();

        /// <summary>
        /// Show has three overloads; the title/message one takes an optional callback that defaults
        /// to null.
        /// </summary>
        void Show(OptionSelected callback);

        void Show(string title, string message, OptionSelected callback = null);
    }

    /// <summary>
    /// One parameterless delegate is shared by the accessibility and audio play/stop events.
    /// </summary>
    public delegate void AudioHandler();

    
    public partial interface ICoreAccessibility
    {
        bool ElementTouched { get; set; }

        /// <summary>
        /// RemoveAllChildrens and RemoveAll are separate calls, and ElementTouched is a settable
        /// flag.
        /// </summary>
        void RemoveAllChildrens();

        void RemoveAll();

        event AudioHandler AccessibilityAudioPlay;

        event AudioHandler AccessibilityAudioStop;
    }

    
    public partial interface ICoreAudio : ICoreView, IDisposable
    {
        /// <summary>
        /// Play and stop events use AudioHandler. LoadUri takes a string, and Play, Pause and Stop
        /// take no arguments.
        /// </summary>
        event AudioHandler PlayListen;

        event AudioHandler StopListen;

        void LoadUri(string uri);

        void Play();

        void Pause();

        void Stop();
    }
}
namespace CyriLia.Framework.Components.Primitive
{
    using System;
    using System.IO;
    using System.Threading.Tasks;

    /// <summary>
    /// Carries a single bool status to listeners.
    /// </summary>
    public delegate void CoreBitmapStatusHandler(bool status);

    public partial interface ICoreBitmap : IDisposable
    {
        event CoreBitmapStatusHandler BitmapStatusListener;

        ICoreSize AdjustSize { get; set; }

        bool IsCacheEnabled { get; set; }

        string Hash { get; }

        String Uri { get; }

        bool IsLoaded { get; set; }

        /// <summary>
        /// Load has three forms. The string form is async with an optional preferredCacheFile
        /// defaulting to null, while the stream and object forms are synchronous.
        /// </summary>
        Task Load(string uriOrPath, string preferredCacheFile = null);

        void Load(Stream stream);

        void Load(object obj);

        /// <summary>
        /// getAndRemove defaults to false, so a plain call only reads the native bitmap.
        /// </summary>
        T NativeBitmap<T>(bool getAndRemove = false);

        Task<bool> Save(string path);

        /// <summary>
        /// Retain, Release and VerifyRetainCount take no arguments and return nothing.
        /// </summary>
        void VerifyRetainCount();

        void Retain();

        void Release();
    }
}
namespace CyriLia.Framework.Components.Primitive
{
    using System;
    using System.Threading.Tasks;

    public partial interface ICoreBitmapCommon : IDisposable
    {
        /// <summary>
        /// Wraps a settable ICoreBitmap. Its Load has the same signature as ICoreBitmap's string
        /// overload.
        /// </summary>
        ICoreBitmap CoreBitmap { get; set; }

        String BitmapHash { get; }

        Task Load(string uriOrPath, string preferredCacheFile = null);
    }
}
namespace CyriLia.Framework.Components.Primitive
{
    using System;

    public partial interface ICoreButton : ICoreView, IDisposable
    {
        string Text { get; set; }

        float FontSize { get; set; }

        CoreLabelAlignment Alignment { get; set; }

        /// <summary>
        /// ButtonHandler passes the button itself, so one handler can serve several buttons.
        /// </summary>
        event ButtonHandler ButtonSelected;

        ICoreBitmap Image { get; set; }
    }
}
namespace CyriLia.Framework.Components.Primitive
{
    public delegate void ButtonHandler(ICoreButton button);

    /// <summary>
    /// Left is 0 and the default alignment.
    /// </summary>
    public enum CoreLabelAlignment
    {
        Left,
        Right,
        Center
    }
}
namespace CyriLia.Framework.Components.Primitive
{
    /// <summary>
    /// Linear and None are the zero members, so they are the defaults of these two enums.
    /// </summary>
    public enum CoreTransition { Linear, EaseIn, EaseOut, EaseInOut, Block }

    public enum CoreViewAnimationType { None, Alpha, AxisX, AxisY, Width, Height }
}
