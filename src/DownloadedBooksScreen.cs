/*
 * Builds and shows the grid of the user's books. The list of BookShopData is made from the
 * download manager's non-collection downloaded books plus any free products not already present,
 * then sorted and indexed by app store ID. The class is the EnhancedScroller delegate: it turns
 * the flat list into rows of columnCount cells, where columnCount comes from the rect width
 * divided by the cell width. LoadData and Start both rebuild the list, and each rebuild restarts
 * scroller setup through a coroutine that waits until Start has set startInitialised. Taps open a
 * book unless delete mode is on; in delete mode DeleteBook removes the book's folder and flags its
 * entry as deleted.
 */
using UnityEngine;
using System;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;

using UnityEngine.UI;

using com.dradanor.utils;
using com.dradanor.nativeMedia;

public class DownloadedBooksScreen : AbstractShopScreen, EnhancedUI.EnhancedScroller.IEnhancedScrollerDelegate
{
	/// <summary>
	/// Set by the first instance to reach Awake; later instances do not replace it.
	/// </summary>
	public static DownloadedBooksScreen Instance {  get;  private set;  }

	public Text editText;
	public SingleRowCellsView singleRowCellsViewPrefab;

	[SerializeField] private SingleRowCellsView currentSingleRowCellsView;
	
	private List<BookShopData> freeProductsList = new List<BookShopData>();
	private List<BookShopData> freeCollectionsList = new List<BookShopData>();
	/// <summary>
	/// Maps app store ID to its entry in _data, so DeleteBook and Start can find or test for a book
	/// without scanning the list.
	/// </summary>
	private Dictionary<string, BookShopData> refAppStoreIDToBookShopData = new Dictionary<string, BookShopData>();
	
	[SerializeField] private List<BookShopData> _data;
	
	/// <summary>
	/// Keyed by the data index of the first book in a row, holding the row view last handed to the
	/// scroller for it.
	/// </summary>
	private Dictionary<int, SingleRowCellsView> refCellDataIndexToCellsViewRow;	

	private float cellWidth = CELL_VIEW_WIDTH;

	/// <summary>
	/// True while PollInitialiseScroller runs, which stops a second setup coroutine from starting.
	/// </summary>
	[SerializeField] private bool initialising = false;
	/// <summary>
	/// When false, the next Update scrolls to the top once and then sets it true.
	/// </summary>
	[SerializeField] private bool initialisedOnFirstFrame = false;
	[SerializeField] private float rectWidth;

	[SerializeField] private List<DownloadedBookEntity> downloadedBookEntities = new List<DownloadedBookEntity>();
	
	/// <summary>
	/// Rows are the ceiling of item count over columns: 7 books in 3 columns give 7/3 = 2 with
	/// remainder 1, so 3 rows. If columnCount is still 0 and there is data, one row is returned so
	/// the list is not shown empty.
	/// </summary>
	public int GetNumberOfCells(EnhancedUI.EnhancedScroller.EnhancedScroller scroller)
	{		
		int rows = 0;
		
		if(columnCount > 0)
		{
			rows = _data.Count / columnCount;
			
			if(_data.Count % columnCount != 0)
			{
				rows++;
			}
		}
		
		if(rows == 0 && _data.Count > 0)
		{
			rows = 1;
		}
		
        return rows;
    }

	public float GetCellViewSize(EnhancedUI.EnhancedScroller.EnhancedScroller scroller, int dataIndex)
	{			
		return CELL_VIEW_HEIGHT;
	}

	/// <summary>
	/// dataIndex here is a row index, and the row's first book sits at row × columnCount, so row 2
	/// with 3 columns starts at book 6. A row past the end of the data yields null.
	/// </summary>
	public EnhancedUI.EnhancedScroller.EnhancedScrollerCellView GetCellView(EnhancedUI.EnhancedScroller.EnhancedScroller scroller, int dataIndex, int cellIndex)
	{
		currentCellToDataIndex = dataIndex * columnCount;
		
		SingleRowCellsView cellView = null;
		
		if(currentCellToDataIndex >= 0 && currentCellToDataIndex < _data.Count)
		{
			cellView = scroller.GetCellView(singleRowCellsViewPrefab) as SingleRowCellsView;
			cellView.SetDataForStoredProduct(_data, currentCellToDataIndex, columnCount, cellWidth, rectWidth);
		
			// Recycled views can be handed out again for the same row, and Dictionary.Add throws
			// on an existing key, so the old entry is removed first.
			if(refCellDataIndexToCellsViewRow.ContainsKey(currentCellToDataIndex))
			{
				refCellDataIndexToCellsViewRow.Remove(currentCellToDataIndex);
			}
			
			refCellDataIndexToCellsViewRow.Add(currentCellToDataIndex, cellView);
		}
		
		return cellView;
	}
	
