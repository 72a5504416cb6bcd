/*
 * Drives in-app purchases through Unity IAP. It collects product ids, registers them with the
 * purchasing module, and caches each product's store state, price and receipt under a lower-cased
 * id. It then turns purchase results into downloads, dialogs and events. Start waits for the book
 * download manager's initialised event; RequestDataFromAppStore then drains the id queue into a
 * ConfigurationBuilder and calls UnityPurchasing.Initialize. OnInitialized stores the static
 * controller and fills the cache through ProcessUpdatedProductDetails. Ids seen later are queued
 * by AddProductToQueue and added through FetchAdditionalProducts from a coroutine, while
 * ProcessPurchase validates receipts locally before unlocking content.
 */
using com.dradanor.nativeMedia;
using com.dradanor.utils;
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;
using UnityEngine.Purchasing.Security;
using UnityEngine.UI;
using System.Linq;

/// <summary>
/// Acts as both the Unity IAP store listener and the lookup that UI code queries for status, price
/// and receipts, kept as one persistent instance by Awake. Most queries lower-case the id to use it
/// as the dictionary key, and derive the store-specific form with GetAppStoreSpecificProductID.
/// </summary>
public class IAPManager : MonoBehaviour , IStoreListener
{
    /// <summary>
    /// Seconds that download progress may stay unchanged before RequestTimeOut reports a timeout; a
    /// request whose progress sits still for more than 20 seconds is dropped by FixedUpdate.
    /// </summary>
    public const float TIME_OUT = 20f;

    [SerializeField]
    private List<string> productsAndCollectionsIDList = new List<string>();

    /// <summary>
    /// Set when PurchaseProductID finds the store initialised, and cleared by ProcessPurchase or a
    /// confirmed dialog; read through PurchaseInProgress.
    /// </summary>
    private bool purchaseInProgress;
    private bool canMakePayments = true;

    // store App store specifc product ids as key, easier to lookup.
    private Dictionary<string, IAPProductID> refAppStoreIDLowerCaseToIAPProductID = new Dictionary<string, IAPProductID>();

    [SerializeField]
    private List<IAPProductID> listIAPProductID = new List<IAPProductID>();

    /// <summary>
    /// The controller and provider are static and assigned together in OnInitialized. IsInitialized
    /// requires both to be non-null, which gates purchases, status lookups and restore on a
    /// successful initialisation.
    /// </summary>
    private static IStoreController m_StoreController;
    private static IExtensionProvider m_StoreExtensionProvider;
    private static IAppleExtensions m_AppleExtensions;
    Selectable m_InteractableSelectable;

    /// <summary>
    /// Used to determine if wwww has timed out... recommende using unitywebrequest instead so you can have more granular control
    /// </summary>
    private IAPManager.RequestTimeOut requestTimeOut;

    /// <summary>
    /// Assigned by the first Awake; any later instance destroys its own game object.
    /// </summary>
    public static IAPManager Instance { get; private set; }

    #region callbacks

    /// <summary>
    /// Called from IAPManager after initalisation success - Called just after OnAllProductsChanged
    /// </summary>
    public event Action OnIAPManagerInitialisedSuccess;

    /// <summary>
    /// Called from IAPManager after initalisation failed
    /// </summary>
    public event Action OnIAPManagerInitialisedFailed;

    /// <summary>
    /// Called from IAPManager OnInitialized and OnProductFetchComplete - Called just before OnIAPManagerInitialisedSuccess 
    /// </summary>
    public event Action OnAllProductsChanged;

    /// <summary>
    /// Raised with the product id, its new state and whether a validated receipt caused the change.
    /// ProcessPurchase raises it only after a valid receipt and passes true; OnPurchaseFailed
    /// always passes false.
    /// </summary>
    public event Action<string, ProductIDState, bool>   OnProductChanged;

    /// <summary>
    /// Raised with the web request's error text, or with "timeout" when FixedUpdate abandons a
    /// stalled request.
    /// </summary>
    public event Action<string>							OnJsonLoadingError;

    /// <summary>
    /// Guards PollFetchProductsDetails so that only one coroutine drains the queue at a time. It is
    /// cleared as soon as the request is handed to the store, not when the store's callback
    /// arrives.
    /// </summary>
    private bool                    fetchingProductDetails;
    /// <summary>
    /// True only while the product-id web request is in flight; FixedUpdate checks for a timeout
    /// only while it is set.
    /// </summary>
    private bool                    _loadingJson;
    private WWW                     _www;
    private bool                    restoringPurchases;
    /// <summary>
    /// Incremented by ProcessPurchase for each valid purchase while restoringPurchases is set;
    /// OnTransactionsRestored logs it.
    /// </summary>
    private int                     restoreItemCount;
    /// <summary>
    /// When set in a debug build, RequestDataFromAppStore switches the purchasing module's fake
    /// store to its developer UI mode.
    /// </summary>
    private bool                    useMockBillingSystem = false;
    /// <summary>
    /// Gates most verbose logging. Even when it is true, nearly every log also requires a debug
    /// build.
    /// </summary>
    private bool                    debugEnable = false;
    /// <summary>
    /// Completion callback held between RestorePurchases and OnTransactionsRestored, which runs it
    /// once on success and then clears it.
    /// </summary>
    private Action                  CallBackOnCompleteRestorePurchases;
    #endregion callbacks


	
    #region public functions

    /// <summary>
    /// True from the moment PurchaseProductID attempts a buy on an initialised store until
    /// ProcessPurchase or HandleEvent_DialogConfirmed clears it.
    /// </summary>
    public bool PurchaseInProgress
    { 
        get
        {
            return this.purchaseInProgress;
        }
    }

    /// <summary>
    /// /// to use this callback on restore complete 
    /// </summary>
    /// <param name="CallBackOnComplete">Call back on complete.</param>
    /// <param name="CallBackOnError">Call back on error.</param>
    public void RestorePurchases(Action CallBackOnComplete = null, Action CallBackOnError = null)
    {
        // When the store is initialised, shows the busy indicator and produces the restore summary
        // at once through OnTransactionsRestored(true), counting the books already downloaded.
        // Otherwise a dialog explains the problem, and CallBackOnError runs in every uninitialised
        // case.
        if(Debug.isDebugBuild)
            Debug.LogWarning("RestorePurchases: ");

        // Drops any callback left by an earlier call, so only the one passed now can fire.
        this.CallBackOnCompleteRestorePurchases = null;

        if(this.IsInitialized())
        {
            if(Debug.isDebugBuild)
                Debug.Log("RestorePurchases started ...");

            // The indicator stays visible after this branch; HandleEvent_DialogConfirmed and
            // HandleEvent_DialogCancelled are the methods here that hide it again.
            ShopController.instance.ShowBusyIndicator(true);

            // so used custom setup for 'clueless idiots' 
            this.CallBackOnCompleteRestorePurchases = CallBackOnComplete;
            // Must run after the callback is stored, because OnTransactionsRestored invokes and
            // then clears it.
            this.OnTransactionsRestored(true);
        }
        else
        {
            if(Debug.isDebugBuild)
                Debug.Log("RestorePurchases FAIL. Not initialized.");
           
            // Online but uninitialised means the store itself is unavailable, so a
            // store-unavailable dialog is shown. Offline, the user gets the connection message and
            // the busy indicator is hidden.
            if(ServerUtils.IsConnectedToInternet())
            {
                NativeDialogs.ShowDialogMessage(TranslationManager.GetTranslation("Button/ButtonRestore")
                                                , TranslationManager.GetTranslation("Text/MsgAppStoreNotAvailable")
                                                , TranslationManager.GetTranslation("Text/MsgOk")
                                               );
            }
            else
            {
                NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgInternetConnectionRequired"));
                ShopController.instance.ShowBusyIndicator(false);
            }

            if(CallBackOnError != null)
                CallBackOnError();
        }
    }

