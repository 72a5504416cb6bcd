/*
 * Fetches a storefront catalogue from a web API and keeps it in memory: menus, featured items,
 * paged product and collection listings, single items and the signed-in user's registered
 * purchases. It also posts purchases and redeemed items back to the API. A per-frame state machine
 * in Update runs the start-up sequence one step at a time and fires Event_Initialised when it is
 * done. Each catalogue query builds a URL and passes it to GetDataFromURL, which starts a
 * coroutine that downloads the text. A matching Parse method then fills shared page-data objects,
 * per-query lists and lowercase-keyed lookup dictionaries before it calls the caller's callback. A
 * single gettingJSONData flag lets only one catalogue fetch run at a time, a queue coroutine feeds
 * single-item requests in when the flag is clear, and a watchdog coroutine releases the flag if no
 * reply comes within 30 seconds.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;
using com.dradanor.utils;
using com.dradanor.nativeMedia;
using SimpleJSON;
using UnityEngine.Networking;
using System.Text;
//! Amazon RDS Manager
/*!
Handles all interaction with the back end web API: menus, featured items, products, collections and registered purchases.
*/
public class AmazonRDSManager : MonoBehaviour {

	/// <summary>
	/// Steps of the start-up sequence that Update walks through. A request state issues a call, the
	/// matching waiting state idles until a callback sets a received state, and that received state
	/// chooses the next request. The order is menu, free products, free collections, featured data,
	/// featured images, products overview, popular products, then completed. Error states jump to
	/// the same next step as success, so one failed request does not stop the sequence.
	/// </summary>
	public enum InternalStateType {
		none,
		checkForInternetConnection,
		checkForValidCertificate,
		waitingForValidCertificate,
		receivedCertificateResponse,
		waitingForIAPManagerEvent,
		receivedIAPManagerEvent,
		requestFreeProducts,
		waitingForFreeProductsData,
		receivedFreeProductsData,
		receivedFreeProductsDataError,
		requestFreeCollections,
		waitingForFreeCollectionsData,
		receivedFreeCollectionsData,
		receivedFreeCollectionsDataError,
		requestMenuStructureData,
		waitingForMenuStructureData,
		receivedMenuStructureData,
		receivedMenuStructureDataError,
		requestFeatured,
		waitingForFeaturedData,
		receivedFeaturedData,
		requestFeaturedImage,
		waitingForFeaturedImage,
		receivedFeaturedImage,
		requestProductsOverview,
		waitingForProductsOverview,
		receivedProductsOverview,
		receivedProductsOverviewError,
		requestProducts,
		waitingForProductsData,
		receivedProductsData,
		receivedProductsDataError,
		requestProductByID,
		waitingForProductByIDData,
		receivedProductByIDData,
		requestCollections,
		waitingForCollectionsData,
		receivedCollectionsData,
		receivedCollectionsDataError,
		requestCollectionByID,
		waitingForCollectionByIDData,
		receivedCollectionByIDData,
		databaseError,
		completed
	}
	/// <summary>
	/// Step Update acts on next. Start sets it to checkForInternetConnection, Update moves it
	/// forward, and the Retrieved* callbacks set the received states when a request finishes.
	/// </summary>
	public InternalStateType currentState;

	/// <summary>
	/// Starts as none, becomes retrieving when GetMenuStructureData is called, and becomes valid or
	/// error in the menu callbacks, which also broadcast it through Event_MenuStructureReceived.
	/// </summary>
	public MenuStructureDataState currentMenuStructureDataState = MenuStructureDataState.none;
	/// <summary>
	/// Replaced on every ParseErrorResponseJSON call. The GetLast*ErrorMsg methods read only the
	/// first error's code from it.
	/// </summary>
	public ErrorResponseData lastErrorResponseData;

	//! Current Query
	/*!
	Internal store for what query has been most recently used.
	*/
	public DataQueryType currentQuery = DataQueryType.popular;
    /// <summary>
    /// Title shown for the current category results. The Setup* methods set it, and in
    /// right-to-left languages its text is rearranged before it is stored.
    /// </summary>
    public string categoryResultsTitle;
    /// <summary>
    /// Search text sent as the search parameter by the predefined-category and predefined-filter
    /// queries. SetupCategoryAge and SetupCategoryList reset it to empty, and only
    /// SetupCategoryListUsingSearchField sets it.
    /// </summary>
    public string categorySearchText;

	//! Default Category Parameter List
	/*!
	Default category parameter is "popular"
	*/
	public List<string> defaultCategoryParameterList = new List<string>() { "popular" };
	/// <summary>
	/// Shared category list sent as the category parameter. SetupCategoryList stores the caller's
	/// list by reference, so a later GetProductsDataByPopular, GetProductsDataBySearch or
	/// collections equivalent, which clear and refill this same instance, also changes the list the
	/// caller passed in.
	/// </summary>
	public List<string> categoryList;
	/// <summary>
	/// Page size sent as items=50 by product list helpers. Update also compares the overview total
	/// against it before requesting popular products: a total of 120 gives 50 and a total of 7
	/// gives 7, but only whether the result is above zero decides if the request is made.
	/// </summary>
	private const int INITIAL_MAX_ITEM_REQUEST = 50;
	/// <summary>
	/// Page size sent as items=500 by the collection list helpers, so a collection listing usually
	/// arrives in fewer pages than a product listing.
	/// </summary>
	private const int INITIAL_MAX_COLLECTION_REQUEST = 500;

	//! Temp Cache Subfolder
	/*!
	Subfolder name where the application stores the cached files downloaded from the database.
	*/
	private const string TEMP_CACHE_SUBFOLDER = "TempJSONCache";

	/// <summary>
	/// Base endpoint for product listings. Single products are fetched from it by appending a slash
	/// and the numeric id, or "/appstore/" and the store id.
	/// </summary>
	private const string URL_PRODUCTS = "https://app.storefront.example/api/products";
	private const string URL_PRODUCT_BY_APPSTORE_ID = "https://app.storefront.example/api/products/appstore";
	/// <summary>
	/// Base endpoint for collection listings. Single collections use the same id or "/appstore/"
	/// suffixes as products.
	/// </summary>
	private const string URL_COLLECTIONS = "https://app.storefront.example/api/collections";
	private const string URL_COLLECTION_BY_APPSTORE_ID = "https://app.storefront.example/api/collections/appstore";
	/// <summary>
	/// Returns a JSON array of featured entries, parsed by ParseFeaturedData.
	/// </summary>
	private const string URL_FEATURED = "https://app.storefront.example/api/featured";
	/// <summary>
	/// GET endpoint for the signed-in user's purchases. The session token is sent in a "token"
	/// request header.
	/// </summary>
	private const string URL_GET_REGISTERED_PURCHASES = "https://app.storefront.example/api/purchases";
	/// <summary>
	/// Form POST endpoint for purchases that come with a store receipt, used by
	/// PollRegisterPurchase.
	/// </summary>
	private const string URL_REGISTER_PURCHASE = "https://app.storefront.example/api/purchases/make";
	/// <summary>
	/// Form POST endpoint used by PollRegisterFreePurchase. Only the item field is sent.
	/// </summary>
	private const string URL_REGISTER_FREE_PURCHASE = "https://app.storefront.example/api/purchases/free";
	/// <summary>
	/// JSON POST endpoint that takes lists of collection and product store ids, used both for
	/// single items without a receipt and for RegisterAllPurchases.
	/// </summary>
	private const string URL_REGISTER_ACQUIRED_PRODUCTS = "https://app.storefront.example/api/purchases/redeem";
	private const string CACHED_PRODUCTS_FILENAME = "Products.json";

	/// <summary>
	/// Menu entries in display order. After a successful parse the list holds Home, MyBooks and
	/// AllBooks, then the server's menus, then Account and Support. Awake seeds it with MyBooks and
	/// Account until the server menu arrives.
	/// </summary>
	public List<MenuStructureData> menuStructureDataList;
	public const string DEFAULT_SEARCH_PARAMETER = "";
	/// <summary>
	/// Country code taken from NativePermissions once it raises Event_Initialised. While it is
	/// empty, the &amp;country= parameter is left out of every list query.
	/// </summary>
	[SerializeField]
	private string countryCode;
	/// <summary>
	/// Replaced on each Setup* call. Only SetupCategoryAge fills a field (age); the filter-based
	/// GetProductsData overload reads format, age, theme, characters and language from it.
	/// </summary>
	[SerializeField]
	private CategoryFilter requestedCategoryFilter;
	/// <summary>
	/// Featured entries from the last successful ParseFeaturedData. Update downloads each entry's
	/// preview image in index order before it moves on to the products overview.
	/// </summary>
	[SerializeField]
	private Featured[] featuredData;
	/// <summary>
	/// Page metadata from the one-item global query made during start-up. Only its
	/// overallTotalItems is read, to decide whether to request popular products.
	/// </summary>
	[SerializeField]
	private ProductsPageData productsOverview;

	/// <summary>
	/// Page metadata for each product query type. ParseProductData updates the matching object in
	/// place, and GetNextPageProductsData reads nextPageURL from it, so each query type pages on
	/// its own.
	/// </summary>
	[SerializeField]
	private ProductsPageData newFreePageData;
	[SerializeField]
	private ProductsPageData newAllBooksPageData;
    [SerializeField]
	private ProductsPageData newGenericPageData;
	[SerializeField]
	private ProductsPageData newPopularPageData;
	[SerializeField]
	private ProductsPageData newSearchWordPageData;
    [SerializeField]
	private ProductsPageData newCategoryPageData;

	/// <summary>
	/// Collection counterparts of the page-data objects above, updated by
	/// ParseCollectionsProductData and read by GetNextPageCollectionsData.
	/// </summary>
	[SerializeField]
	private ProductsPageData newFreeCollectionsPageData;
	[SerializeField]
	private ProductsPageData newAllBooksCollectionsPageData;
	[SerializeField]
	private ProductsPageData newGenericCollectionsPageData;
	[SerializeField]
	private ProductsPageData newPopularCollectionsPageData;
	[SerializeField]
	private ProductsPageData newSearchWordCollectionsPageData;
	[SerializeField]
	private ProductsPageData newCategoryCollectionsPageData;

	[SerializeField]
	private ProductsPageData newRegisteredPurchasesPageData;

	/// <summary>
	/// Product lists for each query type. AddToBookDictionaries refreshes an existing entry or
	/// appends a new one, and bookDataGlobalList gathers every product seen from any query.
	/// </summary>
	public List<BookShopData> bookDataFreeList = new List<BookShopData>();
	public List<BookShopData> bookDataGlobalList = new List<BookShopData>();
	public List<BookShopData> bookDataAllBooksList = new List<BookShopData>();
	public List<BookShopData> bookDataPopularList = new List<BookShopData>();
	public List<BookShopData> bookDataSearchWordList = new List<BookShopData>();
	public List<BookShopData> bookDataCategoryList = new List<BookShopData>();

	/// <summary>
	/// Collection lists for each query type, kept in step by AddToCollectionsBookDictionaries the
	/// same way the product lists are.
	/// </summary>
	public List<BookShopData> bookDataFreeCollectionsList = new List<BookShopData>();
	public List<BookShopData> bookDataGlobalCollectionsList = new List<BookShopData>();
	public List<BookShopData> bookDataAllBooksCollectionsList = new List<BookShopData>();
	public List<BookShopData> bookDataPopularCollectionsList = new List<BookShopData>();
	public List<BookShopData> bookDataSearchWordCollectionsList = new List<BookShopData>();
	public List<BookShopData> bookDataCategoryCollectionsList = new List<BookShopData>();

	/// <summary>
	/// Items returned by the purchases endpoint: books in the first list, collections in the
	/// second. PollRegisterAllPurchases reads both lists.
	/// </summary>
	public List<BookShopData> bookDataRegisteredPurchasesList = new List<BookShopData>();
	public List<BookShopData> bookDataRegisteredPurchasesCollectionsList = new List<BookShopData>();

	/// <summary>
	/// Names of JSON files recorded as cached. DeleteCache deletes them from the temp subfolder and
	/// empties the list when the application quits.
	/// </summary>
	[SerializeField]
	List<string> listOfCachedJsonFiles;

	/// <summary>
	/// Page asked for by the last product list call. A next-page call sets it to the stored
	/// lastPageIndex plus one.
	/// </summary>
	[SerializeField]
	private int lastRequestedPageNumber;
	[SerializeField]
	private int lastRequestedBookID;
	[SerializeField]
	private int lastRequestedCollectionsPageNumber;
	[SerializeField]
	private int lastRequestedCollectionsBookID;
	[SerializeField]
	private int downloadedFeatureImageCount;
	/// <summary>
	/// Queue of single-item requests, taken from the front. ProcessProductIDRequestList sends at
	/// most one request per frame, and only while no other fetch is running.
	/// </summary>
	[SerializeField]
	private List<RequestProductIDWithCallback> productRequestList = new List<RequestProductIDWithCallback>();

	/// <summary>
	/// Products by numeric id. Existing entries are refreshed with Copy rather than replaced, so an
	/// object another component already holds keeps showing current data.
	/// </summary>
	private Dictionary<int, BookShopData> refBookShopDataByBookID;
	/// <summary>
	/// Products by lowercase store id. Case-insensitive lookups such as
	/// GetBookTitleFromCachedReferences and IsACollection use it.
	/// </summary>
	private Dictionary<string, BookShopData> refBookShopDataByAppStoreIDLowerCase;
	/// <summary>
	/// Lowercase store ids whose fetched record had a cover URL and at least one author, narration,
	/// publisher or description field. HasProductDetails checks it.
	/// </summary>
	public List<string> productIDDetailsRetrieved = new List<string>();
	/// <summary>
	/// Registered purchases by lowercase store id. Both the product and the collection adders write
	/// to it, so one map covers both kinds.
	/// </summary>
	private Dictionary<string, BookShopData> refRegisteredPurchasesByAppStoreIDLowerCase;
	private Dictionary<int, BookShopData> refCollectionByID;
	private Dictionary<string, BookShopData> refCollectionByAppStoreIDLowerCase;
	/// <summary>
	/// Position of each product in bookDataGlobalList, keyed by lowercase store id. An addition
	/// records the list's Count before appending, so the first product stored is at 0 and the third
	/// is at 2.
	/// </summary>
	private Dictionary<string, int> refGlobalListIndexByAppStoreIDLowerCase;
	private Dictionary<string, int> refGlobalCollectionsListIndexByAppStoreIDLowerCase;

	private float timeForNextTry;
	/// <summary>
	/// Seconds between connectivity checks while Update waits in checkForInternetConnection.
	/// </summary>
	private const float TIME_BEFORE_NEXT_CHECK = 2.0f;

	/// <summary>
	/// True while a catalogue GET coroutine runs. Update returns early, GetDataFromURL starts
	/// nothing new, and the request queue holds back while it is set; the watchdog clears it after
	/// a timeout.
	/// </summary>
	[SerializeField]
	private bool gettingJSONData;
	/// <summary>
	/// Seconds ServerWatchDog waits for a reply before it gives up on the request.
	/// </summary>
	private const float SERVER_NOT_RESPONSING_WAIT_TIME = 30.0f;
	/// <summary>
	/// Set to true when a response arrives or a new request begins. The watchdog exits quietly once
	/// it sees true and reports a timeout only if it is still false at the end.
	/// </summary>
	[SerializeField]
	private bool watchDogEventCleared;
	/// <summary>
	/// Makes sure only one watchdog counts at a time. A new fetch waits for it to clear before
	/// starting its own watchdog.
	/// </summary>
	[SerializeField]
	private bool runningWatchDog;
	/// <summary>
	/// Set once, the first time Update reaches a products-data state, just before Event_Initialised
	/// fires.
	/// </summary>
	private bool isInitialised;
	/// <summary>
	/// Keeps the ProcessProductIDRequestList loop alive. Start sets it and OnApplicationQuit clears
	/// it.
	/// </summary>
	private bool processProductIDRequestList;
	/// <summary>
	/// Turns on the extra logging, which also requires a debug build.
	/// </summary>
	private bool debugEnable;
	/// <summary>
	/// The "&amp;search=" fragment built by the last list query, or empty. Each list method
	/// overwrites it before it builds its URL.
	/// </summary>
	private string lastSearchParameter = string.Empty;
	private string lastRequestedBookAppStoreID = string.Empty;
	private string lastRequestedCollectionAppStoreID = string.Empty;
	/// <summary>
	/// True while PollGetRegisteredPurchases is running. A second GetRegisteredPurchases call
	/// during that time starts nothing and runs neither callback.
	/// </summary>
	private bool pollGetPurchases;
	/// <summary>
	/// Store ids collected by PollRegisterAllPurchases, without exact-string duplicates, then sent
	/// as the products list.
	/// </summary>
	[SerializeField]
	private List<string> allAcquiredProducts = new List<string>();
	[SerializeField]
	private List<string> allAcquiredCollections = new List<string>();
	/// <summary>
	/// True while PollRegisterAllPurchases builds its lists, so overlapping RegisterAllPurchases
	/// calls do not start a second pass.
	/// </summary>
	private bool registeringAllPurchases;

	/// <summary>
	/// Root JSON nodes kept from the most recent parse of each kind of response. The product,
	/// purchase and collection parsers all share rootPageDataNode.
	/// </summary>
	public JSONNode rootMenuStructureDataNode;
	public JSONNode rootPageDataNode;
	public JSONNode rootBookDataNode;
	public JSONArray rootFeaturedNode;

	/// <summary>
	/// JSON keys read from API responses. The first group is pagination metadata, the middle group
	/// holds product fields, and the rest are used for menus, purchases and error entries.
	/// </summary>
	private const string JNODE_TOTAL = "total";
	private const string JNODE_PER_PAGE = "per_page";
	private const string JNODE_CURRENT_PAGE = "current_page";
	private const string JNODE_LAST_PAGE = "last_page";
	private const string JNODE_NEXT_PAGE_URL = "next_page_url";
	private const string JNODE_PREV_PAGE_URL = "prev_page_url";
	private const string JNODE_FROM = "from";
	private const string JNODE_TO = "to";
	private const string JNODE_DATA = "data";
	private const string JNODE_ID = "id";
	private const string JNODE_APP_STORE_ID = "app_store_id";
	private const string JNODE_URL = "url";
	private const string JNODE_COVER = "cover";
	private const string JNODE_TITLE = "title";
	private const string JNODE_FULL_TITLE = "full_title";
	private const string JNODE_AUTHOR = "author";
	private const string JNODE_NARRATION = "narration";
	private const string JNODE_TAGS = "tags";
	private const string JNODE_PUBLISHER = "publisher";
	private const string JNODE_DESCRIPTION = "description";
	private const string JNODE_DESCRIPTION_INNER = "description_inner";
	private const string JNODE_DESCRIPTION_OUTER = "description_outer";
	private const string JNODE_IMAGE_THUMBNAIL = "image_thumbnail";
	private const string JNODE_IMAGES = "images";
	private const string JNODE_FREE_FOR_REGISTERED = "free_for_registered";
	private const string JNODE_SERIES_ORDER = "series_order";
	private const string JNODE_DEMO = "demo";
	private const string JNODE_CATEGORIES = "categories";
	private const string JNODE_CHARACTERS = "characters";
	private const string JNODE_THEMES = "themes";
	private const string JNODE_AGE_RANGE = "age_range";
	private const string JNODE_TYPE = "type";
	private const string JNODE_LANGUAGE = "language";
	private const string JNODE_PREVIEW = "preview";
	private const string JNODE_PREVIEW_SMALL = "preview_small";
	private const string JNODE_DISPLAY_ORDER = "display_order";
	private const string JNODE_ACTION = "action";
	private const string JNODE_NAME = "name";
	private const string JNODE_SUBMENU = "submenu";
	private const string JNODE_VALUE = "value";
	private const string JNODE_PRODUCT_ID = "product_id";
	private const string JNODE_PRODUCTS = "products";
	private const string JNODE_BOOKS = "books";
	private const string JNODE_COLLECTIONS = "collections";
	private const string JNODE_PRODUCT = "product";
	private const string JNODE_RULE = "rule";
	private const string JNODE_CODE = "code";

	/// <summary>
	/// Pairs a store id with the receipt IAPManager returns for it. PollRegisterAllPurchases fills
	/// these while it walks downloads and purchases.
	/// </summary>
	public class AcquiredProducts {
		public string appStoreID;
		public string receipt;
	}

	/// <summary>
	/// Body for the redeem endpoint, turned into JSON with JsonUtility. One array holds collection
	/// store ids and the other holds product store ids.
	/// </summary>
	public class RedeemJSon
	 {
		 public string[] collections;
		 public string[] products;
	 }

	public delegate void AmazonRDS_EventInitialised();
	/// <summary>
	/// Raised once from Update when the start-up sequence reaches completed, whether the final
	/// products request succeeded or failed.
	/// </summary>
	public static event AmazonRDS_EventInitialised Event_Initialised;

	public delegate void AmazonRDS_EventFreeItemsRetrieved();
	/// <summary>
	/// Raised after the free-collections step, on success or error, so listeners know both free
	/// lists have been attempted.
	/// </summary>
	public static event AmazonRDS_EventFreeItemsRetrieved Event_FreeItemsRetrieved;