	/// <summary>
	/// Stores the callback for ScreenReadyToShow and rebuilds the list, which also restarts
	/// scroller setup. It then signals readiness without waiting for that setup coroutine to
	/// finish.
	/// </summary>
	public override void LoadData(string url, ShopScreenType previousScreen, Action completeCallback)
	{
		if(Debug.isDebugBuild)
		{
			Debug.Log(gameObject.name + " : LoadData: ");
		}

		this.screenReadyCallback = completeCallback;

		RefreshDownloadedDataList();

		ScreenReadyToShow();
	}
	
	/// <summary>
	/// Acts only in delete mode. bookFolder is both the folder name under BooksDirectory and the
	/// app store ID key in the map.
	/// </summary>
	public void DeleteBook(string bookFolder)
	{
		if(ShopController.instance.IsDeletingBooks == false)
		{
			return;
		}		

		if(Debug.isDebugBuild)
		{
			Debug.Log(gameObject.name + " : DeleteBook: bookFolder: " + bookFolder);
		}

		string bookPath = AppManager.instance.BooksDirectory + "/" + bookFolder;
		
		if(Directory.Exists(bookPath))
		{
			// The recursive delete removes the whole book folder and its contents.
			Directory.Delete(bookPath, true);
		}
		
		BookShopData bookShopData = null;
		
		// The entry stays in _data and only its flags change; the download manager is also told
		// the book is no longer downloaded.
		if(refAppStoreIDToBookShopData.ContainsKey(bookFolder))
		{
			bookShopData = refAppStoreIDToBookShopData[bookFolder];
			bookShopData.isDownloaded = false;
			bookShopData.wasDeleted = true;

			BookDownloadManager.Instance.MarkBookAsNotDownloaded(bookFolder);
		}	
		else
		{
			if(Debug.isDebugBuild && debugEnable)
			{
				Debug.LogWarning(gameObject.name + " : DeleteBook: DOES NOT EXIST in dictionary: bookFolder: " + bookFolder);
			}
		}
	}
	
	public void BookTapped(string bookID, bool isCollection)
	{
		if(Debug.isDebugBuild)
		{
			Debug.Log(gameObject.name + " : BookTapped: bookID: " + bookID);
		}

		// Taps are ignored in delete mode, so deleting a book does not also open it.
		if(ShopController.instance.IsDeletingBooks == true)
		{
			return;
		}

		// Outside the subscription model books open freely. Under it the user must be logged in,
		// otherwise a translated login-required message is shown.
		if(AppBranding.isSubscriptionModel == false || UserEntityManager.Instance.IsUserLoggedIn() == true)
		{
			AppManager.instance.GotoBook(bookID);
		}
		else
		{
			NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgLoginRequired", false));
		}
	}
	
	/// <summary>
	/// Overridden with an empty body, so nothing runs here when the rect changes; resizes are
	/// picked up through the device resolution and orientation handlers.
	/// </summary>
	protected override void OnRectTransformDimensionsChange()
    {
    }
	
	protected override void HandleDeviceResolutionChange(Vector2 newResolution)
    {	
		if(Debug.isDebugBuild && debugEnable)
		{
			Debug.Log("" + gameObject.name + " : HandleDeviceResolutionChange: " + newResolution);
		}        
				
			// Sets forceRefresh only once timeBeforeNextRefresh has passed, which throttles
			// refreshes during rapid resolution changes.
			if(timeBeforeNextRefresh < Time.time)
			{
				if(Debug.isDebugBuild && debugEnable)
				{
					Debug.Log(gameObject.name + " : OnRectTransformDimensionsChange: ");
				}

				forceRefresh = true;
			}
    }
    
	protected override void HandleDeviceOrientationChange(DeviceOrientation newOrientation)
    {	
		if(Debug.isDebugBuild && debugEnable)
		{
			Debug.Log("" + gameObject.name + " : HandleDeviceOrientationChange: " + newOrientation);
		}        
				
		// Uses the same time throttle as the resolution handler.
		if(timeBeforeNextRefresh < Time.time)
		{		
			if(Debug.isDebugBuild && debugEnable)
			{
				Debug.Log(gameObject.name + " : OnRectTransformDimensionsChange: ");
			}

			forceRefresh = true;
		}
    }