    /// <summary>
    /// Bookentity: productID -> fullAccessProductID
    /// Collection: entity.productID
    /// </summary>
    /// <returns>The product I.</returns>
    /// <param name="productID">Product I.</param>
    /// Same as above -
    /// productID can be BookEntity.appStoreSpecificFullAccessProductID or CollectionEntity.ProductID
    public void PurchaseProductID(string productID, string bookType, string bookTitle)
    {
        // Looks the product up in the controller under up to four spellings and starts an
        // asynchronous purchase if it is available. The outcome arrives later in ProcessPurchase
        // or OnPurchaseFailed.
        if(Debug.isDebugBuild)
            Debug.Log("PurchaseProductID: productID: " + productID);

        bool isComic = false;
        IAPProductID iapProdId = null;

        String productIDLowerCase = productID.ToLower();
        string appStoreSpecificID = this.GetAppStoreSpecificProductID(productID);

        // With no book type, the comic flag comes from the cached entry if there is one. Otherwise
        // any book type containing "comic" in any case counts; for example, "Graphic Comic" gives
        // true.
        if(String.IsNullOrEmpty(bookType))
        {
            if(Debug.isDebugBuild)
                Debug.Log("PurchaseProductID: productID: bookType NULL");

            if(refAppStoreIDLowerCaseToIAPProductID.ContainsKey(productIDLowerCase))
                iapProdId = refAppStoreIDLowerCaseToIAPProductID[productIDLowerCase];

            if(iapProdId != null)
                isComic = iapProdId.isComic;
        }
        else
        {
            isComic = bookType.ToLower().Contains("comic");
        }

        // Exceptions from the lookups or from InitiatePurchase are caught and only logged in debug
        // builds, so callers never see them.
        try
        {
            // Before initialisation nothing is attempted and no dialog is shown; only a debug log
            // records the call.
            if(this.IsInitialized())
            {
                var product = (Product)null;
                string appStoreSpecificIDLowerCase = appStoreSpecificID.ToLower();
                string appStoreSpecificFullAccessProductID = this.GetAppStoreSpecificProductID(productID, true);
                string appStoreSpecificFullAccessProductIDLowerCase = appStoreSpecificFullAccessProductID.ToLower();

                var debug = "";

                if(UnityEngine.Debug.isDebugBuild && debugEnable) 
                {
                    debug = "IAPManager: FetchProductDetails: trying productIDLowerCase: " + productIDLowerCase;
                    Debug.Log (debug);
                }

                // Lookups run in this order: lower-cased id, id as given, store-specific id, then
                // that id lower-cased, and the first non-null result wins. For "Book7" the first
                // two tries are "book7" and "Book7", followed by the two derived forms.
                product = m_StoreController.products.WithID(productIDLowerCase); 

                if(product == null) 
                {
                    if(UnityEngine.Debug.isDebugBuild && debugEnable) 
                    {
                        debug = "IAPManager: FetchProductDetails: trying productID: " + productID;
                        Debug.Log(debug);
                    }
                    product = m_StoreController.products.WithID(productID);
                }

                if(product == null) 
                {
                    if(UnityEngine.Debug.isDebugBuild && debugEnable) 
                    {
                        debug = "PurchaseProductID: Purchasing product using: appStoreSpecificID " + appStoreSpecificID;
                        Debug.Log(debug);
                    }
                    product = m_StoreController.products.WithID(appStoreSpecificID);
                }

                if(product == null) 
                {
                    if(UnityEngine.Debug.isDebugBuild && debugEnable) 
                    {
                        debug = "PurchaseProductID: Purchasing product using: appStoreSpecificIDLowerCase " + appStoreSpecificIDLowerCase; 
                        Debug.Log(debug);
                    }
                    product = m_StoreController.products.WithID(appStoreSpecificIDLowerCase);
                }

                // Set before the availability check, so it is also true when the product is
                // missing and only the unavailable dialog appears.
                this.purchaseInProgress = true;

                // A product that exists but is not available to purchase takes the same reporting
                // path as one that was not found.
                if(product != null && product.availableToPurchase)
                {
                    if(Debug.isDebugBuild)
                        Debug.Log(string.Format("PurchaseProductID: Purchasing product asychronously: '{0}'", product.definition.id));

                    m_StoreController.InitiatePurchase(product);
                }
                else
                {
                    if(Debug.isDebugBuild)
                        Debug.Log("PurchaseProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");

                    // Shows the translated product-unavailable dialog, naming the store-specific
                    // form of the id.
                    this.ReportProductUnavailableForPurchase(productID, bookTitle);
                }
            }
            else
            {
                if(Debug.isDebugBuild)
                    Debug.Log("PurchaseProductID FAIL. Not initialized.");
            }
        }
        catch(Exception e)
        {
            if(Debug.isDebugBuild)
                Debug.Log("PurchaseProductID: FAIL. Exception during purchase. " + e);

        }
    }

    /// <summary>
    /// Returns the cached state when the lower-cased id is known. Otherwise, once the store is
    /// initialised, it asks the controller under the store-specific id and then its lower-cased
    /// form, and caches a new entry when a product is found. Before initialisation it reports
    /// fetchingStoreData and caches nothing.
    /// </summary>
    public ProductIDState GetStatus(string productID)
    {
        string _appStoreLowerCase = productID.ToLower();
        IAPProductID iapProdId = null;
        // Default answer for unknown ids, for ids the store does not know, and for products that
        // are neither owned nor purchasable.
        ProductIDState productIDState = ProductIDState.fetchingStoreData;

        if(this.refAppStoreIDLowerCaseToIAPProductID.ContainsKey(_appStoreLowerCase))
        {
            iapProdId = this.refAppStoreIDLowerCaseToIAPProductID[_appStoreLowerCase];
            productIDState = iapProdId.status;
        }
        else if(this.IsInitialized())
        {
            iapProdId = new IAPProductID();
            iapProdId.appStoreIDLowerCase = _appStoreLowerCase;
            iapProdId.appStoreSpecificID  = productID;

            string appStoreSpecificID      = this.GetAppStoreSpecificProductID(productID);
            string appStoreSpecificIDLower = appStoreSpecificID.ToLower();

            var product = m_StoreController.products.WithID(appStoreSpecificID);

            if(product == null)
                product = m_StoreController.products.WithID(appStoreSpecificIDLower);

            if(product != null)
            {
                // A receipt takes priority over availability, so an owned product reads as
                // purchased even if it is still listed for sale.
                if(product.hasReceipt)
                    productIDState = iapProdId.status = ProductIDState.purchased;
                else if(product.availableToPurchase)
                    productIDState = iapProdId.status = ProductIDState.availableToPurchase;
                else
                    productIDState = ProductIDState.fetchingStoreData;

                // Only found products are cached, so the next call for the same id takes the
                // dictionary path; an id the store does not know is looked up again on every call.
                this.refAppStoreIDLowerCaseToIAPProductID.Add(_appStoreLowerCase, iapProdId);
            }
        }
        else
        {
            if(Debug.isDebugBuild && UnityEngine.Debug.isDebugBuild && this.debugEnable == true)
                Debug.LogWarning("GetStatus: Not Inialised");
        }

        return productIDState;
    }

    /// <summary>
    /// Queues a product id for fetching when it is not known yet
    /// </summary>
    /// <param name="productID"></param>
    public void AddProductToQueue(string productID)
    {
        // Queues only ids that have no cache entry, because GetIAPProductEntityOrCreateNew is
        // called without createNew and so only looks up. An id already waiting in the queue is not
        // added twice.
        if(Debug.isDebugBuild && UnityEngine.Debug.isDebugBuild && this.debugEnable == true)
            Debug.LogWarning("IAPMAnager: AddProductToQueue: " + productID);

        IAPProductID iapProdId = this.GetIAPProductEntityOrCreateNew(productID);

        if(iapProdId == null)
        {
            if(!this.productsAndCollectionsIDList.Contains(productID))
                this.productsAndCollectionsIDList.Add(productID);
        }
        else
        {
            // don't refetch
        }
    }

    public void FetchProductDetailsInQueue()
    {
        // Starts the fetch coroutine only when something is queued and no fetch is already
        // running.
        if(productsAndCollectionsIDList.Count >0 && this.fetchingProductDetails == false){
            base.StartCoroutine(PollFetchProductsDetails());
        }
    }
		