	public delegate void AmazonRDS_EventMenuStructureReceived(MenuStructureDataState menuState);
	/// <summary>
	/// Raised with valid or error when the menu request finishes. The list itself is in
	/// menuStructureDataList.
	/// </summary>
	public static event AmazonRDS_EventMenuStructureReceived Event_MenuStructureReceived;

	#region PUBLIC_INFO

	/// <summary>
	/// Set by the first instance to Awake; later copies destroy their own GameObject.
	/// </summary>
	public static AmazonRDSManager Instance { get; private set; }

	public bool IsInitialised{ get { return isInitialised; } }
	/// <summary>
	/// False while a catalogue fetch runs. Calls made then start nothing, so callers can check this
	/// first.
	/// </summary>
	public bool IsReady{ get { return !gettingJSONData; } }

	/// <summary>
	/// Zero while no featured data has been parsed.
	/// </summary>
	public int FeaturedCount{ get { return featuredData != null ? featuredData.Length : 0; } }

	/// <summary>
	/// Determines if title, author, narration and description info have been retrieved for the specified product identifier.
	/// </summary>
	/// <returns><c>true</c> if product details returned for the product identifier; otherwise, <c>false</c>.</returns>
	/// <param name="appStoreID">Product identifier associated with productIDDetailsRetrieved.</param>
	public bool HasProductDetails(string appStoreID){
		// The id is lowercased to match how ParseBookDataByElement stores it, so "ABC_1" and
		// "abc_1" give the same answer.
		return productIDDetailsRetrieved.Contains(appStoreID.ToLower());
	}

	/// <summary>
	/// Gets the book title from cached references.
	/// </summary>
	/// <returns>The book title from cached references.</returns>
	/// <param name="appStoreID">App store I.</param>
	public string GetBookTitleFromCachedReferences(string appStoreID){
		// Searches products first, then collections, and returns an empty string when neither
		// cache holds the id or the stored entry is null.
		string bookTitle = string.Empty;
		string appStoreIDLower = appStoreID.ToLower();
		if(refBookShopDataByAppStoreIDLowerCase.ContainsKey(appStoreIDLower)){
			BookShopData foundBookShopData = refBookShopDataByAppStoreIDLowerCase[appStoreIDLower];
			if(foundBookShopData != null){
				bookTitle = foundBookShopData.title;
			}
		} else if(refCollectionByAppStoreIDLowerCase.ContainsKey(appStoreIDLower)){
			BookShopData foundBookShopData = refCollectionByAppStoreIDLowerCase[appStoreIDLower];
			if(foundBookShopData != null){
				bookTitle = foundBookShopData.title;
			}
		}
		return bookTitle;
	}

	#endregion
	#region PUBLIC_ERROR
	/// <summary>
	/// Rebuilds lastErrorResponseData for the named field from an array of {rule, code} objects.
	/// Earlier errors are discarded even when the new array is null, and the method returns true
	/// only when at least one entry was read.
	/// </summary>
	public bool ParseErrorResponseJSON(string fieldName, JSONArray errorJSONDataArray){
		this.lastErrorResponseData = new ErrorResponseData();
		this.lastErrorResponseData.errors = new List<ErrorResponseCodeData>();
		this.lastErrorResponseData.field = fieldName;

		if(errorJSONDataArray != null){
			for(int i = 0; i < errorJSONDataArray.Count; i++){
				JSONNode errorJSONData = errorJSONDataArray[i];
				ErrorResponseCodeData erroResponseCode = new ErrorResponseCodeData();
				erroResponseCode.rule = errorJSONData[JNODE_RULE].Value;
				erroResponseCode.code = errorJSONData[JNODE_CODE].AsInt;
				lastErrorResponseData.errors.Add(erroResponseCode);
			}
		}
		// A null array and an empty array both return false, although lastErrorResponseData has
		// already been replaced with an empty error list.
		return (errorJSONDataArray != null && errorJSONDataArray.Count > 0);
	}

	public string GetLastLocalisedGeneralErrorMsg(){
		// Starts at 0 so that, with no recorded error, the switch falls to its default branch and
		// returns the general server-error text.
		int errorCode = 0;
		if(this.lastErrorResponseData != null && lastErrorResponseData.errors != null && lastErrorResponseData.errors.Count > 0){
			errorCode = lastErrorResponseData.errors[0].code;
		}
		return GetLocalisedGeneralErrorMsg(errorCode);
	}
	public string GetLastLocalisedEmailErrorMsg(){
		int errorCode = 0;
		if(this.lastErrorResponseData != null && lastErrorResponseData.errors != null && lastErrorResponseData.errors.Count > 0){
			errorCode = lastErrorResponseData.errors[0].code;
		}
		return GetLocalisedEmailErrorMsg(errorCode);
	}
	public string GetLastLocalisedPasswordErrorMsg(){
		int errorCode = 0;
		if(this.lastErrorResponseData != null && lastErrorResponseData.errors != null && lastErrorResponseData.errors.Count > 0){
			errorCode = lastErrorResponseData.errors[0].code;
		}
		return GetLocalisedPasswordErrorMsg(errorCode);
	}

	/// <summary>
	/// Gets the localised general error message.
	/// </summary>
	/// <returns>The localised general error message.</returns>
	/// <param name="errorCode">Error code.</param>
	public string GetLocalisedGeneralErrorMsg(int errorCode){
		string errorMsg = string.Empty;
		// Codes 100 to 107 map to field-specific texts. Any other code, including 0, shares the
		// 500 text, so an unknown code such as 999 returns the server-error message.
		switch(errorCode){
		case 100 : errorMsg = TranslationManager.GetTranslation("Text/MsgMissingField", false);
            break;
		case 101 : errorMsg = TranslationManager.GetTranslation("Text/MsgInvalidEmailAddressFormat", false);
            break;
		case 102 : errorMsg = TranslationManager.GetTranslation("Text/MsgFieldDoesNotExist", false);
            break;
		case 103 : errorMsg = TranslationManager.GetTranslation("Text/MsgFieldNotUnique", false);
            break;
		case 104 : errorMsg = TranslationManager.GetTranslation("Text/MsgFieldMinimumCharactersRequired", false);
            break;
		case 105 : errorMsg = TranslationManager.GetTranslation("Text/MsgFieldsNotMatching", false);
            break;
		case 106 : errorMsg = TranslationManager.GetTranslation("Text/MsgFieldInvalid", false);
                break;
        case 107 : errorMsg = TranslationManager.GetTranslation("Text/MsgNewAppVersionResetPassword", false);
                break;
        // The default label sits directly above case 500, so unknown codes and 500 run the same
        // statement.
        default : 
		case 500 : errorMsg = TranslationManager.GetTranslation("Text/MsgServerError500", false);
                break;
		}

		if(UnityEngine.Debug.isDebugBuild && debugEnable){
			Debug.Log(name + " : GetLocalisedGeneralErrorMsg: " + errorCode + " , " + errorMsg);
		}
		return errorMsg;
	}

	/// <summary>
	/// Gets the localised email error message.
	/// </summary>
	/// <returns>The localised email error message.</returns>
	/// <param name="errorCode">Error code.</param>
	public string GetLocalisedEmailErrorMsg(int errorCode){
		string errorMsg = string.Empty;
		// Same mapping as the general messages except codes 103 and 106, which use email-specific
		// texts.
		switch(errorCode){
		case 100 : errorMsg = TranslationManager.GetTranslation("Text/MsgMissingField", false);
            break;
        case 101 : errorMsg = TranslationManager.GetTranslation("Text/MsgInvalidEmailAddressFormat", false);
            break;
        case 102 : errorMsg = TranslationManager.GetTranslation("Text/MsgFieldDoesNotExist", false);
            break;
        case 103 : errorMsg = TranslationManager.GetTranslation("Text/MsgEmailAddressTaken", false);
            break;
        case 104 : errorMsg = TranslationManager.GetTranslation("Text/MsgFieldMinimumCharactersRequired", false);
            break;
        case 105 : errorMsg = TranslationManager.GetTranslation("Text/MsgFieldsNotMatching", false);
            break;
        case 106 : errorMsg = TranslationManager.GetTranslation("Text/MsgInvalidEmailAddressFormat", false);
            break;
        case 107 : errorMsg = TranslationManager.GetTranslation("Text/MsgNewAppVersionResetPassword", false);
                break;
        default : 
        case 500 : errorMsg = TranslationManager.GetTranslation("Text/MsgServerError500", false);
            break;
        }

		if(UnityEngine.Debug.isDebugBuild && debugEnable){
			Debug.Log(name + " : GetLocalisedEmailErrorMsg: " + errorCode + " , " + errorMsg);
		}
		return errorMsg;
	}

	/// <summary>
	/// Gets the localised password error message.
	/// </summary>
	/// <returns>The localised password error message.</returns>
	/// <param name="errorCode">Error code.</param>
	public string GetLocalisedPasswordErrorMsg(int errorCode){
		string errorMsg = string.Empty;
		// Codes 104, 105 and 106 use password-specific texts; the other codes match the general
		// messages.
		switch(errorCode){
		case 100 : errorMsg = TranslationManager.GetTranslation("Text/MsgMissingField", false);
                break;
		case 101 : errorMsg = TranslationManager.GetTranslation("Text/MsgInvalidEmailAddressFormat", false);
                break;
		case 102 : errorMsg = TranslationManager.GetTranslation("Text/MsgFieldDoesNotExist", false);
                break;
		case 103 : errorMsg = TranslationManager.GetTranslation("Text/MsgFieldNotUnique", false);
                break;
		case 104 : errorMsg = TranslationManager.GetTranslation("Text/MsgPasswordMinLength", false);
                break;
		case 105 : errorMsg = TranslationManager.GetTranslation("Text/MsgPasswordsDoNotMatch", false);
                break;
		case 106 : errorMsg = TranslationManager.GetTranslation("Text/MsgPasswordNotValid", false);
                break;
        case 107 : errorMsg = TranslationManager.GetTranslation("Text/MsgNewAppVersionResetPassword", false);
                break;
        default : 
		case 500 : errorMsg = TranslationManager.GetTranslation("Text/MsgServerError500", false);
                break;
		}

		if(UnityEngine.Debug.isDebugBuild && debugEnable){
			Debug.Log(name + " : GetLocalisedPasswordErrorMsg: " + errorCode + " , " + errorMsg);
		}
		return errorMsg;
	}
	#endregion

	#region PUBLIC_MENU_STRUCTURE
	/// <summary>
	/// Fetches the menu endpoint and rebuilds menuStructureDataList through ParseMenuStructureData.
	/// It returns false with no connection, in which case the error callback has already run.
	/// </summary>
	public bool GetMenuStructureData(Action<List<MenuStructureData>> callBackOnComplete = null, Action callBackOnError = null){
		if(UnityEngine.Debug.isDebugBuild && debugEnable){
			Debug.Log(name + " : GetMenuStructure: ");
		}

		// The query type passed in by the poll coroutine is ignored and menus is always used. The
		// callback receives the rebuilt list itself.
		Action<DataQueryType, string, System.Action<List<MenuStructureData>>> parseJsonCallBack = (queryType, jsonData, callBack) => {
			ParseMenuStructureData(DataQueryType.menus, jsonData, callBack);
		};
		// The state is set before the call because GetDataFromURL may run the error callback at
		// once, and that callback sets error; setting retrieving afterwards would hide that
		// result.
		this.currentMenuStructureDataState = MenuStructureDataState.retrieving;
		return GetDataFromURL<List<MenuStructureData>>(DataQueryType.menus, "https://app.storefront.example/api/meta/menu", parseJsonCallBack, callBackOnComplete, callBackOnError);
	}
	#endregion
	#region PUBLIC_COLLECTION_QUERY

	/// <summary>
	/// Sets up the category age.
	/// </summary>
	/// <param name="ageRange">Age range.</param>
	public void SetupCategoryAge(string ageRange){
		// Starts a fresh filter holding only the age, and clears the category list and search
		// text, so later predefined-category queries filter by age alone.
		this.requestedCategoryFilter = new CategoryFilter();
		this.requestedCategoryFilter.age = (string.IsNullOrEmpty(ageRange)) ? string.Empty : ageRange;
		this.categoryList = new List<string>();
		// In right-to-left languages the age text is placed before the translated title and passed
		// through StringExtensions.Reverse; otherwise the title comes first.
		if(I2.Loc.LocalizationManager.IsRight2Left){
			if(UnityEngine.Debug.isDebugBuild && debugEnable){
				Debug.Log(name + " : SetupCategoryAge: RTL");
			}
			this.categoryResultsTitle = StringExtensions.Reverse(ageRange) + TranslationManager.GetTranslation("Text/TitleAge", true);
		} else {
			this.categoryResultsTitle = TranslationManager.GetTranslation("Text/TitleAge", true) + ageRange;
		}

        this.categorySearchText = string.Empty;
	}

	/// <summary>
	/// Stores the caller's list by reference and resets the filter and search text, so the
	/// predefined queries then filter by these categories only.
	/// </summary>
	public void SetupCategoryList(List<string> categoryList, string categoryResultsTitle){
		this.requestedCategoryFilter = new CategoryFilter();
		this.categoryList = categoryList;
		bool isRTL = false;
		// GetRTL reports whether the text is right-to-left through isRTL, which is not used
		// further here.
		this.categoryResultsTitle = categoryResultsTitle.GetRTL(out isRTL, false);
		this.categorySearchText = string.Empty;
        if (UnityEngine.Debug.isDebugBuild) { Debug.Log (name + " : SetupCategoryList: this.categoryList.Count: " + this.categoryList.Count); }
	}

	/// <summary>
	/// Keeps an empty category list and a fresh filter, so the predefined queries filter by the
	/// stored search word alone.
	/// </summary>
	public void SetupCategoryListUsingSearchField(string searchWord, string categoryResultsTitle){
		this.requestedCategoryFilter = new CategoryFilter();
		this.categoryList = new List<string>();
		bool isRTL = false;
		this.categoryResultsTitle = categoryResultsTitle.GetRTL(out isRTL, false);
        this.categorySearchText = searchWord;
        if (UnityEngine.Debug.isDebugBuild) { Debug.Log (name + " : SetupCategoryListUsingSearchField: "); }
	}
	#endregion
	#region PUBLIC_COLLECTIONS

	/// <summary>
	/// Gets the collections data by popular.
	/// </summary>
	/// <returns>The collections data by popular.</returns>
	/// <param name="pageNumber">Page number.</param>
	/// <param name="callBackOnComplete">Call back on complete.</param>
	/// <param name="callBackOnError">Call back on error.</param>
	public bool GetCollectionsDataByPopular(int pageNumber, Action<ProductsPageData> callBackOnComplete = null, Action callBackOnError = null){
		// Reuses the shared list instance and leaves only "popular" in it. That instance is sent
		// as the category parameter below.
		if(this.categoryList == null){
			this.categoryList = new List<string>();
		} else {
			this.categoryList.Clear();
		}
		this.categoryList.Add("popular");
		// These argument types pick the short collections overload, which always sends page and
		// items. For page 1 with no country code the query becomes
		// ?page=1&items=500&category=popular.
		return GetCollectionsData(DataQueryType.popular, pageNumber, INITIAL_MAX_COLLECTION_REQUEST, this.categoryList, string.Empty, callBackOnComplete, callBackOnError);
	}

	/// <summary>
	/// Gets the collections data using the predefined category list.
	/// </summary>
	/// <returns><c>true</c>, if collections data using predefined category list was gotten, <c>false</c> otherwise.</returns>
	/// <param name="dataQueryType">Data query type.</param>
	/// <param name="pageNumber">Page number.</param>
	/// <param name="callBackOnComplete">Call back on complete.</param>
	/// <param name="callBackOnError">Call back on error.</param>
	public bool GetCollectionsDataUsingPredefinedCategoryList(DataQueryType dataQueryType, int pageNumber, Action<ProductsPageData> callBackOnComplete = null, Action callBackOnError = null){
		// Reads this.categoryList.Count, so one of the Setup* methods or a helper that builds the
		// list must have run first.
		if(UnityEngine.Debug.isDebugBuild){ Debug.Log (name + ": GetCollectionsDataUsingPredefinedCategoryList: " + this.categoryList.Count + " , " + dataQueryType.ToString()); }
		// Uses the long overload with no type, theme, character or language, passing the stored
		// age, category list and search text.
		return GetCollectionsData(dataQueryType, pageNumber, INITIAL_MAX_COLLECTION_REQUEST, null, this.requestedCategoryFilter.age, null, null, null, this.categoryList, this.categorySearchText, callBackOnComplete, callBackOnError);
	}

	/// <summary>
	/// Gets the collections data by search.
	/// </summary>
	/// <returns>The collections data by search.</returns>
	/// <param name="searchString">Search string.</param>
	/// <param name="pageNumber">Page number.</param>
	/// <param name="callBackOnComplete">Call back on complete.</param>
	/// <param name="callBackOnError">Call back on error.</param>
	public bool GetCollectionsDataBySearch(string searchString, int pageNumber, Action<ProductsPageData> callBackOnComplete = null, Action callBackOnError = null){
		// Empties the shared category list so no category parameter is sent with the search.
		if(this.categoryList == null){
			this.categoryList = new List<string>();
		} else {
			this.categoryList.Clear();
		}
		return GetCollectionsData(DataQueryType.searchWord, pageNumber, INITIAL_MAX_COLLECTION_REQUEST, this.categoryList, searchString, callBackOnComplete, callBackOnError);
	}
	#endregion
	#region PUBLIC_PRODUCTS
	/// <summary>
	/// Uses the stored filter with no category list, so only the filter fields and the stored
	/// search text shape the query.
	/// </summary>
	public bool GetProductsDataUsingPredefinedCategoryFilter(DataQueryType dataQueryType, int pageNumber, Action<ProductsPageData> callBackOnComplete = null, Action callBackOnError = null){
		return GetProductsData(dataQueryType, pageNumber, INITIAL_MAX_ITEM_REQUEST, this.requestedCategoryFilter, null, this.categorySearchText, callBackOnComplete, callBackOnError);
	}

	/// <summary>
	/// Sends both the stored filter and the stored category list, along with the stored search
	/// text.
	/// </summary>
	public bool GetProductsDataUsingPredefinedCategoryList(DataQueryType dataQueryType, int pageNumber, Action<ProductsPageData> callBackOnComplete = null, Action callBackOnError = null){
		if(UnityEngine.Debug.isDebugBuild){ Debug.Log (name + ": GetProductsDataUsingPredefinedCategoryList: " + this.categoryList.Count + " , " + dataQueryType.ToString()); }
		return GetProductsData(dataQueryType, pageNumber, INITIAL_MAX_ITEM_REQUEST, this.requestedCategoryFilter, this.categoryList, this.categorySearchText, callBackOnComplete, callBackOnError);
	}

	/// <summary>
	/// Leaves only "popular" in the shared category list, then calls the filter overload with no
	/// filter.
	/// </summary>
	public bool GetProductsDataByPopular(int pageNumber, Action<ProductsPageData> callBackOnComplete = null, Action callBackOnError = null){
		if(this.categoryList == null){
			this.categoryList = new List<string>();
		} else {
			this.categoryList.Clear();
		}
		this.categoryList.Add("popular");
		// With no filter and page 2 this builds ?page=2&items=50&category=popular, plus country
		// when known.
		return GetProductsData(DataQueryType.popular, pageNumber, INITIAL_MAX_ITEM_REQUEST, null, this.categoryList, string.Empty, callBackOnComplete, callBackOnError);
	}
	public bool GetProductsDataBySearch(string searchString, int pageNumber, Action<ProductsPageData> callBackOnComplete = null, Action callBackOnError = null){
		if(this.categoryList == null){
			this.categoryList = new List<string>();
		} else {
			this.categoryList.Clear();
		}
		// The empty category list adds no category parameter, and the filter overload escapes the
		// search text.
		return GetProductsData(DataQueryType.searchWord, pageNumber, INITIAL_MAX_ITEM_REQUEST, null, this.categoryList, searchString, callBackOnComplete, callBackOnError);
	}

