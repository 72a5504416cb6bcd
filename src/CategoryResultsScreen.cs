using System;
using System.Collections;
using System.Collections.Generic;
using com.dradanor.utils;
using EnhancedUI.EnhancedScroller;
using UnityEngine;
using UnityEngine.UI;

public class CategoryResultsScreen : AbstractShopScreen, IEnhancedScrollerDelegate
{
    public Text categoryResultsTitle;
    public Text searchResultsText;

    //**************************************************************************/
    //* This is our cell prefab.                                               */
    //**************************************************************************/

    public SingleRowCellsView singleRowCellsViewPrefab;

    //**************************************************************************/
    //* Internal stuff                                                         */
    //**************************************************************************/

    // This is our cell view for when we're processing the extra products found or when the user clicks the 'Read This' button.
    [SerializeField] SingleRowCellsView currentSingleRowCellsView;

    // This is a dictionary of all our cell indexes and the associated data object.
    [SerializeField] List<BookShopData> _collectionsData;
    [SerializeField] List<BookShopData> _productsData;
    [SerializeField] List<BookShopData> _data;
    Dictionary<int, SingleRowCellsView> refCellDataIndexToCellsViewRow;

    // This is the width of one of our cell views.
    float cellWidth = CELL_VIEW_WIDTH;

    // Flag that we're in the middle of initialising the scroller.
    [SerializeField] bool initialising = false;
    [SerializeField] bool initialisedOnFirstFrame = false;

    // This is the title of the screen that will be displayed in the header.
    [SerializeField] string screenTitle = string.Empty;

    // This flags that this page shows the All Books category.
    [SerializeField] bool isAllBooks = false;

    // This is the width of our scroller.
    [SerializeField] float rectWidth = 0f;

    int pageNumber = 0;
    bool pollLoadingData = false;

    //**************************************************************************/
    //* The following code is adapted for an Amazon DynamoDB RDS setup         */
    //**************************************************************************/

    #region AmazonRDS

    //******************************************************************************/
    //* This function gets a page of results using the predefined filter to give   */
    //* us a list of all the collections we have flattagged as such in the 'Adult  */
    //* Fiction' category currently defined in:  AmazonRDSManager.cs               */
    //******************************************************************************/
    public void GetProductsUsingPredefinedFilter(int pageNumber = 1)
    {
        _data = new List<BookShopData>();
        this.pageNumber = pageNumber;

        if (UnityEngine.Debug.isDebugBuild)
        {
            Debug.Log("GetProductsUsingPredefinedFilter: AmazonRDSManager.Instance.categoryResultsTitle: " + AmazonRDSManager.Instance.categoryResultsTitle);
        }

        if (UnityEngine.Debug.isDebugBuild)
        {
            Debug.Log("GetProductsUsingPredefinedFilter: screenTitle: " + screenTitle + " , " + currentDataQueryType.ToString());
        }

        // Create the screen title and when all books is selected that needs to enable a special mode.
        SetTitleAndCategoryType();

        if (categoryResultsTitle != null)
        {
            categoryResultsTitle.text = screenTitle;
        }
        ShopController.instance.SetScreenTitle(screenTitle);

        // If we haven't already loaded our data ...
        if (AmazonRDSManager.Instance.GetSizeOfDataList(currentDataQueryType) <= 0)
        {
            // Need to reset the scroller in case it had data still in it from another category page search (but not if we are bypassing the RDS download).
            InitialiseScroller(true);

            // Show some loading feedback.
            ShopController.instance.ShowBusyIndicator(true);

            // Get all the collections from this list using the predefined 'Adult Fiction' AKA: DataQueryType.AdultFiction list 
            AmazonRDSManager.Instance.GetCollectionsDataUsingPredefinedCategoryList(currentDataQueryType, pageNumber, HandleEvent_RetrievedCollectionList, HandleEvent_RetrievedCollectionListError);
        }
        else
        {
            // NOTE: There was memory in the cache!
            // Populate this page with book data ...
            PopulateWithBookData();

            // Reset the scroller in case it had data still in it from another category page search ...
            InitialiseScroller(false);

            // Now that we need to enable the screen so allow navigation and show we're finished loading ...
            EnableAllActiveInteractables(true);

            // Hide any busy loading indicator ...
            ShopController.instance.ShowBusyIndicator(false);

            // Fetch product details from the store so that we can grab each product's store exchange rate information.
            if (IAPManager.Instance != null)
            {
                IAPManager.Instance.FetchProductDetailsInQueue();
            }
        }
    }