    public void FetchProductDetailsImmediately(string productID)
    {
        // Queues the id unless it is cached, then starts a fetch even if nothing was queued; in
        // that case PollFetchProductsDetails sends the store an empty set.
        this.AddProductToQueue(productID);

        if(this.fetchingProductDetails == false)
            base.StartCoroutine(this.PollFetchProductsDetails());
    }

    /// <summary>
    /// Waits for initialisation, then turns every queued id the controller does not know into a
    /// non-consumable ProductDefinition. It asks the store for all of them in one
    /// FetchAdditionalProducts call, with results landing in OnGetProductDetailsSuccess or
    /// OnGetProductDetailsFetchFailed.
    /// </summary>
    private IEnumerator PollFetchProductsDetails() 
    {
        if(UnityEngine.Debug.isDebugBuild && this.productsAndCollectionsIDList != null)
            UnityEngine.Debug.Log("FetchProductsDetails: productsAndCollectionsIDList.Count: " + productsAndCollectionsIDList.Count);

        // A second coroutine started while one is running passes this check as false and ends
        // without doing anything.
        if(this.fetchingProductDetails == false)
        { 
            this.fetchingProductDetails = true;

            // Polls once a second until the store controller exists and the singleton named in the
            // loop condition reports IsInitialised. If either never happens, the coroutine keeps
            // waiting.
            do
            { 
                yield return new WaitForSeconds (1f); 
            }
            while(m_StoreController == null || AmazonRDSManager.Instance.IsInitialised == false);

            var debug = "";
            // Definitions are collected across the whole queue so that one store request covers
            // them all.
            var additionalProducts = new HashSet<ProductDefinition>();

            while(this.productsAndCollectionsIDList.Count > 0)
            { 

                // The id is removed before the lookup, so it leaves the queue whether or not the
                // store knows it.
                var productID = this.productsAndCollectionsIDList [0];
                this.productsAndCollectionsIDList.RemoveAt(0);

                var appStoreSpecificID = this.GetAppStoreSpecificProductID(productID);
                var productIDLowerCase = productID.ToLower();

                if(UnityEngine.Debug.isDebugBuild && debugEnable) {
                    debug = "IAPManager: FetchProductDetails: trying appStoreSpecificID: " + appStoreSpecificID;
                    Debug.Log (debug);
                }

                // This lookup order differs from PurchaseProductID: store-specific id first, then
                // the id as given, then the lower-cased id.
                var product = m_StoreController.products.WithID(appStoreSpecificID);

                if(product == null) {
                    if(UnityEngine.Debug.isDebugBuild && debugEnable) {
                        debug = "IAPManager: FetchProductDetails: trying productID: " + productID;
                        Debug.Log(debug);
                    }
                    product = m_StoreController.products.WithID(productID);
                }

                if(product == null) {
                    if(UnityEngine.Debug.isDebugBuild && debugEnable) {
                        debug = "IAPManager: FetchProductDetails: trying productIDLowerCase: " + productIDLowerCase;
                        Debug.Log(debug);
                    }
                    product = m_StoreController.products.WithID(productIDLowerCase);
                }

                if(product == null) {
                    // New products are keyed by the lower-cased id and use the store-specific id
                    // as their store id, matching how RequestDataFromAppStore registers them; they
                    // are always non-consumable.
                    var definition = new ProductDefinition(productIDLowerCase, appStoreSpecificID, ProductType.NonConsumable);
                    additionalProducts.Add(definition);
                }
            }

            if(m_StoreController != null)
            {
                m_StoreController.FetchAdditionalProducts(additionalProducts, OnGetProductDetailsSuccess, OnGetProductDetailsFetchFailed);
            }
            else
            {
                if(UnityEngine.Debug.isDebugBuild && debugEnable) 
                    Debug.LogWarning("IAPManager: FetchProductDetails: m_StoreController null ");
            }

            // Cleared right after the request is sent, so another fetch may start before this
            // one's callback arrives.
            this.fetchingProductDetails = false;
        }
    }

    /// <summary>
    /// Refreshes the whole cache from the controller, then raises OnAllProductsChanged so listeners
    /// can re-read prices and states.
    /// </summary>
    public void OnGetProductDetailsSuccess() 
    {
        if(UnityEngine.Debug.isDebugBuild && debugEnable) 
            Debug.Log("IAPManager: OnGetProductDetailsFetchFailed: ");

        if(m_StoreController != null)
        {
            ProcessUpdatedProductDetails(m_StoreController);

            if(OnAllProductsChanged != null)
                OnAllProductsChanged();
        }
    }

    /// <summary>
    /// Only logs the reason in debug builds; the cache and events are untouched. Ids already
    /// removed from the queue are not retried unless something queues them again.
    /// </summary>
    public void OnGetProductDetailsFetchFailed(InitializationFailureReason error) 
    {
        if(UnityEngine.Debug.isDebugBuild && debugEnable) 
            Debug.Log("IAPManager: OnGetProductDetailsFetchFailed: Billing failed to initialize!" );

        switch(error) {
            case InitializationFailureReason.AppNotKnown:
                if(UnityEngine.Debug.isDebugBuild && debugEnable) 
                    Debug.LogError("IAPManager: OnGetProductDetailsFetchFailed: Is your App correctly uploaded on the relevant publisher console?");
                    break;
            case InitializationFailureReason.PurchasingUnavailable:
                if(UnityEngine.Debug.isDebugBuild && debugEnable) 
                    Debug.Log("IAPManager: OnGetProductDetailsFetchFailed: Billing disabled!");
                  break;
            case InitializationFailureReason.NoProductsAvailable:
                if(UnityEngine.Debug.isDebugBuild && debugEnable) 
                    Debug.Log("IAPManager: OnGetProductDetailsFetchFailed: No products available for purchase!");
                  break;
            default:
                if(UnityEngine.Debug.isDebugBuild && debugEnable) 
                    Debug.Log("IAPManager: OnGetProductDetailsFetchFailed: Unknown error: " + error);
                  break;
        }
    }

    /// <summary>
    /// Gets the local product receipt for mapping to Comic as well as full accesss products (FAP).
    /// </summary>
    /// <returns>The product receipt.</returns>
    /// <param name="productID">Product I.</param>
    public string GetProductReceipt(string productID)
    {		
        // Returns the cached receipt when the lower-cased id has a non-empty one. Otherwise it
        // returns the controller's receipt found under the store-specific id or its lower-cased
        // form, or an empty string if neither has one. Unlike GetProductPrice, a miss does not
        // queue the id.
        bool    returned        = false;
        IAPProductID iapProdId  = null;
        // Empty is also the answer before initialisation, when the controller is null and the
        // store lookup is skipped.
        string  receipt         = String.Empty;
        String  productIDLowerCase   = productID.ToLower();

        string appStoreSpecificID       = this.GetAppStoreSpecificProductID(productID);
        string appStoreSpecificIDLower  = appStoreSpecificID.ToLower();

        /// Check if receipt is stored already
        if(this.refAppStoreIDLowerCaseToIAPProductID.ContainsKey(productIDLowerCase)) 
        {
            iapProdId   = this.refAppStoreIDLowerCaseToIAPProductID[productIDLowerCase];
            receipt     = iapProdId.receipt;

            if(!string.IsNullOrEmpty(receipt))
                returned = true;		
        }

        if(!returned) {

            if(m_StoreController != null)
            {
                /// Else fetch from iap database
                var cachedProduct = m_StoreController.products.WithID(appStoreSpecificID);

                if(cachedProduct == null) 
                    cachedProduct = m_StoreController.products.WithID(appStoreSpecificIDLower);

                if(cachedProduct != null) 
                {				
                    receipt = cachedProduct.receipt;

                    if(!string.IsNullOrEmpty(receipt))
                        returned = true;
                }
                else
                {
                    if(UnityEngine.Debug.isDebugBuild && debugEnable) 
                        Debug.LogWarning("IAPManager: GetProductReceipt: cachedProduct NULL");
                }
            }
        }

        return receipt;
    }