	/// <summary>
	/// Gets the products data.
	/// </summary>
	/// <returns>Was the URL valid.</returns>
	/// <param name="dataQueryType">Data query type.</param>
	/// <param name="pageNumber">Page number.</param>
	/// <param name="maxBookItems">Max book items.</param>
	/// <param name="filter">Category filter.</param>
	/// <param name="categoryList">Category list.</param>
	/// <param name="searchString">Search string.</param>
	/// <param name="callBackOnComplete">Call back on complete.</param>
	/// <param name="callBackOnError">Call back on error.</param>
	public bool GetProductsData(DataQueryType dataQueryType, int pageNumber, int maxBookItems, CategoryFilter filter, List<string> categoryList, string searchString = "", Action<ProductsPageData> callBackOnComplete = null, Action callBackOnError = null){
		// Builds a product listing URL from a CategoryFilter and a category list. Each parameter
		// is added only when it has a value, and the request goes through GetDataFromURL with
		// ParseProductData as the parser.
		if(UnityEngine.Debug.isDebugBuild && debugEnable){
			Debug.Log(name + " : GetProductsData: ");
		}
		if(UnityEngine.Debug.isDebugBuild){
			Debug.Log(name + " : GetProductsData: " + dataQueryType.ToString() + " , " + pageNumber.ToString() + " , " + maxBookItems.ToString() + " , " + searchString);
		}
        string escapedString = WWW.EscapeURL(searchString);
        lastSearchParameter = (string.IsNullOrEmpty(searchString)) ? string.Empty : "&search=" + escapedString;

		string theType = string.Empty;
		string theAgeRange = string.Empty;
		string theThemeList = string.Empty;
		string theCharacterList = string.Empty;
		string theLanguageList = string.Empty;
		string theCategoryList = string.Empty;

		if(filter != null){
			// The format is lowercased and spaces become "+", so "Picture Book" is sent as
			// type=picture+book.
			theType = (string.IsNullOrEmpty(filter.format)) ? string.Empty : "&type=" + filter.format.ToLower().Replace(" ", "+");
			if(UnityEngine.Debug.isDebugBuild && debugEnable){
				Debug.Log(name + " : GetProductsData: WWW.EscapeURL( " + filter.age + " )" + WWW.EscapeURL(filter.age));
			}
			theAgeRange = (string.IsNullOrEmpty(filter.age)) ? string.Empty : "&age=" + WWW.EscapeURL(filter.age);
			if(filter.theme != null && filter.theme.Count > 0){
				theThemeList = "&theme=" + string.Join(",", filter.theme.ToArray());
			}
			if(filter.characters != null && filter.characters.Count > 0){
				theCharacterList = "&character=" + string.Join(",", filter.characters.ToArray());
			}
			if(filter.language != null && filter.language.Count > 0){
				theLanguageList = "&language=" + string.Join(",", filter.language.ToArray());
			}
		}

		if(categoryList != null && categoryList.Count > 0){
			theCategoryList = "&category=" + string.Join(",", categoryList.ToArray());
		}

		// A page of zero or less and items of zero or less are left out, which lets the server use
		// its own defaults.
		string pageQuery = (pageNumber > 0) ? "&page=" + pageNumber.ToString() : string.Empty;
        string itemsQuery = (maxBookItems > 0) ? "&items=" + maxBookItems : string.Empty;
        string countryQuery = (string.IsNullOrEmpty(countryCode)) ? string.Empty : "&country=" + countryCode;
		// Every fragment starts with "&", so the query begins "?&" and the next line turns that
		// into "?". With page 2, items 50 and category popular the result is
		// ?page=2&items=50&category=popular.
		string url = AmazonRDSManager.URL_PRODUCTS+"?"+pageQuery+itemsQuery+countryQuery+theType+theAgeRange+theThemeList+theCharacterList+theLanguageList+theCategoryList+lastSearchParameter;
		string finalURL = url.ReplaceFirstOccurrence("?&", "?");

		this.lastRequestedPageNumber = pageNumber;
		if(UnityEngine.Debug.isDebugBuild){
			Debug.Log(name + " : GetProductsData: " + finalURL + ", lastRequestedPageNumber: " + lastRequestedPageNumber);
		}

		Action<DataQueryType, string, System.Action<ProductsPageData>> parseJsonCallBack = (queryType, jsonData, callBack) => {
			ParseProductData(dataQueryType, jsonData, callBack);
		};
		// Returns whether a connection was available. The data itself arrives later through the
		// callbacks.
		return GetDataFromURL<ProductsPageData>(dataQueryType, finalURL, parseJsonCallBack, callBackOnComplete, callBackOnError);
	}

	/// <summary>
	/// Gets the products data using single book parameters.
	/// </summary>
	/// <returns>Was the URL valid.</returns>
	/// <param name="dataQueryType">Data query type.</param>
	/// <param name="pageNumber">Page number.</param>
	/// <param name="maxBookItems">Max book items.</param>
	/// <param name="type">Type of product.</param>
	/// <param name="ageRange">Age range.</param>
	/// <param name="themeList">Theme list.</param>
	/// <param name="characterList">Character list.</param>
	/// <param name="languageList">Language list.</param>
	/// <param name="categoryList">Category list.</param>
	/// <param name="searchString">Search string.</param>
	/// <param name="callBackOnComplete">Call back on complete.</param>
	/// <param name="callBackOnError">Call back on error.</param>
	public bool GetProductsData(DataQueryType dataQueryType, int pageNumber, int maxBookItems, string type, string ageRange, List<string> themeList, List<string> characterList, List<string> languageList, List<string> categoryList = null, string searchString = "", Action<ProductsPageData> callBackOnComplete = null, Action callBackOnError = null){
		// Same URL building as the filter overload, but each filter value is a separate argument;
		// the type is used as given and only the age is escaped.
		if(UnityEngine.Debug.isDebugBuild && debugEnable){
			Debug.Log(name + " : GetProductsData: ");
		}
		if(UnityEngine.Debug.isDebugBuild){
			Debug.Log(name + " : GetProductsData: " + dataQueryType.ToString() + " , " + pageNumber.ToString() + " , " + maxBookItems.ToString() + " , " + searchString);
		}
		// Here the search text is appended as given, without EscapeURL.
		lastSearchParameter = (string.IsNullOrEmpty(searchString)) ? string.Empty : "&search=" + searchString;

		string theType = (string.IsNullOrEmpty(type)) ? string.Empty : "&type=" + type;
		if(UnityEngine.Debug.isDebugBuild && debugEnable){
			Debug.Log(name + " : GetProductsData: WWW.EscapeURL( " + ageRange + " )" + WWW.EscapeURL(ageRange));
		}
		string theAgeRange = (string.IsNullOrEmpty(ageRange)) ? string.Empty : "&age=" + WWW.EscapeURL(ageRange);
		string theThemeList = string.Empty;
		if(themeList != null && themeList.Count > 0){
			theThemeList = "&theme=" + string.Join(",", themeList.ToArray());
		}
		string theCharacterList = string.Empty;
		if(characterList != null && characterList.Count > 0){
			theCharacterList = "&character=" + string.Join(",", characterList.ToArray());
		}
		string theLanguageList = string.Empty;
		if(languageList != null && languageList.Count > 0){
			theLanguageList = "&language=" + string.Join(",", languageList.ToArray());
		}
		string theCategoryList = string.Empty;
		if(categoryList != null && categoryList.Count > 0){
			theCategoryList = "&category=" + string.Join(",", categoryList.ToArray());
		}

        string countryQuery = (string.IsNullOrEmpty(countryCode)) ? string.Empty : "&country=" + countryCode;
        string pageQuery = (pageNumber > 0) ? "&page=" + pageNumber.ToString() : string.Empty;
		string itemsQuery = (maxBookItems > 0) ? "&items=" + maxBookItems : string.Empty;
        // Built in the same order as the filter overload: page, items, country, type, age, themes,
        // characters, languages, categories, search.
        string url = AmazonRDSManager.URL_PRODUCTS+"?"+pageQuery+itemsQuery+countryQuery+theType+theAgeRange+theThemeList+theCharacterList+theLanguageList+theCategoryList+lastSearchParameter;
		// Turns the leading "?&" into "?", for example ?&page=1&items=50 becomes ?page=1&items=50.
		string finalURL = url.ReplaceFirstOccurrence("?&", "?");

		this.lastRequestedPageNumber = pageNumber;
		if(UnityEngine.Debug.isDebugBuild){
			Debug.Log(name + " : GetProductsData: " + finalURL + ", lastRequestedPageNumber: " + lastRequestedPageNumber);
		}

		Action<DataQueryType, string, System.Action<ProductsPageData>> parseJsonCallBack = (queryType, jsonData, callBack) => {
			ParseProductData(dataQueryType, jsonData, callBack);
		};
		return GetDataFromURL<ProductsPageData>(dataQueryType, finalURL, parseJsonCallBack, callBackOnComplete, callBackOnError);
	}

	public bool GetProductsData(DataQueryType dataQueryType, int pageNumber = 0, int maxBookItems = 0, List<string> categoryList = null, string searchString = "", Action<ProductsPageData> callBackOnComplete = null, Action callBackOnError = null){
		// Short overload that always sends a page number and sends items unless it is negative.
		// Start-up uses it both for the one-item overview and for the popular list.
		if(UnityEngine.Debug.isDebugBuild && debugEnable){
			Debug.Log(name + " : GetProductsData: ");
		}
		if(UnityEngine.Debug.isDebugBuild){
			Debug.Log(name + " : GetProductsData: " + dataQueryType.ToString() + " , " + pageNumber.ToString() + " , " + maxBookItems.ToString() + " , " + searchString);
		}
		lastSearchParameter = (string.IsNullOrEmpty(searchString)) ? string.Empty : "&search=" + searchString;
		string theCategoryList = string.Empty;
		if(categoryList != null && categoryList.Count > 0){
			theCategoryList = "&category=" + string.Join(",", categoryList.ToArray());
		}
        string countryQuery = (string.IsNullOrEmpty(countryCode)) ? string.Empty : "&country=" + countryCode;
        // Unlike the other overloads, items=0 is still sent, and only a negative value leaves it
        // out; start-up passes -1 to leave it out.
        string itemsQuery = (maxBookItems >= 0) ? "&items=" + maxBookItems : string.Empty;
		// page= is written straight after "?", so no "?&" cleanup is needed here. Page 1 with
		// items -1 and category popular gives ?page=1&category=popular.
		string url = AmazonRDSManager.URL_PRODUCTS+"?page="+pageNumber.ToString()+itemsQuery+countryQuery+theCategoryList+lastSearchParameter;

		this.lastRequestedPageNumber = pageNumber;
		if(UnityEngine.Debug.isDebugBuild){
			Debug.Log(name + " : GetProductsData: " + url + " , lastRequestedPageNumber: " + lastRequestedPageNumber);
		}

		Action<DataQueryType, string, System.Action<ProductsPageData>> parseJsonCallBack = (queryType, jsonData, callBack) => {
			ParseProductData(dataQueryType, jsonData, callBack);
		};
		return GetDataFromURL<ProductsPageData>(dataQueryType, url, parseJsonCallBack, callBackOnComplete, callBackOnError);
	}

	/// <summary>
	/// Requests every free product with no page or items parameter. The results go into
	/// bookDataFreeList and are flagged freeForRegistered by AddToBookDictionaries.
	/// </summary>
	public bool GetAllFreeProductsData(Action<ProductsPageData> callBackOnComplete = null, Action callBackOnError = null){
		if(UnityEngine.Debug.isDebugBuild){
			Debug.Log(name + " : GetAllFreeProductsData: ");
		}
        string countryQuery = (string.IsNullOrEmpty(countryCode)) ? string.Empty : "&country=" + countryCode;
        string url = AmazonRDSManager.URL_PRODUCTS+"?free=true" + countryQuery;

		if(UnityEngine.Debug.isDebugBuild){
			Debug.Log(name + " : GetAllFreeProductsData: " + url);
		}

		Action<DataQueryType, string, System.Action<ProductsPageData>> parseJsonCallBack = (queryType, jsonData, callBack) => {
			ParseProductData(DataQueryType.free, jsonData, callBack);
		};
		return GetDataFromURL<ProductsPageData>(DataQueryType.free, url, parseJsonCallBack, callBackOnComplete, callBackOnError);
	}

	/// <summary>
	/// Loads the next page for a query type from the nextPageURL stored by the last
	/// ParseProductData for that type.
	/// </summary>
	public bool GetNextPageProductsData(DataQueryType dataQueryType, Action<ProductsPageData> callBackOnComplete = null, Action callBackOnError = null){
		if(UnityEngine.Debug.isDebugBuild && debugEnable){
			Debug.Log(name + " : GetProductsData: ");
		}
		ProductsPageData productsPageData = GetLastPageDataByQueryType(dataQueryType);
		// Returns false and calls the completion callback with null when there is no stored page
		// data or no next page, which tells the caller the listing is finished.
		if(productsPageData != null && !string.IsNullOrEmpty(productsPageData.nextPageURL)){
            string foundUrl = (AppBranding.USE_HTTPS) ? productsPageData.nextPageURL.Replace("http://", "https://") : productsPageData.nextPageURL;
			// Records the page as the stored lastPageIndex plus one, taken from the last_page
			// value in the previous response.
			this.lastRequestedPageNumber = productsPageData.lastPageIndex + 1;
			if(UnityEngine.Debug.isDebugBuild){
				Debug.Log(name + " : GetProductsData: " + foundUrl + ", lastRequestedPageNumber: " + lastRequestedPageNumber);
			}

			Action<DataQueryType, string, System.Action<ProductsPageData>> parseJsonCallBack = (queryType, jsonData, callBack) => {
				ParseProductData(dataQueryType, jsonData, callBack);
			};
			return GetDataFromURL<ProductsPageData>(dataQueryType, foundUrl, parseJsonCallBack, callBackOnComplete, callBackOnError);
		} else {
			if(UnityEngine.Debug.isDebugBuild && debugEnable){
				Debug.Log(name + " : GetProductsData: NO MORE PRODUCT DATA");
			}
			if(callBackOnComplete != null){
				callBackOnComplete.Invoke(null);
			}
		}
		return false;
	}
	#endregion
	#region PUBLIC_COLLECTIONS_DATA
	/// <summary>
	/// Collection version of the long products overload. It builds the same query against the
	/// collections endpoint and parses with ParseCollectionsProductData, which fills the collection
	/// lists and dictionaries.
	/// </summary>
	public bool GetCollectionsData(DataQueryType dataQueryType, int pageNumber, int maxBookItems, string type, string ageRange, List<string> themeList, List<string> characterList, List<string> languageList, List<string> categoryList = null, string searchString = "", Action<ProductsPageData> callBackOnComplete = null, Action callBackOnError = null){
		if(UnityEngine.Debug.isDebugBuild && debugEnable){
			Debug.Log(name + " : GetCollectionsData: ");
		}
		if(UnityEngine.Debug.isDebugBuild){
			Debug.Log(name + " : GetCollectionsData: " + dataQueryType.ToString() + " , " + pageNumber.ToString() + " , " + maxBookItems.ToString() + " , " + searchString);
		}
		lastSearchParameter = (string.IsNullOrEmpty(searchString)) ? string.Empty : "&search=" + searchString;

		string theType = (string.IsNullOrEmpty(type)) ? string.Empty : "&type=" + type;
		if(UnityEngine.Debug.isDebugBuild && debugEnable){
			Debug.Log(name + " : GetCollectionsData: WWW.EscapeURL( " + ageRange + " )" + WWW.EscapeURL(ageRange));
		}
		string theAgeRange = (string.IsNullOrEmpty(ageRange)) ? string.Empty : "&age=" + WWW.EscapeURL(ageRange);
		string theThemeList = string.Empty;
		if(themeList != null && themeList.Count > 0){
			theThemeList = "&theme=" + string.Join(",", themeList.ToArray());
		}
		string theCharacterList = string.Empty;
		if(characterList != null && characterList.Count > 0){
			theCharacterList = "&character=" + string.Join(",", characterList.ToArray());
		}
		string theLanguageList = string.Empty;
		if(languageList != null && languageList.Count > 0){
			theLanguageList = "&language=" + string.Join(",", languageList.ToArray());
		}
		string theCategoryList = string.Empty;
		if(categoryList != null && categoryList.Count > 0){
			theCategoryList = "&category=" + string.Join(",", categoryList.ToArray());
		}

		string pageQuery = (pageNumber > 0) ? "&page=" + pageNumber.ToString() : string.Empty;
        string itemsQuery = (maxBookItems > 0) ? "&items=" + maxBookItems : string.Empty;
        string countryQuery = (string.IsNullOrEmpty(countryCode)) ? string.Empty : "&country=" + countryCode;
        string url = AmazonRDSManager.URL_COLLECTIONS+"?"+pageQuery+itemsQuery+countryQuery+theType+theAgeRange+theThemeList+theCharacterList+theLanguageList+theCategoryList+lastSearchParameter;
		string finalURL = url.ReplaceFirstOccurrence("?&", "?");

		// Collection queries track their own page number, separate from lastRequestedPageNumber.
		this.lastRequestedCollectionsPageNumber = pageNumber;
		if(UnityEngine.Debug.isDebugBuild){
			Debug.Log(name + " : GetCollectionsData: " + finalURL + ", lastRequestedPageNumber: " + lastRequestedPageNumber);
		}

		Action<DataQueryType, string, System.Action<ProductsPageData>> parseJsonCallBack = (queryType, jsonData, callBack) => {
			ParseCollectionsProductData(dataQueryType, jsonData, callBack);
		};
		return GetDataFromURL<ProductsPageData>(dataQueryType, finalURL, parseJsonCallBack, callBackOnComplete, callBackOnError);
	}

	/// <summary>
	/// Short collections overload: always sends a page number, sends items unless it is negative,
	/// and escapes the search text.
	/// </summary>
	public bool GetCollectionsData(DataQueryType dataQueryType, int pageNumber = 0, int maxBookItems = 0, List<string> categoryList = null, string searchString = "", Action<ProductsPageData> callBackOnComplete = null, Action callBackOnError = null){
		if(UnityEngine.Debug.isDebugBuild && debugEnable){
			Debug.Log(name + " : GetCollectionsData: ");
		}
		if(UnityEngine.Debug.isDebugBuild){
			Debug.Log(name + " : GetCollectionsData: " + dataQueryType.ToString() + " , " + pageNumber.ToString() + " , " + maxBookItems.ToString() + " , " + searchString);
		}
		lastSearchParameter = (string.IsNullOrEmpty(searchString)) ? string.Empty : "&search=" + WWW.EscapeURL(searchString);
		string theCategoryList = string.Empty;
		if(categoryList != null && categoryList.Count > 0){
			theCategoryList = "&category=" + string.Join(",", categoryList.ToArray());
		}
        string countryQuery = (string.IsNullOrEmpty(countryCode)) ? string.Empty : "&country=" + countryCode;
        // As in the short product overload, items=0 is still sent and only a negative value leaves
        // it out.
        string itemsQuery = (maxBookItems >= 0) ? "&items=" + maxBookItems : string.Empty;
		string url = AmazonRDSManager.URL_COLLECTIONS+"?page="+pageNumber.ToString()+itemsQuery+countryQuery+theCategoryList+lastSearchParameter;

		this.lastRequestedCollectionsPageNumber = pageNumber;
		if(UnityEngine.Debug.isDebugBuild){
			Debug.Log(name + " : GetCollectionsData: " + url + ", lastRequestedPageNumber: " + lastRequestedPageNumber);
		}

		Action<DataQueryType, string, System.Action<ProductsPageData>> parseJsonCallBack = (queryType, jsonData, callBack) => {
			ParseCollectionsProductData(dataQueryType, jsonData, callBack);
		};
		return GetDataFromURL<ProductsPageData>(dataQueryType, url, parseJsonCallBack, callBackOnComplete, callBackOnError);
	}

	/// <summary>
	/// Requests every free collection with no page or items parameter.
	/// </summary>
	public bool GetAllFreeCollectionsData(Action<ProductsPageData> callBackOnComplete = null, Action callBackOnError = null){
		if(UnityEngine.Debug.isDebugBuild){
			Debug.Log(name + " : GetAllFreeCollectionsData: ");
		}
        string countryQuery = (string.IsNullOrEmpty(countryCode)) ? string.Empty : "&country=" + countryCode;
		string url = AmazonRDSManager.URL_COLLECTIONS+"?free=true" + countryQuery;

		if(UnityEngine.Debug.isDebugBuild){
			Debug.Log(name + " : GetAllFreeCollectionsData: " + url);
		}

		// Parsed by ParseProductData with the free type, so these entries go into
		// bookDataFreeList, the product dictionaries and newFreePageData.
		Action<DataQueryType, string, System.Action<ProductsPageData>> parseJsonCallBack = (queryType, jsonData, callBack) => {
			ParseProductData(DataQueryType.free, jsonData, callBack);
		};
		return GetDataFromURL<ProductsPageData>(DataQueryType.free, url, parseJsonCallBack, callBackOnComplete, callBackOnError);
	}

	/// <summary>
	/// Collection counterpart of GetNextPageProductsData. It reads nextPageURL from the collection
	/// page data for the type and calls the completion callback with null when there is no further
	/// page.
	/// </summary>
	public bool GetNextPageCollectionsData(DataQueryType dataQueryType, Action<ProductsPageData> callBackOnComplete = null, Action callBackOnError = null){
		if(UnityEngine.Debug.isDebugBuild && debugEnable){
			Debug.Log(name + " : GetNextPageCollectionsData: ");
		}
		
		ProductsPageData productsPageData = GetLastPageCollectionsDataByQueryType(dataQueryType);
		if(productsPageData != null && !string.IsNullOrEmpty(productsPageData.nextPageURL)){
			string foundUrl = (AppBranding.USE_HTTPS) ? productsPageData.nextPageURL.Replace("http://", "https://") : productsPageData.nextPageURL;
			this.lastRequestedCollectionsPageNumber = productsPageData.lastPageIndex + 1;
			if(UnityEngine.Debug.isDebugBuild){
				Debug.Log(name + " : GetNextPageCollectionsData: " + foundUrl + ", lastRequestedCollectionsPageNumber: " + lastRequestedCollectionsPageNumber);
			}

			Action<DataQueryType, string, System.Action<ProductsPageData>> parseJsonCallBack = (queryType, jsonData, callBack) => {
				ParseCollectionsProductData(dataQueryType, jsonData, callBack);
			};
			return GetDataFromURL<ProductsPageData>(dataQueryType, foundUrl, parseJsonCallBack, callBackOnComplete, callBackOnError);
		} else {
			if(UnityEngine.Debug.isDebugBuild && debugEnable){
				Debug.Log(name + " : GetNextPageCollectionsData: NO MORE COLLECTION DATA");
			}
			if(callBackOnComplete != null){
				callBackOnComplete.Invoke(null);
			}
		}
		return false;
	}
	#endregion
	#region PUBLIC_PRODUCT_ID_QUEUE_HANDLING