    void HandleEvent_RetrievedCollectionList(ProductsPageData productsPageData)
    {
        if (UnityEngine.Debug.isDebugBuild && debugEnable)
        {
            Debug.Log(this.gameObject.name + " : HandleEvent_RetrievedCollectionList: ");
        }

        if (productsPageData != null)
        {
            if (UnityEngine.Debug.isDebugBuild && debugEnable)
            {
                Debug.Log(this.gameObject.name + " : HandleEvent_RetrievedCollectionList: productsPageData: " + productsPageData.ToString());
            }
        }
        else
        {
            if (UnityEngine.Debug.isDebugBuild && debugEnable)
            {
                Debug.Log(this.gameObject.name + " : HandleEvent_RetrievedCollectionList: NULL");
            }
        }

        // Get all the collections from this list using the predefined 'Adult Fiction' AKA: DataQueryType.AdultFiction list 
        AmazonRDSManager.Instance.GetProductsDataUsingPredefinedCategoryList(currentDataQueryType, pageNumber, HandleEvent_RetrievedProductList, HandleEvent_RetrievedProductListError);
    }

    void HandleEvent_RetrievedCollectionListError()
    {
        if (UnityEngine.Debug.isDebugBuild && debugEnable)
        {
            Debug.LogWarning(this.gameObject.name + " : HandleEvent_RetrievedCollectionListError: ");
        }

        // Get all the collections from this list using the predefined 'Adult Fiction' AKA: DataQueryType.AdultFiction list 
        AmazonRDSManager.Instance.GetProductsDataUsingPredefinedCategoryList(currentDataQueryType, pageNumber, HandleEvent_RetrievedProductList, HandleEvent_RetrievedProductListError);
    }

    void HandleEvent_RetrievedProductList(ProductsPageData productsPageData)
    {
        if (UnityEngine.Debug.isDebugBuild && debugEnable)
        {
            Debug.Log(this.gameObject.name + " : HandleEvent_RetrievedProductList: ");
        }

        if (productsPageData != null)
        {
            if (UnityEngine.Debug.isDebugBuild && debugEnable)
            {
                Debug.Log(this.gameObject.name + " : HandleEvent_RetrievedProductList: productsPageData: " + productsPageData.ToString());
            }
        }

        // Populate this page with book data ...
        PopulateWithBookData();

        // Reset the scroller in case it had data still in it from another category page search ...
        InitialiseScroller();

        // Hide any busy loading indicator ...
        ShopController.instance.ShowBusyIndicator(false);

        // Now that we need to enable the screen so allow navigation and show we're finished loading ...
        EnableAllActiveInteractables(true);

        // Fetch product details from the store so that we can grab each product's store exchange rate information.
        if (IAPManager.Instance != null)
        {
            IAPManager.Instance.FetchProductDetailsInQueue();
        }

        refreshUpdate = true;
    }

    void HandleEvent_RetrievedProductListError()
    {
        if (UnityEngine.Debug.isDebugBuild && debugEnable)
        {
            Debug.LogWarning(this.gameObject.name + " : HandleEvent_RetrievedProductListError: ");
        }

        // Populate this page with book data ...
        PopulateWithBookData();

        // Reset the scroller in case it had data still in it from another category page search ...
        InitialiseScroller();

        // Hide any busy loading indicator ...
        ShopController.instance.ShowBusyIndicator(false);

        // Now that we need to enable the screen so allow navigation and show we're finished loading ...
        EnableAllActiveInteractables(true);

        // Fetch product details from the store so that we can grab each product's store exchange rate information.
        if (IAPManager.Instance != null)
        {
            IAPManager.Instance.FetchProductDetailsInQueue();
        }

        refreshUpdate = true;
    }

