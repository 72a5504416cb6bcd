/*
 * Shows the detail page for one shop product and drives its single action button.
 * PopulateWithBookData either uses the passed BookShopData directly or starts WaitForReady, which
 * polls AmazonRDSManager and requests the details. Both paths end in HandleBookDetailsRetrieved,
 * which fills title, author, narration, publisher and body, and calls LocaliseLabels.
 * LocaliseLabels refreshes the button through UpdatePriceText, and HandleBookDetailsRetrieved then
 * loads the cover, running the completion callback once it is cached or downloaded. Button state
 * is worked out from BookDownloadManager and IAPManager and refreshed by IAP events hooked in
 * OnEnable and by OnBookDownloaded. Download progress is polled by the UpdateDownloadProgress
 * coroutine, which is guarded by refreshingDownloadProgress and stopped on suspend or disable.
 */
using System.Collections;
using System.Collections.Generic;
using com.dradanor.resources;
using com.dradanor.utils;
using I2.Loc;
using com.amazon.device.iap.cpt;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using com.dradanor.nativeMedia;

public class ProductScreen : AbstractShopScreen
{
    public ProductSlideShow productSlideShow;

    public Text titleText;
    public Text authorText;
    public Text narrationText;
    public Text publisherText;

    public Image coverImage;
    public LayoutElement coverWrapperLE;

    public Text bodyText;

    public Text buttonText;
    public Image buttonBackground;

    public RectTransform publisherLayoutRow;
    public RectTransform narrationLayoutRow;

    [SerializeField]
    private CellButtonState buttonState = CellButtonState.None;

    [SerializeField]
    private BookCellButtonControl buttonControl;

    private Sprite spriteToLoad;
    /// <summary>
    /// Count of cover loads in flight: _Loadmage increments it, and the cached path or
    /// HandleDownloadImageComplete decrements it; OnDisable only destroys spriteToLoad when it is
    /// zero or less.
    /// </summary>
    public int imageLoading;

    /// <summary>
    /// Processed strings kept so LocaliseLabels and the reformat methods can rebuild labels on a
    /// language change without fetching the product again.
    /// </summary>
    private string strTitle = string.Empty, strAuthor = string.Empty, strBody = string.Empty, strNarration = string.Empty, strPublisher = string.Empty;

    private string coverImageURL;
    private string imageFilename;
    private string imageFilenameType;

    /// <summary>
    /// Both flags are filled as out values of GetRTL and decide fonts; OnDisable clears them.
    /// </summary>
    private bool titleTextIsRTL = false;
    private bool bodyTextIsRTL = false;

    /// <summary>
    /// The inspector value is overwritten by ReformatBodyText, which clamps it to 65..75.
    /// </summary>
    [SerializeField]
    private int maxCharsPerLine = 40;

    /// <summary>
    /// Completion action from PopulateWithBookData; each path that invokes it also sets it to null,
    /// so it runs at most once per populate.
    /// </summary>
    private System.Action completeCallback;

    [SerializeField]
    private BookShopData bookToView;

    private Image imageBackground;
    /// <summary>
    /// Filled as an out value by GetBookFolderFromUrl when a downloaded book is opened; only logged
    /// here.
    /// </summary>
    private string baseURL = string.Empty;

    /// <summary>
    /// Slideshow sources, passed by ref to productSlideShow; AddToProductImageURLsList keeps
    /// entries unique.
    /// </summary>
    [SerializeField]
    private List<string> productImageURLs;

    [SerializeField]
    private List<Sprite> productSprites;
    /// <summary>
    /// Guard for UpdateDownloadProgress: a new run does nothing while it is true, and the running
    /// loop ends once something clears it.
    /// </summary>
    [SerializeField]
    private bool refreshingDownloadProgress;
    [SerializeField]
    private bool isCollection;

    [SerializeField]
	private int lineCount;
    [SerializeField]
    private int characterCount;
    [SerializeField]
    private float labelWidth;

	/// <summary>
	/// Mirrors AmazonRDSManager.IsReady while WaitForReady is polling.
	/// </summary>
	public bool amazonRDSManagerReady;