	/// <summary>
	/// A request needs a positive id or a non-empty store id; otherwise it is dropped without
	/// calling its callback. Requests are only queued here and sent later by
	/// ProcessProductIDRequestList.
	/// </summary>
	public void AddToProductIDRequestQueue(int productID, string appStoreID, string parentCollectionAppStoreID, Action<BookShopData> callBackOnComplete = null, bool isCollection = false){
		if(productID > 0 || !string.IsNullOrEmpty(appStoreID)){
			RequestProductIDWithCallback request = new RequestProductIDWithCallback();
			request.productID = productID;
			request.appStoreID = appStoreID;
			request.parentCollectionAppStoreID = parentCollectionAppStoreID;
			request.callBackOnComplete = callBackOnComplete;
			request.isCollection = isCollection;
			this.productRequestList.Add(request);
		}
	}
	/// <summary>
	/// Runs for the lifetime of the component and sends at most one queued request per frame. It
	/// waits while offline or while another fetch is running, because GetDataFromURL would not
	/// start a second fetch.
	/// </summary>
	IEnumerator ProcessProductIDRequestList(){
		do{
			// The request is taken only when connected and idle, so it is not removed from the
			// queue while it cannot be sent.
			if(ServerUtils.IsConnectedToInternet() && !gettingJSONData && productRequestList != null && productRequestList.Count > 0){
				int productID = productRequestList[0].productID;
				string appStoreID = productRequestList[0].appStoreID;
				// Treated as a collection when the request says so or when the lowercased store id
				// contains "_collection_"; for example, an id such as "x_Collection_1" is routed
				// to the collections endpoint.
				bool isCollection = productRequestList[0].isCollection || (!string.IsNullOrEmpty(appStoreID) && appStoreID.ToLower().Contains("_collection_"));
				string parentCollectionAppStoreID = productRequestList[0].parentCollectionAppStoreID;
				Action<BookShopData> callBackOnComplete = productRequestList[0].callBackOnComplete;
				// Removed before dispatch, so a request that fails later is not retried from the
				// queue.
				productRequestList.RemoveAt(0);
				// A store id takes priority over a numeric id. A numeric id is used only when the
				// store id is empty.
				if(!string.IsNullOrEmpty(appStoreID)){
					if(isCollection){
						GetCollectionByAppStoreID(appStoreID, callBackOnComplete);
					} else {
						GetProductByAppStoreID(appStoreID, callBackOnComplete);
					}
				} else if(productID > 0){
					if(isCollection){
						GetCollectionByID(productID, callBackOnComplete);
					} else {
						GetProductByID(productID, parentCollectionAppStoreID, callBackOnComplete);
					}
				}
			}
			// Yields one frame between checks, which also spaces queued requests at least a frame
			// apart.
			yield return null;
		} while(processProductIDRequestList);
	}

	/// <summary>
	/// Checks the free product list first, then the free collection list, comparing store ids
	/// exactly, including case.
	/// </summary>
	public bool IsProductFree(string appStoreID){
		bool isFree = false;
		int freeIndex = bookDataFreeList.FindIndex(bookData => bookData.appStoreID.Equals(appStoreID));
		if(freeIndex >= 0){
			isFree = true;
		}
		if(!isFree){
			freeIndex = bookDataFreeCollectionsList.FindIndex(bookData => bookData.appStoreID.Equals(appStoreID));
			if(freeIndex >= 0){
				isFree = true;
			}
		}
		return isFree;
	}

	/// <summary>
	/// Determines whether this storeID is a product or collection, and loads the relevant cached instance of it.
	/// </summary>
	/// <returns><c>true</c> if the cache has a cached object for this appStoreID; otherwise, <c>false</c>.</returns>
	/// <param name="appStoreID">App store I.</param>
	/// <param name="isCollection">If set to <c>true</c> is collection.</param>
	/// <param name="bookData">Book data.</param>
	public bool IsACollection(string appStoreID, out bool isCollection, out BookShopData bookData){
		// Looks the id up case-insensitively in the collection cache, then in the product cache,
		// and takes isCollection from the cached record. It returns true only when a cached record
		// was found.
		isCollection = false;
		bookData = null;
		bool productFound = false;
		string appstoreIDLower = appStoreID.ToLower();
		if(refCollectionByAppStoreIDLowerCase.ContainsKey(appstoreIDLower)){
			bookData = refCollectionByAppStoreIDLowerCase[appstoreIDLower];
			isCollection = bookData.IsCollection();
			productFound = true;
		} else if(refBookShopDataByAppStoreIDLowerCase.ContainsKey(appstoreIDLower)){
			bookData = refBookShopDataByAppStoreIDLowerCase[appstoreIDLower];
			isCollection = bookData.IsCollection();
			productFound = true;
		} else {
			// With nothing cached, the answer comes from the id text alone, and this test is
			// case-sensitive, unlike the queue's lowercase test.
			isCollection = appStoreID.Contains("_collection_");
		}
		return productFound;
	}
	#endregion
	#region PUBLIC_COLLECTIONS

	/// <summary>
	/// Shorthand that fetches a collection by numeric id into the global lists.
	/// </summary>
	public bool GetCollectionByID(int bookID, Action<BookShopData> callBackOnComplete = null){
		return GetCollectionByID(bookID, DataQueryType.global, callBackOnComplete);
	}
	/// <summary>
	/// Fetches one collection by numeric id. The result is added to the collection caches and lists
	/// for the given query type and passed to the callback; no error callback is passed, so a
	/// failed request reaches the parser with no data.
	/// </summary>
	public bool GetCollectionByID(int bookID, DataQueryType dataQueryType = DataQueryType.global, Action<BookShopData> callBackOnComplete = null){
		string url = AmazonRDSManager.URL_COLLECTIONS+"/"+bookID.ToString();
		this.lastRequestedCollectionsBookID = bookID;
		if(UnityEngine.Debug.isDebugBuild && debugEnable){
			Debug.Log(name + " : GetCollectionByID: lastRequestedCollectionsBookID: " + lastRequestedCollectionsBookID);
		}

		Action<DataQueryType, string, System.Action<BookShopData>> parseJsonCallBack = (dataType, jsonData, callBack) => {
			ParseCollectionData(dataQueryType, jsonData, callBack);
		};
		return GetDataFromURL<BookShopData>(dataQueryType, url, parseJsonCallBack, callBackOnComplete);
	}

	public bool GetCollectionByAppStoreID(string appStoreID, Action<BookShopData> callBackOnComplete = null){
		return GetCollectionByAppStoreID(appStoreID, DataQueryType.global, callBackOnComplete);
	}
	/// <summary>
	/// Fetches one collection by store id, which is appended to the "/appstore/" path as given.
	/// </summary>
	public bool GetCollectionByAppStoreID(string appStoreID, DataQueryType dataQueryType = DataQueryType.global, Action<BookShopData> callBackOnComplete = null){
		string url = AmazonRDSManager.URL_COLLECTIONS+"/appstore/"+appStoreID;
		this.lastRequestedCollectionAppStoreID = appStoreID;
		if(UnityEngine.Debug.isDebugBuild && debugEnable){
			Debug.Log(name + " : GetCollectionByAppStoreID: lastRequestedCollectionAppStoreID: " + lastRequestedCollectionAppStoreID);
		}
		
		Action<DataQueryType, string, System.Action<BookShopData>> parseJsonCallBack = (dataType, jsonData, callBack) => {
			ParseCollectionData(dataQueryType, jsonData, callBack);
		};
		return GetDataFromURL<BookShopData>(dataQueryType, url, parseJsonCallBack, callBackOnComplete);
	}

	#endregion
	#region PUBLIC_PRODUCTS

	/// <summary>
	/// Fetches a product that belongs to a collection. ParseCollectionRelatedBookData stamps the
	/// parent collection's store id on the result before caching it in the global product data.
	/// </summary>
	public bool GetProductByID(int productID, string collectionParentAppStoreID, Action<BookShopData> callBackOnComplete = null){
		string url = AmazonRDSManager.URL_PRODUCTS+"/"+productID.ToString();
		this.lastRequestedBookID = productID;
		if(UnityEngine.Debug.isDebugBuild && debugEnable){
			Debug.Log(name + " : GetProductByID: lastRequestedBookID: " + lastRequestedBookID);
		}

		// The collection id argument supplied by the poll coroutine is ignored in favour of the
		// captured collectionParentAppStoreID; both carry the same value.
		Action<string, DataQueryType, string, System.Action<BookShopData>> parseJsonCallBack = (collectionAppStoreID, dataType, jsonData, callBack) => {
			ParseCollectionRelatedBookData(collectionParentAppStoreID, DataQueryType.global, jsonData, callBack);
		};
		return GetCollectionRelatedDataFromURL<BookShopData>(collectionParentAppStoreID, DataQueryType.global, url, parseJsonCallBack, callBackOnComplete);
	}

	public bool GetProductByID(int productID, Action<BookShopData> callBackOnComplete = null){
		return GetProductByID(productID, DataQueryType.global, callBackOnComplete);
	}
	/// <summary>
	/// Fetches one product by numeric id and caches it under the given query type, passing the
	/// parsed record to the callback.
	/// </summary>
	public bool GetProductByID(int productID, DataQueryType dataQueryType = DataQueryType.global, Action<BookShopData> callBackOnComplete = null){
		string url = AmazonRDSManager.URL_PRODUCTS+"/"+productID.ToString();
		this.lastRequestedBookID = productID;
		if(UnityEngine.Debug.isDebugBuild && debugEnable){
			Debug.Log(name + " : GetProductByID: lastRequestedBookID: " + lastRequestedBookID);
		}

		Action<DataQueryType, string, System.Action<BookShopData>> parseJsonCallBack = (dataType, jsonData, callBack) => {
			ParseBookData(dataQueryType, jsonData, callBack);
		};
		return GetDataFromURL<BookShopData>(dataQueryType, url, parseJsonCallBack, callBackOnComplete);
	}

	public bool GetProductByAppStoreID(string appStoreID, Action<BookShopData> callBackOnComplete = null){
		return GetProductByAppStoreID(appStoreID, DataQueryType.global, callBackOnComplete);
	}
	/// <summary>
	/// Fetches one product by store id. The two-argument overload above routes here with the global
	/// type.
	/// </summary>
	public bool GetProductByAppStoreID(string appStoreID, DataQueryType dataQueryType, Action<BookShopData> callBackOnComplete = null){
		string url = AmazonRDSManager.URL_PRODUCTS+"/appstore/"+appStoreID;
		this.lastRequestedBookAppStoreID = appStoreID;
		if(UnityEngine.Debug.isDebugBuild && debugEnable){
			Debug.Log(name + " : GetProductByAppStoreID: lastRequestedBookAppStoreID: " + lastRequestedBookAppStoreID);
		}

		Action<DataQueryType, string, System.Action<BookShopData>> parseJsonCallBack = (dataType, jsonData, callBack) => {
			ParseBookData(dataQueryType, jsonData, callBack);
		};
		return GetDataFromURL<BookShopData>(dataQueryType, url, parseJsonCallBack, callBackOnComplete);
	}
	#endregion
	#region PUBLIC_PRODUCTS_LOCAL_CACHE

	/// <summary>
	/// Reads only the local cache and returns null when the id has not been parsed yet; it sends no
	/// request.
	/// </summary>
	public BookShopData GetBookDataByProductIDFromCache(int productID){
		if(refBookShopDataByBookID.ContainsKey(productID)){
			return refBookShopDataByBookID[productID];
		}
		return null;
	}

	/// <summary>
	/// Ids containing "_collection_" are tried in the collection cache first. Any id not found
	/// there falls back to the product cache, so a collection cached as a product is still found.
	/// </summary>
	public BookShopData GetBookDataByAppStoreIDFromCache(string appStoreID){
		string appStoreIDLower = appStoreID.ToLower();
		BookShopData bookShopData = null;
		bool isCollection = appStoreIDLower.Contains("_collection_");
		if(isCollection){
			bookShopData = GetCollectionByAppStoreIDFromCache(appStoreID);
		} 
		if(bookShopData == null && refBookShopDataByAppStoreIDLowerCase.ContainsKey(appStoreIDLower)){
			bookShopData = refBookShopDataByAppStoreIDLowerCase[appStoreIDLower];
		}
		return bookShopData;
	}
	#endregion

	#region PUBLIC_COLLECTIONS_LOCAL_CACHE

	public BookShopData GetCollectionByIDFromCache(int productID){
		if(refCollectionByID.ContainsKey(productID)){
			return refCollectionByID[productID];
		}
		return null;
	}

	/// <summary>
	/// Case-insensitive lookup in the collection cache, returning null when the id is not cached.
	/// </summary>
	public BookShopData GetCollectionByAppStoreIDFromCache(string appStoreID){
		string appStoreIDLower = appStoreID.ToLower();
		if(refCollectionByAppStoreIDLowerCase.ContainsKey(appStoreIDLower)){
			return refCollectionByAppStoreIDLowerCase[appStoreIDLower];
		}
		return null;
	}
	#endregion

	#region PUBLIC_REGISTERED_PURCHASES
	/// <summary>
	/// Needs a session token from UserEntityManager. Without one only the error callback runs, and
	/// while a poll is already running the call is ignored.
	/// </summary>
	public void GetRegisteredPurchases(Action callBackOnComplete = null, Action callBackOnError = null){
		if(UnityEngine.Debug.isDebugBuild){
			Debug.Log(name + " : GetRegisteredPurchases: ");
		}
		if(UserEntityManager.Instance.HasSessionToken()){
			if(!pollGetPurchases){
				StartCoroutine(PollGetRegisteredPurchases(UserEntityManager.Instance.SessionToken, callBackOnComplete, callBackOnError));
			}
		} else {
			if(UnityEngine.Debug.isDebugBuild){ Debug.LogWarning(name + " : GetRegisteredPurchases: NO VALID SESSION TOKEN"); }
			if(callBackOnError != null){ callBackOnError.Invoke(); }
		}
	}

	/// <summary>
	/// Fetches the purchases list with the session token header, then passes the body to
	/// ParseRegisteredPurchasesData before the completion callback runs. The guard flag is cleared
	/// at the end whatever the outcome.
	/// </summary>
	IEnumerator PollGetRegisteredPurchases(string token, Action callBackOnComplete, Action callBackOnError){
		if(!pollGetPurchases){
			pollGetPurchases = true;
			if(UnityEngine.Debug.isDebugBuild){ Debug.Log(name + ": PollGetRegisteredPurchases: URL_PURCHASES: " + URL_GET_REGISTERED_PURCHASES); }

			UnityWebRequest www = UnityWebRequest.Get(URL_GET_REGISTERED_PURCHASES);
			www.SetRequestHeader ("token", token);
			yield return www.Send();

			if(www.isError) {
			   	if(UnityEngine.Debug.isDebugBuild){ Debug.Log(name + ": PollGetRegisteredPurchases: error: " + www.error); }
				if(callBackOnError != null){ callBackOnError.Invoke (); }
			} else {
			    // Show results as text
			   	if(UnityEngine.Debug.isDebugBuild){ Debug.Log(name + ": PollGetRegisteredPurchases: responseCode: " + www.responseCode); }
			    string results = www.downloadHandler.text;
				if(UnityEngine.Debug.isDebugBuild){ Debug.Log(name + ": PollGetRegisteredPurchases: results: " + results); }

				// Caches the parsed purchases before the completion callback runs, so the callback
				// can read the purchase lists straight away.
				ParseRegisteredPurchasesData(results);
				if(callBackOnComplete != null){ callBackOnComplete.Invoke (); }
			}
			if(www != null){
				www.Dispose();
				www = null;
			}
			pollGetPurchases = false;
		}
	}
	#endregion
	#region PUBLIC_REGISTER_PURCHASE
	/// <summary>
	/// With a receipt the purchase goes to the receipt endpoint. Without one, the id goes to the
	/// redeem endpoint as a one-item collection or product list. Both paths need a session token,
	/// and without one only the error callback runs.
	/// </summary>
	public void RegisterPurchase(string appStoreID, string receipt, Action callBackOnComplete = null, Action callBackOnError = null){
		if(UnityEngine.Debug.isDebugBuild){
			Debug.Log(name + " : RegisterPurchase: appStoreID: " + appStoreID + " ,receipt: " + receipt);
		}
		if(UserEntityManager.Instance.HasSessionToken()){
			if(!string.IsNullOrEmpty(receipt)){//IAP Store Purchase
				StartCoroutine(PollRegisterPurchase(appStoreID, receipt, UserEntityManager.Instance.SessionToken, callBackOnComplete, callBackOnError));
			} else {
				List<string> collectionList = new List<string>();
				List<string> productList = new List<string>();
				// The split uses the lowercased id: "_collection_" ids go in the collections list
				// and all others in the products list.
				if(appStoreID.ToLower().Contains("_collection_")){
					collectionList.Add(appStoreID);
				} else {
					productList.Add(appStoreID);
				}
				StartCoroutine(PollRegisterAcquiredProducts(collectionList, productList, UserEntityManager.Instance.SessionToken, callBackOnComplete, callBackOnError));
			}
		} else {
			if(UnityEngine.Debug.isDebugBuild){ Debug.LogWarning(name + " : RegisterPurchase: can not register - user not logged in..."); }
			if(callBackOnError != null){ callBackOnError.Invoke(); }
		}
	}
	/// <summary>
	/// Posts a form with the item id, a store number and the receipt, sending the session token as
	/// a header.
	/// </summary>
	IEnumerator PollRegisterPurchase(string appStoreID, string receipt, string token, Action callBackOnComplete, Action callBackOnError){
		if(UnityEngine.Debug.isDebugBuild){ Debug.Log(name + ": PollRegisterPurchase: URL_REGISTER_STORE_PURCHASE: " + URL_REGISTER_PURCHASE + " , appStoreID: " + appStoreID); }
		if(UnityEngine.Debug.isDebugBuild){ Debug.Log(name + ": PollRegisterPurchase: receipt: " + receipt);}

		WWWForm form = new WWWForm();
		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers.Add("token", token);

		// store is 2 when a receipt is present and 0 otherwise, and the receipt field is added
		// only when present; RegisterPurchase only calls this with a receipt.
		int store = 2;
		form.AddField("item", appStoreID);
		bool receiptValid = !string.IsNullOrEmpty(receipt);
		if(!receiptValid){ store = 0; }
		form.AddField("store", store);
		if(receiptValid){ form.AddField("receipt", receipt); }

		// Passing a body to WWW makes it a POST request, sent with the token header.
		WWW www = new WWW(URL_REGISTER_PURCHASE, form.data, headers);
		yield return www;
		string requestedData = www.text;
		ErrorJSONReport returnedStatus = new ErrorJSONReport();
		bool success = false;
		// Success means only that WWW reported no error. The response body is logged but not
		// parsed.
		if(www.error == null){
			if(UnityEngine.Debug.isDebugBuild){ Debug.Log(name + ": PollRegisterPurchase: request success: " + requestedData); }
			success = true;
		} else {
			if(UnityEngine.Debug.isDebugBuild){ Debug.Log(name + ": PollRegisterPurchase: request data: " + requestedData); }
			if(UnityEngine.Debug.isDebugBuild){ Debug.Log(name + ": PollRegisterPurchase: request error: " + www.error); }
			returnedStatus.status = www.error;
		}
		if(!success){
			if(callBackOnError != null){ callBackOnError.Invoke(); }
		} else {
			if(callBackOnComplete != null){ callBackOnComplete.Invoke(); }
		}
		if(www != null){
			www.Dispose();
			www = null;
		}
	}