    public string GetProductPrice(string productID)
    {
        // Uses the same two-step lookup as GetProductReceipt, reading localizedPrice from the
        // cache or the controller's localized price string. When both are empty, the empty string
        // is returned immediately and the id is queued for a later fetch.
        bool    returned        = false;
        String  productPrice    = string.Empty;

        String  productIDLowerCase   = productID.ToLower();
        IAPProductID iapProdId  = null;

        /// Check if price is mapped already
        if(this.refAppStoreIDLowerCaseToIAPProductID.ContainsKey(productIDLowerCase)) 
        {
            iapProdId       = this.refAppStoreIDLowerCaseToIAPProductID[productIDLowerCase];
            productPrice    = iapProdId.localizedPrice;

            if(!string.IsNullOrEmpty(productPrice))
                returned = true;		
        }
        
        string appStoreSpecificID       = this.GetAppStoreSpecificProductID(productID);
        string appStoreSpecificIDLower  = appStoreSpecificID.ToLower();

        if(!returned)
        {
            if(m_StoreController != null)
            {
                /// Else fetch from iap database
                var cachedProduct = m_StoreController.products.WithID(appStoreSpecificID);
                
                if(cachedProduct == null) 
                    cachedProduct = m_StoreController.products.WithID(appStoreSpecificIDLower);

                if(cachedProduct != null) 
                {
                    productPrice = cachedProduct.metadata.localizedPriceString;
                    
                    if(!string.IsNullOrEmpty(productPrice))
                        returned = true;
                }
                else
                {
                    if(UnityEngine.Debug.isDebugBuild && debugEnable) 
                        Debug.LogWarning("IAPManager: GetProductPrice: cachedProduct NULL");
                }
            }
        }
        
        /// Fallback plan attempt to fetch the info from AS
        if(!returned)
        {	            
            // Queues only ids without a cache entry, so a cached entry with an empty price is not
            // fetched again. The queue is processed by FetchProductDetailsInQueue or a later
            // fetch, after which OnAllProductsChanged signals the new prices.
            this.AddProductToQueue(productID);
        }

        return productPrice;
    }

    /// <summary>
    /// Gets the or create new. productID is whatever the key is... not tested 100% on Android so could b diff.
    /// </summary>
    /// <returns>The ITP eproduct entity or create new.</returns>
    /// <param name="productID">Product I.</param>
    /// <param name="createNew">If set to <c>true</c> createnew.</param>
    /// 
    public IAPProductID GetIAPProductEntityOrCreateNew(string productID, bool createNew = false)
    {
        // Finds the entry by lower-cased id. With createNew, an unknown id gets a new entry
        // holding the lower-cased and original ids, which is added to listIAPProductID only; the
        // dictionary is left unchanged.
        IAPProductID iapProdID = null;

        string productIDLowerCase = productID.ToLower();

        if(this.refAppStoreIDLowerCaseToIAPProductID.ContainsKey(productIDLowerCase))
        {
            iapProdID = this.refAppStoreIDLowerCaseToIAPProductID[productIDLowerCase];
        }
        else
        {
            if(createNew == true)
            {
                iapProdID = new IAPProductID();
                // remember this function cant be used to mapped entityprod vs fapprod as still gatewaing off of the key
                iapProdID.appStoreIDLowerCase = productIDLowerCase;
                iapProdID.appStoreSpecificID = productID;

                if(!this.listIAPProductID.Contains(iapProdID))
                    this.listIAPProductID.Add(iapProdID);
            }
        }

        return iapProdID;
    }

    public bool CanMakePayments{
        get{ 
            return canMakePayments;
        }
    }

    /// <summary>
    /// Used to determin whather a store specific id is Comic or full access version by relying on prefix naming on IAP store.
    /// Ie Comic is always postfixed with _mc
    /// </summary>
    /// <returns><c>true</c>, if app store specific I dof type comic was ised, <c>false</c> otherwise.</returns>
    /// <param name="storeSpecificID">Store specific I.</param>
    /// <param name="productID">Product I.</param>
    public bool IsAppStoreSpecificIDOfTypeComic(string storeSpecificID, out String productID)
    {
        // Comic detection is a case-insensitive "_mc" suffix test, and the id is returned
        // unchanged through productID. For "Book12_MC" the result is true and productID is
        // "Book12_MC".
        bool result = storeSpecificID.ToLower().EndsWith("_mc");
        productID = storeSpecificID;
        return result;
    }
    #endregion public functions

    #region store_interface_methods
    /// <summary>
    /// Called when a purchase completes.
    /// This method will be called each time purchases complete, regardless of source.
    /// OR called from ONly when external/new purchases complete & here we add any items to downloads as relevant
    /// Return Complete if the event is fully handled.Return Pending if the purchase won't be confirmed until later.
    /// </summary>
    /// <param name="e">E.</param>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e) 
    {
        // Maps the store-specific id back to a generic id and validates the receipt locally. When
        // the receipt is valid, it updates or creates the cache entry, registers the purchase and
        // marks the product downloadable. It returns Complete whether or not the receipt was
        // valid, so the store treats every purchase reaching this point as finished.
        if(UnityEngine.Debug.isDebugBuild && debugEnable) 
            Debug.Log("IAPManager: ProcessPurchase: ");

        PurchaseProcessingResult purchaseProcessingResult = PurchaseProcessingResult.Pending;

        string productID            = String.Empty;
        string validatedReceipt     = String.Empty;
        // storeSpecificId, not definition.id, is the starting point here, so both the generic id
        // and the dictionary key come from the store's own id.
        string storeSpecificId      = e.purchasedProduct.definition.storeSpecificId;
        string genericProductID     = this.GetGenericProductID(storeSpecificId);
        bool isComic                = this.IsAppStoreSpecificIDOfTypeComic(genericProductID, out productID);
        string productIDLowerCase   = productID.ToLower();

        if(UnityEngine.Debug.isDebugBuild && debugEnable) 
            Debug.Log("IAPManager: ProcessPurchase: Purchase OK: productID: " + productID);

        if(UnityEngine.Debug.isDebugBuild && debugEnable) 
            Debug.Log("IAPManager: ProcessPurchase: Purchase OK: productIDLowerCase: " + productIDLowerCase);

        if(UnityEngine.Debug.isDebugBuild && debugEnable) 
            Debug.Log("IAPManager: ProcessPurchase: Purchase OK: id: " + e.purchasedProduct.definition.id);

        if(UnityEngine.Debug.isDebugBuild && debugEnable) 
            Debug.Log("IAPManager: ProcessPurchase: Receipt: " + e.purchasedProduct.receipt);

        // Succeeds only when a decoded receipt names this product under its generic or
        // store-specific id. On success validatedReceipt is the raw receipt string; otherwise it
        // is empty.
        bool isReceiptValidForProduct = this.HasProductAValidReceipt(storeSpecificId, productID, e.purchasedProduct.receipt, out validatedReceipt);

        if(UnityEngine.Debug.isDebugBuild && debugEnable) 
            Debug.Log("IAPManager: ProcessPurchase: validatedReceipt: " + validatedReceipt);

        // Lookup only; an unknown product gets a fresh entry just below, and only when its receipt
        // is valid.
        IAPProductID purchasedIAPProductID = this.GetIAPProductEntityOrCreateNew(productID);

        if(purchasedIAPProductID == null && isReceiptValidForProduct)
        {	
            if(UnityEngine.Debug.isDebugBuild && debugEnable) 
                Debug.LogWarning("IAPManager: ProcessPurchase: refAppStoreIDLowerCaseToIAPProductID does not contain: " + productIDLowerCase);

            if(UnityEngine.Debug.isDebugBuild && debugEnable) 
                Debug.LogWarning("IAPManager: ProcessPurchase: refAppStoreIDLowerCaseToIAPProductID creating new IAPProductID");

            purchasedIAPProductID = new IAPProductID();
        }

        // Every field is rewritten from the purchase, so an entry created earlier with partial
        // data ends up complete and marked purchased.
        if(isReceiptValidForProduct) 
        {							
            // not needed so far, but just update all fields as neccessary
            if(purchasedIAPProductID != null)
            {   
                // productID
                // NB: the key is also productID so can use this as the productID manages
                purchasedIAPProductID.appStoreIDLowerCase   = productIDLowerCase;

                // NB: appstore prefix is added back on..
                purchasedIAPProductID.appStoreSpecificID    = storeSpecificId;

                // price
                purchasedIAPProductID.localizedPrice        = e.purchasedProduct.metadata.localizedPriceString;

                // receipt
                purchasedIAPProductID.receipt               = e.purchasedProduct.receipt;

                // Status
                purchasedIAPProductID.status                = ProductIDState.purchased; 
                purchasedIAPProductID.isComic               = isComic;

                // reference us
                if(!this.refAppStoreIDLowerCaseToIAPProductID.ContainsKey(productIDLowerCase))
                    this.refAppStoreIDLowerCaseToIAPProductID.Add    (productIDLowerCase, purchasedIAPProductID);

                if(!this.listIAPProductID.Contains(purchasedIAPProductID))
                    this.listIAPProductID.Add(purchasedIAPProductID);

                if(UnityEngine.Debug.isDebugBuild && debugEnable) 
                    Debug.Log("IAPManager: ProcessPurchase: adding " + productID + " BookDownloadManager.Instance.AddPurchasedProductToDownloadable()  ");

                // RegisterPurchase receives the generic id together with the receipt that passed
                // validation.
                AmazonRDSManager.Instance.RegisterPurchase(productID, validatedReceipt);

                // item is now ready for download and can be used from Local Json BookEntities. 
                // can use the productID here since we have guaranteed most ids in apple to be lowercase 
                if(BookDownloadManager.Instance != null)
                    BookDownloadManager.Instance.AddPurchasedProductToDownloadable(productID);

                // Counted only while the restore flag is set; the purchase itself is handled the
                // same way either way.
                if(this.restoringPurchases)
                    this.restoreItemCount++;
            }
            else
            {
                if(UnityEngine.Debug.isDebugBuild && debugEnable) 
                    Debug.LogError("IAPManager: ProcessPurchase: purchasedIAPProductID NULL ");
            }
        }
        else
        {
            if(UnityEngine.Debug.isDebugBuild && debugEnable) 
                Debug.LogError("IAPManager: ProcessPurchase: validPurchase FALSE ");
        }

        // Listeners hear only about valid purchases; an invalid receipt produces no event and no
        // dialog.
        if(this.OnProductChanged != null && isReceiptValidForProduct == true)
            this.OnProductChanged(productID, purchasedIAPProductID.status, isReceiptValidForProduct);            

        // Complete is returned on both branches, so an invalid receipt is not left pending for
        // redelivery.
        purchaseProcessingResult = PurchaseProcessingResult.Complete;

        if(UnityEngine.Debug.isDebugBuild && debugEnable) 
            Debug.Log("IAPManager: ProcessPurchase: purchasedIAPProductID purchaseProcessingResult: PurchaseProcessingResult.Complete");                

        // Cleared for every processed purchase, valid or not.
        this.purchaseInProgress = false;

        return purchaseProcessingResult;
    }