    #endregion AmazonRDS

    //******************************************************************************/
    //* This function gets the number of cells in the scroller.                    */
    //******************************************************************************/
    public int GetNumberOfCells(EnhancedScroller scroller)
    {
        int cells = 0;

        if (columnCount > 0)
        {
            cells = _data.Count / columnCount;

            //******************************************************************************/
            //* If the datacount can't be evenly divided into the number of cells per row  */
            //* then we need to add the extra row cell needed to display the left over     */
            //* products.                                                                  */
            //******************************************************************************/
            if ((_data.Count % columnCount) != 0)
            {
                cells++;
            }
        }

        // Needed to stop the NaN issue when the list has no data in it.
        if (cells == 0 && _data.Count > 0)
        {
            cells = 1;
        }

        return cells;
    }

    //******************************************************************************/
    //* This function gets the cell size for each individual cell item.            */
    //******************************************************************************/
    public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
    {
        return CELL_VIEW_HEIGHT;
    }

    //******************************************************************************/
    //* This function gets the cell view and sets up its data.                     */
    //******************************************************************************/
    public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
    {
        // Calculate the data index based on the fact that we store multiple cells in each item.
        currentCellToDataIndex = (dataIndex * columnCount);

        SingleRowCellsView cellView = null;

        if (currentCellToDataIndex >= 0 && currentCellToDataIndex < _data.Count)
        {
            //**************************************************************************/
            //* This is our new cell view the we use to display the bulk of the row    */
            //* cells.                                                                 */
            //**************************************************************************/
            cellView = scroller.GetCellView(singleRowCellsViewPrefab) as SingleRowCellsView;
            cellView.SetData(_data, currentCellToDataIndex, columnCount, cellWidth, rectWidth);

            // Keep track of our all the cells we use ...
            if (refCellDataIndexToCellsViewRow.ContainsKey(currentCellToDataIndex))
            {
                refCellDataIndexToCellsViewRow.Remove(currentCellToDataIndex);
            }

            refCellDataIndexToCellsViewRow.Add(currentCellToDataIndex, cellView);
        }

        return cellView;
    }

    //******************************************************************************/
    //* This public function prepares the screen and starts loading the data from  */
    //* the Amazon RDS manager once it is ready.                                   */
    //******************************************************************************/
    public override void LoadData(string url, ShopScreenType previousScreen, Action completeCallback)
    {
        if (UnityEngine.Debug.isDebugBuild && debugEnable)
        {
            Debug.LogWarning(this.gameObject.name + " : LoadData: previousScreen: " + previousScreen.ToString());
        }

        // Save the callback for when we're ready to be shown ...
        screenReadyCallback = completeCallback;

        // Remove any localised debugging text.
        if (categoryResultsTitle != null)
        {
            categoryResultsTitle.text = string.Empty;
        }

        if (searchResultsText != null)
        {
            searchResultsText.text = string.Empty;
        }

        nextPageProcessing = false;

        // Create the screen title and when all books is selected that needs to enable a special mode.
        SetTitleAndCategoryType();

        // Go find the interactable widgets so we can enable them at the appropriate time ...
        FindAllUIInteractableStates();

        // Disable any other clicks ...
        EnableAllActiveInteractables(false);

        // Cache the last screen shown ...
        this.previousScreen = previousScreen;

        // Hook up the coroutine ...
        StartCoroutine(PollLoadData());
    }

    IEnumerator PollLoadData()
    {
        if (!pollLoadingData)
        {
            pollLoadingData = true;

            // Wait until we have initialised the AWS manager and its finished reading it's cache file in. 
            while (!AmazonRDSManager.Instance.IsInitialised || !AmazonRDSManager.Instance.IsReady) // Makes sure manager is initialised and AWS cache file has been read in first.
            {
                yield return null;
            }

            // Get the very first page of data ...
            GetProductsUsingPredefinedFilter(pageNumber: 1);

            // Finally tell the ShopController it can add and show this screen ...
            ScreenReadyToShow();

            pollLoadingData = false;
        }
    }

