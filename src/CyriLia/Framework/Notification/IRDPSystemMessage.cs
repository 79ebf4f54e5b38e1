/*
 * Message with a SystemMessageType kind and an untyped Data payload, which the receiver casts
 * according to that kind.
 */
namespace CyriLia.Framework.Notification
{
    public interface IRDPSystemMessage : IIxvelioMessage, System.IDisposable
    {
        SystemMessageType Type { get; set; }
        object Data { get; set; }
    }

    /// <summary>
    /// Exception is 0 and so the default; members count up by one from there, from Exception at 0
    /// through ViewDisappear at 7.
    /// </summary>
    public enum SystemMessageType
    {
        Exception,
        DownloadUnauthorized, // 401 em fluxo nao identificado(download, atualização de shelf, etc)
        ShelfTemplateUpdated,
        MenuTemplateUpdated,
        MenuEpubTemplateUpdated,
        ConfigurationsUpdated,
        ViewAppear,
        ViewDisappear,
        /// <summary>
        /// The explicit 9 leaves no member with value 8; HideLoadingOverlay is then 10 and
        /// PageStartRender 11, and every later member keeps counting on from 9.
        /// </summary>
        ShowLoadingOverlay = 9,
        HideLoadingOverlay,
        PageStartRender,
        PageCompletedRender,
        ShowComponent,
        RemoveComponent,
        ShowWebViewFullscreen,
        HideWebViewFullscreen,
        /// <summary>
        /// Error, Crash, Failure, InternalError and similar members are each distinct values; a
        /// handler switching on one does not receive the others.
        /// </summary>
        Error,
        Crash,
        Generic,
        APPLICATION_PAUSED,
        APPLICATION_STARTED,
        BaseUrlChanged,
        ChoicePage,
        CONFIG,
        CORE_MESSAGE_EXCEPTION,
        EditionParser,
        ErrorApp,
        EXCEPTION_IXVELIO,
        ExceptionHandled,
        Failure,
        FillImageFromFileSystem,
        HostUpdate,
        Init,
        InternalError,
        InternalFault,
        JSONError,
        LongTimeTask,
        LongTimeTaskFinalized,
        NotLoggedService,
        OperationError,
        Other,
        ParseError,
        ParsingDataException,
        PLATFORM_CONFIG,
        POS_LOGIN,
        PRE_LOGIN,
        PUSH_TOKEN_ERROR,
        ShowForChoice,
        SYNC_CONFIG_FINISHED,
        TriggerShelf,
        ui_annotation_edit_mode_begin,
        ui_annotation_edit_mode_end,
        Update_Availability,
        Warning
    }
}
