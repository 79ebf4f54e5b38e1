/*
 * Message carrying an untyped Data payload and a Type from IxvelioMessageUserInteractionType, on
 * top of the send and subscribe members it inherits.
 */
namespace CyriLia.Framework.Notification
{
    public interface IIxvelioMessageUserInteraction : IIxvelioMessage, System.IDisposable
    {
        /// <summary>
        /// Typed object, so nothing ties a Type to its payload's type; a receiver casts Data
        /// according to Type.
        /// </summary>
        object Data { get; set; }

        IxvelioMessageUserInteractionType Type { get; set; }
    }

    /// <summary>
    /// No values are given, so members count from 0 in declaration order; Undefined is 0 and is
    /// what an unset Type holds.
    /// </summary>
    public enum IxvelioMessageUserInteractionType
    {
        Undefined,
        OpenReader,
        CloseReader,
        /// <summary>
        /// Obsolete members still take their slots: StartPageView is 3, FinishLoadPage 4,
        /// EndPageView 5 and DeleteEdition 6, so removing or reordering any member shifts every
        /// later number.
        /// </summary>
        [System.Obsolete]
        StartPageView,
        [System.Obsolete]
        FinishLoadPage,
        [System.Obsolete]
        EndPageView,
        DeleteEdition,
        RichPackDownloaded,
        OpenShelf,
        CloseShelf,
        ShowNextPage,
        ShowPreviousPage,
        GotoPage, /* parametro passado por notificação eh PageId */
        StartDownload,
        FinishDowload,
        OpenLastEdtion,
        CancelDownload,
        GotoPageLabel,
        ItemPurchased,
        LoginSucessful,
        LoginFailed,
        CreditPurchased,
        CreateBookmark,
        RemoveBookmark,
        CreatePin,
        RemovePin,
        PlayVideo,
        PlayAudio,
        Search,
        SearchEdition,
        RentFragment,
        OpenApp,
        ShelfView,
        ClickRichElement,
        AppInForeground,
        AppInBackground,
        Logout,
        UpdateInteraction,
        RequestLogin,
        /// <summary>
        /// Similar names are separate values, such as EnableLaserPointer and LaserPointerOn, or
        /// CloseReader and CloseEdition; a handler matching one does not receive the other.
        /// </summary>
        EnableLaserPointer,
        DisableLaserPointer,
        SwipeOutAtEnd,
        SwipeOutAtStart,
        PrintScreen,
        RequestedPages,
        MultisessionLogout,
        AnnotationDidCreate,
        AnnotationGenerated,
        AnnotationRemoved,
        Audio,
        CancelEditionDownload,
        CloseEdition,
        CreateAnnotation,
        CredentialLoginFail,
        CredentialLoginSuccess,
        CredentialPrefLogin,
        DeleteAnnotation,
        EditionDownloadRequest,
        EditionSelected,
        FavoriteAdded,
        FavoriteRemoved,
        GoToIndex,
        LaserPointerOff,
        LaserPointerOn,
        MULTISESSION_DUPLICATED,
        NotifyLogout,
        NotifyUpdateShelf,
        OpennedEdition,
        OpenOutMenu,
        OpenOutMenuStart,
        OpenTargetPage,
        OpenTargetPageIndex,
        PublicationReaderEnd,
        PublicationReaderStart,
        PublicationSynch,
        REGISTER_DOWNLOAD,
        RemoveEdition,
        RESOURCE_OPEN,
        RESOURCE_PAUSED,
        RESOURCE_PLAY,
        RESOURCE_RUNNING,
        ShelfOpenPublication,
        ShelfScreen,
        ShowNativeToast,
        SignInUpForm,
        Tap,
        USER_CHANGED,
        USER_LOGOUT,
        Videos
    }
}