    protected override void OnRectTransformDimensionsChange()
    {
    }

    protected override void HandleDeviceResolutionChange(Vector2 newResolution)
    {
        if (UnityEngine.Debug.isDebugBuild && debugEnable)
        {
            Debug.Log(this.gameObject.name + " : HandleDeviceResolutionChange: " + newResolution.ToString());
        }

        // Check to see if we need to redraw because of a recent resolution change ...
        if (timeBeforeNextRefresh < Time.time)
        {
            if (UnityEngine.Debug.isDebugBuild && debugEnable)
            {
                Debug.Log(this.gameObject.name + " : OnRectTransformDimensionsChange: ");
            }

            forceRefresh = true;
        }
    }

    protected override void HandleDeviceOrientationChange(DeviceOrientation newOrientation)
    {
        if (UnityEngine.Debug.isDebugBuild && debugEnable)
        {
            Debug.Log(this.gameObject.name + " : HandleDeviceOrientationChange: " + newOrientation.ToString());
        }

        // Check to see if we need to redraw because of a recent resolution change ...
        if (timeBeforeNextRefresh < Time.time)
        {
            if (UnityEngine.Debug.isDebugBuild && debugEnable)
            {
                Debug.Log(this.gameObject.name + " : OnRectTransformDimensionsChange: ");
            }

            forceRefresh = true;
        }
    }

    protected override void OnEnable()
    {
        if (UnityEngine.Debug.isDebugBuild && debugEnable)
        {
            Debug.Log(this.gameObject.name + " : OnEnable: ");
        }

        // Hook up the device orientation and resolution callbacks in order to refresh the scroller when the user rotates or changes device ...
        DeviceUtils.OnOrientationChange += HandleDeviceOrientationChange;
        DeviceUtils.OnResolutionChange += HandleDeviceResolutionChange;

        if (_data.Count > 0)
        {
            refreshUpdate = true;
        }
    }

    protected override void OnDisable()
    {
        if (UnityEngine.Debug.isDebugBuild && debugEnable)
        {
            Debug.Log(this.gameObject.name + " : Disable: ");
        }

        // Un-hook up the device orientation and resolution callbacks ...
        DeviceUtils.OnOrientationChange -= HandleDeviceOrientationChange;
        DeviceUtils.OnResolutionChange -= HandleDeviceResolutionChange;

        // Stop all coroutines in this class
        StopAllCoroutines();
        pollLoadingData = false;

        // Save the current scroll position so we can refresh it when we come back to this screen ...
        SaveCurrentScrollPosition();

        base.OnDisable();

        initialising = false;
    }

    //******************************************************************************/
    //* This function is called when the object is loaded.                         */
    //******************************************************************************/
    void Awake()
    {
        refCellDataIndexToCellsViewRow = new Dictionary<int, SingleRowCellsView>();

        // Find our scroller if it hasn't been set in the inspector.
        if (myScroller == null)
        {
            myScroller = GetComponentInChildren<EnhancedScroller>(includeInactive: true);
        }
    }

    void Start()
    {
        if (UnityEngine.Debug.isDebugBuild && debugEnable)
        {
            Debug.Log(this.gameObject.name + " : Start: ");
        }

        // Add the initial data.
        _collectionsData = new List<BookShopData>();
        _productsData = new List<BookShopData>();
        _data = new List<BookShopData>();
        myScroller.Delegate = this;
        startInitialised = true;
    }

