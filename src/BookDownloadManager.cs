/*
 * Keeps a persistent, single-instance record of purchased and downloaded books and runs a serial
 * queue that downloads each book's zip archive, unzips it into the books directory and reports the
 * outcome through OnBookDownloaded. Book records live in two places: a list that is saved to disk,
 * and a dictionary keyed by lower-cased app-store id that holds the same objects, and the helpers
 * that create records add them to both. Book metadata and thumbnails come from AmazonRDSManager
 * request queues, whose callbacks re-enter this class to fill records and to move or fetch
 * thumbnail images into the permanent cache. Downloads start in DownloadBook, advance one URL at a
 * time through DownloadNextBook and the _downloadZipFile coroutine, and are checkpointed to a
 * queue file when the app loses focus, pauses or quits. Awake must run first, because it sets the
 * file paths and restores saved state that every other member reads.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using com.dradanor.utils;

/// <summary>
/// Only one instance is kept: Awake stores the first in Instance, marks it to survive scene loads
/// and destroys any later copy, so the static Instance is the object all callers and callbacks work
/// through.
/// </summary>
public class BookDownloadManager : MonoBehaviour
{
	/// <summary>
	/// Gates the verbose logs marked with it; the logs guarded by Debug.isDebugBuild are separate
	/// and still print in development builds even while this stays false.
	/// </summary>
	private static readonly bool debugEnable = false;
	
    public static BookDownloadManager Instance { get; private set; }
    /// <summary>
    /// Static event raised once from PollMissingReferences, one frame after AmazonRDSManager first
    /// reports initialisation; listeners must subscribe before then or they miss it.
    /// </summary>
    public static event BookDownloadManager_EventInitialised Event_Initialised;
    public delegate void BookDownloadManager_EventInitialised();
    /// <summary>
    /// Raised with success or failed and the queued zip URL (the unescaped queue entry, not the
    /// request URL) when a book finishes, fails to unzip, fails to download or times out; it is not
    /// raised when a zero-byte response is re-queued for retry.
    /// </summary>
    public event System.Action<DownloadedStatusType, string> OnBookDownloaded;

    #region private vars
    /// <summary>
    /// Holds the result code of the most recent unzip job; _downloadZipFile treats only the value 1
    /// as a successful extraction.
    /// </summary>
    private int zres;
    /// <summary>
    /// The single in-flight web request, non-null only between UnityWebRequest.Get and its
    /// disposal; FixedUpdate, the progress getters and SuspendModeCleanUp read it, so whoever ends
    /// a request must dispose it and set it back to null.
    /// </summary>
    private UnityWebRequest www = null;
    /// <summary>
    /// Stays null until PollMissingReferences creates it, and until then FixedUpdate performs no
    /// timeout checks; it is reset at the start of every download and on resume so a stalled
    /// earlier request does not count against the next one.
    /// </summary>
    private IAPManager.RequestTimeOut requestTimeOut = null;
    [SerializeField]
    private bool _isDownloading = false;

    [SerializeField]
    private List<string> downloadQueueList = new List<string>();
    [SerializeField]
    private List<string> booksDownloadingInProgressList = new List<string>();
    [SerializeField]
    private List<string> booksUnzippingInProgressList = new List<string>();
    [SerializeField]
    private List<DownloadedBookEntity> downloadedBookEntities = new List<DownloadedBookEntity>();
    /// <summary>
    /// Lookup of records by lower-cased app-store id, rebuilt from the list on restore; the
    /// record's own id keeps its original case because book folder names can be case sensitive.
    /// </summary>
    private Dictionary<string, DownloadedBookEntity> refAppStoreIDLowerCaseToBookEntity = new Dictionary<string, DownloadedBookEntity>();
    
    /// <summary>
    /// Full paths built in Awake from the folder and file constants below; restore reads through
    /// these, while the save methods pass the folder and file names to FileUtils directly.
    /// </summary>
    private string strDownloadedBookEntitiesPathAndFilename = string.Empty;
    private string strDownloadedBookQueuePathAndFilename = string.Empty;

    /// <summary>
    /// Stops PollMissingReferences from running twice; nothing in this class sets it back to false,
    /// so the poll runs at most once per instance.
    /// </summary>
    private bool pollingMissingReferences = false;
    /// <summary>
    /// Counts thumbnail loads started by _Loadmage; it is decremented when the image is already
    /// cached or when HandleDownloadImageComplete processes the download result.
    /// </summary>
    private int imageLoading = 0;

    [SerializeField]
    private bool resumingAfterSuspend;
    [SerializeField]
    private bool appSuspended;
    /// <summary>
    /// Window after a resume in which a zero-byte response is re-queued instead of failed. Example:
    /// resume at t = 100 s, the 3 s delay ends at 103 s, so a zero-byte result arriving before 108
    /// s is retried.
    /// </summary>
    private const float RETRY_DOWNLOAD_WINDOW_PERIOD = 5.0f;
	private const float DELAY_BEFORE_RESUMING_DOWNLOAD = 3.0f;
    /// <summary>
    /// Zero until the first resume, so before any suspend a zero-byte response is never retried and
    /// goes straight to the failure path.
    /// </summary>
    private float timeToRetryAfterSuspended;
    /// <summary>
    /// Folder under which both the records file and the queue file are stored.
    /// </summary>
    private const string strDownloadedBookEntitiesFolder = "DbksEntities";
    private const string strDownloadedBookEntitiesFilename = "DbksEntities.dat";
    private const string strDownloadBookQueueFilename = "DQueue.dat";

    #endregion

    // Methods ------------------------------------------------
    /// <summary>
    /// Determines whether this instance is purchased the specified appStoreID.
    /// </summary>
    /// <returns><c>true</c> if this instance is purchased the specified appStoreID; otherwise, <c>false</c>.</returns>
    /// <param name="appStoreID">App store I.</param>
    public bool IsPurchasedOrAcquired(string appStoreID)
    {
        // Lower-cased to match the dictionary keys; any record counts, including ones created by
        // folder scans or by GetDownloadedBookEntity lookups, which add a record when none exists.
        string id = appStoreID.ToLower();
        return refAppStoreIDLowerCaseToBookEntity.ContainsKey(id);
    }

    /// <summary>
    /// Determines whether this instance is downloaded on device the specified appStoreID.
    /// </summary>
    /// <returns><c>true</c> if this instance is downloaded on device the specified appStoreID; otherwise, <c>false</c>.</returns>
    /// <param name="appStoreID">App store I.</param>
    public bool IsDownloadedOnDevice(string appStoreID)
    {
        bool isDownloaded = false;
        // Unknown ids return false; only the record's isDownloaded flag is read, with no check of
        // the books folder on disk.
        string id = appStoreID.ToLower();
        DownloadedBookEntity downloadedBookEntity = null;
        if (refAppStoreIDLowerCaseToBookEntity.ContainsKey(id))
        {
            downloadedBookEntity = refAppStoreIDLowerCaseToBookEntity[id];
            isDownloaded = downloadedBookEntity.isDownloaded;
        }
        return isDownloaded;
    }

    /// <summary>
    /// Gets the size of downloaded book entities.
    /// </summary>
    /// <returns>The size of downloaded book entities.</returns>
    public int GetSizeOfDownloadedBookEntities()
    {
        return downloadedBookEntities.Count;
    }

    /// <summary>
    /// Gets the number of downloaded book entities minus those that are collections.
    /// </summary>
    /// <returns>The size of downloaded book entities minus collections.</returns>
    public int GetSizeOfDownloadedBookEntitiesMinusCollections()
    {
        // Counts records whose IsCollection reports false, so an empty list or one holding only
        // collections returns 0.
        int size = 0;
        for (int i = 0; i < downloadedBookEntities.Count; i++)
        {
            if (!downloadedBookEntities[i].IsCollection())
            {
                size++;
            }
        }
        return size;
    }

    /// <summary>
    /// Gets the downloaded book entities list.
    /// </summary>
    /// <returns>The downloaded book entities list.</returns>
    public List<DownloadedBookEntity> GetDownloadedBookEntitiesList()
    {
        // Returns the stored list itself rather than a copy, so callers that modify it change what
        // SaveDownloadedBookEntities writes.
        return downloadedBookEntities;
    }

    /// <summary>
    /// Gets the title of the book if exists either in created db entities or cached after RDS lookup.
    /// </summary>
    /// <returns>The book title.</returns>
    /// <param name="appStoreID">App store I.</param>
    public string GetBookTitle(string appStoreID)
    {
        string title = string.Empty;
        // The local record's title is tried first; when it is missing or empty, the RDS cache is
        // asked with the id in its original case.
        string id = appStoreID.ToLower();
        DownloadedBookEntity downloadedBookEntity = null;
        if (refAppStoreIDLowerCaseToBookEntity.ContainsKey(id))
        {
            downloadedBookEntity = refAppStoreIDLowerCaseToBookEntity[id];
            if (downloadedBookEntity != null)
            {
                title = downloadedBookEntity.title;
            }
        }

        if (string.IsNullOrEmpty(title))
        {
            title = AmazonRDSManager.Instance.GetBookTitleFromCachedReferences(appStoreID);
            // A title found in the cache is written back to the record so later calls skip the
            // lookup; when no record exists for the id, nothing is stored.
            if (!string.IsNullOrEmpty(title) && downloadedBookEntity != null)
            {
                downloadedBookEntity.title = title;
            }
        }

        return title;
    }

    /// <summary>
    /// Creates or updates records for a purchased app-store id, choosing from what IsACollection
    /// reports: an unknown collection gets a placeholder and a collection lookup whose callback
    /// calls this method again; a known collection gets a record for each listed product and their
    /// thumbnails; anything else is handled as a single product.
    /// </summary>
    public void AddPurchasedProductToDownloadable(string appStoreID)
    {
        if (debugEnable)
        {
            Debug.Log("BookDownloadManager : AddPurchasedProductToDownloadable: appStoreID: " + appStoreID);
        }
        DownloadedBookEntity downloadedBookEntity = null;
        BookShopData bookData = null;
        bool isCollection = false;

        // Does the bookStoreID represent a collection?
        bool hasBookDataEntry = AmazonRDSManager.Instance.IsACollection(appStoreID, out isCollection, out bookData);

        // Registering the data in the purchases dictionary first lets later cache lookups in this
        // call, such as in UpdateDownloadedBookEntities, find it.
        if (bookData != null)
        {
            // update bookDictionaryPurchases with the bookData
            AmazonRDSManager.Instance.AddToBookDictionaries(DataQueryType.purchases, bookData);
        }
        // If it is a collection and does not exist in the DB, then lookup the collection first and re-call this method
        if (!hasBookDataEntry && isCollection)
        {
            if (debugEnable)
            {
                Debug.Log("BookDownloadManager : AddPurchasedProductToDownloadable: is a collection but not found ");
            }
            // bookdData could exist if it is marked as a collection (key: Type = Collection)
            int productId = (bookData != null ? bookData.bookID : -1);

            // create collection entry and request collection by id
            UpdateDownloadedBookEntities(appStoreID, bookData, productId, true);

            // When the collection data arrives, the callback calls this method again with its
            // app-store id, which should then take the known-collection branch.
            AmazonRDSManager.Instance.AddToProductIDRequestQueue(productId, appStoreID, string.Empty, CallBackRetrievedCollectionByID_DownloadThumbnail, true);
        }
        // Is this a collection? or not stored  
        else if (isCollection)
        {
            if (debugEnable)
            {
                Debug.Log("BookDownloadManager : AddPurchasedProductToDownloadable: is a collection ");
            }

            // bookData must exist or have been retrieved from the table Scripts.DataQueryType.purchases
            string id = appStoreID;
            // This branch reads bookData.bookID, so it relies on IsACollection returning data
            // whenever it reports the id as a collection with an entry.
            DownloadedBookEntity downloadedBookCollectionEntity = UpdateDownloadedBookEntities(id, bookData, bookData.bookID);

            if (debugEnable)
            {
                Debug.Log("BookDownloadManager : AddPurchasedProductToDownloadable: B ");
            }

            // for each collectionProduct of the collection
            int productCount = downloadedBookCollectionEntity.collectionProducts.Count;
            for (int i = 0; i < productCount; i++)
            {
                int productId = downloadedBookCollectionEntity.collectionProducts[i].bookID;
                string appStoreIDofProduct = downloadedBookCollectionEntity.collectionProducts[i].appStoreID;
                if (!string.IsNullOrEmpty(appStoreIDofProduct))
                {
                    // Create of update downloadedBookEntity for product referenced by appStoreIDofProduct
                    downloadedBookEntity = UpdateDownloadedBookEntities(appStoreIDofProduct, null, productId);

                    // A thumbnail URL on the collection entry avoids a separate product lookup;
                    // without one, the product is resolved through RDS instead.
                    bool thumbnailFetchRequestCompleted = false;
                    string imageThumbnailURL = downloadedBookCollectionEntity.collectionProducts[i].imageThumbnailURL;
                    if (!string.IsNullOrEmpty(imageThumbnailURL) && downloadedBookEntity != null)
                    {
                        // No need to retrieve thumbnail as Collection contains imageThumbnailURL for the product
                        downloadedBookEntity.thumbnailURL = imageThumbnailURL;
                        thumbnailFetchRequestCompleted = true;
                    }

                    if (downloadedBookEntity != null)
                    {
                        // The parent link lets records of products that arrive before their
                        // collection be tied back to it later.
                        downloadedBookEntity.parentCollectionAppStoreID = id; // required to track products retrieved before collections
                    }

                    if (thumbnailFetchRequestCompleted)
                    {
                        if (debugEnable)
                        {
                            Debug.Log("BookDownloadManager : AddPurchasedProductToDownloadable: downloadedBookEntity.thumbnailURL: " + downloadedBookEntity.thumbnailURL);
                        }
                        // Thumbnail does exist: move to perm cache and update entity with the cached thumbnail
                        MoveOrDownloadProductThumbnailForMyBooks(downloadedBookEntity, downloadedBookEntity.thumbnailURL);
                    }
                    else
                    {
                        // No thumbnailURL: need to look this up via Amazon RDS
                        DownloadBookThumbnailInCollection(downloadedBookCollectionEntity, downloadedBookCollectionEntity.collectionProducts[i]);
                    }
                    if (debugEnable)
                    {
                        Debug.Log("BookDownloadManager : AddPurchasedProductToDownloadable: " + appStoreIDofProduct);
                    }
                }
                else
                {
                    if (debugEnable)
                    {
                        Debug.Log("BookDownloadManager : AddPurchasedProductToDownloadable: appStoreID NULL");
                    }
                    // Products listed without an app-store id can only be resolved by their book
                    // id, which DownloadBookThumbnailInCollection requires to be above zero.
                    DownloadBookThumbnailInCollection(downloadedBookCollectionEntity, downloadedBookCollectionEntity.collectionProducts[i]);
                }
            }
        }
        else
        {
            // Guaranteed to be a product
            if (debugEnable)
            {
                Debug.Log("BookDownloadManager : AddPurchasedProductToDownloadable: " + appStoreID);
            }
            // A product with no data still gets a record keyed by its app-store id, with productId
            // -1 so no product id is stored until the lookup answers.
            int productId = (bookData != null ? bookData.bookID : -1);
            downloadedBookEntity = UpdateDownloadedBookEntities(appStoreID, bookData, productId);
            if (bookData != null)
            {
                downloadedBookEntity.thumbnailURL = bookData.imageThumbnailURL;
                // The URL from the purchase data is both stored on the record and used straight
                // away to cache the thumbnail.
                MoveOrDownloadProductThumbnailForMyBooks(downloadedBookEntity, bookData.imageThumbnailURL);
            }
            else
            {
                if (debugEnable)
                {
                    Debug.LogWarning("BookDownloadManager : AddPurchasedProductToDownloadable: bookData NULL - need to retrieve...bookID: " + productId + " , appStoreID: " + appStoreID);
                }
                // The callback fills the record and then loads the thumbnail from the URL it
                // receives.
                AmazonRDSManager.Instance.AddToProductIDRequestQueue(productId, appStoreID, string.Empty, CallBackRetrievedProductByID_DownloadThumbnail);
            }
        }
        if (debugEnable)
        {
            Debug.Log("BookDownloadManager : AddPurchasedProductToDownloadable: returning...");
        }
    }

    /// <summary>
    /// Requests the collection for product ID.
    /// </summary>
    /// <param name="productID">Product I.</param>
    public void RequestCollectionIDForDownload(int productID)
    {
        // A product id of -1 in the overload below, or an empty app-store id here, tells the
        // request queue to look up by the other key.
        AmazonRDSManager.Instance.AddToProductIDRequestQueue(productID, string.Empty, string.Empty, CallBackRetrievedCollectionByID_DownloadThumbnail, true);
    }

    public void RequestCollectionIDForDownload(string appStoreID)
    {
        AmazonRDSManager.Instance.AddToProductIDRequestQueue(-1, appStoreID, string.Empty, CallBackRetrievedCollectionByID_DownloadThumbnail, true);
    }

    /// <summary>
    /// Requests the product ID for download.
    /// </summary>
    /// <param name="productID">Product ID.</param>
    public void RequestProductIDForDownload(int productID)
    {
        AmazonRDSManager.Instance.AddToProductIDRequestQueue(productID, string.Empty, string.Empty, CallBackRetrievedProductByID_DownloadThumbnail);
    }

    /// <summary>
    /// Moves the or download product thumbnail for my books.
    /// </summary>
    /// <param name="downloadedBookEntity">Downloaded book entity.</param>
    /// <param name="imageThumbnailURL">Image thumbnail URL.</param>
    private void MoveOrDownloadProductThumbnailForMyBooks(DownloadedBookEntity downloadedBookEntity, string imageThumbnailURL)
    {
        if (debugEnable)
        {
            Debug.Log("BookDownloadManager : MoveOrDownloadProductThumbnailForMyBooks: " + imageThumbnailURL);
        }
        string fullFilename = string.Empty;
        string imageThumbnailURLFilename = string.Empty;
        if (!string.IsNullOrEmpty(imageThumbnailURL))
        {
            // Reduces the URL to its file name; an empty URL leaves the name empty and ends at the
            // debug log below.
            imageThumbnailURLFilename = FileUtils.GetFilenameFromURL(imageThumbnailURL, out fullFilename);
        }
        if (!string.IsNullOrEmpty(imageThumbnailURLFilename))
        {
            // Try moving from temp to permanent cache
            if (ImageCacheManager.Instance.MoveImageFromTempToPermanentCache(imageThumbnailURLFilename, imageThumbnailURLFilename))
            {
                // update downloaded book entity with thumbnailCached full path
                downloadedBookEntity.thumbnailCached = FileUtils.GetFullPathToFile("PermCache", imageThumbnailURLFilename);
            }
            else
            {
                // downloaded it if it is not already cached
                LoadProductImage(downloadedBookEntity, imageThumbnailURL, HandleDownloadImageComplete);
            }
        }
        else if (debugEnable)
        {
            Debug.LogError(gameObject.name + " : MoveOrDownloadProductThumbnailForMyBooks: " + downloadedBookEntity.productID + " thumbnailFilename NULL");
        }
    }

    /// <summary>
    /// Marks the book as not downloaded. Used when book has been manually deleted by the user.
    /// </summary>
    /// <param name="appStoreID">App store I.</param>
    public void MarkBookAsNotDownloaded(string appStoreID)
    {
        if (debugEnable)
        {
            Debug.Log(gameObject.name + " : MarkBookAsNotDownloaded: " + appStoreID);
        }
        string id = appStoreID.ToLower();
        if (refAppStoreIDLowerCaseToBookEntity.ContainsKey(id))
        {
            DownloadedBookEntity downloadBookEntity = refAppStoreIDLowerCaseToBookEntity[id];
            downloadBookEntity.isDownloaded = false;
            downloadBookEntity.wasDeleted = true;
        }
        else if (Debug.isDebugBuild)
        {
            Debug.LogError(gameObject.name + " : MarkBookAsNotDownloaded: ERROR not found " + appStoreID);
        }
    }
    #region event handling
    private void HandleEvent_DownloadFreeItemsReferences()
    {

    }

    /// <summary>
    /// One-shot handler: it unsubscribes itself first so a later RDS initialisation does not
    /// rescan, then marks every on-device book folder as downloaded and starts the poll.
    /// </summary>
    private void HandleEvent_DownloadMissingReferences()
    {
        AmazonRDSManager.Event_Initialised -= HandleEvent_DownloadMissingReferences;
        UpdateDownloadedBookEntitiesWithBookStoredOnDevice();
        if (!pollingMissingReferences)
        {
            StartCoroutine(PollMissingReferences());
        }
    }

    /// <summary>
    /// Raises Event_Initialised one frame after starting, then waits frame by frame until RDS is
    /// initialised and ready and the device is online before asking for missing collection data.
    /// </summary>
    IEnumerator PollMissingReferences()
    {
        if (!pollingMissingReferences)
        {
            pollingMissingReferences = true;
            // give chance for methods HandleEvent_DownloadFreeItemsReferences and HandleEvent_DownloadMissingReferences to execute
            yield return null;

            // Created here, so FixedUpdate timeouts only begin once this poll has run.
            requestTimeOut = new IAPManager.RequestTimeOut();

            if (Event_Initialised != null)
            {
                Event_Initialised();
            }

            // The do-while waits at least one frame and keeps waiting while offline, however long
            // that takes.
            do
            {
                yield return null;
            } while (!AmazonRDSManager.Instance.IsInitialised || !AmazonRDSManager.Instance.IsReady || !ServerUtils.IsConnectedToInternet());

            RetrieveMissingProductsForDownloadedCollections();
        }
    }
    #endregion

    #region suspend/resume handling
    /// <summary>
    /// Losing focus is handled as a suspension; both this and OnApplicationPause can fire for one
    /// transition, and the guard in ResumeAfterSuspend keeps a single resume.
    /// </summary>
    void OnApplicationFocus(bool hasFocus)
    {
        if (debugEnable)
        {
            Debug.Log(gameObject.name + " : OnApplicationFocus: " + hasFocus);
        }

        //if Focus == false && App was suspended remove old downloads
        appSuspended = !hasFocus;

        if (appSuspended)
        {
            SuspendModeCleanUp(true);
        }
        else
        {
            StartCoroutine(ResumeAfterSuspend());
        }
    }

    /// <summary>
    /// Same handling as focus changes: pausing saves and stops downloads, unpausing schedules a
    /// delayed restart.
    /// </summary>
    void OnApplicationPause(bool appPaused)
    {
        if (debugEnable)
        {
            Debug.Log(gameObject.name + " : OnApplicationPause: " + appPaused);
        }

        //if paused == true && App was suspended remove old downloads
        appSuspended = appPaused;

        if (appSuspended)
        {
            SuspendModeCleanUp(true);
        }
        else
        {
            StartCoroutine(ResumeAfterSuspend());
        }
    }

    /// <summary>
    /// Passing false makes the clean-up empty the in-memory queue only after it has been saved, so
    /// the queue file still holds the pending URLs for the next launch.
    /// </summary>
    void OnApplicationQuit()
    {     
        if (debugEnable)
        {
            Debug.Log(gameObject.name + " : OnApplicationQuit: ");
        }
        SuspendModeCleanUp(false);
    }

    /// <summary>
    /// Resets the timeout, waits DELAY_BEFORE_RESUMING_DOWNLOAD seconds, opens the zero-byte retry
    /// window and restarts the queue; if SuspendModeCleanUp stops this coroutine during the wait,
    /// it clears the guard itself.
    /// </summary>
    IEnumerator ResumeAfterSuspend()
    {
        if (debugEnable)
        {
            Debug.Log(gameObject.name + " : ResumeAfterSuspend: ");
        }

        if (!resumingAfterSuspend)
        {
            resumingAfterSuspend = true;
            if (requestTimeOut != null)
            {
                requestTimeOut.Reset();
            }

            if (ServerUtils.IsConnectedToInternet() && isActiveAndEnabled)
            {
                // Set before the delay so DownloadBook calls made during the wait only enqueue
                // instead of starting a second download coroutine.
                _isDownloading = true;
            }

			yield return new WaitForSeconds(DELAY_BEFORE_RESUMING_DOWNLOAD);

            // Opens the retry window from after the delay rather than from the moment focus
            // returned.
            timeToRetryAfterSuspended = Time.time + RETRY_DOWNLOAD_WINDOW_PERIOD;
            DownloadNextBook("App: Restarting download");
            resumingAfterSuspend = false;
        }
    }

    /// <summary>
    /// Runs only when a download is active or a request exists: it stops coroutines, disposes the
    /// request, puts in-progress URLs back at the head of the queue and saves the queue; book
    /// records are saved in every case.
    /// </summary>
    void SuspendModeCleanUp(bool isSuspended)
    {
        if (Debug.isDebugBuild)
        {
            Debug.Log(gameObject.name + " : SuspendModeCleanUp: isSuspended: " + isSuspended);
        }

        if (_isDownloading || www != null)
        {
            // Stops every coroutine on this behaviour, including the download, thumbnail loads,
            // PollMissingReferences and any pending resume; this method does not restart them.
            StopAllCoroutines();
            if (www != null)
            {
                www.Dispose();
                www = null;
            }

            // Cleared because a resume waiting in its delay was just stopped and would otherwise
            // block the next resume.
            resumingAfterSuspend = false;
            if (Debug.isDebugBuild)
            {
                Debug.Log(gameObject.name + " : SuspendModeCleanUp: downloadQueueList.Count: " + downloadQueueList.Count);
            }
            if (Debug.isDebugBuild)
            {
                Debug.Log(gameObject.name + " : SuspendModeCleanUp: booksDownloadingInProgressList.Count: " + booksDownloadingInProgressList.Count);
            }
            string url;
            // Each in-progress URL is inserted at index 0. Example: in progress [A, B] with queue
            // [C] gives [A, C] and then [B, A, C], skipping URLs that are already queued.
            for (int i = 0; i < booksDownloadingInProgressList.Count; i++)
            {
                url = booksDownloadingInProgressList[i];
                if (!downloadQueueList.Contains(url))
                {
                    downloadQueueList.Insert(0, url);
                }
            }

            // Both working lists are emptied; the restarted download will rebuild them from the
            // queue.
            booksDownloadingInProgressList.Clear();
			booksUnzippingInProgressList.Clear();
            // Saved before the quit branch clears the list, so the file keeps what was pending.
            SaveDownloadBookQueue();

            if (!isSuspended)
            {
                downloadQueueList.Clear(); // remove all queues
            }

        }
        // Records are saved even when no download was running, so flag changes such as
        // MarkBookAsNotDownloaded reach disk on suspend or quit.
        SaveDownloadedBookEntities();
    }
    #endregion

    #region lifecycle
    /// <summary>
    /// Creates both cache folders and builds file paths before restoring, and restores records
    /// before the queue; a duplicate instance is destroyed with its GameObject.
    /// </summary>
    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            FileUtils.CreateDirectory("TempCache", true);
            FileUtils.CreateDirectory("PermCache", true);
            strDownloadedBookEntitiesPathAndFilename = FileUtils.GetFullPathToFile(strDownloadedBookEntitiesFolder, strDownloadedBookEntitiesFilename);
            strDownloadedBookQueuePathAndFilename = FileUtils.GetFullPathToFile(strDownloadedBookEntitiesFolder, strDownloadBookQueueFilename);
            RestoreDownloadedBookEntities();
            RestoreDownloadedBookQueue();
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Subscribes here rather than in Awake, so only the surviving instance listens;
    /// HandleEvent_DownloadMissingReferences removes itself after its first call.
    /// </summary>
    void Start()
    {
        AmazonRDSManager.Event_FreeItemsRetrieved += HandleEvent_DownloadFreeItemsReferences;
        AmazonRDSManager.Event_Initialised += HandleEvent_DownloadMissingReferences;
    }

    /// <summary>
    /// Acts as a watchdog for the active request: it passes download progress to the timeout object
    /// each physics step and, on timeout, abandons the book and moves to the next.
    /// </summary>
    void FixedUpdate()
    {
        if (appSuspended || !_isDownloading || www == null)
        {
            return;
        }
        if (requestTimeOut != null && requestTimeOut.CheckTimeout(www.downloadProgress))
        {
            // The string form only stops coroutines started by name, which is how DownloadNextBook
            // starts _downloadZipFile.
            StopCoroutine("_downloadZipFile");
            if (www != null)
            {
                www.Dispose();
                www = null;
            }
            if (booksDownloadingInProgressList.Count > 0)
            {
                // The first in-progress entry is taken as the timed-out book; it is removed from
                // every list and reported as failed.
                string bookUrl = booksDownloadingInProgressList[0];
                RemoveFromQueues(bookUrl);
                if (OnBookDownloaded != null)
                {
                    OnBookDownloaded(DownloadedStatusType.failed, bookUrl);
                }
            }
            // Continues with the next queued URL, or clears _isDownloading when the queue is
            // empty.
            DownloadNextBook("Error: Request Time Out");
        }
    }
    #endregion

    #region book entities

    /// <summary>
    /// Treats each subfolder of the books directory as a downloaded book whose folder name is its
    /// app-store id: creates or updates its record, copies its cover into PermCache when needed,
    /// queues a title lookup for untitled records, then saves all records.
    /// </summary>
    private void UpdateDownloadedBookEntitiesWithBookStoredOnDevice()
    {
        // Go through every sub-directory and add any books found
        string[] directories = Directory.GetDirectories(AppManager.instance.BooksDirectory);
        if (debugEnable)
        {
            Debug.Log(gameObject.name + " : UpdateDownloadedBookEntitiesWithBookStoredOnDevice: directories.Length: " + directories.Length);
        }
        string dir;
        string folderName;
        string id;
        bool validBook;
        for (int i = 0; i < directories.Length; i++)
        {
            dir = directories[i];
            folderName = System.IO.Path.GetFileName(dir);
            id = folderName.ToLower();
            // Folders whose name comes out empty are skipped.
            validBook = !string.IsNullOrEmpty(id);
            if (debugEnable && debugEnable)
            {
                Debug.Log(gameObject.name + " : UpdateDownloadedBookEntitiesWithBookStoredOnDevice: dir: " + dir);
            }
            if (debugEnable)
            {
                Debug.Log(gameObject.name + " : UpdateDownloadedBookEntitiesWithBookStoredOnDevice: folderName: " + folderName);
            }
            if (validBook)
            {
                // The new object is only used when no record exists yet; otherwise it is replaced
                // by the stored one.
                DownloadedBookEntity downloadedBookEntity = new DownloadedBookEntity();
                if (refAppStoreIDLowerCaseToBookEntity.ContainsKey(id))
                {
                    downloadedBookEntity = refAppStoreIDLowerCaseToBookEntity[id];
                }
                else
                {
                    downloadedBookEntity.id = folderName; // keep leave folder case as can be case sensitive and must be exact case folder name
                    refAppStoreIDLowerCaseToBookEntity.Add(id, downloadedBookEntity);
                }
                downloadedBookEntity.isDownloaded = true;
                // Checked separately from the dictionary because restored records are already in
                // the list and must not be added twice.
                if (HasDownloadedBookEntityInList(downloadedBookEntity.id) < 0)
                {
                    downloadedBookEntities.Add(downloadedBookEntity);
                }

                // Update thumbnailCached if it is empty uri or points to external web uri
                if (string.IsNullOrEmpty(downloadedBookEntity.thumbnailCached) || downloadedBookEntity.thumbnailCached.StartsWith("http"))
                {
                    string thumbnailFilename = folderName + ".png";

                    // source = bookContentFolder/
                    string sourcePathAndFilename = dir + "/content/" + thumbnailFilename;
                    // target = Cache/PermCache/
                    string targetPathAndFilename = FileUtils.GetFullPathToFile("PermCache", thumbnailFilename);
                    if (FileUtils.CopyFile(sourcePathAndFilename, targetPathAndFilename))
                    {
                        downloadedBookEntity.thumbnailCached = targetPathAndFilename;
                    }
                    else
                    {
                    }
                }
                if (string.IsNullOrEmpty(downloadedBookEntity.title))
                {
                    // The callback fills the title and other fields from RDS; the lookup uses the
                    // stored product id and the folder-cased id.
                    AmazonRDSManager.Instance.AddToProductIDRequestQueue(downloadedBookEntity.productID, downloadedBookEntity.id, string.Empty, CallBackRetrievedProductByID_UpdateDBEntity);
                }


                // The book has been found on the device, but check if the thumbnail exists where it is stored on the device
                string thumbnailPathAndFilename = downloadedBookEntity.thumbnailCached.Replace("file://", string.Empty);
                if (!File.Exists(thumbnailPathAndFilename) && debugEnable)
                {
                    Debug.LogError(gameObject.name + " : UpdateDownloadedBookEntitiesWithBookStoredOnDevice: book: " + folderName + " DOES NOT EXIST thumbnailPathAndFilename: " + thumbnailPathAndFilename);
                }
            }
        }
        SaveDownloadedBookEntities();
    }


    /// <summary>
    /// Updates the downloaded book entities with a BookShopData purchased item.
    /// </summary>
    /// <returns>The downloaded book entities.</returns>
    /// <param name="appStoreID">App store I.</param>
    /// <param name="bookData">Book data.</param>
    /// <param name="updateDownloaded">If set to <c>true</c> update downloaded.</param>
    /// <param name="isDownloaded">If set to <c>true</c> is downloaded.</param>
    private DownloadedBookEntity UpdateDownloadedBookEntities(string appStoreID, BookShopData bookData, int bookID = -1, bool updateDownloaded = false, bool isDownloaded = false)
    {
        string id = string.Empty; // id should always be lower case including json return strings from getting reference and lookup of references dictionary
        string title = string.Empty;
        bool validAppStoreID = false;
        if (!string.IsNullOrEmpty(appStoreID))
        {
            id = appStoreID.ToLower();
            // Titles come from the record or the RDS cache; only empty record titles take this
            // value.
            title = GetBookTitle(id);
            validAppStoreID = true;
        }
        DownloadedBookEntity downloadedBookEntity = null;
        if (validAppStoreID)
        {
            downloadedBookEntity = GetDownloadedBookEntity(appStoreID);

            if (updateDownloaded)
            {
                // isDownloaded changes only when updateDownloaded is true; _downloadZipFile passes
                // true and true after a verified unzip, and the unknown-collection branch passes
                // true and false.
                downloadedBookEntity.isDownloaded = isDownloaded;
            }
            if (string.IsNullOrEmpty(downloadedBookEntity.id))
            {
                downloadedBookEntity.id = appStoreID;
            }
            if (string.IsNullOrEmpty(downloadedBookEntity.title))
            {
                downloadedBookEntity.title = title;
            }
            if (bookData == null)
            {
                // Example: a record with productID 0 and bookID 42 gets 42; a record already
                // holding 17 keeps 17.
                if (downloadedBookEntity.productID <= 0 && bookID > 0)
                {
                    downloadedBookEntity.productID = bookID;
                }
                // Without supplied data the RDS cache is consulted by app-store id; the result may
                // be null, leaving only the fields set above.
                bookData = AmazonRDSManager.Instance.GetBookDataByAppStoreIDFromCache(appStoreID);
                // may be updated in in CallBackRetrievedProductByID_UpdateDBEntity
            }
            if (bookData != null)
            {
                if (bookData.bookID > 0)
                {
                    downloadedBookEntity.productID = bookData.bookID;
                }
                if (!string.IsNullOrEmpty(bookData.title))
                {
                    downloadedBookEntity.title = bookData.title;	// if the book data has a title, then update title
                }
                // Overwritten even when the data's thumbnail URL is empty.
                downloadedBookEntity.thumbnailURL = bookData.imageThumbnailURL;
                downloadedBookEntity.wasPurchased = bookData.wasPurchased;
                downloadedBookEntity.isFree = bookData.freeForRegistered;

                if (bookData.collectionProducts.Count > 0)
                {
                    // update the collection to include products if bookData encapsulates a collection where not already set
                    downloadedBookEntity.collectionProducts = new List<CollectionProduct>(bookData.collectionProducts);

                }
            }
        }
        return downloadedBookEntity;
    }

    /// <summary>
    /// Determines whether this instance has downloaded book entity in the list the specified appStoreID.
    /// </summary>
    /// <returns>The downloaded book entity in list index</returns>
    /// <param name="appStoreID">App store I.</param>
    private int HasDownloadedBookEntityInList(string appStoreID)
    {
        int foundIndex = -1;
        string id = appStoreID.ToLower();
        for (int i = 0; i < downloadedBookEntities.Count; i++)
        {
            if (downloadedBookEntities[i].id.ToLower().Equals(id))
            {
                foundIndex = i;
                break;
            }
        }
        return foundIndex;
    }

    /// <summary>
    /// Gets the downloaded book entity that has been purchased or downloaded.
    /// </summary>
    /// <returns>The downloaded book entity.</returns>
    /// <param name="appStoreID">App store I.</param>
    public DownloadedBookEntity GetDownloadedBookEntity(string appStoreID)
    {
        DownloadedBookEntity downloadedBookEntity = null;
        string id = appStoreID.ToLower();
        if (refAppStoreIDLowerCaseToBookEntity.ContainsKey(id))
        {
            downloadedBookEntity = refAppStoreIDLowerCaseToBookEntity[id];
        }
        else
        {
            downloadedBookEntity = new DownloadedBookEntity();
            downloadedBookEntity.id = appStoreID;
            refAppStoreIDLowerCaseToBookEntity.Add(id, downloadedBookEntity);
            if (HasDownloadedBookEntityInList(downloadedBookEntity.id) < 0)
            {
                downloadedBookEntities.Add(downloadedBookEntity);
            }
        }
        return downloadedBookEntity;
    }

    /// <summary>
    /// Adds the downloaded book entity to the database (refAppStoreIDLowerCaseToBookEntity)
    /// </summary>
    /// <remarks>
    /// This database is used to drive the GUI and track what books have been downloaded 
    /// and are available to the player.
    /// </remarks>
    /// <returns>The downloaded book entity.</returns>
    /// <param name="downloadedBookEntity">Downloaded book entity.</param>
    /// <param name="addToList">If set to <c>true</c>, add to List<DownloadedBookEntity> list (note: all DownloadedBookEntities are also stored in refAppStoreIDLowerCaseToBookEntity)</param>
    private DownloadedBookEntity AddDownloadedBookEntity(DownloadedBookEntity downloadedBookEntity, bool addToList = false)
    {
        // An empty id leaves both collections unchanged and returns the passed object.
        string id = downloadedBookEntity.id.ToLower();
        DownloadedBookEntity bookEntity = downloadedBookEntity;
        if (!string.IsNullOrEmpty(id))
        {
            if (refAppStoreIDLowerCaseToBookEntity.ContainsKey(id))
            {
                bookEntity = refAppStoreIDLowerCaseToBookEntity[id];
                bookEntity.Copy(downloadedBookEntity);
            }
            else
            {
                refAppStoreIDLowerCaseToBookEntity.Add(id, downloadedBookEntity);
                addToList = true;
            }
            if (addToList)
            {
                if (HasDownloadedBookEntityInList(bookEntity.id) < 0)
                {
                    downloadedBookEntities.Add(bookEntity);
                }
            }
        }
        return bookEntity;
    }

    /// <summary>
    /// Restores the downloaded book entities.
    /// </summary>
    private void RestoreDownloadedBookEntities()
    {
        if (debugEnable)
        {
            Debug.Log(gameObject.name + " : RestoreDownloadedBookEntities: ");
        }
        // Replaces the list through ref with the saved contents, then rebuilds the dictionary from
        // it; the list-contains check keeps the restored objects from being added twice.
        FileUtils.LoadGenericList(ref downloadedBookEntities, strDownloadedBookEntitiesPathAndFilename);
        for (int i = 0; i < downloadedBookEntities.Count; i++)
        {
            AddDownloadedBookEntity(downloadedBookEntities[i]);
        }
    }

    /// <summary>
    /// Retrieves the missing products for downloaded collections.
    /// </summary>
    private void RetrieveMissingProductsForDownloadedCollections()
    {
        int productID;
        DownloadedBookEntity downloadedBookEntity = null;
        for (int i = 0; i < downloadedBookEntities.Count; i++)
        {
            if (downloadedBookEntities[i].IsCollection())
            {
                // The count is read once, so products added by callbacks during this loop are not
                // visited here.
                int count = downloadedBookEntities[i].collectionProducts.Count;
                if (count <= 0)
                {
                    if (!string.IsNullOrEmpty(downloadedBookEntities[i].id))
                    {
                        RequestCollectionIDForDownload(downloadedBookEntities[i].id);
                    }
                    else if (downloadedBookEntities[i].productID > 0)
                    {
                        RequestCollectionIDForDownload(downloadedBookEntities[i].productID);
                    }
                }
                else
                {
                    for (int j = 0; j < count; j++)
                    {
                        string id = downloadedBookEntities[i].collectionProducts[j].appStoreID;
                        productID = downloadedBookEntities[i].collectionProducts[j].bookID;
                        downloadedBookEntity = null;

                        if (!string.IsNullOrEmpty(id))
                        {
                            // Creates a record for the product if it has none yet.
                            downloadedBookEntity = GetDownloadedBookEntity(id);
                            // check image thumbnail in perm cache
                            if (string.IsNullOrEmpty(downloadedBookEntity.thumbnailCached))
                            {
                                string collectionThumbnailURL = downloadedBookEntities[i].collectionProducts[j].imageThumbnailURL;
                                // The collection's URL only fills an empty thumbnailURL; the
                                // record's own URL is then used for caching, which can differ from
                                // the collection's.
                                if (string.IsNullOrEmpty(downloadedBookEntity.thumbnailURL))
                                {
                                    downloadedBookEntity.thumbnailURL = collectionThumbnailURL;
                                }
                                if (!string.IsNullOrEmpty(collectionThumbnailURL))
                                {
                                    MoveOrDownloadProductThumbnailForMyBooks(downloadedBookEntity, downloadedBookEntity.thumbnailURL);
                                }
                                else
                                {
                                    DownloadBookThumbnailInCollection(downloadedBookEntities[i], downloadedBookEntities[i].collectionProducts[j]);
                                }
                            }
                            else
                            {
                            }
                        }
                        else if (productID > 0)
                        {
                            // Products with only a positive book id are resolved through RDS;
                            // entries with neither id are skipped.
                            DownloadBookThumbnailInCollection(downloadedBookEntities[i], downloadedBookEntities[i].collectionProducts[j]);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Saves the downloaded book entities.
    /// </summary>
    private void SaveDownloadedBookEntities()
    {
        if (debugEnable)
        {
            Debug.Log(gameObject.name + " : SaveDownloadedBookEntities: ");
        }
        // Writes the list only; the dictionary is rebuilt from it on restore.
        FileUtils.SaveGenericList(downloadedBookEntities, strDownloadedBookEntitiesFolder, strDownloadedBookEntitiesFilename);
    }

    private void RestoreDownloadedBookQueue()
    {
        if (debugEnable)
        {
            Debug.Log(gameObject.name + " : RestoreDownloadedBookQueue: ");
        }
        // Replaces the in-memory queue with the saved one; Awake calls this before anything can
        // enqueue.
        FileUtils.LoadGenericList(ref downloadQueueList, strDownloadedBookQueuePathAndFilename);
    }

    private void SaveDownloadBookQueue()
    {
        if (debugEnable)
        {
            Debug.Log(gameObject.name + " : SaveDownloadBookQueue: ");
        }
        
        // Written on suspend, pause and quit, not on every enqueue, so the file reflects the queue
        // at the last clean-up.
        FileUtils.SaveGenericList(downloadQueueList, strDownloadedBookEntitiesFolder, strDownloadBookQueueFilename);
    }
    #endregion

    /// <summary>
    /// Derives the folder name from the zip URL (last path segment without its four-character
    /// extension) and checks that the folder exists under the books directory; it returns false
    /// when AppManager has no instance.
    /// </summary>
    public bool IsBookDownloaded(string zipURL)
    {
        string baseURL = string.Empty;
        bool isDownloaded = false;
        string fileDirectory = string.Empty;
        if (!string.IsNullOrEmpty(zipURL))
        {
            fileDirectory = GetBookFolderFromUrl(zipURL, out baseURL);
            if (!string.IsNullOrEmpty(fileDirectory))
            {
                isDownloaded = AppManager.instance != null ? Directory.Exists(AppManager.instance.BooksDirectory + "/" + fileDirectory) : false;
            }
        }
        return isDownloaded;
    }

    /// <summary>
    /// Reports true when the book's zip URL is queued, in progress, or contained in the current
    /// request's URL; null data or an empty zip URL gives false.
    /// </summary>
    public bool IsDownloadingBook(BookShopData bookData)
    {
        bool downloadInProgress = false;
        string url = string.Empty;
        if (bookData != null && !string.IsNullOrEmpty(bookData.zipURL))
        {
            url = bookData.zipURL;
            downloadInProgress = downloadQueueList.Contains(url) || booksDownloadingInProgressList.Contains(url);
            if (www != null && www.url.Contains(url))
            {
                downloadInProgress = true;
            }
        }
        return downloadInProgress;
    }

    /// <summary>
    /// Resolves one product of a collection: with cached data that has an app-store id, it updates
    /// the product's record and the collection's entry and caches its thumbnail; otherwise it
    /// queues an RDS lookup naming the collection as parent. Products with a book id of zero or
    /// less are ignored.
    /// </summary>
    public void DownloadBookThumbnailInCollection(DownloadedBookEntity downloadedBookCollectionEntity, CollectionProduct collectionProduct)
    {
        if (debugEnable)
        {
            Debug.Log("BookDownloadManager: DownloadBookThumbnailInCollection ");
        }
        if (debugEnable && downloadedBookCollectionEntity != null)
        {
            Debug.Log(gameObject.name + ": DownloadBookThumbnailInCollection: appStoreIDofCollection: " + downloadedBookCollectionEntity.id);
        }
        if (debugEnable && collectionProduct != null)
        {
            Debug.Log(gameObject.name + ": DownloadBookThumbnailInCollection: collectionProduct.bookID: " + collectionProduct.bookID);
        }
        string id = (downloadedBookCollectionEntity != null) ? downloadedBookCollectionEntity.id : string.Empty;
        if (collectionProduct != null && collectionProduct.bookID > 0)
        {

            int prodId = collectionProduct.bookID;
            if (prodId > 0)
            {
                // Only the RDS cache is read here; no request is made at this step.
                BookShopData bookData = AmazonRDSManager.Instance.GetBookDataByProductIDFromCache(prodId);
                bool requestCompleted = false;
                string appStoreID = string.Empty;
                if (bookData != null)
                {
                    appStoreID = bookData.appStoreID;
                    if (!string.IsNullOrEmpty(appStoreID))
                    {
                        DownloadedBookEntity downloadedBookEntity = UpdateDownloadedBookEntities(appStoreID, bookData, prodId);
                        downloadedBookEntity.parentCollectionAppStoreID = id;
                        UpdateProductInCollectionWithProductBookData(downloadedBookCollectionEntity, prodId, bookData);
                        if (!string.IsNullOrEmpty(downloadedBookEntity.thumbnailURL))
                        {
                            requestCompleted = true;
                            MoveOrDownloadProductThumbnailForMyBooks(downloadedBookEntity, downloadedBookEntity.thumbnailURL);
                        }
                    }
                }
                // A lookup is queued when there was no cached data, no app-store id, or no
                // thumbnail URL; its callback updates the record and then loads the thumbnail.
                if (!requestCompleted || string.IsNullOrEmpty(appStoreID))
                {
                    AmazonRDSManager.Instance.AddToProductIDRequestQueue(prodId, appStoreID, id, CallBackRetrievedProductByID_DownloadThumbnail);
                }
            }
        }
    }

    /// <summary>
    /// Updates the product in collection with product book data.
    /// </summary>
    /// <returns>The product in collection with product book data.</returns>
    /// <param name="downloadedBookCollectionEntity">Downloaded book collection entity.</param>
    /// <param name="bookID">Book I.</param>
    /// <param name="bookData">Book data.</param>
    private int UpdateProductInCollectionWithProductBookData(DownloadedBookEntity downloadedBookCollectionEntity, int bookID, BookShopData bookData)
    {
        int index = 0;
        bool found = false;
        for (; index < downloadedBookCollectionEntity.collectionProducts.Count; index++)
        {
            if (downloadedBookCollectionEntity.collectionProducts[index].bookID == bookID)
            {
                if (!string.IsNullOrEmpty(bookData.appStoreID))
                {
                    downloadedBookCollectionEntity.collectionProducts[index].appStoreID = bookData.appStoreID;
                }
                if (!string.IsNullOrEmpty(bookData.title))
                {
                    downloadedBookCollectionEntity.collectionProducts[index].title = bookData.title;
                }
                if (!string.IsNullOrEmpty(bookData.imageThumbnailURL))
                {
                    downloadedBookCollectionEntity.collectionProducts[index].imageThumbnailURL = bookData.imageThumbnailURL;
                }
                found = true;
                break;
            }
        }
        return found ? index : -1;
    }

    /// <summary>
    /// Callbacks the retrieved product by I dH andle event.
    /// </summary>
    /// <param name="bookData">Book data.</param>
    public void CallBackRetrievedProductByID_UpdateDBEntity(BookShopData bookData)
    {
        if (debugEnable)
        {
            Debug.Log(gameObject.name + ": CallBackRetrievedProductByID_DownloadThumbnail: ");
        }
        if (debugEnable && bookData != null)
        {
            Debug.Log(gameObject.name + ": CallBackRetrievedProductByID_DownloadThumbnail: " + bookData.appStoreID);
        }
        if (bookData != null)
        {
            string appStoreID = bookData.appStoreID;
            string appStoreIDOfCollection = bookData.collectionParentAppStoreID;
            if (debugEnable)
            {
                Debug.Log(gameObject.name + ": CallBackRetrievedProductByID_DownloadThumbnail: collectionParentAppStoreID: " + appStoreIDOfCollection);
            }
            DownloadedBookEntity downloadedBookEntity = UpdateDownloadedBookEntities(appStoreID, bookData, bookData.bookID);

            DownloadedBookEntity downloadedBookCollectionEntity = null;
            // update bookDictionaryPurchases with the bookData
            AmazonRDSManager.Instance.AddToBookDictionaries(DataQueryType.purchases, bookData);

            if (!string.IsNullOrEmpty(appStoreIDOfCollection))
            {
                downloadedBookCollectionEntity = GetDownloadedBookEntity(appStoreIDOfCollection);
                downloadedBookEntity.parentCollectionAppStoreID = appStoreIDOfCollection;
            }

            if (downloadedBookCollectionEntity != null)
            {
                // An empty product list gets one entry with this book id so the update below has
                // something to fill; a non-empty list without this id is left unchanged, since the
                // update then finds no match.
                if (downloadedBookCollectionEntity.collectionProducts.Count <= 0)
                {
                    CollectionProduct collectionProduct = new CollectionProduct();
                    downloadedBookCollectionEntity.collectionProducts.Add(collectionProduct);
                    collectionProduct.bookID = bookData.bookID;
                }
                UpdateProductInCollectionWithProductBookData(downloadedBookCollectionEntity, bookData.bookID, bookData);
            }
        }
    }

    /// <summary>
    /// Callbacks the retrieved product by I dH andle event.
    /// </summary>
    /// <param name="bookData">Book data.</param>
    public void CallBackRetrievedCollectionByID_DownloadThumbnail(BookShopData bookData)
    {
        if (bookData != null)
        {
            if (debugEnable)
            {
                Debug.Log(gameObject.name + ": CallBackRetrievedCollectionByID_DownloadThumbnail: " + bookData.appStoreID);
            }
            AddPurchasedProductToDownloadable(bookData.appStoreID);
        }
    }


    /// <summary>
    /// Callbacks the retrieved product by I dH andle event.
    /// </summary>
    /// <param name="bookData">Book data.</param>
    public void CallBackRetrievedProductByID_DownloadThumbnail(BookShopData bookData)
    {
        if (debugEnable)
        {
            Debug.Log(gameObject.name + ": CallBackRetrievedProductByID_DownloadThumbnail: ");
        }
        if (debugEnable && bookData != null)
        {
            Debug.Log(gameObject.name + ": CallBackRetrievedProductByID_DownloadThumbnail: " + bookData.appStoreID);
        }
        if (bookData != null)
        {
            // Update downloadedBookEntity
            CallBackRetrievedProductByID_UpdateDBEntity(bookData);

            string appStoreID = bookData.appStoreID;
            if (!string.IsNullOrEmpty(appStoreID))
            {
                DownloadedBookEntity downloadedBookEntity = GetDownloadedBookEntity(appStoreID);
                if (downloadedBookEntity != null && !string.IsNullOrEmpty(downloadedBookEntity.thumbnailURL))
                {
                    LoadProductImage(downloadedBookEntity, downloadedBookEntity.thumbnailURL, HandleDownloadImageComplete);
                }
            }
        }
    }

    /// <summary>
    /// Queues every product of a collection with a book id above zero: products with an app-store
    /// id go straight to DownloadBook with the branding zip path, and the rest are looked up first
    /// and queued from the callback.
    /// </summary>
    public void DownloadBooksInCollection(string appStoreIDofCollection, List<CollectionProduct> collectionProducts)
    {
        if (debugEnable)
        {
            Debug.Log(gameObject.name + ": DownloadBooksInCollection: appStoreIDofCollection: " + appStoreIDofCollection);
        }
        if (debugEnable && collectionProducts != null)
        {
            Debug.Log(gameObject.name + ": DownloadBooksInCollection: collectionProducts.Count: " + collectionProducts.Count);
        }
        if (collectionProducts != null && collectionProducts.Count > 0)
        {
            for (int i = 0; i < collectionProducts.Count; i++)
            {
                int productID = collectionProducts[i].bookID;
                if (productID > 0)
                {
                    string appStoreID = collectionProducts[i].appStoreID;
                    string title = collectionProducts[i].title;
                    if (!string.IsNullOrEmpty(appStoreID))
                    {
                        string zipURL = AppBranding.GetBookZipPath(appStoreID);
                        DownloadBook(appStoreID, title, zipURL);
                    }
                    else
                    {
                        AmazonRDSManager.Instance.AddToProductIDRequestQueue(productID, appStoreID, appStoreIDofCollection, CallBackRetrievedProductByID_DownloadBook);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Callbacks the retrieved product by I dH andle event.
    /// </summary>
    /// <param name="bookData">Book data.</param>
    public void CallBackRetrievedProductByID_DownloadBook(BookShopData bookData)
    {
        if (bookData != null)
        {
            string appStoreID = bookData.appStoreID;
            string title = bookData.title;
            string zipURL = bookData.zipURL;
            if (!string.IsNullOrEmpty(appStoreID))
            {
                if (string.IsNullOrEmpty(zipURL))
                {
                    zipURL = AppBranding.GetBookZipPath(appStoreID);
                }
                DownloadBook(appStoreID, title, zipURL);
            }
        }
    }
    #region download book
    /// <summary>
    /// Downloads the book.
    /// </summary>
    /// <param name="appStoreID">App store I.</param>
    /// <param name="bookTitle">Book title.</param>
    /// <param name="zipURL">Zip UR.</param>
    public void DownloadBook(string appStoreID, string bookTitle, string zipURL)
    {
        BookTitleLookup.instance.AddBookTitle(appStoreID, bookTitle);

        if (debugEnable && !string.IsNullOrEmpty(zipURL))
        {
            Debug.Log(gameObject.name + ": DownloadBook: " + zipURL);
        }
        if (!downloadQueueList.Contains(zipURL) && !booksDownloadingInProgressList.Contains(zipURL))
        {
            downloadQueueList.Add(zipURL);
        }

        if (!_isDownloading)
        {
            _isDownloading = true; // set early to avoid collision of 2 different threads calling this method
            DownloadNextBook(string.Empty);
        }
    }

    /// <summary>
    /// Registers free products as purchases when asked, then either adds the URL at the end or
    /// moves an already-queued one to the front. Example: queue [A, B, C] with C gives [C, A, B]; a
    /// URL already downloading is left where it is.
    /// </summary>
    public void DownloadBook(BookShopData bookData, bool updateRegisteredPurchases = true)
    {
        string id = bookData.appStoreID;
        BookTitleLookup.instance.AddBookTitle(id, bookData.title);
        if (updateRegisteredPurchases && AmazonRDSManager.Instance.IsProductFree(id))
        {
            AmazonRDSManager.Instance.RegisterPurchase(id, string.Empty);
        }

        if (debugEnable && bookData != null && bookData.zipURL != null)
        {
            Debug.Log(gameObject.name + ": DownloadBook: " + bookData.zipURL);
        }

        if (!booksDownloadingInProgressList.Contains(bookData.zipURL))
        {
            if (!downloadQueueList.Contains(bookData.zipURL))
            {
                downloadQueueList.Add(bookData.zipURL);
            }
            else if (downloadQueueList.IndexOf(bookData.zipURL) > 0)
            {
                // move book to front of queue
                downloadQueueList.Remove(bookData.zipURL);
                downloadQueueList.Insert(0, bookData.zipURL);
            }
        }

        if (!_isDownloading)
        {
            _isDownloading = true; // set early to avoid collision of 2 different threads calling this method
            DownloadNextBook(string.Empty);
        }
    }

    /// <summary>
    /// Returns a 0 to 100 percentage. Example: downloadProgress 0.456 gives 46 for the active
    /// request; a book being unzipped gives 100; a queued one gives 0 with downloadInProgress true.
    /// Before the first bytes arrive the active book is in neither the queue nor the unzipping
    /// list, so it reports 0 with false.
    /// </summary>
    public int GetDownloadProgressAsInteger(BookShopData bookData, out bool downloadInProgress)
    {
        downloadInProgress = false;
        string url = string.Empty;
        int progress = 0;
        if (bookData != null)
        {
            url = bookData.zipURL;
        }
        if (!string.IsNullOrEmpty(url))
        {
            if (www != null && www.downloadedBytes > 0)
            {
                downloadInProgress = www.url.Contains(url);
                if (downloadInProgress)
                {
                    progress = Mathf.RoundToInt(www.downloadProgress * 100);
                }
            }
            if (!downloadInProgress)
            {
                if (booksUnzippingInProgressList.Contains(url)) // in case of missing target plist on unzip and   restart
                {
                    progress = 100;
                    downloadInProgress = true;
                }
                else
                {
                    downloadInProgress = downloadQueueList.Contains(url);
                }
            }
        }
        return progress;
    }

    /// <summary>
    /// String form for the active request only, such as "46%"; queued, unzipping and unknown books
    /// all show "0%".
    /// </summary>
    public string GetDownloadProgress(BookShopData bookData)
    {
        if (www != null && www.downloadedBytes > 0 && www.url.Contains(bookData.zipURL))
        {
            return Mathf.RoundToInt(www.downloadProgress * 100) + "%";
        }
        else
        {
            return "0%";
        }
    }

    /// <summary>
    /// Gets the book thumbnail path and filename. Either returns the book thumbnail path and filename or
    /// the cached thumbnail (the books cached thumbnail if empty).
    /// </summary>
    /// <returns><c>true</c>, if book thumbnail path and filename was gotten, <c>false</c> otherwise.</returns>
    /// <param name="bookName">for example "sample-staging1"</param>
    /// <param name="pathAndFilename">Path and filename.</param>
    public bool GetBookThumbnailPathAndFilename(string bookName, out string pathAndFilename)
    {
        bool getBookThumbnailPathAndFilename = false;
        bool isFile = false;
        bool done = false;
        string bookFilename = string.Empty;
        if (!string.IsNullOrEmpty(bookName))
        {
            bookFilename = bookName + ".png";
            getBookThumbnailPathAndFilename = true;
        }

        pathAndFilename = string.Empty;
        DownloadedBookEntity downloadedBookEntity = null;
        string id = bookName.ToLower();
        if (getBookThumbnailPathAndFilename)
        {
            // GetBookContentFolder returns a non-empty path whenever a name is given, so the
            // existence check below decides whether this source is used.
            pathAndFilename = GetBookContentFolder(bookName) + "/" + bookFilename;
            if (!string.IsNullOrEmpty(pathAndFilename))
            {
                isFile = true;
            }
        }
        if (!isFile || !FileUtils.CheckFileExists(pathAndFilename))
        {
            //or try get cached thumbnail from downloaded book entity
            bool successFromDownloadedBookEntity = false;
            if (refAppStoreIDLowerCaseToBookEntity.ContainsKey(id))
            {
                downloadedBookEntity = refAppStoreIDLowerCaseToBookEntity[id];
                if (!string.IsNullOrEmpty(downloadedBookEntity.thumbnailCached))
                {
                    pathAndFilename = downloadedBookEntity.thumbnailCached;
                    isFile = !string.IsNullOrEmpty(pathAndFilename);
                    successFromDownloadedBookEntity = true;
                }
            }

            if (successFromDownloadedBookEntity && isFile && FileUtils.CheckFileExists(pathAndFilename))
            {
                done = true;
            }
            else if (getBookThumbnailPathAndFilename)
            {
                // last resort
                pathAndFilename = FileUtils.GetFullPathToFile("PermCache", bookFilename);
                if (FileUtils.CheckFileExists(pathAndFilename))
                {
                    done = true;
                }
            }
        }
        else
        {
            done = true;
        }

        return done;
    }

    /// <summary>
    /// The same folder the unzip job extracts into, so downloaded content and its cover are found
    /// here.
    /// </summary>
    public static string GetBookContentFolder(string bookName)
    {
        return AppManager.instance.BooksDirectory + "/" + bookName + "/content";
    }

    public static string GetBookFolderFromUrl(string URL, out string baseURL)
    {
        baseURL = string.Empty;
        if (!string.IsNullOrEmpty(URL))
        {
            string[] zipStringArray = URL.Split(new char[] { '/' });
            string zipString = (zipStringArray.Length > 0) ? zipStringArray[zipStringArray.Length - 1] : string.Empty;
            baseURL = (zipStringArray.Length > 0) ? URL.Replace(zipString, string.Empty) : string.Empty;
            int zipTailIndex = zipString.Length - 4;
            if (zipTailIndex >= 0)
            {
                return zipString.Substring(0, zipString.Length - 4);
            }
            else
            {
                if (Debug.isDebugBuild) Debug.LogError("GetBookFolderFromUrl: " + URL + " , invalid zipString: " + zipString + ", url: " + URL);
                return string.Empty;
            }
        }
        else
        {
            if (Debug.isDebugBuild) Debug.LogError("GetBookFolderFromUrl: invalid URL ");
            return string.Empty;
        }
    }

    /// <summary>
    /// Starts the download coroutine only when the queue has items and the device is online, the
    /// behaviour is active and the app is not suspended; with items but no start, nothing is
    /// scheduled until a resume or a new DownloadBook call when idle.
    /// </summary>
    private void DownloadNextBook(string previousMessage)
    {
        if (!string.IsNullOrEmpty(previousMessage) && debugEnable)
        {
            Debug.Log("DownloadNextBook: " + previousMessage);
        }
        if (downloadQueueList.Count > 0)
        {
            if (ServerUtils.IsConnectedToInternet() && isActiveAndEnabled && !appSuspended)
            {
                _isDownloading = true;
                // Started by name so FixedUpdate can stop it with
                // StopCoroutine("_downloadZipFile").
                StartCoroutine("_downloadZipFile");
            }
        }
        else
        {
            _isDownloading = false;
            if (debugEnable)
            {
                Debug.Log("Queue complete!");
            }
        }
    }

    /// <summary>
    /// Downloads the URL at the head of the queue, writes it as &lt;books&gt;/&lt;name&gt;.zip,
    /// extracts it on a worker job, checks for the book's plist and reports the outcome, then
    /// chains to the next book; zero-byte responses inside the retry window are re-queued instead.
    /// </summary>
    IEnumerator _downloadZipFile()
    {
        if (Debug.isDebugBuild) { Debug.LogWarning("BookDownloadManager: _downloadZipFile: "); }
        // Waits in 3 s steps while the reader is open or RDS is not ready, and reads the queue
        // head only afterwards, so reordering done during the wait is respected.
        while (AppManager.instance.IsInReader || !AmazonRDSManager.Instance.IsInitialised || !AmazonRDSManager.Instance.IsReady)
        {
            yield return new WaitForSeconds(3.0f);
        }
        bool downloadSuccess = true;
        if (requestTimeOut != null)
        {
            requestTimeOut.Reset();
        }
        // The queue was non-empty when DownloadNextBook started this coroutine, and this is where
        // the URL moves from queued to in progress.
        string bookUrl = downloadQueueList[0];
        downloadQueueList.RemoveAt(0);
        if (!booksDownloadingInProgressList.Contains(bookUrl))
        {
            booksDownloadingInProgressList.Add(bookUrl);
        }
        string baseURL = string.Empty;
        // example bookUrl: "https://books.example/Authors/SampleAuthor/0-19-375745-4/0-19-375745-4.zip"
        string bookName = GetBookFolderFromUrl(bookUrl, out baseURL); // "0-19-375745-4"
        string zipFile = bookName + ".zip"; // "0-19-375745-4.zip"
        DownloadedStatusType downloadedStatus = DownloadedStatusType.failed;

        string sourcePathFolder = AppManager.instance.BooksDirectory;
        FileUtils.CreateDirectory(sourcePathFolder);
        string sourcePathAndFilename = sourcePathFolder + "/" + zipFile;
        // A leftover zip from an interrupted run is deleted so it cannot be extracted in place of
        // fresh data.
        if (File.Exists(sourcePathAndFilename))
        {
            File.Delete(sourcePathAndFilename);

        }
        string escapedURLBookName = WWW.EscapeURL(zipFile);
        string correctedURL = baseURL + escapedURLBookName;
        if (Debug.isDebugBuild) { Debug.LogWarning("BookDownloadManager: _downloadZipFile: escapedURLBookName: " + escapedURLBookName); }
        if (Debug.isDebugBuild) { Debug.LogWarning("BookDownloadManager: _downloadZipFile: correctedURL: " + correctedURL); }
		
		string errorMsg = "Error: Failed to download book";
		// Success is set only once non-empty bytes have been written, so every other route ends on
		// the retry or failure branch.
		downloadSuccess = false;
		bool retryDownload = false;
        if (ServerUtils.IsConnectedToInternet() && !string.IsNullOrEmpty(correctedURL))
        {
            if (Debug.isDebugBuild) { Debug.Log("BookDownloadManager: _downloadZipFile: UnityWebRequest.Get() START correctedURL: " + correctedURL); }
            www = UnityWebRequest.Get(correctedURL);
            // Suspends until the request finishes; www is checked again afterwards because it is a
            // shared field that FixedUpdate and SuspendModeCleanUp dispose and null.
            yield return www.Send();
            if (Debug.isDebugBuild) { Debug.Log("BookDownloadManager: _downloadZipFile: UnityWebRequest.Get() FINISHED correctedURL: " + correctedURL); }

            if (www != null)
            {
                if (www.isError)
                {
                    if (Debug.isDebugBuild) { Debug.LogError("BookDownloadManager: _downloadZipFile: " + www.error + " : " + www.url); }
                    GameAnalytics.LogBookError(bookName, "DOWNLOAD");

                    if (booksDownloadingInProgressList.Contains(bookUrl))
                    {
                        booksDownloadingInProgressList.Remove(bookUrl);
                    }
                    errorMsg = www.error;
                }
                else
                {
                    // The whole archive is held in memory and written in one call.
                    byte[] zipBytes = www.downloadHandler.data;
                    if (zipBytes.Length > 0)
                    {
                        File.WriteAllBytes(sourcePathAndFilename, zipBytes);

                        downloadSuccess = true;
                        // Marked as unzipping so progress queries report 100 percent while
                        // extraction runs.
                        if (!booksUnzippingInProgressList.Contains(bookUrl))
                        {
                            booksUnzippingInProgressList.Add(bookUrl);
                        }
                    }
                    // check for limited time frame to re-download using www again otherwise fail
                    else if (timeToRetryAfterSuspended > Time.time) // try download again within the retry window after resuming
                    {
                        if (Debug.isDebugBuild) { Debug.LogError("BookDownloadManager: _downloadZipFile: bytes ZERO " + www.error + " : " + www.url + ", RETRYING DOWNLOAD"); }
                        // use previous URL
                        if (booksDownloadingInProgressList.Contains(bookUrl))
                        {
                            booksDownloadingInProgressList.Remove(bookUrl);
                        }
                        if (!downloadQueueList.Contains(bookUrl))
                        {
                            downloadQueueList.Insert(0, bookUrl);
                        }
                        retryDownload = true;
                    }
                    else
                    {
                        if (Debug.isDebugBuild) { Debug.LogError("BookDownloadManager: _downloadZipFile: bytes ZERO " + www.error + " : " + www.url); }
                        if (booksDownloadingInProgressList.Contains(bookUrl))
                        {
                            booksDownloadingInProgressList.Remove(bookUrl);
                        }
                        // Analytics errors are not logged while suspended.
                        if (!appSuspended)
                        {
                            GameAnalytics.LogBookError(bookName, "DOWNLOAD");
                        }
                    }
                    zipBytes = null;
                }
            }

            // Disposed on every path that created the request, freeing its buffers before the
            // unzip starts.
            if (www != null)
            {
                www.Dispose();
                www = null;
            }
        }
        else
        {
            if (Debug.isDebugBuild) { Debug.LogError(gameObject.name + "_downloadZipFile: CONNECTION ERROR: correctedURL: " + correctedURL); }
        }

        if (downloadSuccess)
        {
            // Extraction runs on a worker job while this coroutine yields on WaitFor, keeping the
            // main thread responsive.
            UnzipThreadJob unzipJob = new UnzipThreadJob();
            unzipJob.sourceZipArchive = sourcePathAndFilename;
            unzipJob.targetOutPath = GetBookContentFolder(bookName);
            if (Debug.isDebugBuild) { Debug.LogWarning("BookDownloadManager: _downloadZipFile: started: " + Time.time + " , " + zipFile); }
            unzipJob.Start();
            yield return StartCoroutine(unzipJob.WaitFor());
            if (Debug.isDebugBuild) { Debug.LogWarning("BookDownloadManager: _downloadZipFile: completed: " + Time.time + " , " + zipFile); }
            zres = unzipJob.unzipResult;
            if (Debug.isDebugBuild) { Debug.LogWarning("BookDownloadManager: _downloadZipFile: zres: " + zres); }
            if (zres == 1)
            {
                if (File.Exists(sourcePathAndFilename))
                {
                    // The zip is deleted only after a successful extraction; after a failed unzip
                    // it stays in the books directory until the next attempt at that book deletes
                    // it.
                    File.Delete(sourcePathAndFilename);
                }

                // Once the book is downloaded and unzipped, make a back up of 
                // original.plist for external sharing; if the plist is missing, remove the directory

                string bookPath = AppManager.instance.BooksDirectory + "/" + bookName;
                // A book counts as valid only when <book>/content/<name>.plist exists; it is
                // copied to original.plist, overwriting any earlier copy.
                string plistPathAndFilename = (bookPath + "/content/" + bookName + ".plist").Replace("file://", string.Empty);
                if (Debug.isDebugBuild) { Debug.Log(gameObject.name + "_downloadZipFile: plistPathAndFilename: " + plistPathAndFilename); }
                if (File.Exists(plistPathAndFilename))
                {
                    if (Debug.isDebugBuild) { Debug.Log(gameObject.name + "_downloadZipFile: copying plist: " + plistPathAndFilename); }
                    File.Copy(plistPathAndFilename, bookPath + "/content/original.plist", true);
                    downloadedStatus = DownloadedStatusType.success;
                    // Marks the record downloaded under the folder name; the change is saved at
                    // the next SaveDownloadedBookEntities call.
                    UpdateDownloadedBookEntities(bookName, null, -1, true, true);
                }
                else
                {
                    if (Debug.isDebugBuild) { Debug.LogWarning(gameObject.name + "_downloadZipFile: File does not exist: " + plistPathAndFilename); }
                    string bookPathWithoutFilePrefx = bookPath.Replace("file://", string.Empty);
                    if (!string.IsNullOrEmpty(bookPathWithoutFilePrefx) && Directory.Exists(bookPathWithoutFilePrefx))
                    {
                        // Removes the whole extracted folder, so IsBookDownloaded and the folder
                        // scan will not treat the book as present.
                        Directory.Delete(bookPathWithoutFilePrefx, true); // delete folder after unzip if missing target plist
                        if (Debug.isDebugBuild) { Debug.LogWarning(gameObject.name + "_downloadZipFile: DELETED bookPath: " + bookPathWithoutFilePrefx); }
                    }
                    else if (Debug.isDebugBuild) { Debug.LogWarning(gameObject.name + "_downloadZipFile: bookPath does not exist: " + bookPathWithoutFilePrefx); }
                    downloadedStatus = DownloadedStatusType.failed;
                }

                // The URL is cleared from every list before the event is raised, so handlers see
                // the book as no longer downloading.
                RemoveFromQueues(bookUrl);

                if (OnBookDownloaded != null)
                {
                    OnBookDownloaded(downloadedStatus, bookUrl);
                }

                // Chains to the next queued book, or clears _isDownloading when none remain.
                DownloadNextBook("OK: " + bookUrl + " downloaded");
            }
            else
            {
                RemoveFromQueues(bookUrl);
                if (OnBookDownloaded != null)
                {
                    OnBookDownloaded(DownloadedStatusType.failed, bookUrl);
                }
                DownloadNextBook("Error: Failed to unzip");
                GameAnalytics.LogBookError(bookName, "UNZIP");
            }
        }
        else if (retryDownload)
        {
            // The URL was re-queued at the head, so DownloadNextBook fetches it again.
            DownloadNextBook("Retrying: " + bookUrl);
        }
        else
        {
            // Covers network errors, zero bytes outside the retry window and no connection, and
            // reports the book as failed.
            RemoveFromQueues(bookUrl);

            if (OnBookDownloaded != null)
            {
                OnBookDownloaded(DownloadedStatusType.failed, bookUrl);
            }

            DownloadNextBook(errorMsg);
        }
    }

    /// <summary>
    /// Removes from queues.
    /// </summary>
    /// <param name="bookUrl">Book URL.</param>
    private void RemoveFromQueues(string bookUrl)
    {
        //clear
        if (booksUnzippingInProgressList.Contains(bookUrl))
        {
            booksUnzippingInProgressList.Remove(bookUrl);
        }
        if (booksDownloadingInProgressList.Contains(bookUrl))
        {
            booksDownloadingInProgressList.Remove(bookUrl);
        }
        if (downloadQueueList.Contains(bookUrl))
        {
            downloadQueueList.Remove(bookUrl);
        }
    }

    /// <summary>
    /// Takes the file name from the last '/' segment and the type from the text after its last '.'.
    /// Example: ".../img/cover.png" gives "cover.png" and "png"; a name without a dot uses the
    /// whole name as its type.
    /// </summary>
    private void LoadProductImage(DownloadedBookEntity downloadedBookEntity, string imageURL, System.Action<DownloadedBookEntity, bool, string, string> completeCallback = null)
    {
        if (debugEnable)
        {
            Debug.Log(gameObject.name + " : LoadProductImage: imageURL: " + imageURL);
        }

        string[] uRLArray = imageURL.Split(new char[] { '/' });
        string imageFilename = string.Empty;
        string imageFileType = string.Empty;
        if (uRLArray.Length > 0)
        {
            imageFilename = uRLArray[uRLArray.Length - 1];
            string[] imageFilenameArray = imageFilename.Split(new char[] { '.' });
            if (imageFilenameArray.Length > 0)
            {
                imageFileType = imageFilenameArray[imageFilenameArray.Length - 1];
            }
        }

        if (debugEnable)
        {
            Debug.Log(gameObject.name + " : LoadProductImage: imageFilename: " + imageFilename + " , imageFilenameType: " + imageFileType);
        }

        StartCoroutine(_Loadmage(downloadedBookEntity, imageURL, imageFilename, imageFileType, completeCallback));
    }

    /// <summary>
    /// Checks both caches and downloads only when the image is in neither; otherwise it moves the
    /// file into PermCache and records its path when the move succeeds.
    /// </summary>
    private IEnumerator _Loadmage(DownloadedBookEntity downloadedBookEntity, string imageURL, string imageFilename, string imageFileType, System.Action<DownloadedBookEntity, bool, string, string> completeCallback)
    {
        imageLoading++;
        yield return null;
        // Does image exist in temp or permanant cache?
        if (!FileUtils.CheckFileExists("TempCache", imageFilename) && !FileUtils.CheckFileExists("PermCache", imageFilename))
        {
            // If not in either cache, download it
            ImageDownloader.Instance.Download(downloadedBookEntity, imageURL, imageFileType, imageFilename, HandleDownloadImageComplete);
        }
        else
        {
            // Image exists in either a cache, move from temp to perm cache
            bool isFileDone = ImageCacheManager.Instance.MoveImageFromTempToPermanentCache(imageFilename, imageFilename);
            // update cached path in BookDetails cached list
            if (downloadedBookEntity != null && isFileDone)
            {
                // thumbnailCached changes only when the move reports success.
                downloadedBookEntity.thumbnailCached = FileUtils.GetFullPathToFile("PermCache", imageFilename);
            }
            imageLoading--;
        }
    }

    /// <summary>
    /// Applies a downloaded thumbnail to its record by moving it into PermCache; results that
    /// arrive while this behaviour is inactive, or after its object has been destroyed (where
    /// touching gameObject throws), are dropped before the counter is decremented.
    /// </summary>
    public void HandleDownloadImageComplete(DownloadedBookEntity downloadedBookEntity, bool success, string errorMsg, string coverImageName)
    {
        try
        {
            if (gameObject != null && !isActiveAndEnabled)
            {
                return;
            }
        }
        catch
        {
            return;
        }

        if (success)
        {
            // Image downloaded OK so add to permanent folder and update details
            if (ImageCacheManager.Instance.MoveImageFromTempToPermanentCache(coverImageName, coverImageName))
            {
                // Only a successful move updates the record; a failed download leaves the record
                // unchanged.
                downloadedBookEntity.thumbnailCached = FileUtils.GetFullPathToFile("PermCache", coverImageName);
            }

        }
        else
        {

        }
        imageLoading--;
    }
    #endregion
}