	public void HandleEvent_DialogConfirmed()
    {
		if(Debug.isDebugBuild)
        {
            Debug.Log("" + gameObject.name + ": HandleEvent_DialogConfirmed: ");
        }
		
        // Confirm and cancel both only record that a native dialog was shown.
        nativeDialogWasShowing = true;
    }

    public void HandleEvent_DialogCancelled()
    {
		if(Debug.isDebugBuild)
        {
            Debug.Log("" + gameObject.name + ": HandleEvent_DialogCancelled: ");
        }		

        nativeDialogWasShowing = true;
    }
	
    protected override void OnApplicationQuit()
	{
		// Unsubscribes at quit as well as in OnDisable, and checks first that the download manager
		// still exists.
		if(BookDownloadManager.Instance != null)
		{
			BookDownloadManager.Instance.OnBookDownloaded -= OnBookDownloaded;
		}
    }

    protected override void OnEnable()
    {
		if(Debug.isDebugBuild)
        {
            Debug.Log(gameObject.name + "DownloadedBooksScreen : OnEnable: ");
        }        
        
		// Each subscription here is matched by an unsubscribe in OnDisable.
		DeviceUtils.OnOrientationChange += HandleDeviceOrientationChange;
        DeviceUtils.OnResolutionChange += HandleDeviceResolutionChange;

        NativeDialogs.Event_DialogConfirmed += HandleEvent_DialogConfirmed;
        NativeDialogs.Event_DialogCancelled += HandleEvent_DialogCancelled;

		if(BookDownloadManager.Instance != null)
		{
			BookDownloadManager.Instance.OnBookDownloaded += OnBookDownloaded;
		}

		// The screen always opens with delete mode switched off.
		ShopController.instance.ResetDeletingBooks();
		ShopController.instance.SetScreenTitle(TranslationManager.GetTranslation("Menu/MenuMyBooks"));

		// Lets Update scroll to the top once setup has run, and makes it record scroller state
		// each frame.
		refreshUpdate = true;
    }
    
    protected override void OnDisable()
    {
        if(Debug.isDebugBuild)
        {
            Debug.Log(gameObject.name + "DownloadedBooksScreen : OnDisable: ");
        }

		// Stopping coroutines can cut PollInitialiseScroller off mid-run and leave initialising
		// true. It is reset at the end of this method so the next InitialiseScroller can start a
		// new coroutine.
		StopAllCoroutines();		

        DeviceUtils.OnOrientationChange -= HandleDeviceOrientationChange;
        DeviceUtils.OnResolutionChange -= HandleDeviceResolutionChange;

        NativeDialogs.Event_DialogConfirmed -= HandleEvent_DialogConfirmed;
        NativeDialogs.Event_DialogCancelled -= HandleEvent_DialogCancelled;

		// Saves the scroll position before the base disable runs.
		SaveCurrentScrollPosition();		

		{
			if(BookDownloadManager.Instance != null)
			{
				BookDownloadManager.Instance.OnBookDownloaded -= OnBookDownloaded;
			}
		}
		
		base.OnDisable();

		initialising = false;
    }

	void Awake()
	{
		// Only the first instance sets up state. GetCellView and the rebuild methods rely on the
		// dictionaries and _data created here.
		if(Instance == null)
		{
			Instance = this;
			
			refCellDataIndexToCellsViewRow = new Dictionary<int, SingleRowCellsView>();
			refAppStoreIDToBookShopData = new Dictionary<string, BookShopData>();
			
			if(myScroller == null)
			{		
				myScroller = GetComponentInChildren<EnhancedUI.EnhancedScroller.EnhancedScroller>(true);
			}

			_data = new List<BookShopData>();
			
			// Makes this object the scroller's delegate, so row counts, sizes and views come from
			// the methods above.
			myScroller.Delegate = this;	

			currentDataQueryType = DataQueryType.global;
		}
	}
	