	/// <summary>
	/// Recomputes the button when IAPManager reports all products changed. Priority: downloaded,
	/// then a running download (left untouched), then purchased or free (download), else the store
	/// status. Without IAPManager the button shows store unavailable.
	/// </summary>
	public void HandleEvent_ProductPriceUpdate()
	{
		if(IAPManager.Instance != null)
		{
			bool isDownloaded = BookDownloadManager.Instance.IsBookDownloaded(bookToView.zipURL);

			// Placeholder only: when the book is downloaded it becomes false, and the downloaded
			// branch wins anyway; otherwise the real check below replaces it.
			bool isDownloading = !isDownloaded;

			if (!isDownloaded)
				isDownloading = BookDownloadManager.Instance.IsDownloadingBook(bookToView);
			
			//check if this product has been purchased or acquired
			bool isPurchasedOrAcquired = BookDownloadManager.Instance.IsPurchasedOrAcquired(bookToView.appStoreID);

			bool isProductFree = AmazonRDSManager.Instance.IsProductFree(bookToView.appStoreID);

			if(isDownloaded)
			{
				buttonState = buttonControl.UpdateState(ProductIDState.downloaded, bookToView.appStoreID, bookToView.IsCollection()) ;
			}
			else if(isDownloading)
			{

			}
			else
			{
				// Free or already acquired products skip the price and go straight to download.
				if(isPurchasedOrAcquired || isProductFree)
				{
					//product is available to download, so change the button state..
					buttonState = buttonControl.UpdateState(ProductIDState.availableToDownload, bookToView.appStoreID, bookToView.IsCollection()) ;
				}
				else
				{
					// Otherwise the store's own status for the product decides the button, e.g. a
					// price to buy.
					ProductIDState currentStatus = IAPManager.Instance.GetStatus(bookToView.appStoreID);

					buttonState = buttonControl.UpdateState(currentStatus, bookToView.appStoreID, bookToView.IsCollection());
				}
			}
		}
		else
		{
			if(Debug.isDebugBuild)
			{
				Debug.LogError("ProductScreen: HandleEvent_ProductPriceUpdate: " + bookToView.appStoreID + " , IAPManager.Instance NULL ");
			}

			buttonState = buttonControl.UpdateState(ProductIDState.storeUnavailable, bookToView.appStoreID, bookToView.IsCollection()) ;
		}
	}

	/// <summary>
	/// Same decision as the all-products handler, but for one product event: it ignores other
	/// product IDs and does nothing in the subscription model. It uses the status passed in instead
	/// of asking IAPManager.
	/// </summary>
	public void HandleEvent_ProductUpdated(string productID, ProductIDState status, bool success)
	{
        if (!AppBranding.isSubscriptionModel)
        {
            if (productID.Equals(bookToView.appStoreID))
            {
                bool isDownloaded = BookDownloadManager.Instance.IsBookDownloaded(bookToView.zipURL);

                bool isDownloading = !isDownloaded;

                if (!isDownloaded)
                    isDownloading = BookDownloadManager.Instance.IsDownloadingBook(bookToView);


                bool isProductFree = AmazonRDSManager.Instance.IsProductFree(bookToView.appStoreID);

                //check if this product has been purchased or acquired
                bool isPurchasedOrAcquired = BookDownloadManager.Instance.IsPurchasedOrAcquired(bookToView.appStoreID);

                if (isDownloaded)
                {
                    buttonState = buttonControl.UpdateState(ProductIDState.downloaded, bookToView.appStoreID, bookToView.IsCollection());
                }
                else if (isDownloading)
                {

                }
                else
                {
                    if (isPurchasedOrAcquired || isProductFree)
                    {
                        buttonState = buttonControl.UpdateState(ProductIDState.availableToDownload, bookToView.appStoreID, bookToView.IsCollection());
                    }
                    else
                    {
                        buttonState = buttonControl.UpdateState(status, bookToView.appStoreID, bookToView.IsCollection());
                    }
                }
            }
        }
	}

    /// <summary>
    /// Losing focus is handled like a pause, and regaining it like a resume, so both events share
    /// the suspend and restart paths.
    /// </summary>
    protected override void OnApplicationFocus(bool hasFocus)
    {
        appSuspended = !hasFocus;

        if(appSuspended)
        {
            SuspendModeCleanUp(appSuspended);
        }
        else
        {
            RestartAfterSuspend();
        }
    }

    protected override void OnApplicationPause(bool appPaused)
    {
        appSuspended = appPaused;

        if(appSuspended)
        {
            SuspendModeCleanUp(appSuspended);
        }
        else
        {
            RestartAfterSuspend();
        }
    }

    protected override void OnApplicationQuit()
    {
        // Passes false, but SuspendModeCleanUp does not read its flag.
        SuspendModeCleanUp(false);
    }