    //******************************************************************************/
    //* This function recalculates the column count from the screen width and      */
    //* reloads the scroller, optionally restoring the last scroll position.       */
    //******************************************************************************/
    protected override void InitialiseScroller(bool resetToStartPosition = true)
    {
        if (!initialising && startInitialised)
        {
            initialising = true;

            rt = GetComponent<RectTransform>();
            rectWidth = rt.rect.width;

            float amount = (rectWidth / cellWidth);

            columnCount = Mathf.FloorToInt(amount);

            // First force everything back to scratch ....
            myScroller.ClearAll();
            myScroller.ReloadData();

            // Reset the number of frames we need to wait until we refresh the canvas.
            frameCountDelay = 0;

            if (!resetToStartPosition)
            {
                // NOTE: CellOffset 0 = top
                // NOTE: CellOffset 1 = bottom

                // Starting the Y alignment as running is used when there may be a variable height of with of paragraph and we want to align the correct cell to the top ...
                if (lastCellOffset < 0f)
                {
                    myScroller.JumpToDataIndex(lastCellViewIndex, 0f, 1f, true);
                }
                else
                {
                    myScroller.JumpToDataIndex(lastCellViewIndex, 0f, 0f, true);
                }
                initialisedOnFirstFrame = true;
            }
            else
            {
                initialisedOnFirstFrame = false;
            }

            initialising = false;
        }
    }

    //******************************************************************************/
    //* This function is called every frame.                                       */
    //******************************************************************************/
    void Update()
    {
        if (appSuspended)
        {
            return;
        }

        // First time we enable a screen we need to refresh the scroller one frame later, otherwise there is a weird jump up in the drawing of the scroller rows.
        if (refreshUpdate && !initialisedOnFirstFrame)
        {
            initialisedOnFirstFrame = true;

            Canvas.ForceUpdateCanvases();

            // Needed to show the top row ...
            scrollRect.verticalNormalizedPosition = 1f;

            Canvas.ForceUpdateCanvases();
        }
        else if (needToRefreshCanvas)
        {
            // Force a forced refresh at the start and end of the loop to make sure the canvas is correctly displayed ...
            Canvas.ForceUpdateCanvases();

            // Wait until '' frames have passed and then refresh the scroller
            if (frameCountDelay == 0)
            {
                // Do nothing ...
            }
            else if (frameCountDelay > 1)
            {
                needToRefreshCanvas = false;
            }

            Canvas.ForceUpdateCanvases();

            // Increase the frame counter ...
            frameCountDelay++;
        }

        // Handle all events when the data is refreshed from somewhere.
        if (refreshUpdate)
        {
            // Get the value fo the verticalNormalizedPosition - NOTE: 1 = top and 0 = bottom
            if (scrollRect != null)
            {
                verticalNormalisedPos = scrollRect.verticalNormalizedPosition;
            }

            if (myScroller != null)
            {
                myScrollerPosition = myScroller.ScrollPosition;
                currentCellViewIndex = myScroller.StartCellViewIndex;
                currentStartDataIndex = myScroller.StartDataIndex;
                currentEndDataIndex = myScroller.EndDataIndex;
                numberOfActiveCells = myScroller.NumberOfActiveCells;
            }

            // When we reach the end of the list get the next page of products ...
            if (!nextPageProcessing && _data.Count > 0 && (_data.Count - columnCount - 1) <= currentCellToDataIndex)
            {
                // Simpler scroll to end approach that grabs the next page of products as soon as the list needs them.
                GetNextPageOfData(currentDataQueryType);
            }

            // Run the fake garbage collector to save memory.
            RunGarbageCollector();
        }

        RefreshScrollerOnAppActive();
    }

    //**************************************************************************/
    //* This function creates the titke and the DataQueryType we want us to    */
    //* determine which book category to show, this usually comes from a click */
    //* on the headings in this scene.                                         */
    //*                                                                        */
    //* This also handles the special case of the All Books selection.         */
    //**************************************************************************/
    void SetTitleAndCategoryType()
    {
        // Check if this is the all books category and select the correct DataQueryType
        screenTitle = AmazonRDSManager.Instance.categoryResultsTitle;
        isAllBooks = screenTitle.Equals(TranslationManager.GetTranslation("Menu/MenuAllBooks", true));
        currentDataQueryType = isAllBooks ? DataQueryType.allBooks : DataQueryType.category;
    }

