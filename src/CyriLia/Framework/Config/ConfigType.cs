/*
 * Defines the numbered keys that IConfigManager's GetConfig, SaveConfig, InsertConfig and GetValue
 * take to name each configuration entry, so each key's integer value is its identity. The System
 * import supplies ObsoleteAttribute for retired keys. Members fall into numeric bands, with most
 * later keys packed one apart. Because C# does not reject two members sharing a value, a new key
 * must take a number no member uses. A ConfigType cast from any int is valid even if no member has
 * that number; Enum.IsDefined tells the two apart.
 */
using System;

namespace CyriLia.Framework.Config
{
    /// <summary>
    /// Configuration keys. Every member has an explicit number, and the gaps between groups are
    /// intentional. Renumbering a member changes the value any stored or compared key maps to.
    /// Obsolete members keep their numbers, so those values stay reserved.
    /// </summary>
    public enum ConfigType
    {
        /// <summary>
        /// Undefined is 0, which is default(ConfigType), so an uninitialised key reads as
        /// Undefined.
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// ObsoleteAttribute without a message or the error flag makes any use a compiler warning,
        /// not an error. A stored 6 still casts back to this member.
        /// </summary>
        [Obsolete]
        PaywallEnabled = 6,

        [Obsolete]
        HasLogin = 7,

        /// <summary>
        /// The numbers 9 to 11 belong to no member. Casting one of them gives a ConfigType that
        /// Enum.ToString prints as a bare number.
        /// </summary>
        MainContainerLocalPath = 8,

        IXVELIOLibraryDomain = 12,

        UseIXVELIOLibrary = 13,

        /// <summary>
        /// Values from 100 upward group the download and network settings.
        /// </summary>
        ValidateSSL = 100,

        /// <summary>
        /// The numbers skip 109 and 110 before RichPackMaxQueueSize. A value read back in that
        /// range names no key.
        /// </summary>
        DeleteDownloadOnError = 101,

        MaxTimeContentInDisk = 102,

        MaxConcurrentDownload = 103,

        MaxDownloadInBlackList = 104,

        MaxDelayInQueue = 105,

        MaxDownloadFail = 106,

        TimeOut = 107,

        /// <summary>
        /// TimeOut and ReadWriteTimeOut are separate keys, 107 and 108. Setting one never changes
        /// what GetValue returns for the other.
        /// </summary>
        ReadWriteTimeOut = 108,

        RichPackMaxQueueSize = 111,

        UserToken = 112,

        /// <summary>
        /// This attribute has no message either, so callers get only the generic obsolete warning.
        /// ServerType at 613 is a different number and is not linked to this key by the code.
        /// </summary>
        [Obsolete]
        AuthServerType = 113,

        /// <summary>
        /// MaxTimeLoginSession is the only member between 114 and 499.
        /// </summary>
        MaxTimeLoginSession = 201,

        /// <summary>
        /// Values from 500 upward group the reader and application settings.
        /// </summary>
        ReaderShowAnnotations = 500,

        ReaderInsertAnnotations = 501,

        ReaderCopyButtonDisabled = 504,

        DisableTextSelection = 505,

        LastRequestedPublication = 512,

        /// <summary>
        /// From 512 to 589 several numbers have no member. New keys must not reuse them when old
        /// stored data may still hold those values.
        /// </summary>
        SeparateContentForUser = 513,

        LastRequestedLibraryPage = 514,

        AuthSignInURL = 516,

        ApplicationBundleID = 517,

        AESSunflowerKey = 526,

        AESAppKey = 527,

        CheckEditionChangesInBackground = 528,

        LastRequestedEditionContentUrl = 536,

        LastUserLoginRequestedEdition = 537,

        LastRequestedEditionContentUrlWithWatermark = 538,

        EditionListInitPage = 542,

        EditionListCurrentPage = 543,

        CategoryList = 544,

        CategoryEditionList = 545,

        LastRequestedCategory = 546,

        PageFromLastRequestedCategory = 547,

        EditionListFreeContent = 548,

        EditionListOwnedContent = 549,

        MenuContainerLocalPath = 552,

        CustomSubDomain = 558,

        FragmentEditionId = 565,

        CreateUserPrivateKey = 569,

        /// <summary>
        /// Obsolete. The attribute points to CredentialLevelModel instead.
        /// </summary>
        [Obsolete("Utilizar propriedade do CredentialLevelModel")]
        Userb2c = 570,

        DefaultSubdomain = 571,
        OpenFragmentByPageSet = 572,
        LastPurchaseOrderId = 580,
        /// <summary>
        /// From 590 up to 783 every number has exactly one member, so the next free value after the
        /// end of the enum is 784.
        /// </summary>
        LastPurchaseSignature = 590,
        LastPurchaseData = 591,
        AlreadyAccessed = 592,
        LastResetPassword = 593,
        ApplicationReviewConfig = 594,
        LastRequestedActivity = 595,
        ActiveDynamicShelf = 596,
        ActiveDynamicMenu = 597,
        ConfigLastSync = 598,
        ConfigLastResponse = 599,
        LastUserLogin = 600,
        LastUserPassword = 601,
        ActiveDynamicMenuEpub = 602,
        ApplicationVersion = 603,
        ApplicationName = 604,
        ApplicationIdentifier = 605,
        ConfigVersion = 606,
        JsonMetadata = 607,
        AndroidGCMId = 608,
        AndroidPurchaseKey = 609,
        FrameworkVersion = 610,
        ConfigCheckUpdateIntervalSeconds = 611,
        TemplateCheckUpdateIntervalSeconds = 612,
        ServerType = 613,