	/// <summary>
	/// Runs as a coroutine. Setting startInitialised releases any PollInitialiseScroller waiting on
	/// it; this then waits frame by frame for the book data manager before checking the free list.
	/// </summary>
	private IEnumerator Start()
	{
		if(Debug.isDebugBuild)
		{
			Debug.Log(gameObject.name + "DownloadedBooksScreen : Start: ");
		}
		
		startInitialised = true;

		while(AmazonRDSManager.Instance.IsInitialised == false)
		{
			yield return null;
		}

		AmazonRDSManager.Instance.GetBookDataList(DataQueryType.free, ref freeProductsList);

		bool needToRefreshDownloadEntityList = false;

		// A free product whose ID is not yet in the map means the list is stale, so a single
		// missing product is enough to trigger a rebuild.
		for(int i = (freeProductsList.Count-1); i>= 0; i--)
		{
			string appStoreID = freeProductsList[i].appStoreID;

			if(string.IsNullOrEmpty(appStoreID) == false)
			{
				if(refAppStoreIDToBookShopData.ContainsKey(appStoreID) == false)
				{
					needToRefreshDownloadEntityList = true;
					break;
				}
			}
		}

		if(needToRefreshDownloadEntityList)
		{
			needToRefreshDownloadEntityList = false;

			RefreshDownloadedDataList();
		}
	}
	
	protected override void InitialiseScroller(bool resetToStartPosition = true)
	{
		if(Debug.isDebugBuild)
		{
			Debug.Log(gameObject.name + " : InitialiseScroller: initialising: " + initialising + " , startInitialised: " + startInitialised);
		}
		
		// Ignored while a setup coroutine is already running.
		if(initialising == false)
		{ 
			StartCoroutine(PollInitialiseScroller(resetToStartPosition));
		}
		
	}
	
	private IEnumerator PollInitialiseScroller(bool resetToStartPosition)
	{						
		if(initialising == false)
		{
			initialising = true;
			
			// Waits frame by frame until Start has set startInitialised.
			while(startInitialised == false && initialising == true)
			{
				yield return null;
			}
						
			if(initialising == true)
			{
			
				rt = GetComponent<RectTransform>();

				rectWidth = rt.rect.width;

				// Columns are the whole number of cells that fit: a 1000-wide rect with 300-wide
				// cells gives 3.33, floored to 3.
				float numOfColumnsAsFloat = rectWidth / cellWidth;

				columnCount = Mathf.FloorToInt(numOfColumnsAsFloat);

				// When keeping the position, it is saved before ClearAll and ReloadData reset the
				// scroller, then restored below with an immediate jump.
				if(resetToStartPosition == false)
				{
					SaveCurrentScrollPosition();			
				}

				myScroller.ClearAll();
				myScroller.ReloadData();
				
				// Restarts the frame counter used by Update's canvas refresh branch.
				frameCountDelay = 0;
				
				if(resetToStartPosition == false)
				{
					if(Debug.isDebugBuild)
					{
						Debug.Log(gameObject.name + " : InitialiseScroller: lastCellViewIndex: " + lastCellViewIndex + " , verticalNormalisedPos: " + verticalNormalisedPos);
					}

					myScroller.JumpToDataIndex(lastCellViewIndex, verticalNormalisedPos, 0, true, EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.immediate, 0, null);

					// Marks the first-frame step done so Update does not snap back to the top
					// after the restore. On a reset it is cleared, so Update does that snap.
					initialisedOnFirstFrame = true;
				}
				else
				{
					initialisedOnFirstFrame = false;
				}
			}

			initialising = false;				
		}
	}
	
    void Update()
    {
		if(appSuspended == true)
		{
			return;
		}
		
        // Runs once after a reset setup. Canvases are updated before and after setting the
        // position, so the layout is current when the scroll rect moves to the top.
        if(refreshUpdate == true && initialisedOnFirstFrame == false)
        {		
			initialisedOnFirstFrame = true;
						
			if(Debug.isDebugBuild && debugEnable)
			{
				Debug.Log(gameObject.name + " : Update: A");
			}
			
			Canvas.ForceUpdateCanvases();
			scrollRect.verticalNormalizedPosition = 1.0f;
			Canvas.ForceUpdateCanvases();
		}
		else if(needToRefreshCanvas == true)
		{
			// Keeps forcing canvas updates for three frames: while frameCountDelay is 0 or 1 it
			// only counts up, and at 2 it clears needToRefreshCanvas after this last pass.
			Canvas.ForceUpdateCanvases();			
			
			if(frameCountDelay == 0)
			{
				if(Debug.isDebugBuild && debugEnable)
				{
					Debug.Log(gameObject.name + " : Update: B");
				}
			}
			else if(frameCountDelay > 1)
			{
				needToRefreshCanvas = false;
			}
			
			
			Canvas.ForceUpdateCanvases();			
			frameCountDelay++;
		}
		
		// While refreshUpdate is set, the scroller's position and visible range are copied into
		// the screen's fields every frame.
		if(refreshUpdate == true)
		{
			myScrollerPosition = myScroller.ScrollPosition;
			currentCellViewIndex = myScroller.StartCellViewIndex;
			currentStartDataIndex = myScroller.StartDataIndex;
			currentEndDataIndex = myScroller.EndDataIndex;
			numberOfActiveCells = myScroller.NumberOfActiveCells;
		}

		RefreshScrollerOnAppActive();
		
		if(refreshUpdate == true)
		{
        	RunGarbageCollector();
		}	
    }
	
