/*
 * Names the remote services and service settings the app refers to. Each member is pinned to an
 * explicit integer, so a value written to storage or sent elsewhere reads back as the same member.
 * The type holds no logic; meaning comes from code that compares or switches on these members. C#
 * lets any int be cast to the enum, so a number with no member still casts without error and just
 * has no name.
 */
namespace CyriLia.Framework.Net
{
    using System;

    /// <summary>
    /// Numbers are explicit and sparse (3 and 8 are skipped, 44 to 49 unused), so stored or
    /// exchanged values stay stable; never renumber, only append.
    /// </summary>
    public enum ServiceType
    {
        /// <summary>
        /// Being 0, Undefined is what an unassigned ServiceType field or array slot holds and what
        /// default(ServiceType) returns.
        /// </summary>
        Undefined = 0,
        EditionStructure = 1,
        ApplicationConfig = 2,

        /// <summary>
        /// Kept only so stored values 4, 10, 11 and 12 still map to a member.
        /// </summary>
        [Obsolete]
        MainTemplate = 4,
        /// <summary>
        /// Nothing is numbered 8, between CategoryPublicList and PushService, so (ServiceType)8 is
        /// a legal value that ToString prints as "8" and Enum.IsDefined rejects.
        /// </summary>
        AuthSignIn = 5,
        AuthEntitlements = 6,
        CategoryPublicList = 7,
        PushService = 9,
        
        /// <summary>
        /// Use PublicOldestEdition ou UserOldestEdition
        /// </summary>
        [Obsolete("Use PublicOldestEdition ou UserOldestEdition")]
        OldestEdition = 10,

        /// <summary>
        /// Use SearchInPublicEditions, SearchInUserEditions ou SearchInStoreEditions
        /// </summary>
        [Obsolete("Use SearchInPublicEditions, SearchInUserEditions ou SearchInStoreEditions")]
        SearchInEdition = 11,

        /// <summary>
        /// Use SearchInPublicMetadata, SearchInUserMetadata ou SearchInStoreMetadata
        /// </summary>
        [Obsolete("Use SearchInPublicMetadata, SearchInUserMetadata ou SearchInStoreMetadata")]
        SearchInMetadata = 12,
        /// <summary>
        /// Public, private and store variants are separate services because each has its own
        /// endpoint.
        /// </summary>
        EditionListPublic = 13,
        EditionListPublicByCategory = 14,
        InstitutionList = 15,
        DownloadCredits = 16,
        CreateOrder = 17,
        UserCredits = 18,
        EditionFragmentsById = 19,
        StoreEdition = 20,
        RentFragments = 21,
        UserTransactions = 22,
        RegisterUserUrl = 23,
        SearchInStore = 24,
        CategoryStoreList = 25,
        EditionStoreListFromCategory = 26,
        ValidatePurchaseOrder = 27,
        ResetPassword = 28,
        CategoryPrivateList = 29,
        ApplicationHost = 30,
        EditionListPrivate = 31,
        EditionListStore = 32,
        EditionPublicListFromCategory = 33,
        EditionPrivateListFromCategory = 34,
        ActivityUpdateStatusToDone = 35,
        ActivityUpdateStatusToToDo = 36,
        ActivityUpdateStatusToBlocked = 37,
        ShelfTemplate = 38,
        MenuTemplate = 39,
        MenuEpubTemplate = 40,
        LearningOffers = 41,
        UserSubscriptions = 42,
        UserInfo = 43,
        /// <summary>
        /// These six members, 50 to 55, are the ones named by the Obsolete messages on
        /// SearchInEdition and SearchInMetadata, split into public, user and store scope.
        /// </summary>
        SearchInPublicEditions = 50,
        SearchInUserEditions = 51,
        SearchInStoreEditions = 52,
        SearchInPublicMetadata = 53,
        SearchInUserMetadata = 54,
        SearchInStoreMetadata = 55,
        ApplicationSubscriptions = 56,
        RegisterActivityAnswer = 57,
        ApplicationTour = 58,
        /// <summary>
        /// The member name is spelled as it stands; renaming it breaks code that refers to it.
        /// </summary>
        EditionSctructureByName = 59,
        CustomAdditionalToken = 60,
        LearningOfferInfo = 61,
        /// <summary>
        /// From 62 to 81, public and private pairs take consecutive numbers with the public member
        /// first, for example PublicAuthors 62 and PrivateAuthors 63; this is not a rule that holds
        /// for the whole type.
        /// </summary>
        PublicAuthors = 62,
        PrivateAuthors = 63,
        PublicTopAuthors = 64,
        PrivateTopAuthors = 65,
        PublicPublishers = 66,
        PrivatePublishers = 67,
        PublicEditionListMostRead = 68,
        PrivateEditionListMostRead = 69,
        PublicEditionListNewReleases = 70,
        PrivateEditionListNewReleases = 71,
        EditionHistoryReading = 72,
        Interests = 73,
        UserPersonalizedLists = 74,
        EditionsFromInterests = 75,
        SearchInPublicFacetable = 76,
        SearchInUserFacetable = 77,
        PublicEditionsByAuthor = 78,
        PrivateEditionsByAuthor = 79,
        PublicEditionsByPublisher = 80,
        PrivateEditionsByPublisher = 81,