    /// <summary>
    /// Called when a purchase fails.
    /// </summary>
    /// <param name="item">Item.</param>
    /// <param name="failureReason">Failure reason.</param>
    public void OnPurchaseFailed(Product item, PurchaseFailureReason failureReason) 
    {
        // Resets a cached product that has no receipt to availableToPurchase, notifies listeners
        // with validity false, then shows a translated failure dialog.
        if(UnityEngine.Debug.isDebugBuild && debugEnable) 
            Debug.Log("IAPManager: Purchase failed: item.definition.id: " + item.definition.id);

        if(UnityEngine.Debug.isDebugBuild && debugEnable) 
            Debug.Log("IAPManager: Purchase failed: item.metadata.localizedTitle: " + item.metadata.localizedTitle);

        if(UnityEngine.Debug.isDebugBuild && debugEnable) 
            Debug.Log("IAPManager: Purchase failed msg: " + failureReason); 

        string productTitle = item.metadata.localizedTitle;
        string productID    = String.Empty;
        // Uses the same id mapping as ProcessPurchase: the store-specific id passes through
        // GetGenericProductID and the comic test, which returns it unchanged.
        string appStoreSpecificID = this.GetGenericProductID( item.definition.storeSpecificId );            
        bool isComic = this.IsAppStoreSpecificIDOfTypeComic(appStoreSpecificID, out productID );
        
        IAPProductID iapProdId = this.GetIAPProductEntityOrCreateNew(productID);

        // A product that still has a receipt keeps its state, so an owned item is not shown as
        // buyable after a failed repeat purchase.
        if(iapProdId != null && item.hasReceipt == false)
            iapProdId.status = ProductIDState.availableToPurchase;

        if(this.OnProductChanged != null)
            this.OnProductChanged(productID, iapProdId.status, false);

        var noLinkMessage = "";

        // Each reason selects a translation key, and the Unknown and unlisted reasons share one
        // message.
        switch(failureReason) 
        {	
            case PurchaseFailureReason.PurchasingUnavailable:
                noLinkMessage = TranslationManager.GetTranslation("Text/MsgIAPUnavailable");
                break;

            case PurchaseFailureReason.ExistingPurchasePending:
                noLinkMessage = TranslationManager.GetTranslation("Text/MsgExistingPurchasePending"); 
                break;

            case PurchaseFailureReason.ProductUnavailable:
                noLinkMessage = TranslationManager.GetTranslation("Text/MsgProductUnavailable");

                // The [XXX] placeholder takes the store title in brackets, such as "[ My Book ]",
                // or is removed when the store gives no title.
                if(!string.IsNullOrEmpty(productTitle))
                {
                    productTitle = "[ " + productTitle + " ]";
                    noLinkMessage = noLinkMessage.ReplaceFirstOccurrence("[XXX]", productTitle);
                }
                else
                {
                    noLinkMessage = noLinkMessage.ReplaceFirstOccurrence("[XXX]", String.Empty);
                }
                break;

            case PurchaseFailureReason.SignatureInvalid:
                noLinkMessage = TranslationManager.GetTranslation("Text/MsgSignatureInvalid"); 
                break;

            case PurchaseFailureReason.UserCancelled:
                noLinkMessage = TranslationManager.GetTranslation("Text/MsgIAPCancelled");
                break;

            case PurchaseFailureReason.PaymentDeclined:
                noLinkMessage = TranslationManager.GetTranslation("Text/MsgIAPPaymentDeclined");
                break;

            case PurchaseFailureReason.Unknown:
                noLinkMessage = TranslationManager.GetTranslation("Text/MsgIAPUnknownError");
                break;

            default:
                noLinkMessage = TranslationManager.GetTranslation("Text/MsgIAPUnknownError");
                break;
        }

        NativeDialogs.ShowDialogMessage(TranslationManager.GetTranslation("Text/TitlePurchaseFailed")
                            , noLinkMessage
                            , TranslationManager.GetTranslation("Text/MsgOk")
        );
    }