	private void OnBookDownloaded(DownloadedStatusType status, string bookUrl)
	{
	}
	
	private void OnLongPress(string bookId)
	{
	}

	/// <summary>
	/// Tries the title lookup first, then the cached book data. The callback runs at most once, and
	/// not at all when neither source gives a title.
	/// </summary>
	private void GetBookTitle(string bookId, Action<string> callback)
    {
		string bookTitle = string.Empty;

		if(BookTitleLookup.instance != null)
		{
			bookTitle = BookTitleLookup.instance.GetBookTitle(bookId);
		}		

		if(string.IsNullOrEmpty(bookTitle) == false)
		{
			callback(bookTitle);
			return;
		}

		BookShopData bookShopData = AmazonRDSManager.Instance.GetBookDataByAppStoreIDFromCache(bookId);

		if(bookShopData != null)
		{
			callback(bookShopData.title);
			return;
		}
    }

	/// <summary>
	/// Rebuilds _data and the ID map from scratch, then restarts scroller setup with the position
	/// reset to the start.
	/// </summary>
	private void RefreshDownloadedDataList()
	{
		if(Debug.isDebugBuild && debugEnable)
		{
			Debug.Log(gameObject.name + " : RefreshDownloadedDataList: ");
		}
		
		_data.Clear();
		refAppStoreIDToBookShopData.Clear();		
		
		AmazonRDSManager.Instance.GetBookDataList(DataQueryType.free, ref freeProductsList);
		AmazonRDSManager.Instance.GetCollectionsBookDataList(DataQueryType.free, ref freeCollectionsList);
		
		downloadedBookEntities = BookDownloadManager.Instance.GetDownloadedBookEntitiesList();
		
		if(Debug.isDebugBuild)
		{
			Debug.Log(gameObject.name + " : RefreshDownloadedDataList: downloadedBookEntities.Count: " + downloadedBookEntities.Count);
		}

		for(int i = 0; i < downloadedBookEntities.Count; i++)
		{
			string appStoreID = downloadedBookEntities[i].id;
			
			if(Debug.isDebugBuild && debugEnable)
			{
				Debug.Log(gameObject.name + " : RefreshDownloadedDataList: appStoreID: " + appStoreID);
			}

			// Entities with no ID are skipped, since the ID is the map key.
			if(string.IsNullOrEmpty(appStoreID) == true)
			{
				if(Debug.isDebugBuild && debugEnable)
				{
					Debug.LogError(gameObject.name + " : RefreshDownloadedDataList: appStoreID NULL: for product ID: " + downloadedBookEntities[i].productID);
				}

				continue;
			}

			if(downloadedBookEntities[i].IsCollection() == true)
			{
				// Skip over collections
				continue;
			}

			BookShopData bookShopData = new BookShopData();
			bookShopData.appStoreID = appStoreID;
			bookShopData.title = downloadedBookEntities[i].title;

			bookShopData.zipURL = AppBranding.GetBookZipPath(appStoreID);
			bookShopData.isDownloaded = downloadedBookEntities[i].isDownloaded;
			// Prefers the locally cached thumbnail over the remote URL.
			bookShopData.imageThumbnailURL = !string.IsNullOrEmpty(downloadedBookEntities[i].thumbnailCached) ? downloadedBookEntities[i].thumbnailCached : downloadedBookEntities[i].thumbnailURL;
			bookShopData.wasDeleted = downloadedBookEntities[i].wasDeleted;			
			
			bool thumbnailExists = string.IsNullOrEmpty(downloadedBookEntities[i].thumbnailCached) == false;
			string thumbnailPathAndFilename = string.Empty;
			
			if(thumbnailExists == true)
			{
				bookShopData.imageThumbnailURL = downloadedBookEntities[i].thumbnailCached;	
				// Stripping the file scheme gives a plain path that File.Exists can check.
				thumbnailPathAndFilename = bookShopData.imageThumbnailURL.Replace( "file://", string.Empty);
			}
			
			// A missing thumbnail only logs a warning; the book is still listed. A repeated ID
			// among entities would make the map's Add throw.
			_data.Add(bookShopData);			
			
			refAppStoreIDToBookShopData.Add(appStoreID, bookShopData);
						
			if(thumbnailExists == false)
			{
				if(Debug.isDebugBuild)
				{
					Debug.LogWarning(gameObject.name + " : RefreshDownloadedDataList: thumbnailPathAndFilename NULL");
				}
			}
			else if (System.IO.File.Exists(thumbnailPathAndFilename) == false)
			{
				if(Debug.isDebugBuild)
				{
					Debug.LogWarning(gameObject.name + " : RefreshDownloadedDataList: DOES NOT EXIST thumbnailPathAndFilename: " + thumbnailPathAndFilename);
				}
			}
		}

		// ADD FREE PRODUCTS
		for(int i = (freeProductsList.Count-1); i>= 0; i--)
		{
			// Walking the free list backwards while inserting at index 0 keeps the free products
			// in their original order ahead of the downloaded ones, until the sort below reorders
			// the whole list. Products already in the map are not added twice.
			string appStoreID = freeProductsList[i].appStoreID;

			if(string.IsNullOrEmpty(appStoreID) == false)
			{
				if(refAppStoreIDToBookShopData.ContainsKey(appStoreID) == false)
				{
					_data.Insert(0, freeProductsList[i]);
					refAppStoreIDToBookShopData.Add(appStoreID, freeProductsList[i]);
				}
			}
		}	

		_data.TrimExcess();

		// The order follows BookShopData's own comparison.
		_data.Sort();

		InitialiseScroller();
	}