    void OnProductTap(string appStoreID)
    {
        if (!string.IsNullOrEmpty(appStoreID))
        {
            appStoreID = appStoreID.ToLower();

            // Get the data associated with the touched product
            BookShopData bookData = AmazonRDSManager.Instance.GetBookDataByAppStoreIDFromCache(appStoreID);
            if (bookData != null)
            {
                // Go to the product screen via the shop controller ...
                ShopController.instance.GotoProduct(bookData);
            }
            else
            {
                Debug.LogWarning(this.gameObject.name + " : OnProductTap: bookData NULL !!! ");
            }
        }
        else
        {
            Debug.LogWarning(this.gameObject.name + " : OnProductTap: appStoreID NULL !!! ");
        }
    }

    public override void PopulateWithBookData(BookShopData bookData = null, Action completeCallback = null)
    {
        // Get the collections list first ...
        AmazonRDSManager.Instance.GetCollectionsBookDataList(currentDataQueryType, ref _collectionsData);

        // Then the products list ...
        AmazonRDSManager.Instance.GetBookDataList(currentDataQueryType, ref _productsData);

        // Empty the list if it has old products still in it.
        if (_data != null)
        {
            _data.Clear();
        }

        // Add the collections to the top, so they are shown first ...
        if (_collectionsData.Count > 0)
        {
            _data.AddRange(_collectionsData);
        }

        // Add all the other products to the end ...
        if (_productsData.Count > 0)
        {
            _data.AddRange(_productsData);
        }
    }

    protected override void GetNextPageOfData(DataQueryType dataQueryType)
    {
        if (!nextPageProcessing) // Prevents this function from being run multiple times before we receive the signal back the data has been loaded
        {
            if (UnityEngine.Debug.isDebugBuild && debugEnable)
            {
                Debug.Log(this.gameObject.name + " : GetNextPageOfData: " + dataQueryType.ToString());
            }

            nextPageProcessing = true;
            currentDataQueryType = dataQueryType;

            // Get the next set of collections when the user scrolls up to the end of the current list ...
            AmazonRDSManager.Instance.GetNextPageCollectionsData(currentDataQueryType, NextCollectionPageLoaded);
        }
    }

    protected override void ParseJsonData()
    {
    }


    //******************************************************************************/
    //* Section: AmazonRDSManager - NextPageLoaded                                 */
    //******************************************************************************/

    void NextCollectionPageLoaded(ProductsPageData productsPageData)
    {
        // Once we've got the collections, we know continue onto getting the products for this page ...
        AmazonRDSManager.Instance.GetNextPageProductsData(currentDataQueryType, NextProductsPageLoaded);
    }

    void NextProductsPageLoaded(ProductsPageData productsPageData)
    {
        if (UnityEngine.Debug.isDebugBuild && debugEnable)
        {
            Debug.Log(this.gameObject.name + " : NextPageLoaded: _data.Count: " + _data.Count);
        }

        int prevDataCount = _data.Count;
        int dataSizeCount = 0;

        // IMPORTANT: This count is the totals for collections and products added together, giving us our new size after we've just retrieved another page of data above.
        dataSizeCount = AmazonRDSManager.Instance.GetSizeOfDataList(currentDataQueryType);

        // Only update the list if we have more data ...
        if (dataSizeCount > prevDataCount)
        {
            // Grab our books and collections that include the new page we've just grabbed.
            PopulateWithBookData();

            // Check we have data to stop the 'NaN' scroller issue, that occurs if we try and reload the scroller when we have NO data at all.
            if (_data.Count > 0)
            {
                needToRefreshCanvas = true;
                frameCountDelay = 0;

                // Save the current scroller position in its entirety because InitaliseScroller resets all positions ...
                SaveCurrentScrollPosition();

                // Reload the scroller and jump back to the saved position so the user keeps their place.
                InitialiseScroller(resetToStartPosition: false);
                refreshUpdate = true;

                // Fetch product details from the store so that we can grab each product's store exchange rate information.
                if (IAPManager.Instance != null)
                {
                    IAPManager.Instance.FetchProductDetailsInQueue();
                }

                nextPageProcessing = false;
            }
        }
    }
}