    protected override void SuspendModeCleanUp(bool isSuspended)
    {
        // Stopping by name only affects coroutines started with the string overload, which is how
        // every start of UpdateDownloadProgress here is written.
        StopCoroutine("UpdateDownloadProgress");
        refreshingDownloadProgress = false;
        
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// After a resume, restarts progress polling if this book is still downloading; it bails out
    /// when there is no download manager or no book yet.
    /// </summary>
    protected override void RestartAfterSuspend()
    {
        base.RestartAfterSuspend();

        if (BookDownloadManager.Instance == null || bookToView == null)
        {
            return;
        }

        bool isDownloaded = BookDownloadManager.Instance.IsBookDownloaded(bookToView.zipURL);

        bool isDownloading = !isDownloaded;

        if (!isDownloaded)
            isDownloading = BookDownloadManager.Instance.IsDownloadingBook(bookToView);

        if (isDownloading)
		{
            // Clearing the flag first lets the new coroutine pass its entry guard.
            refreshingDownloadProgress = false;
            StartCoroutine("UpdateDownloadProgress");
		}
    }

    protected override void OnEnable()
    {
        // Resets per-show state so nothing from a previously shown product leaks into this one.
        imageLoading = 0;
        refreshingDownloadProgress = false;
        buttonState = CellButtonState.None;
        ResetTexts();

        LocalizationManager.OnLocalizeEvent += OnLocalisationEvent;

        if (productSprites != null)
            productSprites.Clear();

        if (productImageURLs != null)
            productImageURLs.Clear();

        if (imageBackground == null)
        {
            imageBackground = GetComponent<Image>();
        }
        if (imageBackground != null)
        {
            Color color = AppColours.productScreenBackground;
            //keep the same alpha, as the dark overlay needs to stay..
            color.a = imageBackground.color.a;
            imageBackground.color = color;
        }

        // These subscriptions are removed again in OnDisable.
        if(IAPManager.Instance != null)
        {
            IAPManager.Instance.OnAllProductsChanged += HandleEvent_ProductPriceUpdate;
            IAPManager.Instance.OnProductChanged += HandleEvent_ProductUpdated;
        }

        // Fallback search includes inactive children, since the button may start hidden.
        if (buttonControl == null)
            buttonControl = GetComponentInChildren<BookCellButtonControl>(true);
    }

    /// <summary>
    /// Unhooks every handler, frees the cover sprite only when no image load is pending, stops all
    /// coroutines, restores non-RTL body layout and empties the texts.
    /// </summary>
    protected override void OnDisable()
    {
        ImageDownloader.Instance.RemoveHandlerCallBack(bookToView.appStoreID);

        LocalizationManager.OnLocalizeEvent -= OnLocalisationEvent;

        // A pending load may still assign the sprite, so it is only destroyed once imageLoading
        // has dropped to zero or below.
        if (imageLoading <= 0)
        {
            if (spriteToLoad != null)
            {
                Destroy(spriteToLoad);

                spriteToLoad = null;
                coverImage.sprite = null;
            }
        }

        if(BookDownloadManager.Instance != null)
        {
            BookDownloadManager.Instance.OnBookDownloaded -= OnBookDownloaded;
        }

        // Ends WaitForReady and progress polling in one call.
        StopAllCoroutines();

        titleTextIsRTL = false;
        bodyTextIsRTL = false;
		ResetBodyTextToNonRTL();

		if(IAPManager.Instance != null)
		{
			IAPManager.Instance.OnAllProductsChanged -= HandleEvent_ProductPriceUpdate;
			IAPManager.Instance.OnProductChanged -= HandleEvent_ProductUpdated;
		}

		refreshingDownloadProgress = false;

        ResetTexts();
        base.OnDisable();

        Resources.UnloadUnusedAssets();
    }

    void Awake()
    {
        if (productSlideShow == null)
            productSlideShow = GetComponentInChildren<ProductSlideShow>();

        // The lists are created once here; OnEnable only clears them.
        productSprites = new List<Sprite>();

        productImageURLs = new List<string>();

        // Always overrides any inspector-assigned buttonControl with the first child found.
        buttonControl = GetComponentInChildren<BookCellButtonControl>(true);
    }

	void Start()
	{
        buttonText.color = AppColours.colorButtonColor;
	}

    /// <summary>
    /// Runs after each cover load completes: it merges the book's slide URLs into the list, then
    /// hands that list to the slideshow.
    /// </summary>
    protected override void ScreenReadyToShow()
    {
        AddSlideImages();
        productSlideShow.Initialise(ref productImageURLs);
    }

    private void ResetTexts()
    {
        titleText.text = string.Empty;
        bodyText.text = string.Empty;
        authorText.text = string.Empty;
        narrationText.text = string.Empty;
        publisherText.text = string.Empty;
    }

    public override void PopulateWithBookData(BookShopData bookData = null, System.Action completeCallback = null)
    {
        // The base receives nulls, so only this class stores the book and the callback.
        base.PopulateWithBookData(null, null);

        if (Debug.isDebugBuild && bookData != null)
        {
            Debug.Log(gameObject.name + " PopulateWithBookData: appStoreID: " + bookData.appStoreID + " ,IsCollection: " + bookData.IsCollection());
        }

        bookToView = bookData;

        // Books without an imageURLs array are treated like a missing book: only the callback
        // runs.
        if(bookData != null && bookData.imageURLs != null)
        {
            string productID = bookData.appStoreID;

            bool productDetailsExist =  AmazonRDSManager.Instance.HasProductDetails(productID);

            this.completeCallback = completeCallback;

            if(Debug.isDebugBuild)
            {
                Debug.Log(gameObject.name + " PopulateWithBookData: productDetailsExist: " + productDetailsExist);
            }

            // True when there are no slide URLs or the first one is empty, e.g. an empty array or
            // a first entry of "". Only combined with missing product details does this trigger a
            // remote fetch.
            bool waitForDownloadedBookDetails = bookData.imageURLs.Length <= 0 || string.IsNullOrEmpty(bookData.imageURLs[0]);

            if (!productDetailsExist && waitForDownloadedBookDetails)
            {
                // WaitForReady later feeds HandleBookDetailsRetrieved, which continues from there.
                LoadingActivityController.Instance.ShowLoadingScreen(true);
                StartCoroutine(WaitForReady(bookToView));
            }
            else
            {
                if (Debug.isDebugBuild && debugEnable)
                {
                    if (bookData.imageURLs.Length > 0)
                    {
                        Debug.Log(gameObject.name + " PopulateWithBookData: bookData.imageURLs[0]: " + bookData.imageURLs[0]);
                    }
                }


                HandleBookDetailsRetrieved(bookToView);
            }
        }
        else
        {
            // With no usable data, the caller is released at once and no text is populated.
            if (completeCallback != null)
                completeCallback();
        }
    }

    public void OnLocalisationEvent()
    {
        LocaliseLabels();
    }

    /// <summary>
    /// Entry point for both the local data and the AmazonRDSManager query callback. bookToView
    /// keeps its instance and is updated through Copy before any text is built from it.
    /// </summary>
    public void HandleBookDetailsRetrieved(BookShopData bookData)
    {
        if (Debug.isDebugBuild && bookData != null)
        {
            Debug.Log(gameObject.name + " HandleBookDetailsRetrieved: appStoreID: " + bookData.appStoreID);
        }

        if (bookData != null)
        {
            bookToView.Copy(bookData);

            isCollection = bookToView.IsCollection();

            bool isRTL = false;

            strTitle = bookToView.title;
            ReformatTitleText();

            // isRTL from the author only picks the author font; later GetRTL calls overwrite it
            // without reading it.
            strAuthor = bookToView.author.GetRTL(out isRTL, false);

            if(authorText != null)   
            {
                authorText.font = isRTL ? LocalisationFonts.Instance.textRTLFont : LocalisationFonts.Instance.textFont;
                authorText.text = strAuthor;
            }

            // Collections put their inner description in the narration row and their outer
            // description in the body.
            string bookNarration = (isCollection) ? bookToView.description_inner : bookToView.narration;
            string bookPublisher = bookToView.publisher;

            // Rows with no content are hidden instead of showing just a label.
            narrationLayoutRow.gameObject.SetActive(!string.IsNullOrEmpty(bookNarration));
            publisherLayoutRow.gameObject.SetActive(!string.IsNullOrEmpty(bookPublisher));

            strNarration = bookNarration.GetRTL(out isRTL, false);
            strPublisher = bookPublisher.GetRTL(out isRTL, false);

            // Besides the labels, this refreshes the button through UpdatePriceText.
            LocaliseLabels();

            // Newlines are stripped only from single-product descriptions before wrapping.
            strBody = (isCollection) ? bookToView.description_outer : bookToView.description.Replace("\n", string.Empty);
            ReformatBodyText();

            coverImageURL = bookToView.coverURL;

            // Without a cover URL, the thumbnail is used as the cover.
            if (string.IsNullOrEmpty(coverImageURL))
            {
                if (Debug.isDebugBuild)
                {
                    Debug.LogWarning(gameObject.name + " : HandleBookDetailsRetrieved: bookCoverURL is NULL! using thumbnail instead...");
                }

                coverImageURL = bookToView.imageThumbnailURL;
            }

            // Passes the stored field set in PopulateWithBookData, since this method has no
            // callback parameter.
            LoadProductImage(coverImageURL, completeCallback);

        }
        else
        {
            // Null details still release the caller once.
            if (completeCallback != null)
            {
                if (Debug.isDebugBuild)
                {
                    Debug.LogWarning(gameObject.name + " : HandleBookDetailsRetrieved: bookData is NULL! returning to caller..");
                }

                completeCallback();
                completeCallback = null;
                
            }
        }
    }

    /// <summary>
    /// Acts on the current buttonState; in the subscription model, opening or downloading requires
    /// a logged-in user, otherwise a login message is shown.
    /// </summary>
    public void ButtonTapped()
    {
        if (Debug.isDebugBuild)
        {
            Debug.Log(gameObject.name + ": ButtonTapped: buttonState: " + buttonState.ToString());
        }

        switch (buttonState)
        {
            case CellButtonState.SubscriptionExpired:
                ShopController.instance.GotoAccount();
                break;

            case CellButtonState.Downloaded:
            if (!AppBranding.isSubscriptionModel || UserEntityManager.Instance.IsUserLoggedIn())
            {
                    // Opens the book from the folder derived from its zip URL.
                    AppManager.instance.GotoBook(BookDownloadManager.GetBookFolderFromUrl(bookToView.zipURL, out baseURL));

                    if (Debug.isDebugBuild && debugEnable)
                {
                        Debug.Log(gameObject.name + ": ButtonTapped: baseURL: " + baseURL);
                }
            }
            else
            {
                    NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgLoginRequired"));
				}
                break;

            case CellButtonState.AvailableToDownload:

            {

                if (!AppBranding.isSubscriptionModel || UserEntityManager.Instance.IsUserLoggedIn())
                {
                    // Single books start a download and progress polling; collections are not
                    // downloaded here but send the user to My Books.
                    if (!bookToView.IsCollection())
                    {
                        // Subscribing before DownloadBook means a completion raised during that
                        // call is still received.
                        BookDownloadManager.Instance.OnBookDownloaded += OnBookDownloaded;

						buttonControl.SetButtonWaiting(false);

                        buttonState = CellButtonState.Downloading;

                        BookDownloadManager.Instance.DownloadBook(bookToView);

                        StartCoroutine("UpdateDownloadProgress");
                    }
                    else
                    {
                        buttonState = CellButtonState.View;

                        ShopController.instance.GotoMyBooks();
                    }
                }
                else if(AppBranding.isSubscriptionModel)
                {
                    NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgLoginRequired"));
                }
            }
                break;

            case CellButtonState.AvailableToBuy:

                if(Debug.isDebugBuild)
                {
                    Debug.Log(gameObject.name + ": ButtonTapped: CellButtonState.AvailableToBuy: ");
                }

                if(IAPManager.Instance != null)
                {
                    // Only starts the purchase; buttonState is not changed here.
                    IAPManager.Instance.PurchaseProductID(bookToView.appStoreID, bookToView.bookType, bookToView.title);
                }

                break;

            case CellButtonState.Error:
                NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgBookDownloadError"));
                break;

            case CellButtonState.Downloading:
                // Tapping while downloading calls DownloadBook again with false, skipped for
                // downloaded books and collections.
                if (!AppBranding.isSubscriptionModel || UserEntityManager.Instance.IsUserLoggedIn())
                {
                    bool isDownloaded = bookToView.isDownloaded || BookDownloadManager.Instance.IsBookDownloaded(bookToView.zipURL);
                    bool isCollection = bookToView.IsCollection();

                    if(!isDownloaded && !isCollection)
                        BookDownloadManager.Instance.DownloadBook(bookToView, false);
                }
                else if (AppBranding.isSubscriptionModel)
                {
                    NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgLoginRequired"));
                }
                break;

            case CellButtonState.View:
                {

                    if(bookToView.IsCollection())
                    {
                        if (Debug.isDebugBuild)
                        {
                            Debug.Log(gameObject.name + " : ButtonTapped: CellButtonState.View: collection: ");
                        }

                            ShopController.instance.GotoMyBooks();
                    }
                    else
                    {
                        if (Debug.isDebugBuild)
                        {
                            Debug.LogError(gameObject.name + " : ButtonTapped: CellButtonState.View: single product: ERROR ");
                        }

                        // A single product in View state falls back to download on its next tap.
                        buttonState = CellButtonState.AvailableToDownload;
                    }
                }

                break;
        }
    }

    /// <summary>
    /// Polls progress every 0.4 s and writes it into the button, e.g. 37 shows "37%" and 0 shows
    /// the waiting text. It skips updates while the app is suspended. A false downloadInProgress
    /// only skips the text update; the loop runs until refreshingDownloadProgress is cleared by
    /// OnBookDownloaded, suspend cleanup or OnDisable.
    /// </summary>
    private IEnumerator UpdateDownloadProgress()
    {
        if (!refreshingDownloadProgress)
        {
            refreshingDownloadProgress = true;

			bool downloadInProgress = true; 

			// Switches the button to its download colouring before the first update.
			buttonControl.SetButtonDownloadColour(false);

            do
            {
                if (!appSuspended)
                {
                    int progress = BookDownloadManager.Instance.GetDownloadProgressAsInteger(bookToView, out downloadInProgress);

					if(downloadInProgress)
					{
	                    if (progress > 0)
	                    {
	                        buttonText.text = progress.ToString() + "%";
	                    }
	                    else
	                    {
						    buttonText.text = TranslationManager.GetTranslation("Button/ButtonWaiting", true);
						}
					}
                }

                yield return new WaitForSeconds(0.4f);

            } while (refreshingDownloadProgress);

            refreshingDownloadProgress = false;
        }
    }

    /// <summary>
    /// Shows the translated error text in the error colour and makes the next tap show the download
    /// error message.
    /// </summary>
    private void SetButtonErrorState()
    {
        Color buttonColor = AppColours.colorButtonError;
        string buttonTxt = TranslationManager.GetTranslation("Button/ButtonError", true);
        SetButtonText(buttonTxt, buttonColor);
        buttonState = CellButtonState.Error;
    }

    /// <summary>
    /// Sets the button from current facts in priority order: a running download (polling resumes),
    /// an unauthorised subscription, downloaded, free or acquired, else the store status.
    /// </summary>
    private void UpdatePriceText()
    {
        bool isDownloaded = BookDownloadManager.Instance.IsBookDownloaded(bookToView.zipURL);

        bool isDownloading = !isDownloaded;

        if (!isDownloaded)
            isDownloading = BookDownloadManager.Instance.IsDownloadingBook(bookToView);

        // This branch needs an already-set state; right after OnEnable buttonState is None, so the
        // first call falls through to the other branches even during a download.
        if (buttonState != CellButtonState.None && isDownloading)
        {
            buttonState = CellButtonState.Downloading;

            // Removing before adding keeps a single subscription when this runs repeatedly.
            BookDownloadManager.Instance.OnBookDownloaded -= OnBookDownloaded;
            BookDownloadManager.Instance.OnBookDownloaded += OnBookDownloaded;

            StartCoroutine("UpdateDownloadProgress");

        }
        else if (AppBranding.isSubscriptionModel && !UserEntityManager.Instance.IsAuthorised())
        {
            // In the subscription model an unauthorised user sees the expired state regardless of
            // download status.
            buttonState = buttonControl.UpdateState(ProductIDState.subscriptionExpired, bookToView.appStoreID, bookToView.IsCollection());
        }
        else if (isDownloaded)
        {
            buttonState = buttonControl.UpdateState(ProductIDState.downloaded, bookToView.appStoreID, bookToView.IsCollection());
        }
        else
        {
            bool isProductFree = AmazonRDSManager.Instance.IsProductFree(bookToView.appStoreID);

            //check if this product has been purchased or acquired
            bool isPurchasedOrAcquired = BookDownloadManager.Instance.IsPurchasedOrAcquired(bookToView.appStoreID);

            if(isPurchasedOrAcquired || isProductFree)
            {
                //product is available to download, so change the button state..
                if (buttonControl != null)
                {
                    // The null checks here leave buttonState unchanged when no button control
                    // exists.
                    buttonState = buttonControl.UpdateState(ProductIDState.availableToDownload, bookToView.appStoreID, bookToView.IsCollection());
                }
            }
            else
            {
                ProductIDState currentStatus = IAPManager.Instance.GetStatus(bookToView.appStoreID);

                if (buttonControl != null)
                {
                    buttonState = buttonControl.UpdateState(currentStatus, bookToView.appStoreID, bookToView.IsCollection());
                }
            }
        }
    }

    /// <summary>
    /// The download manager's event covers every book, so only the matching zip URL is handled.
    /// Success marks the book as downloaded and rebuilds the button; failure shows the error state
    /// and a message.
    /// </summary>
    private void OnBookDownloaded(DownloadedStatusType status, string bookUrl)
    {
        if(Debug.isDebugBuild)
        {
            Debug.Log("ProductScreen: OnBookDownloaded: " + status.ToString() + " , " + bookUrl);
        }

        // An empty URL never matches.
        bool isCorrectBook = !string.IsNullOrEmpty( bookUrl) && bookToView.zipURL.Equals(bookUrl);

        if(isCorrectBook)
		{
            StopCoroutine("UpdateDownloadProgress");
            refreshingDownloadProgress = false;

            // Unsubscribes once this book's result arrives; ButtonTapped and UpdatePriceText add
            // it again for later downloads.
            BookDownloadManager.Instance.OnBookDownloaded -= OnBookDownloaded;

            if (status == DownloadedStatusType.success)
            {
                buttonState = CellButtonState.Downloaded;
                UpdatePriceText();
            }
            else
            {
                SetButtonErrorState();

                NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgBookDownloadError"));
            }
		}
    }

    /// <summary>
    /// Forces a canvas update so bodyText's rect is current, then measures the RTL-processed body
    /// with bodyText's generation settings. It stores labelWidth, characterCount and lineCount for
    /// ReformatBodyText, and also refreshes bodyTextIsRTL.
    /// </summary>
    private int GetNumberOfRows()
    {
		Canvas.ForceUpdateCanvases();

    	TextGenerator textGen = new TextGenerator();

        string strBodyTextTest = strBody.GetRTL(out bodyTextIsRTL, false);

        if(Debug.isDebugBuild)
        {
            Debug.Log("ProductScreen: GetNumberOfRows: strBodyTextTest: " + strBodyTextTest);
        }

        TextGenerationSettings genSettings = bodyText.GetGenerationSettings(bodyText.rectTransform.rect.size);

        labelWidth = textGen.GetPreferredWidth(strBodyTextTest, genSettings);

        characterCount = textGen.characterCountVisible;
        lineCount = textGen.lineCount;

        if (Debug.isDebugBuild && debugEnable)
        {
            Debug.Log(gameObject.name + ": GetNumberOfRows: lineCount: " + lineCount);
        }

        return lineCount;
    }

    /// <summary>
    /// Rebuilds narration and publisher labels for the current direction. RTL puts the value first,
    /// e.g. "value :label", and LTR gives "label: value". Collections show the narration row
    /// without a label. It ends by refreshing the button so its text follows the language.
    /// </summary>
    private void LocaliseLabels()
    {
        if(LocalizationManager.IsRight2Left)
        {
            if(narrationText != null)
            {
                narrationText.font = LocalisationFonts.Instance.textTitleRTLFont;

                if (isCollection)
                {
                    narrationText.text = strNarration;
                }
                else
                {
                    narrationText.text = strNarration + " :" + TranslationManager.GetTranslation("Text/TitleNarration", true);
                }
            }
            
            if(publisherText != null)
            {
                 publisherText.font = LocalisationFonts.Instance.textTitleRTLFont;
                 publisherText.text = strPublisher + " :" + TranslationManager.GetTranslation("Text/TitlePublisher", true);
            }
        }
        else
        {
            if(narrationText != null)
            {
                narrationText.font = LocalisationFonts.Instance.textTitleFont;

                if (isCollection)
                {
                    narrationText.text = strNarration;
                }
                else
                {
                    narrationText.text = TranslationManager.GetTranslation("Text/TitleNarration", true) + ": " + strNarration;
                }
            }

            if (publisherText != null)
            {
                publisherText.font = LocalisationFonts.Instance.textTitleFont;
                publisherText.text = TranslationManager.GetTranslation("Text/TitlePublisher", true) + ": " + strPublisher;
            }
        }

        UpdatePriceText();
    }

    private void ReformatTitleText()
	{
        if (titleText != null)
        {
            // Titles go through GetRTL with 60 as its length argument.
            string strTitleToDisplay = strTitle.GetRTL(60, true, out titleTextIsRTL, false);

            titleText.font = titleTextIsRTL ? LocalisationFonts.Instance.textTitleRTLFont : LocalisationFonts.Instance.textTitleFont;

            titleText.text = strTitleToDisplay;
        }
	}

	/// <summary>
	/// RTL bodies use overflow so the line breaks made by GetRTL are not rewrapped; other bodies
	/// wrap normally.
	/// </summary>
	private void ReformatBodyText()
	{
		if(bodyTextIsRTL)
		{
			bodyText.font = LocalisationFonts.Instance.textRTLFont;

			bodyText.horizontalOverflow = HorizontalWrapMode.Overflow;
		}
		else
		{
            ResetBodyTextToNonRTL();
        }

		// Measures the body first, because labelWidth and characterCount are needed below.
		GetNumberOfRows();

        // Average width per visible character, clamped: labelWidth 2400 over 300 characters gives
        // 8, which clamps up to 65; a ratio of 90 clamps down to 75.
        maxCharsPerLine = Mathf.Clamp( Mathf.CeilToInt(labelWidth / characterCount), 65, 75);

        if (Debug.isDebugBuild)
        {
            Debug.Log("ProductScreen: ReformatBodyText: maxCharsPerLine: " + maxCharsPerLine);
        }

        // The clamped value is the length GetRTL uses when splitting the body.
        string strBodyTextSplit = strBody.GetRTL(maxCharsPerLine, true, out bodyTextIsRTL, false);

        if(Debug.isDebugBuild)
        {
            Debug.Log("ProductScreen: ReformatBodyText: strBodyTextSplit: " + strBodyTextSplit);
        }

        bodyText.text = strBodyTextSplit;
    }

    private void ResetBodyTextToNonRTL()
    {
        bodyText.font = LocalisationFonts.Instance.textFont;
        bodyText.horizontalOverflow = HorizontalWrapMode.Wrap;
    }
    
    /// <summary>
    /// Product details come from BookShopData, so no JSON is parsed here.
    /// </summary>
    protected override void ParseJsonData()
    {
        if (Debug.isDebugBuild)
        {
            Debug.LogWarning("ProductScreen: ParseJsonData: NOT USED!");
        }
    }

    /// <summary>
    /// Polls every frame until AmazonRDSManager is both initialised and ready. It then requests the
    /// collection or the product by bookID, with HandleBookDetailsRetrieved as the callback.
    /// </summary>
    private IEnumerator WaitForReady(BookShopData bookData)
    {
        if(Debug.isDebugBuild && bookData != null)
        {
            Debug.Log(gameObject.name + " WaitForReady: bookID: " + bookData.bookID + " ,appStoreID: " + bookData.appStoreID + " ,IsCollection: " + bookData.IsCollection());
        }

        while (!AmazonRDSManager.Instance.IsInitialised || !AmazonRDSManager.Instance.IsReady)
        {
            amazonRDSManagerReady = AmazonRDSManager.Instance.IsReady;

            yield return null;
        }

        isCollection = bookData.IsCollection();

        if(isCollection)
        {
            AmazonRDSManager.Instance.GetCollectionByID(bookData.bookID, DataQueryType.@global, HandleBookDetailsRetrieved);
        }
        else
        {
            AmazonRDSManager.Instance.GetProductByID(bookData.bookID, DataQueryType.@global, HandleBookDetailsRetrieved);
        }
    }

	/// <summary>
	/// Stores the cache filename and type in fields that _Loadmage and the download handler read.
	/// Nothing loads, and the callback does not run, while the screen is inactive.
	/// </summary>
	private void LoadProductImage(string imageURL, System.Action completeCallback = null)
	{
        if (Debug.isDebugBuild && debugEnable)
        {
            Debug.Log(gameObject.name + " : LoadProductImage: imageURL: " + imageURL);
        }

        imageFilename = FileUtils.GetFilenameFromURL(imageURL, out imageFilenameType);

        if (Debug.isDebugBuild && debugEnable)
        {
            Debug.Log(gameObject.name + " : LoadProductImage: imageFilename: " + imageFilename + " , imageFilenameType: " + imageFilenameType);
        }

        if (this.isActiveAndEnabled)
        {
            _Loadmage(imageURL, imageFilename, imageFilenameType, completeCallback);
        }
	}

    /// <summary>
    /// A cached file completes synchronously: list, show, callback and decrement. Otherwise
    /// ImageDownloader is asked to fetch it, and HandleDownloadImageComplete finishes the work. The
    /// cache check reads the imageFilename field, which holds the same value as imageName here.
    /// </summary>
    private void _Loadmage(string imageURL, string imageName, string imageFileType, System.Action completeCallback)
    {
        imageLoading++;

        if (!FileUtils.CheckFileExists("TempCache", imageFilename))
        {
            ImageDownloader.Instance.Download(imageURL, imageFileType, imageName, HandleDownloadImageComplete);
        }
        else
        {
            AddToProductImageURLsList(imageFilename);

            ScreenReadyToShow();

            if (this.completeCallback != null)
            {
                this.completeCallback();
                this.completeCallback = null;
            }

            imageLoading--;
        }
    }

    public void HandleDownloadImageComplete(DownloadedBookEntity downloadedBookEntity, bool success, string errorMsg, string coverImageName)
    {
        try
        {
            // An inactive screen returns before decrementing imageLoading or running the callback;
            // the catch covers access to a destroyed object.
            if (gameObject != null && !isActiveAndEnabled)
            {
                return;
            }
        }
        catch
        {
            return;
        }

        // On failure the slideshow is still built from whatever URLs exist, and the caller is
        // still released.
        if (success)
        {
            AddToProductImageURLsList(imageFilename);
        }
        else
        {
            if (Debug.isDebugBuild)
            {
                Debug.LogError(gameObject.name + "HandleDownloadImageComplete: ERROR: " + errorMsg + " : " + imageFilename);
            }
        }

        ScreenReadyToShow();

        imageLoading--;

        if (completeCallback != null)
        {
            completeCallback();
            completeCallback = null;
        }
    }

	/// <summary>
	/// Skips the entry when it, or GetLastSubString's result for it with "/" as separator, is
	/// already in the list.
	/// </summary>
	private void AddToProductImageURLsList(string imageFilename)
	{
		if (!productImageURLs.Contains(imageFilename) && !productImageURLs.Contains(imageFilename.GetLastSubString("/".ToCharArray())))
    	{
			productImageURLs.Add(imageFilename);
	    }
	}

	/// <summary>
	/// Either target may be unassigned; each is updated only when present.
	/// </summary>
	public void SetButtonText(string buttonTxt, Color buttonColor)
	{
	    if (buttonText != null)
	    {
			buttonText.text = buttonTxt;
	    }

		if(buttonBackground != null)
		{
			buttonBackground.color = buttonColor;
		}
	}

	/// <summary>
	/// Adds the book's non-empty slide URLs, then, for collections, each child product's thumbnail;
	/// duplicates are filtered by AddToProductImageURLsList.
	/// </summary>
	private void AddSlideImages()
	{
		//add slideshow images..
        for (int j = 0; j < bookToView.imageURLs.Length; j++)
        {
			string imageURL = bookToView.imageURLs[j];

			if(!string.IsNullOrEmpty(imageURL))
			{
				AddToProductImageURLsList(imageURL);
			}
        }

		//for collection entries, add the slideshow images from all the individual products of the collection..
		if(isCollection)
		{
			for(int i=0;  i< bookToView.collectionProducts.Count; i++)
			{
				string imageURL = bookToView.collectionProducts[i].imageThumbnailURL;

				if(!string.IsNullOrEmpty(imageURL))
				{
					AddToProductImageURLsList(imageURL);
				}
			}
		}
	}
}
