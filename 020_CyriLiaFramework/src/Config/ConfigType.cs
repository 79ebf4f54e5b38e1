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

        [Obsolete]
        PaywallEnabled = 6,

        [Obsolete]
        HasLogin = 7,

        MainContainerLocalPath = 8,

        IXVELIOLibraryDomain = 12,

        UseIXVELIOLibrary = 13,

        /// <summary>
        /// Values from 100 upward group the download and network settings.
        /// </summary>
        ValidateSSL = 100,

        DeleteDownloadOnError = 101,

        MaxTimeContentInDisk = 102,

        MaxConcurrentDownload = 103,

        MaxDownloadInBlackList = 104,

        MaxDelayInQueue = 105,

        MaxDownloadFail = 106,

        TimeOut = 107,

        ReadWriteTimeOut = 108,

        RichPackMaxQueueSize = 111,

        UserToken = 112,

        [Obsolete]
        AuthServerType = 113,

        MaxTimeLoginSession = 201,

        /// <summary>
        /// Values from 500 upward group the reader and application settings.
        /// </summary>
        ReaderShowAnnotations = 500,

        ReaderInsertAnnotations = 501,

        ReaderCopyButtonDisabled = 504,

        DisableTextSelection = 505,

        LastRequestedPublication = 512,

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
        ReaderBackgroundColor = 641,
        ReaderTextPrimaryColor = 642,
        EnablePinNotes = 643,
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
        _ServiceHash = 663,
        _ServiceList = 664
    }
}