    /// <summary>
    /// Stores the controller and extensions, which makes IsInitialized true, fills the cache, then
    /// raises the success event followed by OnAllProductsChanged.
    /// </summary>
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions) 
    {
        if(UnityEngine.Debug.isDebugBuild && debugEnable) 
            Debug.Log("IAPManager: OnInitialized: initialize!");

        m_StoreController = controller;
        m_StoreExtensionProvider = extensions;
        // The cache must be filled before either event fires, so handlers see current states and
        // prices.
        ProcessUpdatedProductDetails(controller);

        if(this.OnIAPManagerInitialisedSuccess != null)
            this.OnIAPManagerInitialisedSuccess();

        if(this.OnAllProductsChanged != null)
            this.OnAllProductsChanged();
				
        if(UnityEngine.Debug.isDebugBuild && debugEnable) 
            Debug.LogWarning ("IAPManager: OnInitialized: refAppStoreIDLowerCaseToIAPProductID.Count: " + refAppStoreIDLowerCaseToIAPProductID.Count);
    }

    /// <summary>
    /// Walks every product the controller holds and merges it into the dictionary, keyed by the
    /// lower-cased generic id derived from definition.id. New entries are added, and existing ones
    /// are updated in place, so references held elsewhere stay current.
    /// </summary>
    private void ProcessUpdatedProductDetails(IStoreController controller) {
		
			if(UnityEngine.Debug.isDebugBuild && debugEnable) 
				Debug.Log("IAPManager: ProcessUpdatedProductDetails: Available items count: " + controller.products.all.Length); 
			
			if(UnityEngine.Debug.isDebugBuild && debugEnable) 
				Debug.Log("IAPManager: ProcessUpdatedProductDetails : Available items: ");
			
			foreach (var item in controller.products.all) 
			{
				if (item.availableToPurchase)
                {
					if(UnityEngine.Debug.isDebugBuild && debugEnable) 
						Debug.Log (string.Join(" - ",new[] { item.metadata.localizedTitle, item.metadata.localizedDescription, item.metadata.isoCurrencyCode, item.metadata.localizedPrice.ToString(), item.metadata.localizedPriceString })); 
				}

			    // definition.id is the lower-cased key that RequestDataFromAppStore and
			    // PollFetchProductsDetails registered, so it maps back to the same dictionary key.
			    string appStoreSpecificID       = item.definition.id;
			    string genericProductID         = this.GetGenericProductID(appStoreSpecificID);

			    string productID                = String.Empty;
			    bool isComic                    = this.IsAppStoreSpecificIDOfTypeComic(genericProductID, out productID );
			    string productIDLowerCase       = productID.ToLower();

			    // A fresh entry is built on every pass but used only when the key is new.
			    IAPProductID iapProdId = new IAPProductID();

			    if(!this.refAppStoreIDLowerCaseToIAPProductID.ContainsKey(productIDLowerCase))
                {
				    if(UnityEngine.Debug.isDebugBuild && debugEnable)
                        Debug.Log("IAPManager: ProcessUpdatedProductDetails: Adding refAppStoreIDLowerCaseToIAPProductID: " + productIDLowerCase);

				    iapProdId.appStoreIDLowerCase   = productIDLowerCase;
				    this.refAppStoreIDLowerCaseToIAPProductID.Add(productIDLowerCase, iapProdId);
			    }
                else
                {
				    iapProdId = this.refAppStoreIDLowerCaseToIAPProductID[productIDLowerCase];
			    }

                if(String.IsNullOrEmpty(iapProdId.appStoreSpecificID))
                {
			        iapProdId.appStoreSpecificID    = item.definition.storeSpecificId;
                }
			    
                // storeSpecificId overwrites appStoreSpecificID on every pass, whatever it held
                // before.
                iapProdId.appStoreSpecificID    = item.definition.storeSpecificId;

			    iapProdId.isComic               = isComic;

			    iapProdId.localizedPrice        = item.metadata.localizedPriceString;

			    // Owned takes priority over purchasable. A product that is neither keeps whatever
			    // status it had, and the receipt is only overwritten when one exists.
			    if(item.hasReceipt) 
                {
			        iapProdId.status  = ProductIDState.purchased;
				    iapProdId.receipt = item.receipt;
			    }
                else if(item.availableToPurchase)
                {
			        iapProdId.status = ProductIDState.availableToPurchase;
			    } 

			    if(!listIAPProductID.Contains(iapProdId))
				    listIAPProductID.Add(iapProdId);
			}
    }

    /// <summary>
    /// Logs the reason in debug builds and raises OnIAPManagerInitialisedFailed for every reason.
    /// The controller fields stay unset, so IsInitialized remains false.
    /// </summary>
    public void OnInitializeFailed(InitializationFailureReason error) 
     {
         if(UnityEngine.Debug.isDebugBuild && debugEnable) 
            Debug.Log("IAPManager: OnInitializeFailed: Billing failed to initialize! " + error );

        switch(error) 
         {
			case InitializationFailureReason.AppNotKnown:

				if(UnityEngine.Debug.isDebugBuild && debugEnable) 
					Debug.LogError("IAPManager: OnInitializeFailed: Is your App correctly uploaded on the relevant publisher console?");
					break;

			case InitializationFailureReason.PurchasingUnavailable:

				if(UnityEngine.Debug.isDebugBuild && debugEnable)
					Debug.Log("IAPManager: OnInitializeFailed: Billing disabled!");
					break; 

			case InitializationFailureReason.NoProductsAvailable:

				if(UnityEngine.Debug.isDebugBuild && debugEnable) 
					Debug.Log("IAPManager: OnInitializeFailed: No products available for purchase!");
					break;

			default:

				if(UnityEngine.Debug.isDebugBuild && debugEnable) 
					Debug.Log("IAPManager: OnInitializeFailed: Unknown error: " + error);
					break;
		}

		if(this.OnIAPManagerInitialisedFailed != null)
			this.OnIAPManagerInitialisedFailed ();
	}
    #endregion store_interface_methods

    #region event_listeners
    /// <summary>
    /// Clears the purchase flag and hides the busy indicator. The cancel handler below only hides
    /// the indicator and leaves purchaseInProgress as it was.
    /// </summary>
    public void HandleEvent_DialogConfirmed()
    {
        if(debugEnable)
            Debug.Log(this.gameObject.name + ": HandleEvent_DialogConfirmed: ");

        this.purchaseInProgress = false;
        ShopController.instance.ShowBusyIndicator(false);
    }

    public void HandleEvent_DialogCancelled()
    {
        if(this.debugEnable)
            Debug.Log (this.gameObject.name + ": HandleEvent_DialogCancelled: ");

        ShopController.instance.ShowBusyIndicator(false);
    }

    /// <summary>
    /// Unsubscribes first, so the store is initialised only once even if the download manager
    /// raises its event again, then registers the queued ids.
    /// </summary>
    private void HandleEvent_GetIAPDetails()
    {
        BookDownloadManager.Event_Initialised -= HandleEvent_GetIAPDetails;
        RequestDataFromAppStore(ref productsAndCollectionsIDList);
    }
    #endregion event_listeners

    #region system_callbacks
    void OnApplicationQuit()
    {
    }

    /// <summary>
    /// The first instance becomes Instance. It persists across scene loads with an empty cache
    /// unless the branding uses the subscription model, in which case its object is destroyed. Any
    /// later instance destroys its own object.
    /// </summary>
    void Awake () 
    {
        if(Instance == null)
        {
            IAPManager.Instance = this;
            if(!AppBranding.isSubscriptionModel)
            {
                DontDestroyOnLoad(this.gameObject);
                refAppStoreIDLowerCaseToIAPProductID = new Dictionary<string, IAPProductID>();
            }
            else
            {
                Destroy(this.gameObject);
            }
        }
        else
        {
            Destroy(this.gameObject);
        }
    }
        
    // Use this for initialization
    void Start () 	
    {
        // Store initialisation is deferred until the download manager announces it is ready.
        BookDownloadManager.Event_Initialised += HandleEvent_GetIAPDetails;
    }
        
    /// <summary>
    /// Watches the product-id request only while _loadingJson is set. On timeout it reports
    /// "timeout", disposes the request and clears the flag; FetchProductIDs then skips parsing
    /// because _www is null.
    /// </summary>
    void FixedUpdate()
    {
        if(!_loadingJson)
            return;

        if(this._www != null && requestTimeOut.CheckTimeout(this._www.progress))
        {	
            if(this.OnJsonLoadingError != null)
                this.OnJsonLoadingError("timeout");

            this._www.Dispose();
            this._www = null;
            _loadingJson = false;
        }
    }
    #endregion system_callbacks

    #region other_functions
    /// <summary>
    /// Both static store references must be set, and OnInitialized assigns them together.
    /// </summary>
    private bool IsInitialized()
    {
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

    /// <summary>
    /// Called by IAP manager after item is purchases - OR - after restorePurcahses is called
    /// </summary>
    /// <param name="success">If set to <c>true</c> success.</param>
    public void OnTransactionsRestored (bool success) 
    {
        // Builds the restore summary from the number of downloaded book entities, excluding
        // collections. It runs the stored completion callback once on success, then shows the
        // summary when online or the connection message when offline.
        if(Debug.isDebugBuild)
            Debug.Log("IAPManager: Transactions restored. Success ? " + success + " ,restoreItemCount: " + this.restoreItemCount);
        
        restoringPurchases = false;
        string msg = TranslationManager.GetTranslation("Text/MsgRestoredXProducts");

        // should count all products except collections here coz in full access acount this is irrelivant
        var getCountOfBooksThatWereBoughtAfterInitialFECBuild = BookDownloadManager.Instance.GetSizeOfDownloadedBookEntitiesMinusCollections();
        // Replace swaps every capital X in the translated message for the count, so with a count
        // of 3 each X becomes 3. A count of 0 selects the no-products message instead.
        var test = msg.Replace("X", getCountOfBooksThatWereBoughtAfterInitialFECBuild.ToString() );

        var rval = getCountOfBooksThatWereBoughtAfterInitialFECBuild > 0 ? test : TranslationManager.GetTranslation("Text/MsgNoProductsFound");

        // used for custom restore flow for 'clueless idiots'
        if(success && this.CallBackOnCompleteRestorePurchases != null)
        {
            // Cleared after the call, so a later restore report cannot fire the same callback
            // again.
            this.CallBackOnCompleteRestorePurchases();
            this.CallBackOnCompleteRestorePurchases = null;
        }

        // Offline, the busy indicator is hidden here; online, it stays until one of the dialog
        // handlers hides it.
        if(ServerUtils.IsConnectedToInternet()) 
        {
            NativeDialogs.ShowDialogMessage(TranslationManager.GetTranslation("Button/ButtonRestore")
                                            , rval
                                            , TranslationManager.GetTranslation("Text/MsgOk")
            ); 
        }
        else
        {
            ShopController.instance.ShowBusyIndicator(false);
            NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgInternetConnectionRequired"));
        }
    }

    /// <summary>
    /// Does nothing while a request is already loading. Otherwise it waits in 0.25 s steps until
    /// online, requests the product id list, then either raises OnJsonLoadingError or parses the
    /// reply, which leads on to store initialisation.
    /// </summary>
    private IEnumerator FetchProductIDs() 
    {
        if(_loadingJson == false)
        {
            while(!ServerUtils.IsConnectedToInternet())
                yield return new WaitForSeconds(0.25f);

            // here we kick off the webservice to fetch the list of IAP ids from the server
            String ourEndPoint = "https://app.bookshop.example/api/store/products";

            // The flag and the timeout tracker are set before the request starts so that
            // FixedUpdate can watch it.
            this._loadingJson = true;
            requestTimeOut	 = new RequestTimeOut();
            this._www        = new WWW(ourEndPoint);
            yield return this._www;

            // Cleared when the request finishes or fails; if FixedUpdate already timed it out,
            // _www is null and the block below is skipped.
            this._loadingJson = false;

            if(this._www != null)
            {
                if(!String.IsNullOrEmpty(this._www.error))
                {
                    if(this.OnJsonLoadingError != null)
                        this.OnJsonLoadingError( this._www.error );
                }
                else
                {
                    this.ParseJsonResponse(this._www.text);
                }

                this._www.Dispose();
                this._www = null;
            }
        }
    }

    /// <summary>
    /// Parses the product and collection ids returned by the store endpoint.
    /// </summary>
    /// <param name="jsonString">Json string.</param>
    private void ParseJsonResponse(String jsonString)
    {
        // Reads the body from the live request and takes at most the first 10 collection ids, then
        // at most the first 10 product ids. Each id is unescaped and stripped of a trailing
        // carriage return before being queued, and the whole queue is registered with the store
        // immediately. A reply with 25 products queues only 10 of them.
        if(this._www != null)
        {
            var productsJsonData = JSON.Parse(this._www.text);

            JSONArray productsJSON = productsJsonData["products"].AsArray;
            JSONArray collectionsJSON = productsJsonData["collections"].AsArray;
                
            int collectionCount = Mathf.Min(10, collectionsJSON.Count); 
            int productsCount = Mathf.Min(10, productsJSON.Count);

            for(int i = 0; i < collectionCount; i++)
            {
                // Empty entries are skipped but still use up one of the 10 slots, because the loop
                // bound is fixed beforehand.
                if(!String.IsNullOrEmpty(collectionsJSON[i]))
                    productsAndCollectionsIDList.Add( WWW.UnEscapeURL( collectionsJSON[i] ).RemoveEndCarriageReturn() );
            }

            for(int i = 0; i < productsCount; i++)
            {
                if(!String.IsNullOrEmpty(productsJSON[i]))
                    productsAndCollectionsIDList.Add( WWW.UnEscapeURL( productsJSON[i] ).RemoveEndCarriageReturn() );
            }

            // The queue is passed by ref and emptied by RequestDataFromAppStore.
            RequestDataFromAppStore(ref productsAndCollectionsIDList);
        }
    }


    /// <summary>
    /// We use decorated IDs for comic and full access unlocks.
    /// This function requests data from the appstore on these IDs.
    /// </summary>
    /// <param name="productsAndCollectionsIDList">Products and collections I dlist.</param>
    private void RequestDataFromAppStore(ref List<string> productsAndCollectionsIDList)
    {
        // Drains the queue into a ConfigurationBuilder, registering each non-empty id as a
        // non-consumable product keyed by its lower-cased form, with the store-specific id given
        // for the GooglePlay store. Each id is mirrored in the cache before UnityPurchasing
        // initialisation starts; results arrive in OnInitialized or OnInitializeFailed.
        if(Debug.isDebugBuild && debugEnable) 
            Debug.Log("IAPManager: RequestDataFromAppStore ");

        StandardPurchasingModule module = StandardPurchasingModule.Instance();

        if(Debug.isDebugBuild && useMockBillingSystem)
            module.useFakeStoreUIMode = FakeStoreUIMode.DeveloperUser;

        ConfigurationBuilder builder = ConfigurationBuilder.Instance(module);

        if(Debug.isDebugBuild && debugEnable) 
            Debug.Log("IAPManager: RequestDataFromAppStore: productsAndCollectionsIDList.Count: " + productsAndCollectionsIDList.Count);

        // Ids are removed as they are read, so the shared queue is empty by the time Initialize is
        // called.
        while(productsAndCollectionsIDList.Count > 0)
        {
            string productID = productsAndCollectionsIDList[0];
            productsAndCollectionsIDList.RemoveAt(0);

            if(!string.IsNullOrEmpty(productID)) 
            {			
                // The product ids coming from our API to be used as initial keys
                // in this.refAppStoreIDLowerCaseToIAPProductID as well.

                var productIDLowerCase = productID.ToLower();
                bool isComic = productIDLowerCase.EndsWith("_mc");

                var appStoreSpecificID = this.GetAppStoreSpecificProductID(productID);
                var appStoreSpecificFullAccessProductID = this.GetAppStoreSpecificProductID(productID, true);

                IAPProductID iapProd = new IAPProductID();

                // An existing entry is reused so that state such as a receipt is kept; only its
                // two id fields are rewritten.
                if(this.refAppStoreIDLowerCaseToIAPProductID.ContainsKey(productIDLowerCase))
                {
                    iapProd = this.refAppStoreIDLowerCaseToIAPProductID[productIDLowerCase];
                }
                else
                {
                    this.refAppStoreIDLowerCaseToIAPProductID.Add(productIDLowerCase, iapProd);
                }
                    
                iapProd.appStoreIDLowerCase = productIDLowerCase;
                iapProd.appStoreSpecificID = appStoreSpecificID;

                if(!listIAPProductID.Contains(iapProd))
                    listIAPProductID.Add(iapProd);

                IDs addIds = null;
                IDs ids = new IDs();
                // Only the GooglePlay store gets an override id; any other store uses the
                // product's own id, which is the lower-cased key.
                ids.Add(appStoreSpecificID, new string[] { "GooglePlay" });

                addIds = ids;
				builder.AddProduct(productIDLowerCase, ProductType.NonConsumable, addIds);
            }
        }

        if(Debug.isDebugBuild && debugEnable) 
            Debug.Log("IAPManager: RequestDataFromAppStore: Calling Initialize()...");

        // Initialisation covers exactly the products added to the builder in this pass, and each
        // of them already has a dictionary entry for ProcessUpdatedProductDetails to update.
        UnityPurchasing.Initialize(this, builder);
    }

    /// <summary>
    /// Returns the prefixed store specific id of a product.
    /// Always calcluated as is not stored locally in the object.
    /// </summary>
    /// <returns>The app store specific I.</returns>
    /// <param name="productID">Product id.</param>
    /// <param name="isComic">If set to <c>true</c> is comic.</param>
    private string GetAppStoreSpecificProductID (string productID, bool isComic = false)
    {        
        // Lower-cases the id. The prefix is prepended only when it is non-empty and the original
        // id does not already start with it.
        string result = productID;
        result = productID.ToLower();

        String prefix = String.Empty; 

        if(!String.IsNullOrEmpty(prefix) && !productID.StartsWith(prefix))
            result = prefix + result;
        
        return result;
    }

    /// <summary>
    /// Returns the app store independent id of a product.
    /// Used to seaarch for content in json
    /// </summary>
    /// <returns>The generic product I.</returns>
    /// <param name="appStoreSpecificID">Product id.</param>
    private string GetGenericProductID (string appStoreSpecificID)
    {        
        // Reverses the prefix step by removing its first occurrence when the id starts with it.
        // Case is left unchanged, and callers lower-case the result themselves.
        string result = appStoreSpecificID;

        String prefix = String.Empty; 

        if(!String.IsNullOrEmpty(prefix) && appStoreSpecificID.StartsWith(prefix))
            result = appStoreSpecificID.ReplaceFirstOccurrence(prefix, String.Empty);
        
        return result;
    }

    /// <summary>
    /// if isValidPurchase = true then out validatedReceipt = validated Receipt
    /// must use out keyword for out parameters as has different reference than function params for assigned in if statements such as this
    /// </summary>
    /// <param name="appStoreSpecificID">App store specific identifier.</param>
    /// <param name="productID">Product identifier.</param>
    /// <param name="receipt">Receipt to validate.</param>
    /// <param name="validatedReceipt">Validated receipt.</param>
    private bool HasProductAValidReceipt(string appStoreSpecificID, string productID, string receipt, out String validatedReceipt)
    {
        // Decodes and signature-checks the receipt with CrossPlatformValidator, using the bundled
        // Google Play and Apple tangle data and the bundle identifier. It then looks for a decoded
        // entry whose productID exactly equals either given id, with case counting.
        bool hasValidReceipt = false;
        validatedReceipt = String.Empty;

        var validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.bundleIdentifier);
        IPurchaseReceipt[] productReceipts = null;

        try {
            // Only IAPSecurityException is caught: a rejected receipt leaves productReceipts null
            // and the method returns false, while other exception types propagate to the caller.
            productReceipts = validator.Validate(receipt); // on android if i pass garbage here it throw major excpetions
        } catch (IAPSecurityException) {
            if(UnityEngine.Debug.isDebugBuild)
                Debug.Log("HasProductAValidReceipt: IAPSecurityException: Invalid receipt");
            
            hasValidReceipt = false;
        }

        if(productReceipts != null) 
        {
            for(int i = 0; i < productReceipts.Length; i++)
            {                	
                if(UnityEngine.Debug.isDebugBuild && debugEnable) 
                    Debug.Log("HasProductAValidReceipt: looking for appStoreSpecificID: " + appStoreSpecificID);

                if(UnityEngine.Debug.isDebugBuild && debugEnable) 
                    Debug.Log("HasProductAValidReceipt: looking for productID: " + productID);

                if(UnityEngine.Debug.isDebugBuild && debugEnable) 
                    Debug.Log("HasProductAValidReceipt: productReceipts[ " + i + " ].productID: " + productReceipts[i].productID);

                if(UnityEngine.Debug.isDebugBuild && debugEnable) 
                    Debug.Log("HasProductAValidReceipt: productReceipts[ " + i + " ].purchaseDate: " + productReceipts[i].purchaseDate);

                if(UnityEngine.Debug.isDebugBuild && debugEnable) 
                    Debug.Log("HasProductAValidReceipt: productReceipts[ " + i + " ].transactionID: " + productReceipts[i].transactionID);

                GooglePlayReceipt google = productReceipts[i] as GooglePlayReceipt;

                if(null != google) 
                {
                    if(UnityEngine.Debug.isDebugBuild && debugEnable) 
                        Debug.Log("HasProductAValidReceipt: purchaseState: " + google.purchaseState);
                    if(UnityEngine.Debug.isDebugBuild && debugEnable) 
                        Debug.Log("HasProductAValidReceipt: purchaseToken: " + google.purchaseToken);
                }

                // The first matching entry ends the loop, and the whole raw receipt, not just that
                // entry, is handed back as validatedReceipt.
                if(productReceipts[i].productID != null 
                   && (productReceipts[i].productID.Equals(productID) || productReceipts[i].productID.Equals(appStoreSpecificID))) 
                {
                    hasValidReceipt = true;
                    validatedReceipt = receipt;
                    break;
                }
            }
        }
        else
        {								
            if(UnityEngine.Debug.isDebugBuild)
                Debug.Log("HasProductAValidReceipt: productReceipts NULL");
        }

        if(UnityEngine.Debug.isDebugBuild)
        {			
            if(hasValidReceipt == true)
            {
                if(UnityEngine.Debug.isDebugBuild)
                    Debug.Log("HasProductAValidReceipt: Valid receipt, UNLOCKING content...validatedReceipt: " + validatedReceipt);
            }
            else
            {
                if(UnityEngine.Debug.isDebugBuild)
                    Debug.Log("HasProductAValidReceipt: Invalid receipt, NOT unlocking content...");
            }
        }

        return hasValidReceipt;
    }

	/// <summary>
	/// Let user know via native dialog when purchase failed, could be bad network condition
	/// bad store account, wrong product ID requested etc etc ....
	/// </summary>
	private void ReportProductUnavailableForPurchase(string productID, string bookTitle)
	{
		// Fills the [XXX] placeholder of the translated message with the store-specific id in
		// brackets, or removes it when the id is empty. bookTitle appears only in the debug log.
		string productTitle = TranslationManager.GetTranslation("Text/MsgProductUnavailable");
		string productIDOrTitle = String.Empty;

		if(UnityEngine.Debug.isDebugBuild)
			Debug.Log("ReportProductUnavailableForPurchase: productID: " + productID + " ,bookTitle: " + bookTitle);
		
		if(!string.IsNullOrEmpty(productID))
        {
			var appStoreSpecificIDOrTitle = GetAppStoreSpecificProductID(productID);
			productIDOrTitle = "[ " + appStoreSpecificIDOrTitle + " ]";
			productTitle = productTitle.ReplaceFirstOccurrence("[XXX]", productIDOrTitle);
		}
        else
        {
			productTitle = productTitle.ReplaceFirstOccurrence("[XXX]", String.Empty);
		}
					
		NativeDialogs.ShowDialogMessage(TranslationManager.GetTranslation("Text/TitlePurchaseFailed")
			, productTitle
			, TranslationManager.GetTranslation("Text/MsgOk")
		);
	}
    #endregion other_functions

    #region classes
    /// <summary>
    /// Tracks a progress value over time and reports a timeout once it has stayed the same for
    /// longer than TIME_OUT seconds.
    /// </summary>
    public class RequestTimeOut
    {
        private float beforeProgress;
        private float beforeTime;

        public RequestTimeOut(){
        }

        /// <summary>
        /// Starts the clock at the current time with progress 0, so a request that never moves
        /// times out TIME_OUT seconds after Reset.
        /// </summary>
        public void Reset(){
            beforeTime = Time.time;
            beforeProgress = 0f;
        }

        //IN: float progress 0 - 1
        //OUT: bool timeout
        public bool CheckTimeout(float progress){
            // Elapsed time is measured from the time stored by Reset or by the last progress
            // change. With TIME_OUT 20, progress 0.4 first recorded at time 100 and unchanged at
            // 121 gives 21 > 20, a timeout. A change to 0.5 at time 115 would instead move the
            // start to 115.
            float timeElapsed = Time.time;
            
            //timeout
            if(timeElapsed-beforeTime > TIME_OUT){
                return true;
            }
            
            if(beforeProgress != progress){
                beforeProgress = progress;
                beforeTime = timeElapsed;
            }

            return false;
        }
    }
    #endregion classes    
}