        /// <summary>
        /// Obsolete. ReaderBackgroundColor, value 641, replaces it.
        /// </summary>
        [Obsolete("utilizar ReaderBackgroundColor")]
        CyriLiaBackgroundColor = 614,

        /// <summary>
        /// 614 stays taken by the obsolete member above, so the consecutive run continues at 615
        /// without a gap.
        /// </summary>
        AutomaticContentDownload = 615,
        CompilationHash = 616,
        WebPlayerTransition = 617,
        UserId = 618,
        UserLogin = 619,
        LastRequestedCredit = 620,
        LastRequestedPurchaseProduct = 621,
        LastPurchaseType = 622,
        FixedReaderMenuVisible = 623,
        PrincipalButtonColor = 624,
        PrincipalButtonTextColor = 625,
        SelectBorderColor = 626,
        SizeQuotaForDownload = 627, 
        LastRequestedPublicationIdFromEdition = 628,
        LastRequestedEditionTitle = 629,
        ComponentTintColor = 630,
        LastRequestedOfferId = 631,
        ApplicationModeOffline = 632,
        LastAuthorId = 633,
        LastPublisherId = 634,
        LastEditionId = 635,
        EnableEpubHighlight = 636,
        EnablePdfHighlight = 637,
        ReaderGroupViewFitPage = 638,
        LastRequestedCategoryFromAuthor = 639,
        LastRequestedCategoryFromPublisher = 640,
        /// <summary>
        /// EDITION_READER_DEFAULT_BACKGROUND_COLOR at 700 is a separate key. Saving this one does
        /// not set that one.
        /// </summary>
        ReaderBackgroundColor = 641,
        ReaderTextPrimaryColor = 642,
        EnablePinNotes = 643,
        /// <summary>
        /// DOWNLOAD_ONLY_WIFI at 695 has a similar name but a different value. The two keys are
        /// stored and read independently.
        /// </summary>
        OnlyDownloadContentOnWiFi = 644,
        DeleteEditionOnClose = 645,
        DisableOpenSideMenuTapGesture = 646,
        DisableCloseSideMenuTapGesture = 647,
        CacheCordovaResponse = 648,
        LastOAuthToken = 649,
        DisableProgressBarReader = 650,
        ProjectKey = 651,
        LastRequestedEditionContentAccess = 652,
        AlertLowConnection = 653,
        AlertInternetStatus = 654,
        EnableRichAnnotations = 655,
        PrimaryColor = 656,
        EnableSearchOnIxvelioContent = 657,
        EnableSummaryOnIxvelioContent = 658,
        EnableFavoritesOnIxvelioContent = 659,
        Reader = 660,
        EBookReader = 661,
        Schedule = 662,
        /// <summary>
        /// From here names mix PascalCase, upper snake case and leading underscores. Enum.Parse
        /// matches names case-sensitively unless ignoreCase is passed, so a name string must match
        /// the declared spelling exactly.
        /// </summary>
        _ServiceHash = 663,
        _ServiceList = 664,
        AnimationRandomizeQuestion = 665,
        AnnotationsBackKey = 666,
        App_ID = 667,
        App_Name = 668,
        App_Version = 669,
        AppFramework = 670,
        /// <summary>
        /// This key and EditionListFreeContent at 548 are different numbers. A value saved under
        /// one is not returned for the other. The same holds for the owned-content pair at 549 and
        /// 672.
        /// </summary>
        APPS_CONFIGURATION_EDITION_LIST_FREE_CONTENT = 671,
        APPS_CONFIGURATION_EDITION_LIST_OWNED_CONTENT = 672,
        ArticleStepAnimatedLastPage = 673,
        AUTHOR_PAGE_LAST_VIEWED_AUTHOR = 674,
        AutoSyncTemplate = 675,
        BackKeyColor = 676,
        BackKeyTextColor = 677,
        ClientSubDomain = 678,
        CONFIG_EDITION_LIST_PAGE = 679,
        CONFIG_EDITION_LIST_PAGE_LOCAL = 680,
        CONFIG_EDITION_LOADING_EDITION_ID = 681,
        CONFIG_EDITION_LOADING_PUBLISHER_ID = 682,
        CONFIG_EDITION_LOADING_REQUEST_NAME = 683,
        CONFIG_EDITION_LOADING_URI = 684,
        CONFIG_EDITION_LOADING_URI_WM = 685,
        CONFIG_EDITION_LOADING_USER_LOGIN = 686,
        CONFIG_LIST_CATEGORY_LOADED = 687,
        CONFIG_LIST_EDITION_CATEGORY_PAGE = 688,
        CORDOVA_EDITION_RESPONSES_MUST_BE_CACHED = 689,
        CronomatorRandomizeQuestion = 690,
        CurrentOffer = 691,
        CyriLiaAppId = 692,
        DefaultMessageTitle = 693,
        DefaultMusicNumber = 694,
        DOWNLOAD_ONLY_WIFI = 695,
        DownloadMaskBgColor = 696,
        DownloadMaskFrColor = 697,
        /// <summary>
        /// DownloadMaxLimit, DownloadQueueMaxime, MAX_DOWNLOADS at 730 and MaxConcurrentDownload at
        /// 103 are four distinct keys, each with its own stored value.
        /// </summary>
        DownloadMaxLimit = 698,
        DownloadQueueMaxime = 699,
        EDITION_READER_DEFAULT_BACKGROUND_COLOR = 700,
        EDITION_READER_PROGRESS_COLOR = 701,
        EDITION_READER_PROGRESS_HIDE = 702,
        EditionAPILOAD_ONLY_PUBLICATION = 703,
        EditionMissingId = 704,
        EpubAnnotationsEnable = 705,
        EpubWatermarkTemplate = 706,
        FeedbackPageReset = 707,
        FIRST_TIME_PAGE_DISABLED = 708,
        GCMSenderID = 709,
        GenericGAccessToken = 710,
        GesturesContentTapForbidden = 711,
        GesturesMenuTapForbidden = 712,
        GooglePushAppId = 713,
        Hashfiles = 714,
        Highlight = 715,
        HighlightColor = 716,
        HorizontalFitZoom = 717,
        HttpServerRequestedEdition = 718,
        IntroCreditTimout = 719,
        IntroCreditWithoutProcess = 720,
        /// <summary>
        /// The lowercase first letter is part of the identifier, so name-based lookups must use
        /// isWallEditionView as written.
        /// </summary>
        isWallEditionView = 721,
        IXVELIOWebServiceSubProject = 722,
        Language = 723,
        LastActivityOpened = 724,
        LastQuizPage = 725,
        LearningEditionPlayerBackgroundComponentColor = 726,
        LIBRARYTRACK = 727,
        LockPin = 728,
        LowDownloadAlertEnabled = 729,
        MAX_DOWNLOADS = 730,
        MAX_RICH_DOWNLOADS = 731,
        MenuTemplate = 732,
        MinMultiTouch = 733,
        MinMultiTouchTaps = 734,
        MinVideoMultiTouch = 735,
        MinVideoMultiTouchTaps = 736,
        MobilePrimaryColor = 737,
        Network = 738,
        NonMandatoryMenuCollapsed = 739,
        Onsignal_Module_Config = 740,
        PageChoiceButtonBackgroundDefault = 741,
        PageChoiceButtonTextColorDefault = 742,
        PageChoiceImageBorderColor = 743,
        PageScrollIndicatorForegroundColorHex = 744,
        PdfAnnotationsEnable = 745,
        PdfNoteAnnotationsEnable = 746,
        PublicationsOrder = 747,
        PublicationsOwnersFilter = 748,
        PublicationsOwnersOrder = 749,
        PUBLISHER_PAGE_LAST_VIEWED_PUBLISHER = 750,
        QuizResultResume = 751,
        QuizResume = 752,
        RandomAllowedOffestRandomizeQuestion = 753,
        RandomOffestRandomizeQuestion = 754,
        Reader_Can_Highlight = 755,
        /// <summary>
        /// Like isWallEditionView, this all-lowercase name is matched exactly by a case-sensitive
        /// Enum.Parse.
        /// </summary>
        reader_keep_downloaded_edition = 756,
        ReaderLoadingBackgroundColor = 757,
        ReaderLoadingTextColor = 758,
        ReaderSideBarHtmlPath = 759,
        ReaderViewControllerDraggingPageLowerLimit = 760,
        RemoteEndFavorite = 761,
        RemoteEndInUsed = 762,
        RICHITEM_INFO = 763,
        SelectionEnabled = 764,
        ServerConfig = 765,
        ServerPath = 766,
        ShelfTemplate = 767,
        ShelfViewControllerCachePost = 768,
        ShouldCacheResponse = 769,
        SocialMarkIdentifier = 770,
        SubDomainResource = 771,
        SyncFavorite = 772,
        SyncHighlightPdf = 773,
        TargetServer = 774,
        Teste = 775,
        TMP_GOTO_PAGESETID_BY_URL = 776,
        UiDisplayPublicScreenFirst = 777,
        URLServiceType = 778,
        UserCurrentLevelId = 779,
        UserCurrentLogin = 780,
        UserCurrentLoginRedir = 781,
        UserCurrentPassword = 782,
        /// <summary>
        /// This is the highest value and carries no trailing comma. Appending a member means adding
        /// a comma here and using 784 or above.
        /// </summary>
        UserLastEmailSentForNewPassword = 783
    }
}