	/// <summary>
	/// Starts a pass that gathers every downloaded, purchased and collection-purchased id and sends
	/// them to the redeem endpoint. Overlapping calls are ignored while a pass runs.
	/// </summary>
	public void RegisterAllPurchases(){
		if(UnityEngine.Debug.isDebugBuild){
			Debug.Log(name + " : RegisterAllPurchases: ");
		}
		if(!registeringAllPurchases){
			StartCoroutine(PollRegisterAllPurchases());
		}
	}
	/// <summary>
	/// Everything before the final yield runs in the same frame StartCoroutine is called. The flag
	/// is reset right after RegisterAcquiredProducts starts its own upload coroutine, not after
	/// that upload ends.
	/// </summary>
	IEnumerator PollRegisterAllPurchases(){
		if(!registeringAllPurchases){
			registeringAllPurchases = true;
			List<BookShopData> allBookPurchases = new List<BookShopData>();
			List<BookShopData> allCollectionPurchases = new List<BookShopData>();
			List<DownloadedBookEntity> allDownloadedEntities = BookDownloadManager.Instance.GetDownloadedBookEntitiesList();
			List<AcquiredProducts> acquiredProductsList = new List<AcquiredProducts>();
			allAcquiredProducts.Clear();
			allAcquiredCollections.Clear();
			// Reads the purchase lists filled by the last GetRegisteredPurchases, so that call
			// must have completed for earlier purchases to be included.
			GetBookDataList(DataQueryType.purchases, ref allBookPurchases);
			GetCollectionsBookDataList(DataQueryType.purchases, ref allCollectionPurchases);

			// Downloaded entities are split by "_collection_" (lowercased). Each store id is added
			// once, compared by exact string.
			for(int i = 0; i < allDownloadedEntities.Count; i++){
				string storeID = allDownloadedEntities[i].id;
				if(!string.IsNullOrEmpty(storeID)){
					AcquiredProducts entry = new AcquiredProducts();
					entry.appStoreID = storeID;
					entry.receipt = IAPManager.Instance.GetProductReceipt(storeID);
					acquiredProductsList.Add(entry);
					string testString = storeID;
					if(storeID.ToLower().Contains("_collection_")){
						if(!allAcquiredCollections.Contains(testString)){
							allAcquiredCollections.Add(testString);
						}
					} else {
						if(!allAcquiredProducts.Contains(testString)){
							allAcquiredProducts.Add(testString);
						}
					}
				}
			}
			// Everything in the purchased-books list counts as a product.
			for(int i = 0; i < allBookPurchases.Count; i++){
				string storeID = allBookPurchases[i].appStoreID;
				if(!string.IsNullOrEmpty(storeID)){
					AcquiredProducts entry = new AcquiredProducts();
					entry.appStoreID = storeID;
					entry.receipt = IAPManager.Instance.GetProductReceipt(storeID);
					acquiredProductsList.Add(entry);
					string testString = storeID;
					if(!allAcquiredProducts.Contains(testString)){
						allAcquiredProducts.Add(testString);
					}
				}
			}
			// Everything in the purchased-collections list counts as a collection.
			for(int i = 0; i < allCollectionPurchases.Count; i++){
				string storeID = allCollectionPurchases[i].appStoreID;
				if(!string.IsNullOrEmpty(storeID)){
					AcquiredProducts entry = new AcquiredProducts();
					entry.appStoreID = storeID;
					entry.receipt = IAPManager.Instance.GetProductReceipt(storeID);
					acquiredProductsList.Add(entry);
					string testString = storeID;
					if(!allAcquiredCollections.Contains(testString)){
						allAcquiredCollections.Add(testString);
					}
				}
			}

			// The two shared lists are passed by reference. The upload coroutine turns them into
			// arrays before its first yield, so clearing them in a later pass does not change a
			// body already built.
			RegisterAcquiredProducts(allAcquiredCollections, allAcquiredProducts);
			registeringAllPurchases = false;
			yield return null;
		}
	}
	/// <summary>
	/// Needs a session token and calls the error callback without one.
	/// </summary>
	void RegisterFreePurchase(string appStoreID, Action callBackOnComplete = null, Action callBackOnError = null){
		if(UnityEngine.Debug.isDebugBuild){
			Debug.Log(name + " : RegisterFreePurchase: appStoreID: " + appStoreID );
		}
		if(UserEntityManager.Instance.HasSessionToken()){
			StartCoroutine(PollRegisterFreePurchase(appStoreID, UserEntityManager.Instance.SessionToken, callBackOnComplete, callBackOnError));
		} else {
			if(UnityEngine.Debug.isDebugBuild){ Debug.LogWarning(name + " : RegisterStorePurchase: can not register - user not logged in..."); }
			if(callBackOnError != null){ callBackOnError.Invoke(); }
		}
	}
	/// <summary>
	/// Posts only the item id as a form, with the session token header. Any response without a WWW
	/// error counts as success.
	/// </summary>
	IEnumerator PollRegisterFreePurchase(string appStoreID, string token, Action callBackOnComplete, Action callBackOnError){
		if(UnityEngine.Debug.isDebugBuild){ Debug.Log(name + ": PollRegisterFreePurchase: URL_REGISTER_FREE_PURCHASE: " + URL_REGISTER_FREE_PURCHASE); }

		WWWForm form = new WWWForm();
		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers.Add("token", token);
		form.AddField("item", appStoreID);
		if(UnityEngine.Debug.isDebugBuild){ Debug.Log(name + ": PollRegisterFreePurchase: headers: " + headers); }

		WWW www = new WWW(URL_REGISTER_FREE_PURCHASE, form.data, headers);
		yield return www;
		string requestedData = www.text;
		ErrorJSONReport returnedStatus = new ErrorJSONReport();
		bool success = false;
		if(www.error == null){
			if(UnityEngine.Debug.isDebugBuild){ Debug.Log(name + ": PollRegisterFreePurchase: request success: " + requestedData); }
			success = true;
		} else {
			if(UnityEngine.Debug.isDebugBuild){ Debug.Log(name + ": PollRegisterFreePurchase: request data: " + requestedData); }
			if(UnityEngine.Debug.isDebugBuild){ Debug.Log(name + ": PollRegisterFreePurchase: request error: " + www.error); }
			returnedStatus.status = www.error;
		}
		if(!success){
			if(callBackOnError != null){ callBackOnError.Invoke(); }
		} else {
			if(callBackOnComplete != null){ callBackOnComplete.Invoke(); }
		}
		if(www != null){
			www.Dispose();
			www = null;
		}
	}

	/// <summary>
	/// Sends collection and product id lists to the redeem endpoint when a session token exists;
	/// otherwise only the error callback runs.
	/// </summary>
	public void RegisterAcquiredProducts(List<string> collectionList, List<string> productList, Action callBackOnComplete = null, Action callBackOnError = null){
		if(UnityEngine.Debug.isDebugBuild){
			Debug.Log(name + " : RegisterAllAcquiredProducts: collectionList.Count: " + collectionList.Count + " ," + "productList.Count: " + productList.Count);
		}
		if(UserEntityManager.Instance.HasSessionToken()){
			StartCoroutine(PollRegisterAcquiredProducts(collectionList, productList, UserEntityManager.Instance.SessionToken, callBackOnComplete, callBackOnError));
		} else {
			if(UnityEngine.Debug.isDebugBuild){ Debug.LogWarning(name + " : RegisterAllAcquiredProducts: can not register - user not logged in..."); }
			if(callBackOnError != null){ callBackOnError.Invoke(); }
		}
	}
	/// <summary>
	/// Serializes the two lists into the RedeemJSon shape and posts the result as UTF-8 with a JSON
	/// content type and the token header.
	/// </summary>
	IEnumerator PollRegisterAcquiredProducts(List<string> collectionList, List<string> productList, string token, Action callBackOnComplete, Action callBackOnError){
		if(UnityEngine.Debug.isDebugBuild){ Debug.Log(name + ": PollRegisterAcquiredProducts: URL_REGISTER_ACQUIRED_PRODUCTS: " + URL_REGISTER_ACQUIRED_PRODUCTS); }

		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers.Add("token", token);
		string jsonString = JsonUtility.ToJson(new RedeemJSon{ collections = collectionList.ToArray(), products = productList.ToArray() });
		headers.Add("Content-Type", "application/json");
		var encodedJSONAsBytes = System.Text.Encoding.UTF8.GetBytes(jsonString);

		if(UnityEngine.Debug.isDebugBuild){ Debug.Log(name + ": PollRegisterAcquiredProducts: jsonString: " + jsonString); }
		if(UnityEngine.Debug.isDebugBuild){ Debug.Log(name + ": PollRegisterAcquiredProducts: headers: " + headers); }

		// Passing a byte body makes WWW send a POST request. The custom Content-Type header
		// replaces the default form encoding.
		WWW www = new WWW(URL_REGISTER_ACQUIRED_PRODUCTS, encodedJSONAsBytes, headers);
		yield return www;
		string requestedData = www.text;
		ErrorJSONReport returnedStatus = new ErrorJSONReport();
		bool success = false;
		if(www.error == null){
			if(UnityEngine.Debug.isDebugBuild){ Debug.Log(name + ": PollRegisterAcquiredProducts: request success: " + requestedData); }
			success = true;
		} else {
			if(UnityEngine.Debug.isDebugBuild){ Debug.Log(name + ": PollRegisterAcquiredProducts: request data: " + requestedData); }
			if(UnityEngine.Debug.isDebugBuild){ Debug.Log(name + ": PollRegisterAcquiredProducts: request error: " + www.error); }
			returnedStatus.status = www.error;
		}
		if(!success){
			if(callBackOnError != null){ callBackOnError.Invoke(); }
		} else {
			if(callBackOnComplete != null){ callBackOnComplete.Invoke(); }
		}
		if(www != null){
			www.Dispose();
			www = null;
		}
	}
	#endregion

	#region PUBLIC_FEATURED
	/// <summary>
	/// Fetches the featured array and stores it in featuredData through ParseFeaturedData, then
	/// passes it to the callback.
	/// </summary>
	public bool GetFeatured(Action<Featured[]> callBackOnComplete = null, Action callBackOnError = null){
		if(UnityEngine.Debug.isDebugBuild && debugEnable){
			Debug.Log(name + " : GetFeatured: ");
		}

		string url = AmazonRDSManager.URL_FEATURED;
		DataQueryType dataQueryType = DataQueryType.featured;
		Action<DataQueryType, string, System.Action<Featured[]>> parseJsonCallBack = (queryType, jsonData, callBack) => {
			ParseFeaturedData(dataQueryType, jsonData, callBack);
		};
		return GetDataFromURL<Featured[]>(dataQueryType, url, parseJsonCallBack, callBackOnComplete, callBackOnError);
	}
	/// <summary>
	/// Returns null for an index at or past the end of the featured array.
	/// </summary>
	public Featured GetRetrievedFeaturedData(int index){
		if(featuredData.Length > index){
			return featuredData[index];
		}
		return null;
	}
	#endregion
	#region PUBLIC_UTILITY_FUNCTIONS

	/// <summary>
	/// Gets the last page data by query type.
	/// </summary>
	/// <returns>The last page data by query type.</returns>
	/// <param name="dataQueryType">Data query type.</param>
	private ProductsPageData GetLastPageDataByQueryType(DataQueryType dataQueryType){
		// Maps a product query type to its page-data object. Types not listed, such as purchases
		// or featured, return null.
		if(UnityEngine.Debug.isDebugBuild && debugEnable){
			Debug.Log(name + " : GetLastPageDataByQueryType: " + dataQueryType.ToString() );
		}
		ProductsPageData productsPageData = null;
		switch(dataQueryType){
		case DataQueryType.global : productsPageData = newGenericPageData;
			break;
		case DataQueryType.popular : productsPageData = newPopularPageData;
			break;
		case DataQueryType.searchWord : productsPageData = newSearchWordPageData;
                break;
        case DataQueryType.category: productsPageData = newCategoryPageData;
                break;
		case DataQueryType.free : productsPageData = newFreePageData;
			break;
		case DataQueryType.allBooks : productsPageData = newAllBooksPageData;
			break;
		}
		return productsPageData;
	}

    /// <summary>
    /// Gets the last page data by query type.
    /// </summary>
    /// <returns>The last page data by query type.</returns>
    /// <param name="dataQueryType">Data query type.</param>
    private ProductsPageData GetLastPageCollectionsDataByQueryType(DataQueryType dataQueryType)
    {
        // Same mapping for collection page data; unlisted types return null.
        if (UnityEngine.Debug.isDebugBuild && debugEnable)
        {
            Debug.Log(name + " : GetLastPageCollectionsDataByQueryType: " + dataQueryType.ToString());
        }
        ProductsPageData productsPageData = null;
        switch (dataQueryType)
        {
	        case DataQueryType.global : productsPageData = newGenericCollectionsPageData;
	            break;
	        case DataQueryType.popular : productsPageData = newPopularCollectionsPageData;
	            break;
	        case DataQueryType.searchWord : productsPageData = newSearchWordCollectionsPageData;
               break;
            case DataQueryType.category: productsPageData = newCategoryCollectionsPageData;
                break;
			case DataQueryType.free : productsPageData = newFreeCollectionsPageData;
				break;
			case DataQueryType.allBooks : productsPageData = newAllBooksCollectionsPageData;
				break;
        }
        return productsPageData;
    }

	/// <summary>
	/// Empties the list for one query type and releases its spare capacity. The lookup dictionaries
	/// and the global position map keep their entries.
	/// </summary>
	public void ClearBookDataList(DataQueryType dataQueryType){
		if(UnityEngine.Debug.isDebugBuild){
			Debug.Log(name + " : ClearBookDataList: " + dataQueryType.ToString());
		}
		switch(dataQueryType){
		case DataQueryType.global :
			this.bookDataGlobalList.Clear();
			this.bookDataGlobalList.TrimExcess();
			break;
		case DataQueryType.popular :
			this.bookDataPopularList.Clear();
			this.bookDataPopularList.TrimExcess();
			break;
		case DataQueryType.searchWord :
			this.bookDataSearchWordList.Clear();
			this.bookDataSearchWordList.TrimExcess();
			break;
		case DataQueryType.category :
			this.bookDataCategoryList.Clear();
			this.bookDataCategoryList.TrimExcess();
			break;
		case DataQueryType.free :
			this.bookDataFreeList.Clear();
			this.bookDataFreeList.TrimExcess();
			break;
		case DataQueryType.allBooks :
			this.bookDataAllBooksList.Clear();
			this.bookDataAllBooksList.TrimExcess();
			break;
		case DataQueryType.purchases :
			this.bookDataRegisteredPurchasesList.Clear();
			this.bookDataRegisteredPurchasesList.TrimExcess();
			break;
		}
	}
	/// <summary>
	/// Points dataList at the live list for the type, so additions made through it change the
	/// stored list. For unlisted types dataList keeps whatever the caller passed in, and the method
	/// returns true only if that is non-null.
	/// </summary>
	public bool GetBookDataList(DataQueryType dataQueryType, ref List<BookShopData> dataList){
		switch(dataQueryType){
		case DataQueryType.global : dataList = bookDataGlobalList;
			break;
		case DataQueryType.popular : dataList = bookDataPopularList;
			break;
		case DataQueryType.searchWord : dataList = bookDataSearchWordList;
			break;
		case DataQueryType.category : dataList = bookDataCategoryList;
			break;
		case DataQueryType.free : dataList = bookDataFreeList;
			break;
		case DataQueryType.allBooks : dataList = bookDataAllBooksList;
			break;
		case DataQueryType.purchases : dataList = bookDataRegisteredPurchasesList;
			break;
		}
		// AddToBookDictionaries passes null in, so for a type such as featured this returns false
		// and nothing is added to a list.
		return (dataList != null);
	}

	/// <summary>
	/// Collection version of ClearBookDataList. It also keeps the collection dictionaries and the
	/// position map.
	/// </summary>
	public void ClearBookDataCollectionsList(DataQueryType dataQueryType){
		if(UnityEngine.Debug.isDebugBuild){
			Debug.Log(name + " : ClearBookDataCollectionsList: " + dataQueryType.ToString());
		}
		switch(dataQueryType){
		case DataQueryType.global :
			this.bookDataGlobalCollectionsList.Clear();
			this.bookDataGlobalCollectionsList.TrimExcess();
			break;
		case DataQueryType.popular :
			this.bookDataPopularCollectionsList.Clear();
			this.bookDataPopularCollectionsList.TrimExcess();
			break;
		case DataQueryType.searchWord :
			this.bookDataSearchWordCollectionsList.Clear();
			this.bookDataSearchWordCollectionsList.TrimExcess();
			break;
		case DataQueryType.category :
			this.bookDataCategoryCollectionsList.Clear();
			this.bookDataCategoryCollectionsList.TrimExcess();
			break;
		case DataQueryType.free :
			this.bookDataFreeCollectionsList.Clear();
			this.bookDataFreeCollectionsList.TrimExcess();
			break;
		case DataQueryType.allBooks :
			this.bookDataAllBooksCollectionsList.Clear();
			this.bookDataAllBooksCollectionsList.TrimExcess();
			break;
		case DataQueryType.purchases :
			this.bookDataRegisteredPurchasesCollectionsList.Clear();
			this.bookDataRegisteredPurchasesCollectionsList.TrimExcess();
			break;
		}
	}
	/// <summary>
	/// Unlike GetBookDataList, this clears dataList first, so unlisted types always return false.
	/// </summary>
	public bool GetCollectionsBookDataList(DataQueryType dataQueryType, ref List<BookShopData> dataList){
		dataList = null;
		switch(dataQueryType){
		case DataQueryType.global : dataList = bookDataGlobalCollectionsList;
			break;
		case DataQueryType.popular : dataList = bookDataPopularCollectionsList;
			break;
		case DataQueryType.searchWord : dataList = bookDataSearchWordCollectionsList;
			break;
		case DataQueryType.category : dataList = bookDataCategoryCollectionsList;
			break;
		case DataQueryType.free : dataList = bookDataFreeCollectionsList;
			break;
		case DataQueryType.allBooks : dataList = bookDataAllBooksCollectionsList;
			break;
		case DataQueryType.purchases : dataList = bookDataRegisteredPurchasesCollectionsList;
			break;
		}
		return (dataList != null);
	}

	/// <summary>
	/// Adds the product and collection counts for one type, for example 30 popular books and 5
	/// popular collections give 35.
	/// </summary>
	public int GetSizeOfDataList(DataQueryType dataQueryType){
		return GetSizeOfBookDataList(dataQueryType) + GetSizeOfCollectionsBookDataList(dataQueryType);
	}

	/// <summary>
	/// Unlisted types count as zero.
	/// </summary>
	public int GetSizeOfBookDataList(DataQueryType dataQueryType){
		int dataSize = 0;
		switch(dataQueryType){
		case DataQueryType.global : dataSize = bookDataGlobalList.Count;
			break;
		case DataQueryType.popular : dataSize = bookDataPopularList.Count;
			break;
		case DataQueryType.searchWord : dataSize = bookDataSearchWordList.Count;
			break;
		case DataQueryType.category : dataSize = bookDataCategoryList.Count;
			break;
		case DataQueryType.free : dataSize = bookDataFreeList.Count;
			break;
		case DataQueryType.allBooks : dataSize = bookDataAllBooksList.Count;
			break;
		case DataQueryType.purchases : dataSize = bookDataRegisteredPurchasesList.Count;
			break;
		}
		return dataSize;
	}

	public int GetSizeOfCollectionsBookDataList(DataQueryType dataQueryType){
		int dataSize = 0;
		switch(dataQueryType){
		case DataQueryType.global : dataSize = bookDataGlobalCollectionsList.Count;
			break;
		case DataQueryType.popular : dataSize = bookDataPopularCollectionsList.Count;
			break;
		case DataQueryType.searchWord : dataSize = bookDataSearchWordCollectionsList.Count;
			break;
		case DataQueryType.category : dataSize = bookDataCategoryCollectionsList.Count;
			break;
		case DataQueryType.free : dataSize = bookDataFreeCollectionsList.Count;
			break;
		case DataQueryType.allBooks : dataSize = bookDataAllBooksCollectionsList.Count;
			break;
		case DataQueryType.purchases : dataSize = bookDataRegisteredPurchasesCollectionsList.Count;
			break;
		}
		return dataSize;
	}

	/// <summary>
	/// Creates the list on first use and ignores a name that is already recorded.
	/// </summary>
	public void AddJSONFileToCache(string jsonFilename){
		if(listOfCachedJsonFiles == null){
			listOfCachedJsonFiles = new List<string>();
		}
		if(!listOfCachedJsonFiles.Contains(jsonFilename)){
			listOfCachedJsonFiles.Add(jsonFilename);
		}
	}

	/// <summary>
	/// Exact, case-sensitive name match.
	/// </summary>
	public  bool IsJSONFileCached(string jsonFilename){
		return listOfCachedJsonFiles.Contains(jsonFilename);
	}

	public void DeleteCache(){
		if(UnityEngine.Debug.isDebugBuild && debugEnable){
			Debug.Log(name + " : DeleteCache: listOfCachedJsonFiles.Count: " + listOfCachedJsonFiles.Count);
		}
		// Walks the list from the end so RemoveAt does not shift entries that have not been
		// visited yet. Null names are skipped here and dropped by the Clear below.
		for (int index = listOfCachedJsonFiles.Count-1; index >= 0; index--) {
			if(listOfCachedJsonFiles[index] != null){
				if(UnityEngine.Debug.isDebugBuild && debugEnable){
					Debug.Log(name + " : DeleteCache: listOfCachedJsonFiles[index] : " + listOfCachedJsonFiles[index]);
				}
				FileUtils.DeleteFile(TEMP_CACHE_SUBFOLDER, listOfCachedJsonFiles[index]);
				listOfCachedJsonFiles.RemoveAt(index);
			}
		}
		listOfCachedJsonFiles.Clear();
	}