        /// <summary>
        /// Numbering continues without gaps from here; a new service must take the next free
        /// number, 167.
        /// </summary>
        EditionPublic = 82,
        EditionPrivate = 83,
        PublishersFromInterests = 84,
        AuthorsFromInterests = 85,
        Ratings = 86,
        PingUri = 87,
        /// <summary>
        /// Here the pairs flip, with PrivateAuthorsByCategory at 88 and PublicAuthorsByCategory at
        /// 89, so a private value cannot be found by adding 1 to a public one.
        /// </summary>
        PrivateAuthorsByCategory = 88,
        PublicAuthorsByCategory = 89,
        PrivatePublishersByCategory = 90,
        PublicPublishersByCategory = 91,
        RegisterInteractions = 92,
        OAuth2ForwardToken = 93,
        OAuth2AuthorizeUrl = 94,
        ContentAuthorize = 95,
        /// <summary>
        /// PublicOldestEdition, named in OldestEdition's Obsolete message, is 96, and its private
        /// counterpart is 97.
        /// </summary>
        PublicOldestEdition = 96,
        PrivateOldestEdition = 97,
        UserDownloadOrders = 98,
        GetList = 99,
        Annotation = 100,
        /// <summary>
        /// From here to 166 the members are in alphabetical order of name, ignoring case, rather
        /// than grouped by feature, and they mix naming styles such as the ApiUrl_ prefix, upper
        /// case with underscores and a ServiceType prefix.
        /// </summary>
        ApiUrl_Editions_By_Publisher = 101,
        ApiUrl_Library_Publishers_Everyone = 102,
        ApiUrl_Library_Publishers_Private = 103,
        ApiUrl_Open_Editions_By_Publisher = 104,
        ApiUrl_Publishers_By_Catagory_Everyone = 105,
        ApiUrl_Publishers_By_Catagory_Private = 106,
        Auth = 107,
        AUTHOR_LIBRARY_FROM_INTERESTS = 108,
        AuthorList = 109,
        AuthorListByCategory = 110,
        AuthorListByCategoryAndCredentialLevel = 111,
        AuthorListByCredentialLevel = 112,
        ContentAuthToken = 113,
        CyriLia = 114,
        CyriLiaService = 115,
        Edition = 116,
        EditionFragments = 117,
        EditionMenu = 118,
        EditionMenuRefresh = 119,
        Editions = 120,
        GamificationToken = 121,
        GET_ACCOUNTS_INSTITUTIONS = 122,
        GET_INTERESTS = 123,
        GetOffer = 124,
        GetOffers = 125,
        /// <summary>
        /// Case differs from name to name (HOST, WEBSERVER_ROOT, learning_AddUserActivity), and
        /// Enum.Parse without ignoreCase accepts only the exact spelling, so "Host" would not parse
        /// to 126.
        /// </summary>
        HOST = 126,
        Institution = 127,
        IXVELIOWebService = 128,
        learning_AddUserActivity = 129,
        MAIN_BASENAME = 130,
        Newsstand = 131,
        Notelet = 132,
        OAuthCallback = 133,
        OAuthUrl = 134,
        PostRawContentInteractionCompleted = 135,
        PrivateCategoryListing = 136,
        PrivateEdition = 137,
        Publication = 138,
        PublicCategoryListing = 139,
        PublicEdition = 140,
        PUBLISHER_LIBRARY_FROM_INTEREST = 141,
        ReadingHistory = 142,
        RemoteEndSync = 143,
        ServiceTypeFacetableAuth = 144,
        ServiceTypeFacetablePublic = 145,
        ServiceTypeListEditionCategoryPrivate = 146,
        ServiceTypeListEditionCategoryPublic = 147,
        ServiceTypeListEditionCategoryStore = 148,
        ServiceTypeListEditionFilteredPrivate = 149,
        ServiceTypeListEditionFilteredPublic = 150,
        ServiceTypeListEditionFilteredStore = 151,
        ServiceTypeListInterest = 152,
        ServiceTypeSearchInEditionIndex = 153,
        /// <summary>
        /// ServiceTypeSearchPublicEdition (154) and SearchInPublicEditions (50) are separate
        /// members with different numbers, so a comparison or switch case on one does not match the
        /// other; the same holds for the other ServiceTypeSearch members against 50 to 55.
        /// </summary>
        ServiceTypeSearchPublicEdition = 154,
        ServiceTypeSearchPublicMetadata = 155,
        ServiceTypeSearchStoreEdition = 156,
        ServiceTypeSearchStoreMetadata = 157,
        ServiceTypeSearchUserEdition = 158,
        ServiceTypeSearchUserMetadata = 159,
        StoreCategoryListing = 160,
        UserEditionFragmentRent = 161,
        UserListLibrary = 162,
        UserRating = 163,
        WEBSERVER_ROOT = 164,
        WELCOME = 165,
        /// <summary>
        /// WrapperEdition has the highest value, and the trailing comma after it lets the next
        /// member be appended without editing this line.
        /// </summary>
        WrapperEdition = 166,
    }
}