	/// <summary>
	/// Builds the list from the book folders on disk rather than from the download manager. Each
	/// folder name is taken as the app store ID, and its thumbnail is expected at
	/// content/&lt;folder&gt;.png inside it.
	/// </summary>
	private void RefreshDownloadedDataListOLD()
	{				
		if(Debug.isDebugBuild && debugEnable)
		{
			Debug.Log(gameObject.name + " : RefreshDownloadedDataList: ");
		}
		
		string[] directories = Directory.GetDirectories (AppManager.instance.BooksDirectory);
		
		_data.Clear();
		refAppStoreIDToBookShopData.Clear();
		
		if(Debug.isDebugBuild)
		{
			Debug.Log(gameObject.name + " : RefreshDownloadedDataList: directories.Length: " + directories.Length);
		}

		for(int i = 0; i < directories.Length; i++)
		{
			string dir = directories[i];

			string folderName = Path.GetFileName(dir);			
			
			if(Debug.isDebugBuild && debugEnable)
			{
				Debug.Log(gameObject.name + " : RefreshDownloadedDataList: dir: " + dir);
			}
	
			if(Debug.isDebugBuild && debugEnable)
			{
				Debug.Log(gameObject.name + " : RefreshDownloadedDataList: folderName: " + folderName);
			}

			BookShopData bookShopData = new BookShopData();
			bookShopData.appStoreID = folderName;
			
			bookShopData.imageThumbnailURL = "file://" + dir + "/content/" + folderName + ".png";
			
			bookShopData.zipURL = AppBranding.GetBookZipPath(folderName);		
			
			string thumbnailPathAndFilename = bookShopData.imageThumbnailURL.Replace( "file://", string.Empty);
			
			// Folders without that thumbnail are deleted recursively and reported to analytics
			// instead of being listed. This variant does not sort the list.
			if(System.IO.File.Exists(thumbnailPathAndFilename) == true)
			{
				_data.Add(bookShopData);			
				
				refAppStoreIDToBookShopData.Add(folderName, bookShopData);
			}
			else
			{	
				if(Debug.isDebugBuild)
				{
					Debug.LogError(gameObject.name + " : RefreshDownloadedDataList: DOES NOT EXIST thumbnailPathAndFilename: " + thumbnailPathAndFilename);
				}
				
				if(!string.IsNullOrEmpty(folderName) && Directory.Exists(dir))
				{
					Directory.Delete(dir, true);
				}
				
				{
					GameAnalytics.LogBookError(folderName, "THUMBNAIL");
				}
			}
		}
		
		_data.TrimExcess();
		
		InitialiseScroller();	
	}
}