	/// <summary>
	/// Handler for NativePermissions.Event_Initialised. The code it stores is added to every later
	/// list query as &amp;country=.
	/// </summary>
	public void HandleEvent_GetCountryCode(){
		countryCode = NativePermissions.GetCountryCode();
		if(UnityEngine.Debug.isDebugBuild){
			Debug.Log(name + " : HandleEvent_GetCountryCode: countryCode: " + countryCode);
		}
	}
	#endregion
	#region MONOBEHAVIOUR_METHODS
	/// <summary>
	/// Ends the queue coroutine after its current frame, resets the purchase-pass flag and deletes
	/// the cached JSON files.
	/// </summary>
	void OnApplicationQuit(){
		this.processProductIDRequestList = false;
		this.registeringAllPurchases = false;
		DeleteCache();
	}

	void Awake(){
			// The first instance becomes the singleton, builds every lookup dictionary and main
			// list, and survives scene loads; any later copy destroys its own GameObject.
			if(Instance == null){
				Instance = this;
				listOfCachedJsonFiles = new List<string>();
				refBookShopDataByAppStoreIDLowerCase = new Dictionary<string, BookShopData>();
				refBookShopDataByBookID = new Dictionary<int, BookShopData>();
				refCollectionByAppStoreIDLowerCase = new Dictionary<string, BookShopData>();
				refCollectionByID = new Dictionary<int, BookShopData>();
				refGlobalListIndexByAppStoreIDLowerCase = new Dictionary<string, int>();
				refGlobalCollectionsListIndexByAppStoreIDLowerCase = new Dictionary<string, int>();

				bookDataFreeList = new List<BookShopData>();
				bookDataAllBooksList = new List<BookShopData>();
				bookDataGlobalList = new List<BookShopData>();
				bookDataPopularList = new List<BookShopData>();
				bookDataSearchWordList = new List<BookShopData>();
				bookDataCategoryList = new List<BookShopData>();

				this.newFreePageData = new ProductsPageData();
				this.newAllBooksPageData = new ProductsPageData();
				this.newGenericPageData = new ProductsPageData();
				this.newPopularPageData = new ProductsPageData();
				this.newSearchWordPageData = new ProductsPageData();
				this.newCategoryPageData = new ProductsPageData();
				this.refRegisteredPurchasesByAppStoreIDLowerCase = new Dictionary<string, BookShopData>();

				this.bookDataRegisteredPurchasesList = new List<BookShopData>();
				this.bookDataRegisteredPurchasesCollectionsList = new List<BookShopData>();

				this.productsOverview = new ProductsPageData();
				this.menuStructureDataList = new List<MenuStructureData>();
				// Seeds a placeholder menu of MyBooks and Account so a menu exists before the
				// server menu arrives.
				AddDefaultMenuItems(true);
				AddDefaultAccountMenu();
				DontDestroyOnLoad(this.gameObject);
			} else {
				Destroy(this.gameObject);
			}
	}

	/// <summary>
	/// Unsubscribes itself, so it runs once per subscription made in Start.
	/// </summary>
	void HandleEvent_IAPManagerInitialisedSuccess(){
		if(UnityEngine.Debug.isDebugBuild){
			Debug.Log(name + " : HandleEvent_IAPManagerInitialisedSuccess: ");
		}
		if(IAPManager.Instance != null){
			IAPManager.Instance.OnIAPManagerInitialisedSuccess -= HandleEvent_IAPManagerInitialisedSuccess;
		}
	}

	void HandleEvent_IAPManagerInitialisedFailed(){
		if(UnityEngine.Debug.isDebugBuild){
			Debug.Log(name + " : HandleEvent_IAPManagerInitialisedFailed: ");
		}
		if(IAPManager.Instance != null){
			IAPManager.Instance.OnIAPManagerInitialisedFailed -= HandleEvent_IAPManagerInitialisedFailed;
		}
	}

	/// <summary>
	/// Unsubscribes the country-code handler that Start subscribed.
	/// </summary>
	void OnDisable(){
		NativePermissions.Event_Initialised -= HandleEvent_GetCountryCode;
	}

	// Use this for initialization
	void Start () {
		// Starts the start-up sequence at the connectivity check and starts the request queue,
		// which runs until the application quits.
		this.currentState = InternalStateType.checkForInternetConnection;
		NativePermissions.Event_Initialised += HandleEvent_GetCountryCode;
		// IAP events are only subscribed when the app is not using the subscription model and an
		// IAPManager exists.
		if(!AppBranding.isSubscriptionModel && IAPManager.Instance != null){
			IAPManager.Instance.OnIAPManagerInitialisedSuccess += HandleEvent_IAPManagerInitialisedSuccess;
			IAPManager.Instance.OnIAPManagerInitialisedFailed += HandleEvent_IAPManagerInitialisedFailed;
		}
		this.processProductIDRequestList = true;
		StartCoroutine(ProcessProductIDRequestList());
	}
	
	// Update is called once per frame
	void Update () {
		// Advances the start-up sequence by at most one step per frame and pauses while any
		// catalogue fetch, including queued single-item fetches, is running.
		if(gettingJSONData){
			return;
		}
		switch(currentState){
		case InternalStateType.checkForInternetConnection :
			// Checks connectivity no more often than every TIME_BEFORE_NEXT_CHECK seconds, and
			// moves to the menu request once a connection is found.
			if(timeForNextTry < Time.time){
				if(ServerUtils.IsConnectedToInternet()){
					currentState = InternalStateType.requestMenuStructureData;
				} else {
					timeForNextTry = Time.time + TIME_BEFORE_NEXT_CHECK;
				}
			}
			break;
		case InternalStateType.waitingForIAPManagerEvent : 
			break;
		case InternalStateType.receivedIAPManagerEvent : 
			currentState = InternalStateType.requestMenuStructureData;
			break;
		case InternalStateType.requestMenuStructureData :
			// The waiting state is set before the call because the error callback can run inside
			// the call and set receivedMenuStructureDataError, which must not be overwritten.
			this.currentState = InternalStateType.waitingForMenuStructureData;
			if(ServerUtils.IsConnectedToInternet()){
				GetMenuStructureData(RetrievedMenuStructureData, RetrievedMenuStructureDataError);
			} else {
				RetrievedMenuStructureDataError();
			}
			break;
		case InternalStateType.waitingForMenuStructureData :
			break;
		case InternalStateType.receivedMenuStructureData :
			currentState = InternalStateType.requestFreeProducts;
			break;
		case InternalStateType.receivedMenuStructureDataError :
			if(UnityEngine.Debug.isDebugBuild && debugEnable){
				Debug.Log(name + " : Update: InternalStateType.receivedMenuStructureDataError: ERROR no menu data!");
			}
			// A failed menu request still lets the free products request go ahead; the menu keeps
			// its previous entries.
			currentState = InternalStateType.requestFreeProducts;
			break;
		case InternalStateType.requestFreeProducts :
			// Requests all free products in one unpaged query, then idles until
			// RetrievedFreeProductsData or its error callback moves the state on.
			GetAllFreeProductsData(RetrievedFreeProductsData, RetrievedFreeProductsDataError);
			currentState = InternalStateType.waitingForFreeProductsData;
			break;
		case InternalStateType.waitingForFreeProductsData :
			break;
		case InternalStateType.waitingForFreeCollectionsData :
			break;
		case InternalStateType.receivedFreeProductsData :
			currentState = InternalStateType.requestFreeCollections;
			break;
		case InternalStateType.receivedFreeProductsDataError :
			currentState = InternalStateType.requestFreeCollections;
			break;
		case InternalStateType.requestFreeCollections :
			GetAllFreeCollectionsData(RetrievedFreeCollectionsData, RetrievedFreeCollectionsDataError);
			currentState = InternalStateType.waitingForFreeCollectionsData;
			break;
		case InternalStateType.receivedFreeCollectionsData :
			currentState = InternalStateType.requestFeatured;
			break;
		case InternalStateType.receivedFreeCollectionsDataError :
			currentState = InternalStateType.requestFeatured;
			break;
		case InternalStateType.requestFeatured :
			this.currentState = InternalStateType.waitingForFeaturedData;
			// Resets the image counter so the featured images are downloaded again from index 0.
			downloadedFeatureImageCount = 0;
			if(ServerUtils.IsConnectedToInternet()){
				GetFeatured(RetrievedFeaturedData, RetrievedFeaturedDataError);
			} else {
				RetrievedFeaturedDataError();
			}
			break;
		case InternalStateType.waitingForFeaturedData :
			break;
		case InternalStateType.receivedFeaturedData :
			currentState = InternalStateType.requestFeaturedImage;
			break;
		case InternalStateType.requestFeaturedImage :
			// Downloads the preview of the featured entry at downloadedFeatureImageCount. With no
			// featured data, or once all are done, the sequence moves to the products overview.
			if(featuredData != null && featuredData.Length > 0 && downloadedFeatureImageCount < featuredData.Length){
				currentState = InternalStateType.waitingForFeaturedImage;
				ImageCacheManager.Instance.DownloadImageAndCache(featuredData[downloadedFeatureImageCount].preview, HandledCompletedFeaturedImageDownload);
			} else {
				if(UnityEngine.Debug.isDebugBuild && debugEnable){
					Debug.Log(name + " : Update: InternalStateType.requestFeaturedImage: ERROR no featured data!");
				}
				currentState = InternalStateType.requestProductsOverview;
			}
			break;
		case InternalStateType.waitingForFeaturedImage :
			break;
		case InternalStateType.receivedFeaturedImage :
			// Counts one finished image and loops back for the next. With three featured entries,
			// indexes 0, 1 and 2 are downloaded in turn, then the overview request follows.
			downloadedFeatureImageCount++;
			if(UnityEngine.Debug.isDebugBuild && debugEnable){
				Debug.Log(name + " : Update: InternalStateType.receivedFeaturedImage: downloadedFeatureImageCount: " + downloadedFeatureImageCount);
			}
			if(downloadedFeatureImageCount < featuredData.Length){
				currentState = InternalStateType.requestFeaturedImage;
			} else {
				currentState = InternalStateType.requestProductsOverview;
			}
			break;
		case InternalStateType.requestProductsOverview :
			this.currentState = InternalStateType.waitingForProductsOverview;
			if(ServerUtils.IsConnectedToInternet()){
				// Requests page 1 with one item, only to learn the catalogue's total item count
				// from the page metadata.
				GetProductsData(DataQueryType.global, 1, 1, null, string.Empty, RetrievedProductsDataOverview, RetrievedProductsDataOverviewError);
			} else {
				RetrievedProductsDataOverviewError();
			}
			break;
		case InternalStateType.waitingForProductsOverview :
			break;
		case InternalStateType.receivedProductsOverview :
			this.currentState = InternalStateType.waitingForProductsData;
			// The total is capped at INITIAL_MAX_ITEM_REQUEST, but only whether the result is
			// above zero is used below.
			int maxPopularBooks = (productsOverview.overallTotalItems > INITIAL_MAX_ITEM_REQUEST) ? INITIAL_MAX_ITEM_REQUEST : productsOverview.overallTotalItems;
			if(maxPopularBooks > 0){
				// Fetches the first popular page with items -1, so no items parameter is sent and
				// the server's page size applies.
				GetProductsData(DataQueryType.popular, 1, -1, this.defaultCategoryParameterList, string.Empty, RetrievedProductsData, RetrievedProductsDataError);
			} else {
				// An empty catalogue skips the popular request and goes straight to completion.
				currentState = InternalStateType.receivedProductsDataError;
			}
			break;
		case InternalStateType.receivedProductsOverviewError :
			if(UnityEngine.Debug.isDebugBuild && debugEnable){
				Debug.Log(name + " : Update: InternalStateType.receivedProductsOverviewError: ERROR no product overview data!");
			}
			// A failed overview still ends the sequence, through the same path as a successful
			// products load.
			currentState = InternalStateType.receivedProductsData;
			break;
		case InternalStateType.requestProducts :
			this.currentState = InternalStateType.waitingForProductsData;
			break;
		case InternalStateType.waitingForProductsData :
			break;
		case InternalStateType.receivedProductsData :
			this.currentState = InternalStateType.completed;
			// Only the first completion raises Event_Initialised, whether it arrived after success
			// or after an error.
			if(!isInitialised){
				isInitialised = true;
				if(Event_Initialised != null){
					Event_Initialised();
				}
			}
			break;
		case InternalStateType.receivedProductsDataError :
			this.currentState = InternalStateType.completed;
			if(!isInitialised){
				isInitialised = true;
				if(Event_Initialised != null){
					Event_Initialised();
				}
			}
			break;
		case InternalStateType.requestProductByID :
			break;
		case InternalStateType.waitingForProductByIDData :
			break;
		case InternalStateType.receivedProductByIDData :
			break;
		case InternalStateType.requestCollections :
			this.currentState = InternalStateType.waitingForCollectionsData;
			break;
		case InternalStateType.waitingForCollectionsData :
			break;
		case InternalStateType.receivedCollectionsData :
			this.currentState = InternalStateType.completed;
			break;
		case InternalStateType.receivedCollectionsDataError :
			this.currentState = InternalStateType.completed;
			break;
		case InternalStateType.requestCollectionByID :
			break;
		case InternalStateType.waitingForCollectionByIDData :
			break;
		case InternalStateType.receivedCollectionByIDData :
			break;
		case InternalStateType.completed :
			break;
		}
	}
	#endregion

	#region EVENT_HANDLING
	/// <summary>
	/// Callback from ImageCacheManager; Update then counts the image and requests the next one.
	/// </summary>
	void HandledCompletedFeaturedImageDownload(){
		if(UnityEngine.Debug.isDebugBuild && debugEnable){
			Debug.Log(name + " : HandledCompletedFeaturedImageDownload: ");
		}
		currentState = InternalStateType.receivedFeaturedImage;
	}

	/// <summary>
	/// The parsed list is already in menuStructureDataList, so only the state and the broadcast
	/// change here.
	/// </summary>
	private void RetrievedMenuStructureData(List<MenuStructureData> menuData){
		if(UnityEngine.Debug.isDebugBuild && debugEnable){
			Debug.Log(name + " : RetrievedMenuStructureData: ");
		}
		currentState = InternalStateType.receivedMenuStructureData;
		this.currentMenuStructureDataState = MenuStructureDataState.valid;
		if(Event_MenuStructureReceived != null){
			Event_MenuStructureReceived(this.currentMenuStructureDataState);
		}
	}

	private void RetrievedMenuStructureDataError(){
		if(UnityEngine.Debug.isDebugBuild){
			Debug.Log(name + " : RetrievedMenuStructureDataError: ");
		}
		currentState = InternalStateType.receivedMenuStructureDataError;
		this.currentMenuStructureDataState = MenuStructureDataState.error;
		if(Event_MenuStructureReceived != null){
			Event_MenuStructureReceived(this.currentMenuStructureDataState);
		}
	}

	/// <summary>
	/// The argument is the same featuredData stored by ParseFeaturedData, so only the state is
	/// moved on.
	/// </summary>
	private void RetrievedFeaturedData(Featured[] featuredData){
		if(UnityEngine.Debug.isDebugBuild && debugEnable){
			Debug.Log(name + " : RetrievedFeaturedData: ");
		}
		currentState = InternalStateType.receivedFeaturedData;
	}

	private void RetrievedFeaturedDataError(){
		if(UnityEngine.Debug.isDebugBuild){
			Debug.Log(name + " : RetrievedFeaturedDataError: ");
		}
		// Error also moves to receivedFeaturedData. The image step then finds no entries, or the
		// previous ones, and continues.
		currentState = InternalStateType.receivedFeaturedData;
	}

	private void RetrievedFreeProductsData(ProductsPageData products){
		if(UnityEngine.Debug.isDebugBuild && debugEnable){
			Debug.Log(name + " : RetrievedFreeProductsData: ");
		}
		if(products != null && UnityEngine.Debug.isDebugBuild && debugEnable){
			Debug.Log(name + " : RetrievedFreeProductsData: products: " + products.ToString());
		}
		currentState = InternalStateType.receivedFreeProductsData;
	}

	private void RetrievedFreeProductsDataError(){
		if(UnityEngine.Debug.isDebugBuild){
			Debug.LogWarning(name + " : RetrievedFreeProductsDataError: ");
		}
		currentState = InternalStateType.receivedFreeProductsDataError;
	}
	private void RetrievedFreeCollectionsData(ProductsPageData products){
		if(UnityEngine.Debug.isDebugBuild && debugEnable){
			Debug.Log(name + " : RetrievedFreeCollectionsData: ");
		}
		if(products != null && UnityEngine.Debug.isDebugBuild && debugEnable){
			Debug.Log(name + " : RetrievedFreeCollectionsData: products: " + products.ToString());
		}
		// Raised before the state changes, on both success and error of the free-collections step.
		if(Event_FreeItemsRetrieved != null){
			Event_FreeItemsRetrieved();
		}
		currentState = InternalStateType.receivedFreeCollectionsData;
	}

	private void RetrievedFreeCollectionsDataError(){
		if(UnityEngine.Debug.isDebugBuild){
			Debug.LogWarning(name + " : RetrievedFreeCollectionsDataError: ");
		}
		if(Event_FreeItemsRetrieved != null){
			Event_FreeItemsRetrieved();
		}
		currentState = InternalStateType.receivedFreeCollectionsDataError;
	}

	private void RetrievedProductsDataOverview(ProductsPageData productsOverview){
		if(UnityEngine.Debug.isDebugBuild && debugEnable){
			Debug.Log(name + " : RetrievedProductsDataOverview: ");
		}
		if(productsOverview != null){
			if(UnityEngine.Debug.isDebugBuild && debugEnable){
				Debug.Log(name + " : RetrievedProductsDataOverview: productsOverview: " + productsOverview.ToString());
			}
			// Keeps its own ProductsPageData built from the parsed one, so the
			// receivedProductsOverview step reads the overview total from productsOverview.
			this.productsOverview = new ProductsPageData(productsOverview);
		}
		currentState = InternalStateType.receivedProductsOverview;
	}

	private void RetrievedProductsDataOverviewError(){
		if(UnityEngine.Debug.isDebugBuild){
			Debug.LogWarning(name + " : RetrievedProductsDataOverviewError: ");
		}
		currentState = InternalStateType.receivedProductsOverviewError;
	}

	private void RetrievedProductsData(ProductsPageData productsPageData){
		if(UnityEngine.Debug.isDebugBuild && debugEnable){
			Debug.Log(name + " : RetrievedProductsData: ");
		}
		if(productsPageData != null && UnityEngine.Debug.isDebugBuild && debugEnable){
			Debug.Log(name + " : RetrievedProductsData: productsPageData: " + productsPageData.ToString());
		}
		currentState = InternalStateType.receivedProductsData;
	}

	private void RetrievedProductsDataError(){
		if(UnityEngine.Debug.isDebugBuild){
			Debug.LogWarning(name + " : RetrievedProductsDataError: ");
		}
		currentState = InternalStateType.receivedProductsDataError;
	}
	#endregion
	#region PRIVATE_JSON_POLLING
	/// <summary>
	/// Variant of GetDataFromURL whose parser also receives the parent collection's store id. It
	/// follows the same rules: the error callback runs at once when offline, and nothing starts
	/// while another fetch runs.
	/// </summary>
	private bool GetCollectionRelatedDataFromURL<T>(string collectionParentAppStoreID, DataQueryType dataQueryType, string url, System.Action<string, DataQueryType, string, System.Action<T>> parseJsonCallBack, System.Action<T> callBackOnComplete = null, System.Action callBackOnError = null){
		bool validURL = ServerUtils.IsConnectedToInternet();
		if(validURL){
			// While a fetch is running, the new request is only logged and neither callback runs,
			// yet the method still returns true.
			if(!gettingJSONData){
				StartCoroutine(PollGetJSONCollectionData(collectionParentAppStoreID, dataQueryType, url, parseJsonCallBack, callBackOnComplete, callBackOnError));
			} else {
                if (UnityEngine.Debug.isDebugBuild) { Debug.Log(name + " :GetDataFromURL: already gettingJSONData "); }
			}
		} else {
			if(callBackOnError != null){
				callBackOnError.Invoke();
			}
		}
		return validURL;
	}

	/// <summary>
	/// Common entry for catalogue GETs. It returns the connectivity result, calls the error
	/// callback immediately when offline, and starts PollGetJSONData only when no other fetch is
	/// running.
	/// </summary>
	private bool GetDataFromURL<T>(DataQueryType dataQueryType, string url, System.Action<DataQueryType, string, System.Action<T>> parseJsonCallBack, System.Action<T> callBackOnComplete = null, System.Action callBackOnError = null){
		bool validURL = ServerUtils.IsConnectedToInternet();
		if(validURL){
			if(!gettingJSONData){
				StartCoroutine(PollGetJSONData(dataQueryType, url, parseJsonCallBack, callBackOnComplete, callBackOnError));
			} else {
                if (UnityEngine.Debug.isDebugBuild) { Debug.Log(name + " :GetDataFromURL: already gettingJSONData "); }
			}
		} else {
			if(callBackOnError != null){
				callBackOnError();
			}
		}
		return validURL;
	}

