/*
 * Runs the shop's main screen as a vertical EnhancedScroller list: a banner cell at the top, rows
 * of book items in the middle, and a "show me more" button cell at the end. Loading waits until
 * AmazonRDSManager is initialised and ready. It then requests popular collections, and after that
 * popular products; the products request is made whether the collections request succeeds or
 * fails. A coroutine then merges the manager's cached lists into _data, rebuilds the scroller and
 * reports the screen ready. Update tracks the scroll position and requests the next page once rows
 * near the end of _data have been built. The flags pollLoadingData, pollingDelayedScreenReady,
 * nextPageProcessing and initialising block re-entry, and OnDisable resets them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using Arebis.StateMachine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using EnhancedUI.EnhancedScroller;
using Dimmyscripts.PopupNotifications;
using com.dradanor.utils;
using com.dradanor.amazon.rds;

/// <summary>
/// As the scroller's delegate, this class supplies the cell count, each cell's height and each cell
/// view, all derived from _data and columnCount.
/// </summary>
public class MainShopScreen : AbstractShopScreen, IEnhancedScrollerDelegate
{
    /// <summary>
    /// Found among the children in Awake; GetCellView gives it the ShopBanner from each banner cell
    /// it builds.
    /// </summary>
    private ShopScrollRectHelper shopScrollRectHelper;
	
	public EnhancedScrollerCellView singleRowCellsViewPrefab;

	[SerializeField] private SingleRowCellsView currentSingleRowCellsView;
	
	public ShopBanner shopBanner;
	
	public EnhancedScrollerCellView bannerPrefab;
	
	public EnhancedScrollerCellView buttonShowMeMoreCellViewPrefab;
	
	/// <summary>
	/// Stays -1 until GetNumberOfCells computes it, and GetCellViewSize and GetCellView compare
	/// against it, so it is only meaningful after the scroller has asked for the cell count during
	/// a reload.
	/// </summary>
	[SerializeField] private int buttonShowMeMoreIndex = -1;
	
	/// <summary>
	/// InitialiseScroller divides the rect width by this to get columnCount.
	/// </summary>
	float cellWidth = CELL_VIEW_WIDTH;
	
	[SerializeField] private List<BookShopData> _collectionsData;
	[SerializeField] private List<BookShopData> _productsData;		//collection of all items from all pages
	/// <summary>
	/// Layout after PopulateWithBookData: index 0 is the banner stub, then collections, then
	/// products, and the last element is the button stub.
	/// </summary>
	[SerializeField] private List<BookShopData> _data;				//combining _collectionsData and _productsData
	
	/// <summary>
	/// Keyed by the _data index of a row's first item; GetCellView replaces the entry whenever a
	/// row for that index is rebuilt.
	/// </summary>
	private Dictionary<int, SingleRowCellsView> refCellDataIndexToCellsViewRow;		//reference to _data

	private const int BANNER_CELL_VIEW_XTRA_HEIGHT = 900;
	private const int BANNER_CELL_VIEW_FULL_HEIGHT = 700;

	/// <summary>
	/// Set while InitialiseScroller runs so that a nested call does nothing.
	/// </summary>
	[SerializeField] private bool initialising = false;
	/// <summary>
	/// While false, the first Update with refreshUpdate snaps the list to the top;
	/// InitialiseScroller sets it true after restoring a saved position, which stops that snap.
	/// </summary>
	[SerializeField] private bool initialisedOnFirstFrame = false;
	
	[SerializeField] private int reloadLimit;
	[SerializeField] private float rectWidth;

	// Internal markers
	private const string INTERNAL_BOOKCELL_MARKER = "[BOOKCELL ]";
	[SerializeField] private BannerCellView bannerCellView;
	
	[SerializeField] private int bannerHeight;
	/// <summary>
	/// Set by GetBannerHeight when the manager has featured items; while true, Update reapplies the
	/// banner's minimum height on every frame.
	/// </summary>
	[SerializeField] private bool refreshBannerHeight = false;
	
	private const string INTERNAL_BANNER_MARKER = "[BANNER ]";
	
	[SerializeField] private float bannerMinHeight;
	[SerializeField] private float bannerMaxHeight;
	[SerializeField] private float bannerSpacingOffset;
	[SerializeField] private int bannerPanelHeadingHeight;
	
	[SerializeField] private ButtonShowMeMoreCellView buttonShowMeMoreCellView;
	[SerializeField] private int buttonShowMeMoreCellViewHeight;
	
	public const string INTERNAL_BUTTON_MARKER = "[BUTTON_SHOW ]";
	
	/// <summary>
	/// Holds the most recent stub created; each stub method overwrites it.
	/// </summary>
	private BookShopData dummyData;

	/// <summary>
	/// Saved so the collection callbacks can request the same page of products.
	/// </summary>
	private int pageNumber;
	/// <summary>
	/// Forces a network fetch on the first call to GetProductsUsingPredefinedFilter even if cached
	/// data exists.
	/// </summary>
	private bool firstTime = true;

    /// <summary>
    /// Returns true only when cached data was shown synchronously. On false, the async chain ends
    /// in DelayedScreenReady, which calls ScreenReadyToShow itself.
    /// </summary>
    public bool GetProductsUsingPredefinedFilter(int pageNumber = 1)
	{	
		bool screenReady = false;
		
		if(Debug.isDebugBuild && debugEnable)
		{
			Debug.Log(this.gameObject.name + " : GetProductsUsingPredefinedFilter: ");
		}
		
		// The network path runs on the first call or when the manager holds no data for the
		// current query type; otherwise the screen is built from the cache.
		if(firstTime || AmazonRDSManager.Instance.GetSizeOfDataList(currentDataQueryType) <= 0)
		{
			ShopController.instance.ShowBusyIndicator(true);
			this.pageNumber = pageNumber;
            // Collections come first; both of its callbacks go on to request products for the same
            // pageNumber.
            AmazonRDSManager.Instance.GetCollectionsDataByPopular(pageNumber, HandleEvent_RetrievedCollectionList, HandleEvent_RetrievedCollectionListError);
		}
		else
		{
			PopulateWithBookData();
			// Passing false keeps the saved scroll position instead of resetting to the top.
			InitialiseScroller(false);
			EnableAllActiveInteractables(true);
			ShopController.instance.ShowBusyIndicator(false);
			
			if(IAPManager.Instance != null)
			{
				IAPManager.Instance.FetchProductDetailsInQueue();
			}

            screenReady = true;
		}
		// Cleared on both paths, so later calls use the cache whenever it is non-empty.
		firstTime = false;

        return screenReady;
	}
	
	/// <summary>
	/// The payload is only logged. The data is read later from the manager's caches in
	/// PopulateWithBookData, so a null page still leads to the products request.
	/// </summary>
	private void HandleEvent_RetrievedCollectionList(ProductsPageData productsPageData)
	{		
		if(Debug.isDebugBuild && debugEnable)
		{
			Debug.Log(this.gameObject.name + " : HandleEvent_RetrievedCollectionList: ");
		}

		if(productsPageData != null)
		{
			if(Debug.isDebugBuild && debugEnable)
			{
				Debug.Log(this.gameObject.name + " : HandleEvent_RetrievedCollectionList: productsPageData: " + productsPageData.ToString());
			}
		}
		else	
		{
			if(Debug.isDebugBuild && debugEnable)
			{
				Debug.Log(this.gameObject.name + " : HandleEvent_RetrievedCollectionList: NULL");
			}
		}

        AmazonRDSManager.Instance.GetProductsDataByPopular(pageNumber, HandleEvent_RetrievedProductList, HandleEvent_RetrievedProductListError);
	}

    /// <summary>
    /// A failed collections fetch still goes on to products, so the screen can load without
    /// collections.
    /// </summary>
    private void HandleEvent_RetrievedCollectionListError()
    {
        if(Debug.isDebugBuild && debugEnable)
        {
            Debug.LogWarning(this.gameObject.name + " : HandleEvent_RetrievedCollectionListError: ");
        }

        AmazonRDSManager.Instance.GetProductsDataByPopular(pageNumber, HandleEvent_RetrievedProductList, HandleEvent_RetrievedProductListError);
    }
	
	/// <summary>
	/// The payload is only logged. The screen is then built from the caches, with IAP details
	/// requested.
	/// </summary>
	private void HandleEvent_RetrievedProductList(ProductsPageData productsPageData)
	{
		if(Debug.isDebugBuild && debugEnable)
		{
			Debug.Log(this.gameObject.name + " : HandleEvent_RetrievedProductList: ");
		}
		if(productsPageData != null)
		{
			if(Debug.isDebugBuild && debugEnable)
			{
				Debug.Log(this.gameObject.name + " : HandleEvent_RetrievedProductList: productsPageData: " + productsPageData.ToString());
			}
		}
		else	
		{
			if(Debug.isDebugBuild && debugEnable)
			{
				Debug.Log(this.gameObject.name + " : HandleEvent_RetrievedProductList: NULL");
			}
		}

        if(!pollingDelayedScreenReady)
        {
		    StartCoroutine(DelayedScreenReady(true));
        }
	}

    /// <summary>
    /// The screen is still built from whatever is cached, but IAP product details are not requested
    /// on this path.
    /// </summary>
    private void HandleEvent_RetrievedProductListError()
    {
        if(Debug.isDebugBuild && debugEnable)
        {
            Debug.LogWarning(this.gameObject.name + " : HandleEvent_RetrievedProductListError: ");
        }

        if(!pollingDelayedScreenReady)
        {
            StartCoroutine(DelayedScreenReady(false));
        }
    }

    /// <summary>
    /// True while DelayedScreenReady runs. OnDisable resets it because StopAllCoroutines can end
    /// the coroutine before its last line clears it.
    /// </summary>
    private bool pollingDelayedScreenReady = false;
	private IEnumerator DelayedScreenReady(bool fetchIAPDetails)
	{
        if(!pollingDelayedScreenReady)
        {
		    pollingDelayedScreenReady = true;

            if(Debug.isDebugBuild && debugEnable)
		    {
			    Debug.LogWarning(this.gameObject.name + " : DelayedScreenReady: ");
		    }

		    PopulateWithBookData();
		    InitialiseScroller();
		
		    // The busy indicator stays up and interactables stay disabled for half a second after
		    // the scroller rebuild.
		    yield return new WaitForSeconds(0.5f);

		    ShopController.instance.ShowBusyIndicator(false);
		    EnableAllActiveInteractables(true);
		
		    refreshUpdate = true;
		
		    if(fetchIAPDetails && IAPManager.Instance != null)
		    {
			    IAPManager.Instance.FetchProductDetailsInQueue();
		    }
		
		    ScreenReadyToShow();

            pollingDelayedScreenReady = false;
        }
	}
	
	/// <summary>
	/// Cell count is banner + book rows + button. Example: _data.Count 12 (two stubs plus 10 items)
	/// with columnCount 3 gives itemsToScroll 10, then 10/3 = 3 plus 1 for the banner = 4, plus 1
	/// for the remainder = 5. That makes buttonShowMeMoreIndex 5 and returns 6. With columnCount 0
	/// or no items it returns 1, the banner alone, and leaves buttonShowMeMoreIndex unchanged.
	/// </summary>
	public int GetNumberOfCells(EnhancedScroller scroller)
	{
		int tempValue = 1;		//minimum 2 cells needed, 1 for the banner and at least 1 for the display of books
		
		int itemsToScroll = Mathf.Clamp(_data.Count - 2, 0, _data.Count);	//remove -2, to allow for the stubb insertions
		
		if(columnCount > 0 && itemsToScroll > 0)
		{
			tempValue = (itemsToScroll / columnCount) + 1;		//plus 1 for banner
			
			if((itemsToScroll % columnCount) != 0)
			{
				tempValue++;
			}

            buttonShowMeMoreIndex = tempValue++;
		}
		if(tempValue == 0 && itemsToScroll > 0)
		{
			tempValue = 2;	//plus 1 for banner
		}
		
		return tempValue; 
	}
	
	/// <summary>
	/// Book rows use CELL_VIEW_HEIGHT, the banner uses GetBannerHeight (which also updates
	/// refreshBannerHeight and bannerHeight), and the button uses BUTTON_HEIGHT_LONG.
	/// </summary>
	public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
	{
		float cellHeight = CELL_VIEW_HEIGHT;
		
		if(dataIndex == 0)
		{
			cellHeight = GetBannerHeight();
			
			if(Debug.isDebugBuild)
			{
				Debug.Log("MainShopScreen: GetCellViewSize: banner - cellHeight: " + cellHeight);
			}
		}
		else if(buttonShowMeMoreIndex > 0 && dataIndex == buttonShowMeMoreIndex)
		{			
			cellHeight = ButtonShowMeMoreCellView.BUTTON_HEIGHT_LONG;
			
			if(Debug.isDebugBuild)
			{
				Debug.Log("MainShopScreen: GetCellViewSize: button - cellHeight: " + cellHeight);
			}
		}		
		
		return cellHeight;
	} 
		
	/// <summary>
	/// The dataIndex passed in is the scroller's row index, not an index into _data; book rows
	/// convert it below.
	/// </summary>
	public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
	{
		BaseCellView cellView = null;
		
		if(Debug.isDebugBuild)
		{
			Debug.Log("MainShopScreen: GetCellView: dataIndex: " + dataIndex + " , cellIndex:" + cellIndex);
		}
		
		if(dataIndex == 0)		//we are inserting the banner as the first cell
		{
			if(Debug.isDebugBuild)
			{
				Debug.Log("MainShopScreen: GetCellView: Banner - buttonShowMeMoreIndex: dataIndex: " + dataIndex + " , cellIndex:" + cellIndex);
			}
			// Also kept in the bannerCellView field so Update can keep adjusting its height.
			cellView = bannerCellView = scroller.GetCellView(bannerPrefab) as BannerCellView;	
			if(bannerCellView != null)
			{
				shopBanner = bannerCellView.GetComponentInChildren<ShopBanner>();
				
				shopScrollRectHelper.shopBanner = shopBanner;
				
				bannerCellView.name = INTERNAL_BANNER_MARKER; 
				bannerCellView.SetData(dataIndex);
				
				if(Debug.isDebugBuild)
				{
					Debug.Log("MainShopScreen: GetCellView: Banner B) bannerHeight: " + bannerHeight);
				}
				// bannerHeight is whatever GetBannerHeight last stored (maximum banner height plus
				// heading), which GetCellViewSize set while sizing this cell.
				bannerCellView.SetLayoutMinHeight(Mathf.RoundToInt(bannerHeight));
			}

            // An already loaded banner is handled at once. Otherwise the handler is removed before
            // it is added, so a recycled banner view never holds it twice.
            if(shopBanner != null)
            {
                if(shopBanner.IsLoaded)
                {
                    Banner_OnBannerLoaded();
                }
                else
                {
                    shopBanner.OnBannerLoaded -= Banner_OnBannerLoaded;
                    shopBanner.OnBannerLoaded += Banner_OnBannerLoaded;
                }
            }
		}
		else if(buttonShowMeMoreIndex > 0 && dataIndex == buttonShowMeMoreIndex)
		{
			if(Debug.isDebugBuild)
			{
				Debug.Log("MainShopScreen: GetCellView: BUTTON - buttonShowMeMoreIndex: " + buttonShowMeMoreIndex + " , dataIndex: " + dataIndex + " , cellIndex:" + cellIndex);
			}
			cellView = buttonShowMeMoreCellView = scroller.GetCellView(buttonShowMeMoreCellViewPrefab) as ButtonShowMeMoreCellView;	
			if(buttonShowMeMoreCellView != null)
			{
				buttonShowMeMoreCellView.name = INTERNAL_BUTTON_MARKER; 
				buttonShowMeMoreCellView.SetData(dataIndex);
			}
		}
		else
		{
			cellView = null;
			
			// Row r maps to _data index (r - 1) * columnCount + 1, which skips the banner stub at
			// 0. With 3 columns, rows 1, 2 and 4 start at 1, 4 and 10. Indices at or past
			// _data.Count - 1 would reach the button stub, so no view is returned for them.
			currentCellToDataIndex = (dataIndex * columnCount) - columnCount + 1;		//remove banner insert
			
			if(Debug.isDebugBuild)
			{
				Debug.Log("MainShopScreen : GetCellView: dataIndex: " + dataIndex + " ,cellIndex: " + cellIndex + " ,currentCellToDataIndex: " + currentCellToDataIndex);
			}

			if(currentCellToDataIndex >= 0 && currentCellToDataIndex < (_data.Count - 1))
			{
				cellView = scroller.GetCellView(singleRowCellsViewPrefab) as SingleRowCellsView;
				cellView.name = INTERNAL_BOOKCELL_MARKER + _data[currentCellToDataIndex].appStoreID; 
				// The row receives the whole list and its start index and takes columnCount items
				// from there.
				cellView.SetData(_data, currentCellToDataIndex, columnCount, cellWidth, rectWidth);
				
				if(refCellDataIndexToCellsViewRow.ContainsKey(currentCellToDataIndex))
				{
					refCellDataIndexToCellsViewRow.Remove(currentCellToDataIndex);
				}
				refCellDataIndexToCellsViewRow.Add(currentCellToDataIndex, cellView as SingleRowCellsView);
			}
		}
		
		return cellView;
	}
	
	/*
	 * Inherited, override if else
	 */
	public override void LoadData(string url, ShopScreenType previousScreen, System.Action completeCallback)
	{	
		screenReadyCallback = completeCallback;
		currentCellToDataIndex = 0;
		
		nextPageProcessing = false;

		FindAllUIInteractableStates();
		EnableAllActiveInteractables(false);

		this.previousScreen = previousScreen;
		
		StartCoroutine(PollLoadData());
	}
    
    private bool pollLoadingData = false;
    /// <summary>
    /// The guard stops a second LoadData from starting a parallel poll. The loop yields one frame
    /// at a time until the manager reports initialised and ready.
    /// </summary>
    private IEnumerator PollLoadData()
    {
        if(!pollLoadingData)
        {
            pollLoadingData = true;

            while(!(AmazonRDSManager.Instance.IsInitialised) || !(AmazonRDSManager.Instance.IsReady))
            {
                yield return null;
            }

            bool screenReady = GetProductsUsingPredefinedFilter(1);

            // Only the cached path is signalled here; the network path signals from
            // DelayedScreenReady.
            if(screenReady)
	        {
		        ScreenReadyToShow();
	        }

            pollLoadingData = false;
        }
    }
	
	/// <summary>
	/// The empty override means a rect size change does nothing on this screen; size changes arrive
	/// through the DeviceUtils events below.
	/// </summary>
	protected override void OnRectTransformDimensionsChange() 
	{
	}
	
	/// <summary>
	/// Only raises forceRefresh, and only once timeBeforeNextRefresh is in the past, which
	/// throttles bursts of resolution events.
	/// </summary>
	protected override void HandleDeviceResolutionChange(Vector2 newResolution)
	{		
		if(Debug.isDebugBuild)
		{
			Debug.Log(this.gameObject.name + " : HandleDeviceResolutionChange: " + newResolution.ToString());
		}
		
		if(timeBeforeNextRefresh < Time.time)
		{
			if(Debug.isDebugBuild && debugEnable)
			{
				Debug.Log(this.gameObject.name + " : OnRectTransformDimensionsChange: ");
			}
			
			forceRefresh = true;
		}
	}
	
	/// <summary>
	/// Same throttle as the resolution handler, applied to orientation changes.
	/// </summary>
	protected override void HandleDeviceOrientationChange(DeviceOrientation newOrientation)
	{
		if(Debug.isDebugBuild)
		{
			Debug.Log(this.gameObject.name + " : HandleDeviceOrientationChange: " + newOrientation.ToString());
		}
		
		if(timeBeforeNextRefresh < Time.time)
		{
			if(Debug.isDebugBuild && debugEnable)
			{
				Debug.Log(this.gameObject.name + " : OnRectTransformDimensionsChange: ");
			}
			
			forceRefresh = true;
		}
	}
	
	/// <summary>
	/// Only logs; it has no effect on layout.
	/// </summary>
	private void Banner_OnBannerLoaded()
	{
		if(Debug.isDebugBuild && debugEnable)
		{
			Debug.Log(this.gameObject.name + ": Banner_OnBannerLoaded");
		}
	}
	
	protected override void OnEnable()
	{
		if(Debug.isDebugBuild && debugEnable)
		{
			Debug.Log(this.gameObject.name + ": OnEnable");
		}
		
		// Matched by unsubscribes in OnDisable, so handlers do not pile up across enable/disable
		// cycles.
		DeviceUtils.OnOrientationChange += HandleDeviceOrientationChange;
		DeviceUtils.OnResolutionChange += HandleDeviceResolutionChange;

		currentDataQueryType = DataQueryType.popular;
		
		if(ShopController.instance != null)
		{
			ShopController.instance.SetScreenTitle(ShopScreenType.Main);
		}

		// With no data, the restore index goes back to 0; otherwise refreshUpdate lets Update
		// resume tracking the already built list.
		if(_data.Count <= 0)
		{
			lastCellViewIndex = 0;
		}
		else
		{
			refreshUpdate = true;
		}
	}
	
	protected override void OnDisable()
	{
		if(Debug.isDebugBuild && debugEnable)
		{
			Debug.Log(this.gameObject.name + ": OnDisable");
		}
		
		base.OnDisable();
		
		DeviceUtils.OnOrientationChange -= HandleDeviceOrientationChange;
		DeviceUtils.OnResolutionChange -= HandleDeviceResolutionChange;
		
		if(shopBanner != null)
		{
			shopBanner.OnBannerLoaded -= Banner_OnBannerLoaded;
			
			shopBanner.CleanUp();
		}
		
		// Saved before coroutines stop, so a later InitialiseScroller(false) can return to this
		// position.
		SaveCurrentScrollPosition();

		StopAllCoroutines();
		
		// These flags are reset by hand because the coroutines that clear them have just been
		// stopped.
		pollLoadingData = false;
		pollingDelayedScreenReady = false;
		refreshBannerHeight = false;
		initialising = false;
	}
	
	// Use this for initialization
	void Awake()
	{
		// Created here, before any GetCellView call can add to it.
		refCellDataIndexToCellsViewRow = new Dictionary<int, SingleRowCellsView>();

		shopScrollRectHelper = GetComponentInChildren<ShopScrollRectHelper>();
		
		rt = GetComponent<RectTransform>();
		
		if(myScroller == null)
		{
			myScroller = GetComponentInChildren<EnhancedScroller>(true);
		}
		
		firstTime = true;
	}
	
	void Start()
	{
		if(Debug.isDebugBuild && debugEnable)
		{
			Debug.Log(this.gameObject.name + ": Start");
		}
		
		// Initialise Product database
		_collectionsData = new List<BookShopData>();
		_productsData = new List<BookShopData>();
		_data = new List<BookShopData>();

		// From here on the scroller calls GetNumberOfCells, GetCellViewSize and GetCellView.
		myScroller.Delegate = this;
		
		// set initial data
		currentDataQueryType = DataQueryType.popular;
		
		currentOrientation = previousOrientation = Screen.orientation;
		
		// InitialiseScroller does nothing until this is set, so calls made before Start are
		// ignored.
		startInitialised = true;
	}
	
	/// <summary>
	/// Records where the list is so a rebuild can return to it. When the first visible data index
	/// is 0, the restore point is the top.
	/// </summary>
	protected override void SaveCurrentScrollPosition()
	{				
		if(columnCount > 0)
		{
			cellViewBeforePosition = myScroller.GetScrollPositionForCellViewIndex(myScroller.StartCellViewIndex, EnhancedScroller.CellViewPositionEnum.Before);
			cellViewAfterPosition = myScroller.GetScrollPositionForCellViewIndex(myScroller.EndCellViewIndex, EnhancedScroller.CellViewPositionEnum.After); 
			cellViewDeltaPosition = cellViewAfterPosition - cellViewBeforePosition;
		}
		
		if(myScroller != null)
		{
			myScrollerPosition = myScroller.ScrollPosition;
			int offSetIndex = 0;
			
			// Otherwise the first active row decides the index: if its top is hidden and either
			// its centre or its bottom is also hidden, the restore index moves on to the next row.
			// Fully visible rows are counted into maxVisibleWholeRows.
			if(currentStartDataIndex == 0)
			{
				lastCellViewIndex = 0;
				lastCellOffset = 0f;
			}
			else
			{
				maxVisibleWholeRows = 0;
				// The loop stops before the last active view, and the direct cast needs every
				// other scanned view to be a book row.
				for(int i = 0 ; i < myScroller._activeCellViews.Count - 1 ; i++)
				{
					SingleRowCellsView cell = (SingleRowCellsView)myScroller._activeCellViews[i];
					
					if(cell != null)
					{
						if(i == 0)
						{
							if(cell.topOutsideOfView && !cell.bottomOutsideOfView) 
							{
								if(cell.centreOutsideOfView)
								{
									lastCellOffset = 0f;
									offSetIndex = 1;
								}
								else
								{
									lastCellOffset = 0f;
									offSetIndex = 0;
								}
							}
							else if(cell.topOutsideOfView && cell.bottomOutsideOfView) 
							{
								lastCellOffset = 0f;
								offSetIndex = 1;
							}
							else
							{
								lastCellOffset = 0f;
							}
						}
						
						if(!cell.topOutsideOfView && !cell.bottomOutsideOfView) 
						{
							maxVisibleWholeRows += 1;
						}
					}
				}
				
				// Example: currentStartDataIndex 4 with the first row's top and centre hidden
				// gives 5, clamped to the range 0..currentEndDataIndex.
				lastCellViewIndex = Mathf.Clamp(currentStartDataIndex + offSetIndex + ((lastCellOffset < 0f) ? -1 : 0), 0, currentEndDataIndex);
			}
		}
		
		if(scrollRect != null)
		{
			verticalNormalisedPos = scrollRect.verticalNormalizedPosition;
		}
	}
	
	/// <summary>
	/// Safe to repeat: it inserts only when _data[0] is not already a banner stub, and an empty
	/// list always gets one.
	/// </summary>
	private void AddBannerStubb()
	{
		if(_data != null)
		{
			bool pass = true;
			if(_data.Count > 0)
			{
				pass = !_data[0].title.Contains(INTERNAL_BANNER_MARKER);
			}

			if(pass)
			{
				dummyData = new BookShopData();
				dummyData.title = INTERNAL_BANNER_MARKER;
				
				_data.Insert(0, dummyData); //Add to start to make banner first cell
			}
		}	
	}
	
	/// <summary>
	/// Safe to repeat: it appends only when the last element is not already a button stub.
	/// </summary>
	private void AddButtonShowMeMoreStubb()
	{
		if(_data != null)
		{
			bool pass = true;
			if(_data.Count > 0)
			{
				pass = !_data[_data.Count - 1].title.Contains(INTERNAL_BUTTON_MARKER);
			}

			if(pass)
			{
				dummyData = new BookShopData();
				dummyData.title = INTERNAL_BUTTON_MARKER;

				_data.Add(dummyData); //Add to end to make button show last cell
			}
		}	
	}

	/// <summary>
	/// Runs only after Start and never nested. Example: a rect width of 1080 with cellWidth 300
	/// gives 3.6, floored to 3 columns.
	/// </summary>
	protected override void InitialiseScroller(bool resetToStartPosition = true)
	{
		if(!initialising && startInitialised)
		{	
			initialising = true;
			
			if(Debug.isDebugBuild && debugEnable)
			{
				Debug.Log(this.gameObject.name + ": InitialiseScroller");
			}
			
			rt = GetComponent<RectTransform>();
			
			if(rt != null)
			{
				rectWidth = rt.rect.width;
				
				float numberAcross = rectWidth / cellWidth;
				
				columnCount = Mathf.FloorToInt(numberAcross);
				
				// Clear old Data
				if(myScroller != null)
				{
					myScroller.ClearAll();
				}
				
				if(myScroller != null)
				{
					// Reloading at position 0 makes the scroller call the delegate methods again
					// with the new columnCount.
					myScroller.ReloadData(0f);
				}
				
				frameCountDelay = 0;
				
				// To keep position, the scroller jumps straight to the saved row and
				// initialisedOnFirstFrame is set, so Update will not snap back to the top.
				if(!resetToStartPosition)
				{
					
					if(Debug.isDebugBuild && debugEnable)
					{
						Debug.Log(this.gameObject.name + ": InitialiseScroller: A");
					}
				
					if(myScroller != null)
					{
						if(lastCellOffset < 0f)
						{
							// The cell offset of 1 lines the row's far edge up with the scroller
							// instead of its near edge.
							myScroller.JumpToDataIndex(lastCellViewIndex, 0f, 1f, true, EnhancedScroller.TweenType.immediate, 0f, null);
						}
						else
						{
							myScroller.JumpToDataIndex(lastCellViewIndex, 0f, 0f, true, EnhancedScroller.TweenType.immediate, 0f, null);
						}
					}
					
					initialisedOnFirstFrame = true;
				}
				else
				{
					if(Debug.isDebugBuild && debugEnable)
					{
						Debug.Log(this.gameObject.name + ": InitialiseScroller: B");
					}
					
					initialisedOnFirstFrame = false;
				}
			}
			else
			{
				if(Debug.isDebugBuild)
				{
					Debug.LogWarning(this.gameObject.name + ": InitialiseScroller: rectTransform NULL");
				}
			}
			
			initialising = false;
		}
	}
	
	void Update()
	{
		// Nothing is updated while the app is suspended.
		if(appSuspended)
		{
			return;
		}
		
		if(refreshUpdate && !initialisedOnFirstFrame)
		{
			initialisedOnFirstFrame = true;
			
			if(Debug.isDebugBuild && debugEnable)
			{
				Debug.Log(this.gameObject.name + ": Update: A");
			}

			// Canvases are forced before and after setting the position, so the layout is current
			// when the list snaps to the top.
			Canvas.ForceUpdateCanvases();
			scrollRect.verticalNormalizedPosition = 1f;
			Canvas.ForceUpdateCanvases();
		}
		else if(needToRefreshCanvas)
		{
			Canvas.ForceUpdateCanvases();
			
			if(frameCountDelay > 1)
			{
				needToRefreshCanvas = false;
			}

			Canvas.ForceUpdateCanvases();			
			frameCountDelay++;
		}
		
		if(refreshUpdate)
		{
			myScrollerPosition = myScroller.ScrollPosition;
			currentCellViewIndex = myScroller.StartCellViewIndex;
			currentStartDataIndex = myScroller.StartDataIndex;
			currentEndDataIndex = myScroller.EndDataIndex;
			numberOfActiveCells = myScroller.NumberOfActiveCells;
			
			if(columnCount > 0)
			{
				// Paging starts once a row whose first item is at or beyond this index has been
				// built. Example: _data.Count 12 with 3 columns gives 8, so the row starting at 10
				// triggers it. The minimum is 1.
				reloadLimit = _data.Count - columnCount - 1;
				
				if(reloadLimit < 1) 
				{
					reloadLimit = 1;
				}
				
				if(!nextPageProcessing && _data.Count > 0 && reloadLimit <= currentCellToDataIndex)
				{						
					GetNextPageOfData(currentDataQueryType);
				}
			}

			RunGarbageCollector(false);
		}
		
		// While featured items exist, the banner's minimum height is recomputed and reapplied
		// every frame.
		if(refreshBannerHeight && shopBanner != null && bannerCellView != null)
		{
			bannerCellView.SetLayoutMinHeight(GetBannerHeight());
		}

		RefreshScrollerOnAppActive();
	}
	
	/// <summary>
	/// Example: a maximum banner height of 600 and a heading of 100 return 700 when the manager has
	/// featured items and 100 when it has none. bannerHeight is stored as 700 either way.
	/// </summary>
	private int GetBannerHeight()
	{
		bannerPanelHeadingHeight = BannerCellView.GetPanelHeadingHeight();
		ShopBanner.GetBannerHeights(out bannerMinHeight, out bannerMaxHeight, out bannerSpacingOffset);
		
		bannerHeight = (int)(bannerMaxHeight + bannerPanelHeadingHeight);
		
		refreshBannerHeight = (AmazonRDSManager.Instance.FeaturedCount <= 0) ? false : true;

		return refreshBannerHeight ? bannerHeight : bannerPanelHeadingHeight; 
	}
	
	/// <summary>
	/// The ID is lowercased before the cache lookup. Empty IDs and cache misses only produce
	/// warnings in debug builds.
	/// </summary>
	private void OnProductTap(string appStoreID)
	{
		if(!string.IsNullOrEmpty(appStoreID))
		{
			appStoreID = appStoreID.ToLower();
            BookShopData bookData = AmazonRDSManager.Instance.GetBookDataByAppStoreIDFromCache(appStoreID);
			
			if(bookData != null)
			{
				ShopController.instance.GotoProduct(bookData);
			}
			else
			{
				if(Debug.isDebugBuild)
				{
					Debug.LogWarning(this.gameObject.name + " : OnProductTap: bookData NULL !!! ");
				}
			}
		}
		else
		{
			if(Debug.isDebugBuild)
			{
				Debug.LogWarning(this.gameObject.name + " : OnProductTap: appStoreID NULL !!! ");
			}
		}
	}

	/*
	 * Inherited, override if else
	 * bookData: a specific book's data, null if loading a data feed
	 */
	public override void PopulateWithBookData(BookShopData bookData = null, System.Action completeCallback = null)
	{
        AmazonRDSManager.Instance.GetCollectionsBookDataList(DataQueryType.popular, ref _collectionsData);
        AmazonRDSManager.Instance.GetBookDataList(DataQueryType.popular, ref _productsData);
		
		if(_data != null)
		{
			_data.Clear();
		}
		
		// collections are displayed first
		if(_collectionsData.Count > 0)
		{
			_data.AddRange(_collectionsData);
		}
		
		if(_productsData.Count > 0)
		{
			_data.AddRange(_productsData);
		}
		
		AddBannerStubb();
		AddButtonShowMeMoreStubb();
	}
	
	/*
	 * Inherited, override if else
	 */
	protected override void GetNextPageOfData(DataQueryType dataQueryType)
	{
		// nextPageProcessing stays set until a products page has been applied or an error arrives,
		// so Update cannot issue overlapping page requests.
		if(!nextPageProcessing)
		{	
			nextPageProcessing = true;

			if(Debug.isDebugBuild && debugEnable)
			{
				Debug.Log(this.gameObject.name + " : GetNextPageOfData: _data.Count: " + _data.Count + " , dataQueryType: " + dataQueryType);
			}
			
			currentDataQueryType = dataQueryType;
            AmazonRDSManager.Instance.GetNextPageCollectionsData(currentDataQueryType, NextCollectionPageLoaded, NextPageLoadedError);
		}
	}
	
	/*
	 * Inherited, override if else
	 * Override with custom code
	 */
	protected override void ParseJsonData()
	{
		//do nothing
	}
	
	/// <summary>
	/// The payload is unused; the products page is requested only after the collections page
	/// succeeds.
	/// </summary>
	private void NextCollectionPageLoaded(ProductsPageData productsPageData)
	{
        AmazonRDSManager.Instance.GetNextPageProductsData(currentDataQueryType, NextProductsPageLoaded, NextPageLoadedError);
	}
	
	/// <summary>
	/// Clearing the flag lets a later Update that still meets the reload limit request the page
	/// again.
	/// </summary>
	private void NextPageLoadedError()
	{
		nextPageProcessing = false;
	}
	
	private void NextProductsPageLoaded(ProductsPageData productsPageData)
	{
		// Example: _data.Count 22 means 20 real items. If the manager now holds 40, the list is
		// rebuilt; if the count has not grown, nothing changes.
		int previousCount = _data.Count - 2;	//remove the banner and button stubbs
		int newCount = AmazonRDSManager.Instance.GetSizeOfDataList(currentDataQueryType);

		if(newCount > previousCount)
		{
			PopulateWithBookData();
			
			if(Debug.isDebugBuild && debugEnable)
			{
				Debug.Log(this.gameObject.name + " : NextProductsPageLoaded: _data.Count: " + _data.Count);
			}
		
			if(_data.Count > 0) 
			{
				// The position is saved before the rebuild so that InitialiseScroller(false)
				// returns to it, and canvas updates are forced over the next frames while the new
				// rows lay out.
				needToRefreshCanvas = true;
				frameCountDelay = 0;
				SaveCurrentScrollPosition();
				InitialiseScroller(false);
				refreshUpdate = true;
			
				if(IAPManager.Instance != null)
				{
					IAPManager.Instance.FetchProductDetailsInQueue();
				}
				
				nextPageProcessing = false;
			}
		}
	}
}
