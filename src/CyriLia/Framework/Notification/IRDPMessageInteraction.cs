/*
 * Message pairing an untyped Data payload with a Type from IXVELIOMessageType, alongside the send
 * and subscribe members it inherits.
 */
namespace CyriLia.Framework.Notification
{
    public interface IRDPMessageInteraction : IIxvelioMessage, System.IDisposable
    {
        /// <summary>
        /// Data is object; its real type depends on Type, and the receiver must cast it.
        /// </summary>
        object Data { get; set; }
        IXVELIOMessageType Type { get; set; }
    }

    /// <summary>
    /// Members have no explicit values, so they number from 0 in order; Undefined is 0 and is the
    /// default for an unset Type. Adding a member anywhere but the end renumbers every member after
    /// it.
    /// </summary>
    public enum IXVELIOMessageType
    {
        Undefined,
        CreateAnnotation,
        StartSelection,
        ReaderSingleTap,
        /// <summary>
        /// Paired names such as ReaderSideBarDidShow and ReaderShowSideBar are distinct values;
        /// matching one does not catch the other.
        /// </summary>
        ReaderSideBarDidHide,
        ReaderSideBarDidShow,
        ReaderTopBarDidHide,
        ReaderTopBarDidShow,
        ReaderShowSideBar,
        ReaderCloseSideBar,
        ReaderFindAndShowPageId, //Ir para determinada pagina no reader
        DismissPopover,
        WillUpdateInterfaceOrientation,
        DidUpdatedInterfaceOrientation,
        CloseWebView,
        DownloadConfigurationFailure,
        EditionStructureUpdated,
        EditionStructureDownloadFail,
        NetworkStatusChanged,
        ReDownloadBanca,
        EditionDownloadedParseFailure,
        RemoteConfigStatusUpdated,
        CreateDummySelection,
        SearchResultSelected,
        EditionListUpdated, //Indica que uma ediçao no shelf ou no store foi atualizada
        ThumbDownloaded, //Indica que uma nova thumb foi baixada
        EditionRemoteChanges,
        ReloadEdition,
        BackToShelf, //Abre o shelf e fecha qualquer coisa aberta no reader
        ShowNativeThumbListing,
        CloseNativeThumbListing,
        EditionOpened,
        EditionClosed,
        ViewingPage,
        EditionDeleted,
        SearchClean,
        PageRenderStart,
        PageRenderCompleted,
        /// <summary>
        /// CloseReader is 38 here but 2 in IxvelioMessageUserInteractionType. The two enums number
        /// independently, so converting one to the other through its integer gives an unrelated
        /// member.
        /// </summary>
        CloseReader, //Pede para que o reader seja finalizado
        SyncRemovePin,
        LastPage,
        FirstPage,
        RequestDisableNavigation,
        RequestEnableNavigation,
        ContentTapMessage,
        ReaderShowPageLabel,
        EpubWebviewTapped,
        ReaderShowContentByName,
        ReaderShowPreviousContent,
        PageDeleted,
        EditionDownloadProgressUpdated,
        PageRenderUnload,
        ABRIR_BRINQUEDO,
        AttemptLinkEpub,
        ClearSelection,
        Close,
        CloseCurrentReaderView,
        CloseMenu,
        ClosePanel,
        CloseViewOrderedByManager,
        DisabledUserInteraction,
        Edition_Download,
        EditionContentStructureSynchronized,
        EditionOpenEditionFail,
        EditionPagesRemoved,
        FirstPageAppend,
        InitPublisherMode,
        LeaveContentNext,
        LeftPanel,
        MediasReleased,
        NAVIGATION_HIDE_TOPBAR,
        NAVIGATION_SHOW_TOPBAR,
        NEW_PAGE_RENDERED,
        NewInteraction,
        OnReaderAutoHideToolbars,
        OpenEditionInteraction,
        OpenLastCommonItem,
        OpenMenu,
        OpenPage,
        /// <summary>
        /// Also a name in IxvelioMessageUserInteractionType; the name matches, but the number need
        /// not.
        /// </summary>
        OpenTargetPage,
        /// <summary>
        /// Upper-case and camel-case members with similar names, such as PAGE_LOAD_END and
        /// PageLoadComplete, are separate values with separate numbers.
        /// </summary>
        PAGE_LOAD_END,
        PAGE_LOAD_STARTED,
        PAGE_UNLOAD,
        PageActive,
        PageAppear,
        PageChange,
        PageCompleted,
        PageDownloadRemoved,
        PageLoadComplete,
        PageLoaded,
        PageRemove,
        PageSetNavigation,
        PageToLoad,
        PageUnloadComplete,
        PreviousPageAppear,
        READER_OPENED,
        RenderContent,
        RPDRdView_CLOSED,
        SearchHits,
        SearchResult,
        SectionRemoved,
        SESSION_EXPIRED,
        ShowContent,
        ShowPage,
        SINCRONIZAR,
        UserInteraction,
        UserSelectedPage,
        UserSelectedPageLabel,
        VisiblePages
    }
}