	/// <summary>
	/// Waits up to SERVER_NOT_RESPONSING_WAIT_TIME seconds for watchDogEventCleared. If it is still
	/// false at the end, the busy flag is released and the request's error callback runs, so the
	/// state machine and queue can move on.
	/// </summary>
	private IEnumerator ServerWatchDog(Action callBackOnError = null){
		if(!runningWatchDog){
			runningWatchDog = true;
			watchDogEventCleared = false;
			// For a request started at 10 seconds of game time the watchdog gives up at 40 seconds
			// if no reply has arrived.
			float expiryTime = Time.time + SERVER_NOT_RESPONSING_WAIT_TIME;
			while(!watchDogEventCleared && expiryTime > Time.time){
				yield return null;
			}
			if(!watchDogEventCleared){
				gettingJSONData = false;
				if(callBackOnError != null){
					callBackOnError();
				}
				if(UnityEngine.Debug.isDebugBuild && debugEnable){
					Debug.LogWarning(name + " :ServerWatchDog: SERVER TIMED OUT!!!");
				}
			}
			runningWatchDog = false;
		}
	}

	/// <summary>
	/// Collection-related version of PollGetJSONData that also passes the parent store id to its
	/// parser. It has the same busy flag, watchdog and error rules.
	/// </summary>
	private IEnumerator PollGetJSONCollectionData<T>(string collectionParentAppStoreID, DataQueryType dataQueryType, string url, System.Action<string, DataQueryType, string, System.Action<T>> parseJsonCallBack, System.Action<T> callBackOnComplete = null, System.Action callBackOnError = null){
		if(UnityEngine.Debug.isDebugBuild){
			Debug.Log(name + " :PollGetJSONCollectionData: url: " + url);
		}
		if(!gettingJSONData){
			gettingJSONData = true;
			if(UnityEngine.Debug.isDebugBuild){
				Debug.Log(name + " :PollGetJSONCollectionData: A) gettingJSONData: " + this.gettingJSONData);
			}
			// Marks any earlier watchdog as cleared and waits for it to exit, because
			// ServerWatchDog does nothing while runningWatchDog is still true.
			watchDogEventCleared = true;
			while(runningWatchDog){
				yield return true;
			}
			// StartCoroutine runs the watchdog up to its first yield, so its flags are set before
			// the download starts.
			StartCoroutine(ServerWatchDog(callBackOnError));
			WWW www = new WWW(url);
			yield return www;
			// Marks the reply as arrived so the watchdog exits on its next frame without reporting
			// a timeout.
			watchDogEventCleared = true;
			if(string.IsNullOrEmpty(www.error)){
				string requestedData = www.text;
				if(UnityEngine.Debug.isDebugBuild && debugEnable){
					Debug.Log(name + " :PollGetJSONCollectionData: requestedData: " + requestedData);
				}
				// The busy flag is cleared before parsing so a completion callback can start the
				// next fetch right away.
				gettingJSONData = false;
				if(parseJsonCallBack != null){
					parseJsonCallBack(collectionParentAppStoreID, dataQueryType, requestedData, callBackOnComplete);
				}
			} else {
				if(UnityEngine.Debug.isDebugBuild){
					Debug.LogWarning(name + " :PollGetJSONCollectionData: error: " + www.error );
				}
				// With an error callback only that callback runs. Without one, the parser gets
				// null so the completion callback still fires with whatever the parser returns.
				gettingJSONData = false;
				if(callBackOnError != null){
					callBackOnError();
				} else if(parseJsonCallBack != null){
					parseJsonCallBack(collectionParentAppStoreID, dataQueryType, null, callBackOnComplete);
				}
			}
			gettingJSONData = false;
			if(UnityEngine.Debug.isDebugBuild){
				Debug.Log(name + " :PollGetJSONCollectionData: B) gettingJSONData: " + this.gettingJSONData);
			}
		} else if(UnityEngine.Debug.isDebugBuild && debugEnable){
			Debug.LogWarning(name + " :PollGetJSONData: already getting JSON Data: ");
		}
	}

	/// <summary>
	/// Downloads the URL as text and passes it to the parse callback with the query type and the
	/// caller's completion callback. It holds gettingJSONData for the whole fetch, and a watchdog
	/// guards against a server that never answers.
	/// </summary>
	private IEnumerator PollGetJSONData<T>(DataQueryType dataQueryType, string url, System.Action<DataQueryType, string, System.Action<T>> parseJsonCallBack, System.Action<T> callBackOnComplete = null, System.Action callBackOnError = null){
		if(UnityEngine.Debug.isDebugBuild){
			Debug.Log(name + " :PollGetJSONData: url: " + url);
		}
		if(!gettingJSONData){
			gettingJSONData = true;
			if(UnityEngine.Debug.isDebugBuild){
				Debug.Log(name + " :PollGetJSONData: A) gettingJSONData: " + this.gettingJSONData);
			}
			// Marks any earlier watchdog as cleared and waits for it to exit, because
			// ServerWatchDog does nothing while runningWatchDog is still true.
			watchDogEventCleared = true;
			while(runningWatchDog){
				yield return true;
			}
			// StartCoroutine runs the watchdog up to its first yield, so runningWatchDog is true
			// and watchDogEventCleared is false before the request is created.
			StartCoroutine(ServerWatchDog(callBackOnError));
			WWW www = new WWW(url);
			yield return www;
			// Marks the reply as arrived so the watchdog exits on its next frame without reporting
			// a timeout.
			watchDogEventCleared = true;
			if(string.IsNullOrEmpty(www.error)){
				string requestedData = www.text;
				if(UnityEngine.Debug.isDebugBuild && debugEnable){
					Debug.Log(name + " :PollGetJSONData: requestedData: " + requestedData);
				}
				// The busy flag is cleared before parsing so a completion callback can start the
				// next fetch, for example a follow-up page.
				gettingJSONData = false;
				if(parseJsonCallBack != null){
					parseJsonCallBack(dataQueryType, requestedData, callBackOnComplete);
				}
			} else {
				if(UnityEngine.Debug.isDebugBuild){
					Debug.LogWarning(name + " :PollGetJSONData: error: " + www.error );
				}
				gettingJSONData = false;
				// An error callback takes priority. Without one the parser receives null and still
				// calls the completion callback, so single-item requests that pass no error
				// callback still get an answer.
				if(callBackOnError != null){
					callBackOnError();
					callBackOnError = null;
				} else if(parseJsonCallBack != null){
					parseJsonCallBack(dataQueryType, null, callBackOnComplete);
				}
			}
			gettingJSONData = false;
			if(UnityEngine.Debug.isDebugBuild){
				Debug.Log(name + " :PollGetJSONData: B) gettingJSONData: " + this.gettingJSONData);
			}
		} else if(UnityEngine.Debug.isDebugBuild && debugEnable){
			Debug.LogWarning(name + " :PollGetJSONData: already getting JSON Data: ");
		}
	}
	#endregion

	#region PRIVATE_JSON_PARSING
	/// <summary>
	/// Replaces featuredData with one Featured per array element, built from that element's JSON
	/// text. An empty response leaves the previous array, and the callback receives featuredData in
	/// every case.
	/// </summary>
	private void ParseFeaturedData(DataQueryType dataQueryType, string jsonData, Action<Featured[]> callBackOnComplete = null){
		if(UnityEngine.Debug.isDebugBuild && debugEnable){
			Debug.Log(name + " :ParseFeaturedData: ");
		}
		if(!string.IsNullOrEmpty(jsonData)){
			if(UnityEngine.Debug.isDebugBuild && debugEnable){
				Debug.Log(name + " :ParseFeaturedData: parsing...");
			}
			rootFeaturedNode = JSON.Parse(jsonData).AsArray;
			if(debugEnable && UnityEngine.Debug.isDebugBuild && rootFeaturedNode != null){
				Debug.Log(name + " :ParseFeaturedData: rootFeaturedNode.ToString(): " + rootFeaturedNode.ToString());
			}
			if(rootFeaturedNode != null){
				// The array is sized from the response, so a response with an empty array gives
				// zero featured entries.
				featuredData = new Featured[rootFeaturedNode.Count];
				for(int index = 0; index < rootFeaturedNode.Count; index++){
					if(UnityEngine.Debug.isDebugBuild &&  debugEnable){
						Debug.Log(name + " :ParseFeaturedData: rootrootFeaturedNode[ " + index + " ].ToString(): " + rootFeaturedNode[index].ToString());
					}
					featuredData[index] = Featured.CreateFromJSON(rootFeaturedNode[index].ToString());
					featuredData[index].ConvertNullTexts();
				}
			} else if(UnityEngine.Debug.isDebugBuild && debugEnable){
				Debug.LogWarning(name + " :ParseFeaturedData: rootFeaturedNode NULL");
			}
		} else if(UnityEngine.Debug.isDebugBuild && debugEnable){
			Debug.Log(name + " :ParseFeaturedData: could not parse: " + jsonData);
		}
		if(callBackOnComplete != null){
			callBackOnComplete(featuredData);
		}
	}

	/// <summary>
	/// Rebuilds the menu list from the response. An empty response leaves the list as it was, and
	/// the callback receives the list either way.
	/// </summary>
	private void ParseMenuStructureData(DataQueryType dataQueryType, string jsonData, Action<List<MenuStructureData>> callBackOnComplete = null){
		if(UnityEngine.Debug.isDebugBuild && debugEnable){
			Debug.Log(name + " : ParseMenuStructureData: ");
		}
		if(!string.IsNullOrEmpty(jsonData)){
			rootMenuStructureDataNode = JSON.Parse(jsonData);
			JSONArray dataArray = rootMenuStructureDataNode.AsArray;
			if(debugEnable && UnityEngine.Debug.isDebugBuild && dataArray != null){
				Debug.Log(name + " :ParseMenuStructureData: dataArray: " + dataArray.ToString());
			}
			// Clears the list and adds Home, then MyBooks without clearing again, then AllBooks,
			// so the default entries come before the server's menus.
			AddDefaultHomeMenu();
			AddDefaultMenuItems(false);
			AddDefaultAllBooksMenu();
			// Account and Support are added only when the response is an array. Otherwise the list
			// holds just the three default entries.
			if(dataArray != null){
				for(int i = 0; i < dataArray.Count; i++){
					if(UnityEngine.Debug.isDebugBuild && debugEnable){
						Debug.Log(name + " :ParseMenuStructureData: dataArray[" + i + "]: " + dataArray[i].ToString());
					}
					MenuStructureData menuData = new MenuStructureData();

					JSONNode menuNode = dataArray[i];
					if(UnityEngine.Debug.isDebugBuild && debugEnable){
						Debug.Log(name + " :ParseMenuStructureData: menuNode: " + menuNode.ToString());
					}
					menuData.id = menuNode[JNODE_ID].AsInt;
					menuData.name = menuNode[JNODE_NAME].Value;

					// Submenus are parsed only when the array has entries, so a menu with no
					// submenu keeps whatever default MenuStructureData gives it.
					JSONArray submenuArray = menuNode[JNODE_SUBMENU].AsArray;
					if(submenuArray != null && submenuArray.Count > 0){
						menuData.submenu = new List<Submenu>();
						ParseSubMenuNode(submenuArray, ref menuData.submenu);
					}

					menuStructureDataList.Add(menuData);
				}
				AddDefaultAccountMenu();
				AddDefaultSupportMenu();
			} else if(UnityEngine.Debug.isDebugBuild && debugEnable){
				Debug.LogWarning(name + " :ParseMenuStructureData: rootMenuStructureDataNode.AsArray NULL: ");
			}
		} else if(UnityEngine.Debug.isDebugBuild && debugEnable){
			Debug.LogWarning(name + " :ParseMenuStructureData: could not parse: " + jsonData);
		}
		if(callBackOnComplete != null){
			callBackOnComplete(menuStructureDataList);
		}
	}

	/// <summary>
	/// Adds one Submenu per array element and recurses into an element whose type contains
	/// "submenu" in any case, so menus can nest to any depth.
	/// </summary>
	private void ParseSubMenuNode(JSONArray submenuArray, ref List<Submenu> submenuStructureDataList){
		for(int j = 0; j < submenuArray.Count; j++){
			Submenu submenuData = new Submenu();
			if(UnityEngine.Debug.isDebugBuild && debugEnable){
				Debug.Log(name + " :ParseMenuStructureData: submenuArray[" + j + "]: " + submenuArray[j].ToString());
			}
			JSONNode submenuNode = submenuArray[j];
			if(UnityEngine.Debug.isDebugBuild && debugEnable){
				Debug.Log(name + " :ParseMenuStructureData: submenuNode: " + submenuNode.ToString());
			}
			submenuData.value = submenuNode[JNODE_VALUE].Value;
			string type = submenuData.type = submenuNode[JNODE_TYPE].Value;
			submenuStructureDataList.Add(submenuData);

			if(type.ToLower().Contains(JNODE_SUBMENU)){
				// The nested array is read from the same element, and the recursion fills the list
				// attached to the entry just added.
				JSONArray subsubmenuArray = submenuArray[j][JNODE_SUBMENU].AsArray;
				submenuStructureDataList[submenuStructureDataList.Count-1].submenu = new List<Submenu>();
				ParseSubMenuNode(subsubmenuArray, ref submenuStructureDataList[submenuStructureDataList.Count-1].submenu);
			}
		}
	}

	/// <summary>
	/// Updates the page-data object for the query type in place with the pagination fields, then
	/// caches every item in the data array through AddToBookDictionaries. The callback receives
	/// that shared object, which is unchanged when the response was empty.
	/// </summary>
	private void ParseProductData(DataQueryType dataQueryType, string jsonData, Action<ProductsPageData> callBackOnComplete = null){
		var productsPageData = GetLastPageDataByQueryType (dataQueryType);
		if(UnityEngine.Debug.isDebugBuild && debugEnable){
			Debug.Log(name + " :ParseProductData: ");
		}
		if(!string.IsNullOrEmpty(jsonData)){
			rootPageDataNode = JSON.Parse(jsonData);

			//PAGE_DATA
			productsPageData.overallTotalItems = rootPageDataNode[JNODE_TOTAL].AsInt;
			productsPageData.itemCount = rootPageDataNode[JNODE_PER_PAGE].AsInt;
			productsPageData.pageIndex = rootPageDataNode[JNODE_CURRENT_PAGE].AsInt;
			productsPageData.lastPageIndex = rootPageDataNode[JNODE_LAST_PAGE].AsInt;
			productsPageData.nextPageURL = rootPageDataNode[JNODE_NEXT_PAGE_URL].Value;
			productsPageData.previousPageURL = rootPageDataNode[JNODE_PREV_PAGE_URL].Value;
			productsPageData.fromItemIndex = rootPageDataNode[JNODE_FROM].AsInt;
			productsPageData.toItemIndex = rootPageDataNode[JNODE_TO].AsInt;
			productsPageData.ConvertNullTexts();
            if (AppBranding.USE_HTTPS)
            {
                if (!string.IsNullOrEmpty(productsPageData.nextPageURL))
                {
                    productsPageData.nextPageURL = productsPageData.nextPageURL.Replace("http://", "https://");
                }
                if (!string.IsNullOrEmpty(productsPageData.previousPageURL))
                {
                    productsPageData.previousPageURL = productsPageData.previousPageURL.Replace("http://", "https://");
                }
            }
            // Each element becomes a new BookShopData. Existing cached records with the same store
            // id are refreshed from it rather than duplicated.
            JSONArray productDataArray = rootPageDataNode[JNODE_DATA].AsArray;
			for(int i = 0; i < productDataArray.Count; i++){
				BookShopData bookData = new BookShopData();
				ParseBookDataByElement(productDataArray[i], ref bookData);
				if(bookData != null){
					AddToBookDictionaries(dataQueryType, bookData);
				}
			}
		} else if(UnityEngine.Debug.isDebugBuild && debugEnable){
			Debug.Log(name + " :ParseProductData: could not parse: " + jsonData);
		}
		if(callBackOnComplete != null){
			callBackOnComplete(productsPageData);
		}
	}

	/// <summary>
	/// Reads the purchases response, where each entry under "books" and "collections" wraps the
	/// item in a "product" node. Books go to the product purchase lists and collections to the
	/// collection purchase lists.
	/// </summary>
	private void ParseRegisteredPurchasesData(string jsonData, Action callBackOnComplete = null){
		if(UnityEngine.Debug.isDebugBuild && debugEnable){
			Debug.Log(name + " :ParseRegisteredPurchasesData: ");
		}
		if(!string.IsNullOrEmpty(jsonData)){
			rootPageDataNode = JSON.Parse(jsonData);

			JSONArray productDataArray = rootPageDataNode[JNODE_BOOKS].AsArray;
			JSONArray collectionDataArray = rootPageDataNode[JNODE_COLLECTIONS].AsArray;
			for(int i = 0; i < productDataArray.Count; i++){
				if(UnityEngine.Debug.isDebugBuild && debugEnable){
					Debug.Log(name + " :ParseRegisteredPurchasesData: booksArray[" + i + "]: " + productDataArray[i].ToString());
				}
				JSONNode jsonProductData = productDataArray[i][JNODE_PRODUCT];
				if(UnityEngine.Debug.isDebugBuild && debugEnable){
					Debug.Log(name + " :ParseRegisteredPurchasesData: jsonProductData: " + jsonProductData.ToString());
				}
				BookShopData bookData = new BookShopData();
				ParseBookDataByElement(jsonProductData, ref bookData);
				// Entries without a store id are skipped, because every cache below is keyed by
				// it.
				if(bookData != null && !string.IsNullOrEmpty(bookData.appStoreID)){
					if(UnityEngine.Debug.isDebugBuild){
						Debug.Log("ParseRegisteredPurchasesData: bookData.appStoreID: " + bookData.appStoreID);
					}
					AddToBookDictionaries(DataQueryType.purchases, bookData);
				}
			}
			for(int i = 0; i < collectionDataArray.Count; i++){
				if(UnityEngine.Debug.isDebugBuild && debugEnable){
					Debug.Log(name + " :ParseRegisteredPurchasesData: collectionsArray[" + i + "]: " + collectionDataArray[i].ToString());
				}
				BookShopData bookData = new BookShopData();
				JSONNode jsonProductData = collectionDataArray[i][JNODE_PRODUCT];
				if(UnityEngine.Debug.isDebugBuild && debugEnable){
					Debug.Log(name + " :ParseRegisteredPurchasesData: jsonProductData: " + jsonProductData.ToString());
				}
				ParseBookDataByElement(jsonProductData, ref bookData);
				if(bookData != null && !string.IsNullOrEmpty(bookData.appStoreID)){
					if(UnityEngine.Debug.isDebugBuild){
						Debug.Log("ParseRegisteredPurchasesData: bookData.appStoreID: " + bookData.appStoreID);
					}
					// Collections go through the collection adder, which records them in the
					// purchases map but does not set wasPurchased.
					AddToCollectionsBookDictionaries(DataQueryType.purchases, bookData);
				}
			}
		} else if(UnityEngine.Debug.isDebugBuild && debugEnable){
			Debug.Log(name + " :ParseRegisteredPurchasesData: could not parse: " + jsonData);
		}
		if(callBackOnComplete != null){
			callBackOnComplete();
		}
	}

	/// <summary>
	/// Collection version of ParseProductData. It updates the collection page data for the type and
	/// caches each item through AddToCollectionsBookDictionaries.
	/// </summary>
	private void ParseCollectionsProductData(DataQueryType dataQueryType, string jsonData, Action<ProductsPageData> callBackOnComplete = null){
	    var productsPageData = GetLastPageCollectionsDataByQueryType (dataQueryType);
	    if (UnityEngine.Debug.isDebugBuild && debugEnable)
	    {
	        Debug.Log(name + " :ParseCollectionsProductData: ");
	    }
	    if (!string.IsNullOrEmpty(jsonData))
	    {
	        rootPageDataNode = JSON.Parse(jsonData);

			//PAGE_DATA
			productsPageData.overallTotalItems = rootPageDataNode[JNODE_TOTAL].AsInt;
			productsPageData.itemCount = rootPageDataNode[JNODE_PER_PAGE].AsInt;
			productsPageData.pageIndex = rootPageDataNode[JNODE_CURRENT_PAGE].AsInt;
			productsPageData.lastPageIndex = rootPageDataNode[JNODE_LAST_PAGE].AsInt;
			productsPageData.nextPageURL = rootPageDataNode[JNODE_NEXT_PAGE_URL].Value;
			productsPageData.previousPageURL = rootPageDataNode[JNODE_PREV_PAGE_URL].Value;
			productsPageData.fromItemIndex = rootPageDataNode[JNODE_FROM].AsInt;
			productsPageData.toItemIndex = rootPageDataNode[JNODE_TO].AsInt;
            if (AppBranding.USE_HTTPS)
            {
                if (!string.IsNullOrEmpty(productsPageData.nextPageURL))
                {
                    productsPageData.nextPageURL = productsPageData.nextPageURL.Replace("http://", "https://");
                }
                if (!string.IsNullOrEmpty(productsPageData.previousPageURL))
                {
                    productsPageData.previousPageURL = productsPageData.previousPageURL.Replace("http://", "https://");
                }
            }
            productsPageData.ConvertNullTexts();
	        JSONArray productDataArray = rootPageDataNode[JNODE_DATA].AsArray;
			for(int i = 0; i < productDataArray.Count; i++){
				BookShopData bookData = new BookShopData();
				ParseBookDataByElement(productDataArray[i], ref bookData);
				if(bookData != null){
					AddToCollectionsBookDictionaries(dataQueryType, bookData);
				}
			}
		} else if(UnityEngine.Debug.isDebugBuild && debugEnable){
	        Debug.Log(name + " :ParseCollectionsProductData: could not parse: " + jsonData);
	    }
	    if (callBackOnComplete != null)
	    {
			callBackOnComplete(productsPageData);
	    }
	}

	/// <summary>
	/// Caches a product in every place it belongs: the id and store-id dictionaries, the global
	/// list and the list for the query type. An existing entry is updated with Copy instead of
	/// being replaced; records without a store id are ignored.
	/// </summary>
	public void AddToBookDictionaries(DataQueryType dataQueryType, BookShopData newBookData){
		if(newBookData != null && !string.IsNullOrEmpty(newBookData.appStoreID)){
			string appStoreIDLower = newBookData.appStoreID.ToLower();
			BookShopData oldBookData = null;
			// Store ids are lowercased for the key, so "ABC" and later "abc" refresh the same
			// cached record.
			if(refBookShopDataByAppStoreIDLowerCase.ContainsKey(appStoreIDLower)){
				oldBookData = refBookShopDataByAppStoreIDLowerCase[appStoreIDLower];
				oldBookData.Copy(newBookData);
			} else {
				refBookShopDataByAppStoreIDLowerCase.Add(appStoreIDLower, newBookData);
			}

			// Keyed by bookID as parsed, which is -1 when the record has no id.
			if(refBookShopDataByBookID.ContainsKey(newBookData.bookID)){
				oldBookData = refBookShopDataByBookID[newBookData.bookID];
				oldBookData.Copy(newBookData);
			} else {
				refBookShopDataByBookID.Add(newBookData.bookID, newBookData);
			}

			// If the global list already holds this id, the stored position is refreshed in place.
			// Otherwise the position is recorded as the current Count and the item is appended,
			// for example at 0 for the first product.
			if(refGlobalListIndexByAppStoreIDLowerCase.ContainsKey(appStoreIDLower)){
				int index = refGlobalListIndexByAppStoreIDLowerCase[appStoreIDLower];
				bookDataGlobalList[index].Copy(newBookData);
			} else {
				refGlobalListIndexByAppStoreIDLowerCase.Add(appStoreIDLower, bookDataGlobalList.Count);
				bookDataGlobalList.Add(newBookData);
			}

			// Free queries flag the incoming record freeForRegistered. Purchase queries flag it
			// wasPurchased and also record it in the registered-purchases map.
			switch(dataQueryType){
			case DataQueryType.free :
				newBookData.freeForRegistered = true;
				break;
			case DataQueryType.purchases :
				newBookData.wasPurchased = true;
				if(refRegisteredPurchasesByAppStoreIDLowerCase.ContainsKey(appStoreIDLower)){
					oldBookData = refRegisteredPurchasesByAppStoreIDLowerCase[appStoreIDLower];
					oldBookData.Copy(newBookData);
				} else {
					refRegisteredPurchasesByAppStoreIDLowerCase.Add(appStoreIDLower, newBookData);
				}
				break;
			default :
				break;
			}
			List<BookShopData> dataList = null;
			if(GetBookDataList(dataQueryType, ref dataList)){
				// The per-query list is searched by exact store id, so ids that differ only in
				// case are separate entries here even though the dictionaries above merge them.
				int index = dataList.FindIndex(bookData => bookData.appStoreID.Equals(newBookData.appStoreID));
				if(index >= 0){
					dataList[index].Copy(newBookData);
				} else {
					dataList.Add(newBookData);
				}
			}
		}
	}

	/// <summary>
	/// Collection counterpart of AddToBookDictionaries, using the collection dictionaries, the
	/// global collection list and its position map.
	/// </summary>
	private void AddToCollectionsBookDictionaries(DataQueryType dataQueryType, BookShopData newBookData){
		if(newBookData != null && !string.IsNullOrEmpty(newBookData.appStoreID)){
			BookShopData oldBookData = null;
			string appStoreIDLower = newBookData.appStoreID.ToLower();
			if(refCollectionByAppStoreIDLowerCase.ContainsKey(appStoreIDLower)){
				oldBookData = refCollectionByAppStoreIDLowerCase[appStoreIDLower];
				oldBookData.Copy(newBookData);
			} else {
				refCollectionByAppStoreIDLowerCase.Add(appStoreIDLower, newBookData);
			}
			if(refCollectionByID.ContainsKey(newBookData.bookID)){
				oldBookData = refCollectionByID[newBookData.bookID];
				oldBookData.Copy(newBookData);
			} else {
				refCollectionByID.Add(newBookData.bookID, newBookData);
			}
			// Same position rule as the product version: the Count before appending becomes the
			// stored position.
			if(refGlobalCollectionsListIndexByAppStoreIDLowerCase.ContainsKey(appStoreIDLower)){
				int index = refGlobalCollectionsListIndexByAppStoreIDLowerCase[appStoreIDLower];
				bookDataGlobalCollectionsList[index].Copy(newBookData);
			} else {
				refGlobalCollectionsListIndexByAppStoreIDLowerCase.Add(appStoreIDLower, bookDataGlobalCollectionsList.Count);
				bookDataGlobalCollectionsList.Add(newBookData);
			}

			switch(dataQueryType){
			case DataQueryType.free :
				newBookData.freeForRegistered = true;
				break;
			case DataQueryType.purchases :
				if(refRegisteredPurchasesByAppStoreIDLowerCase.ContainsKey(appStoreIDLower)){
					oldBookData = refRegisteredPurchasesByAppStoreIDLowerCase[appStoreIDLower];
					oldBookData.Copy(newBookData);
				} else {
					refRegisteredPurchasesByAppStoreIDLowerCase.Add(appStoreIDLower, newBookData);
				}
				break;
			default :
				break;
			}

			List<BookShopData> dataList = null;
			// The per-query collection list is refreshed or appended by exact store id.
			if(GetCollectionsBookDataList(dataQueryType, ref dataList)){
				int index = dataList.FindIndex(bookData => bookData.appStoreID.Equals(newBookData.appStoreID));
				if(index >= 0){
					dataList[index].Copy(newBookData);
				} else {
					dataList.Add(newBookData);
				}
			}
		}
	}

	/// <summary>
	/// Parses one collection response and caches it under the given query type. The callback always
	/// receives a BookShopData, which stays empty when the response had no text.
	/// </summary>
	private void ParseCollectionData(DataQueryType dataQueryType, JSONNode jsonData, Action<BookShopData> callBackOnComplete = null){
		BookShopData bookData = new BookShopData();
		if(UnityEngine.Debug.isDebugBuild && debugEnable){
			Debug.Log(name + " :ParseCollectionData: jsonData: " + jsonData.ToString());
		}
		// The response string reaches this method as a JSONNode through SimpleJSON's string
		// conversion. Its Value is the raw text, and that text is parsed here.
		if(jsonData != null && !string.IsNullOrEmpty(jsonData.Value)){
			rootBookDataNode = JSON.Parse(jsonData);

			ParseBookDataByElement(rootBookDataNode, ref bookData);
			if(bookData != null){
				AddToCollectionsBookDictionaries(dataQueryType, bookData);
			}
		} else if(UnityEngine.Debug.isDebugBuild){
			Debug.Log(name + " :ParseCollectionData: could not parse: " + (string)jsonData);
		}
		if(callBackOnComplete != null){
			callBackOnComplete(bookData);
		}
	}

	/// <summary>
	/// Parses one product belonging to a collection, stamps the parent collection's store id on it
	/// and caches it with the products. The callback always receives a record.
	/// </summary>
	private void ParseCollectionRelatedBookData(string collectionParentAppStoreID, DataQueryType dataQueryType, JSONNode jsonData, Action<BookShopData> callBackOnComplete = null){
		BookShopData bookData = new BookShopData();
		if(UnityEngine.Debug.isDebugBuild && debugEnable){
			Debug.Log(name + " :ParseCollectionRelatedBookData: jsonData: " + jsonData.ToString());
		}
		if(jsonData != null && !string.IsNullOrEmpty(jsonData.Value)){
			rootBookDataNode = JSON.Parse(jsonData);

			ParseBookDataByElement(rootBookDataNode, ref bookData);
			bookData.collectionParentAppStoreID = collectionParentAppStoreID;
			if(bookData != null){
				AddToBookDictionaries(dataQueryType, bookData);
			}
		} else if(UnityEngine.Debug.isDebugBuild && debugEnable){
			Debug.Log(name + " :ParseCollectionRelatedBookData: could not parse: " + (string)jsonData);
		}
		if(callBackOnComplete != null){
			callBackOnComplete(bookData);
		}
	}

	/// <summary>
	/// Parses a single product response and caches it under the given query type. The callback gets
	/// an empty BookShopData when the response was null or blank, so callers must check its fields.
	/// </summary>
	private void ParseBookData(DataQueryType dataQueryType, JSONNode jsonData, Action<BookShopData> callBackOnComplete = null){
		BookShopData bookData = new BookShopData();
		if(jsonData == null){
			if(UnityEngine.Debug.isDebugBuild){
				Debug.LogError(name + " :ParseBookData: jsonData NULL: ");
			}
		} else if(!string.IsNullOrEmpty(jsonData.Value)){
			rootBookDataNode = JSON.Parse(jsonData);
			if(UnityEngine.Debug.isDebugBuild && debugEnable && jsonData != null){
				Debug.Log(name + " :ParseBookData: jsonData: " + jsonData.ToString());
			}

			ParseBookDataByElement(rootBookDataNode, ref bookData);
			if(bookData != null){
				AddToBookDictionaries(dataQueryType, bookData);
			}
		} else if(UnityEngine.Debug.isDebugBuild){
			Debug.LogError(name + " :ParseBookData: could not parse jsonData ");
		}
		if(callBackOnComplete != null){
			callBackOnComplete(bookData);
		}
	}

	/// <summary>
	/// Fills a BookShopData from one JSON object: absent strings become empty, absent numbers
	/// become -1 and absent flags become false. It also records products that have details,
	/// rewrites image links to https when configured and queues the store id with IAPManager.
	/// </summary>
	private void ParseBookDataByElement(JSONNode jsonData, ref BookShopData bookData){
		bookData.bookID = (jsonData[JNODE_ID] != null) ? jsonData[JNODE_ID].AsInt : -1;
		bookData.appStoreID = (jsonData[JNODE_APP_STORE_ID] != null) ? jsonData[JNODE_APP_STORE_ID].Value : string.Empty;
		bookData.title = (jsonData[JNODE_TITLE] != null) ? jsonData[JNODE_TITLE].Value : string.Empty;
		bookData.fullTitle = (jsonData[JNODE_FULL_TITLE] != null) ? jsonData[JNODE_FULL_TITLE].Value : string.Empty;
		bookData.author = (jsonData[JNODE_AUTHOR] != null) ? jsonData[JNODE_AUTHOR].Value : string.Empty;
		bookData.narration = (jsonData[JNODE_NARRATION] != null) ? jsonData[JNODE_NARRATION].Value : string.Empty;
		bookData.tags = (jsonData[JNODE_TAGS] != null) ? jsonData[JNODE_TAGS].Value : string.Empty;
		bookData.publisher = (jsonData[JNODE_PUBLISHER] != null) ? jsonData[JNODE_PUBLISHER].Value : string.Empty;
		bookData.description = (jsonData[JNODE_DESCRIPTION] != null) ? jsonData[JNODE_DESCRIPTION].Value : string.Empty;
		bookData.description_inner = (jsonData[JNODE_DESCRIPTION_INNER] != null) ? jsonData[JNODE_DESCRIPTION_INNER].Value : string.Empty;
		bookData.description_outer = (jsonData[JNODE_DESCRIPTION_OUTER] != null) ? jsonData[JNODE_DESCRIPTION_OUTER].Value : string.Empty;
		bookData.imageThumbnailURL = (jsonData[JNODE_IMAGE_THUMBNAIL] != null) ? jsonData[JNODE_IMAGE_THUMBNAIL].Value : string.Empty;
		bookData.coverURL = (jsonData[JNODE_COVER] != null) ? jsonData[JNODE_COVER].Value : string.Empty;

		// A store id counts as having details only when it has both a cover URL and at least one
		// of author, narration, publisher or a description; it is recorded lowercased and once.
		string appStoreID = bookData.appStoreID.ToLower();
		if(!string.IsNullOrEmpty(bookData.coverURL) && !string.IsNullOrEmpty(appStoreID)){
			if(!string.IsNullOrEmpty(bookData.author)
				|| !string.IsNullOrEmpty(bookData.narration)
				|| !string.IsNullOrEmpty(bookData.publisher)
				|| !string.IsNullOrEmpty(bookData.description)
				|| !string.IsNullOrEmpty(bookData.description_inner)
				|| !string.IsNullOrEmpty(bookData.description_outer)
			){
				if(!productIDDetailsRetrieved.Contains(appStoreID)){
					productIDDetailsRetrieved.Add(appStoreID);
				}
			}
		}
        if (AppBranding.USE_HTTPS)
        {
            if (!string.IsNullOrEmpty(bookData.imageThumbnailURL))
            {
                bookData.imageThumbnailURL = bookData.imageThumbnailURL.Replace("http://", "https://");
            }
            if (!string.IsNullOrEmpty(bookData.coverURL))
            {
                bookData.coverURL = bookData.coverURL.Replace("http://", "https://");
            }
        }
		JSONNode imagesNode = jsonData[JNODE_IMAGES];
		// Missing image, category, character and theme arrays become empty arrays rather than
		// null, so callers can loop over them without null checks.
		JSONArray jArrayImages = (imagesNode != null) ? jsonData[JNODE_IMAGES].AsArray : new JSONArray();
		bookData.imageURLs = new string[jArrayImages.Count];
		for(int i = 0; i < jArrayImages.Count; i++){
			bookData.imageURLs[i] = jArrayImages[i].Value;
            if (AppBranding.USE_HTTPS)
            {
                if (!string.IsNullOrEmpty(bookData.imageURLs[i]))
                {
                    bookData.imageURLs[i] = bookData.imageURLs[i].Replace("http://", "https://");
                }
            }
		}
		// Missing series order becomes -1 and a missing demo flag becomes false.
		bookData.seriesOrder = (jsonData[JNODE_SERIES_ORDER] != null) ? jsonData[JNODE_SERIES_ORDER].AsInt : -1;
		bookData.isDemo = (jsonData[JNODE_DEMO] != null) ? jsonData[JNODE_DEMO].AsBool : false;
		JSONNode categoriesNode = jsonData[JNODE_CATEGORIES];
		JSONArray jArrayCategories = (categoriesNode != null) ? jsonData[JNODE_CATEGORIES].AsArray : new JSONArray();
		bookData.categories = new string[jArrayCategories.Count];
		for(int i = 0; i < jArrayCategories.Count; i++){
			bookData.categories[i] = jArrayCategories[i].Value;
		}
		JSONNode charactersNode = jsonData[JNODE_CHARACTERS];
		JSONArray jArrayCharacters = (charactersNode != null) ? jsonData[JNODE_CHARACTERS].AsArray : new JSONArray();
		bookData.characters = new string[jArrayCharacters.Count];
		for(int i = 0; i < jArrayCharacters.Count; i++){
			bookData.characters[i] = jArrayCharacters[i].Value;
		}
		JSONNode themesNode = jsonData[JNODE_THEMES];
		JSONArray jArrayThemes = (themesNode != null) ? jsonData[JNODE_THEMES].AsArray : new JSONArray();
		bookData.themes = new string[jArrayThemes.Count];
		for(int i = 0; i < jArrayThemes.Count; i++){
			bookData.themes[i] = (jArrayThemes[i] != null) ? jArrayThemes[i].Value : string.Empty;
		}
		bookData.ageRange = (jsonData[JNODE_AGE_RANGE] != null) ? jsonData[JNODE_AGE_RANGE].Value : string.Empty;
		bookData.bookType = (jsonData[JNODE_TYPE] != null) ? jsonData[JNODE_TYPE].Value : string.Empty;
		bookData.language = (jsonData[JNODE_LANGUAGE] != null) ? jsonData[JNODE_LANGUAGE].Value : string.Empty;
		bookData.freeForRegistered = (jsonData[JNODE_FREE_FOR_REGISTERED] != null) ? jsonData[JNODE_FREE_FOR_REGISTERED].AsBool : false;

		// The zip path comes from AppBranding and is set only when the record has a store id.
		string appStoreIDVal = (string)jsonData[JNODE_APP_STORE_ID];
		if(!string.IsNullOrEmpty(appStoreIDVal)){
			bookData.zipURL = AppBranding.GetBookZipPath(appStoreIDVal);
		}
		// For collections, each entry under products becomes a CollectionProduct summary with its
		// own https-rewritten thumbnail. Entries without a products array get an empty list.
		JSONNode productsNode = jsonData[JNODE_PRODUCTS];
		JSONArray jArrayProducts = (productsNode != null) ? jsonData[JNODE_PRODUCTS].AsArray : new JSONArray();
		bookData.collectionProducts = new List<CollectionProduct>();
		for(int i = 0; i < jArrayProducts.Count; i++){
			CollectionProduct collectionProductData = new CollectionProduct();
			JSONNode productNode = jArrayProducts[i];
			if(productNode != null){
				collectionProductData.bookID = (productNode[JNODE_ID] != null) ? productNode[JNODE_ID].AsInt : -1;
				collectionProductData.title = (productNode[JNODE_TITLE] != null) ? productNode[JNODE_TITLE].Value : string.Empty;
				collectionProductData.bookType = (productNode[JNODE_TYPE] != null) ? productNode[JNODE_TYPE].Value : string.Empty;
				collectionProductData.appStoreID = (productNode[JNODE_APP_STORE_ID] != null) ? productNode[JNODE_APP_STORE_ID].Value : string.Empty;
				collectionProductData.imageThumbnailURL = (productNode[JNODE_IMAGE_THUMBNAIL] != null) ? productNode[JNODE_IMAGE_THUMBNAIL].Value : string.Empty;
		        if (AppBranding.USE_HTTPS)
		        {
		            if (!string.IsNullOrEmpty(collectionProductData.imageThumbnailURL))
		            {
		                collectionProductData.imageThumbnailURL = collectionProductData.imageThumbnailURL.Replace("http://", "https://");
		            }
		        }
				bookData.collectionProducts.Add(collectionProductData);
			}
		}
		bookData.ConvertNullTexts();
		// Every parsed record with a store id is queued with IAPManager, including records parsed
		// more than once.
		if(!string.IsNullOrEmpty(bookData.appStoreID) && IAPManager.Instance != null){
			IAPManager.Instance.AddProductToQueue(bookData.appStoreID);
		}
	}
	#endregion

	#region PRIVATE_MENU_STRUCTURE_SET_UP
	/// <summary>
	/// Clears the menu list and starts it with Home at id 0, so a reparse does not stack entries on
	/// top of old ones.
	/// </summary>
	private void AddDefaultHomeMenu(){
		if(menuStructureDataList == null){
			menuStructureDataList = new List<MenuStructureData>();
		}
		menuStructureDataList.Clear();
		MenuStructureData menuData = new MenuStructureData();
		menuData.name = "[DEFAULT] Home";
		menuData.submenu = new List<Submenu>();
		menuData.id = 0;
		menuStructureDataList.Add(menuData);
	}

	/// <summary>
	/// Adds MyBooks at id 1. Awake passes true to start an empty list; the parser passes false to
	/// append after Home.
	/// </summary>
	private void AddDefaultMenuItems(bool clearFirst){
		if(clearFirst){
			if(menuStructureDataList == null){
				menuStructureDataList = new List<MenuStructureData>();
			}
			menuStructureDataList.Clear();
		}
		MenuStructureData menuData = new MenuStructureData();
		menuData.name = "[DEFAULT] MyBooks";
		menuData.submenu = new List<Submenu>();
		menuData.id = 1;
		menuStructureDataList.Add(menuData);

	}

	/// <summary>
	/// Adds AllBooks at id 2, after Home and MyBooks.
	/// </summary>
	private void AddDefaultAllBooksMenu(){
		MenuStructureData menuData = new MenuStructureData();
		menuData.name = "[DEFAULT] AllBooks";
		menuData.submenu = new List<Submenu>();
		menuData.id = 2;
		menuStructureDataList.Add(menuData);
	}

	/// <summary>
	/// Takes its id from the list length at the time it is added. After Home, MyBooks, AllBooks and
	/// two server menus, Account gets id 5.
	/// </summary>
	private void AddDefaultAccountMenu(){
		MenuStructureData menuData = new MenuStructureData();
		menuData.name = "[DEFAULT] Account";
		menuData.submenu = null;
		menuData.id = menuStructureDataList.Count;
		menuStructureDataList.Add(menuData);
	}

	/// <summary>
	/// Added right after Account, so its id is one higher; in the same example Support gets id 6.
	/// </summary>
	private void AddDefaultSupportMenu(){
		MenuStructureData menuData = new MenuStructureData();
		menuData.name = "[DEFAULT] Support";
		menuData.submenu = null;
		menuData.id = menuStructureDataList.Count;
		menuStructureDataList.Add(menuData);

	}
	#endregion
}
