/*
 * Runs the shop's search screen. Typed text is shown in a separate label with its own blinking
 * caret, and when editing ends the word starts a search through AmazonRDSManager. A coroutine
 * waits until the manager is initialised and ready, then asks for collections. Either collection
 * callback then asks for products, and the product callback merges both cached lists into _data
 * (collections first) and rebuilds an EnhancedScroller of multi-column rows. Update watches which
 * rows have been built and, near the end, requests the next pages through the same
 * collections-then-products chain, reloading the scroller at a saved position. The handlers share
 * lastSearchWord, rtlCorrected, _data and the nextPageProcessing flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using EnhancedUI;
using EnhancedUI.EnhancedScroller;
using com.dradanor.nativeMedia;

public class SearchScreen : AbstractShopScreen, IEnhancedScrollerDelegate
{
	public Text textSearchWord;

	public Text textOriginalInputField;

	public Text searchResultTitle;

	public Image searchBarImage;

	public InputField inputField;

	public Text inputFieldPlaceHolder;

	public SingleRowCellsView singleRowCellsViewPrefab;

	private const int MAX_SEARCH_CHAR_LENGTH = 30;

	[SerializeField]
	private SingleRowCellsView currentSingleRowCellsView;

	[SerializeField]
	private string lastSearchWord = string.Empty;

	[SerializeField]
	private List<BookShopData> _collectionsData;

	[SerializeField]
	private List<BookShopData> _productsData;

	[SerializeField]
	private List<BookShopData> _data;

	/// <summary>
	/// Maps the first data index of a row (row index times columnCount) to the row view last built
	/// for it; a reused index replaces its old entry.
	/// </summary>
	private Dictionary<int, SingleRowCellsView> refCellDataIndexToCellsViewRow;

	[SerializeField]
	private bool initialising;

	[SerializeField]
	private bool initialisedOnFirstFrame;

	[SerializeField]
	private float rectWidth;

	/// <summary>
	/// Divides the screen width to get columnCount in InitialiseScroller.
	/// </summary>
	private float cellWidth = CELL_VIEW_WIDTH;

	private const int DEFAULT_RTL_FONT_SIZE = 72;

	private const int DEFAULT_FONT_SIZE = 64;

	/// <summary>
	/// Input text after GetRTL, which UpdateCaret draws into textSearchWord together with the caret
	/// character.
	/// </summary>
	private string validatedInput = string.Empty;

	private bool isRTL;

	[SerializeField]
	private bool inputFieldInFocused;

	[SerializeField]
	private bool enableCaretDisplay;

	[SerializeField]
	private float blinkRate;

	[SerializeField]
	private float BLINK_RATE = 0.75f;

	[SerializeField]
	private bool caretOn;

	/// <summary>
	/// The query string actually sent: lastSearchWord after RemoveEndCarriageReturn, also passed
	/// through Reverse when the input is right-to-left.
	/// </summary>
	private string rtlCorrected = string.Empty;

	/// <summary>
	/// Set while a PollLoadData coroutine is waiting, so a second call to it does nothing.
	/// </summary>
	private bool pollLoadingData;

	public void OnLocalisationEvent()
	{
		LocaliseLabels();
	}

	public void OnInputSelected()
	{
		if (debugEnable && Debug.isDebugBuild)
		{
			Debug.Log(gameObject.name + " : OnInputSelected: ");
		}
	}

	public void OnInputChanged(string textInput)
	{
		if (debugEnable && Debug.isDebugBuild)
		{
			Debug.Log(gameObject.name + " : OnInputChanged: " + textInput);
		}
		// Each keystroke redraws the label with the caret in its current state instead of waiting
		// for the next blink.
		enableCaretDisplay = true;
		ValidateTextInput(textInput, out validatedInput, out isRTL);
		UpdateCaret(caretOn);
	}

	public void OnInputEndEdit(string textInput)
	{
		if (debugEnable && Debug.isDebugBuild)
		{
			Debug.Log(gameObject.name + " : OnInputEndEdit: " + textInput);
		}
		// Listeners are removed so that clearing inputField.text in CallbackFromUserSearchInput
		// does not fire OnInputChanged and switch the caret back on.
		inputField.onValueChanged.RemoveAllListeners();
		enableCaretDisplay = false;
		validatedInput = string.Empty;
		// A local is used so validatedInput stays empty and the blinking label is not refilled
		// after editing ends.
		string _validatedInput = string.Empty;
		ValidateTextInput(textInput, out _validatedInput, out isRTL);
		CallbackFromUserSearchInput(_validatedInput);
		inputField.onValueChanged.AddListener(OnInputChanged);
	}

	public void ButtonSearch()
	{
		if (debugEnable)
		{
			Debug.Log(gameObject.name + ": ButtonSearch: ");
		}
	}

	public void CallbackFromUserSearchInput(string userText)
	{
		if (debugEnable)
		{
			Debug.Log(gameObject.name + ": CallbackFromUserSearchInput: () userText: " + userText);
		}
		// A query runs only for a non-empty word that differs from lastSearchWord. Typing the same
		// word again only re-enables the controls, and empty input clears the label, the field and
		// lastSearchWord.
		bool searchWordChanged = false;
		if (!string.IsNullOrEmpty(userText))
		{
			if (!userText.Equals(lastSearchWord))
			{
				searchWordChanged = true;
			}
			textSearchWord.text = (lastSearchWord = userText);
		}
		else
		{
			textSearchWord.text = (inputField.text = (lastSearchWord = string.Empty));
		}
		if (searchWordChanged)
		{
			// Local lists and the manager's search caches are emptied before InitialiseScroller,
			// so the scroller reloads with no rows while the new query runs.
			_data = new List<BookShopData>();
			_collectionsData = new List<BookShopData>();
			_productsData = new List<BookShopData>();
			AmazonRDSManager.Instance.ClearBookDataCollectionsList(DataQueryType.searchWord);
			AmazonRDSManager.Instance.ClearBookDataList(DataQueryType.searchWord);
			InitialiseScroller();
			nextPageProcessing = false;
			searchWordChanged = false;
			ShopController.instance.ShowBusyIndicator(true);
			rtlCorrected = lastSearchWord.RemoveEndCarriageReturn();
			if (Debug.isDebugBuild)
			{
				Debug.Log(gameObject.name + ": CallbackFromUserSearchInput: lastSearchWord: " + lastSearchWord);
			}
			if (isRTL)
			{
				rtlCorrected = rtlCorrected.Reverse();
				if (Debug.isDebugBuild)
				{
					Debug.Log(gameObject.name + ": CallbackFromUserSearchInput: rtlCorrected: " + rtlCorrected);
				}
			}
			// Sending the query waits in a coroutine, because the manager may not be initialised
			// or ready yet.
			StartCoroutine(PollLoadData());
		}
		else
		{
			EnableAllActiveInteractables(true);
		}
	}

	private IEnumerator PollLoadData()
	{
		// If a poll is already waiting, it reads rtlCorrected only once the manager is ready, so
		// it still sends the newest word.
		if (!pollLoadingData)
		{
			pollLoadingData = true;
			while (!AmazonRDSManager.Instance.IsInitialised || !AmazonRDSManager.Instance.IsReady)
			{
				yield return null;
			}
			// Always asks for page 1; later pages go through GetNextPageOfData.
			AmazonRDSManager.Instance.GetCollectionsDataBySearch(rtlCorrected, 1, HandleEvent_RetrievedCollectionList, HandleEvent_RetrievedCollectionListError);
			pollLoadingData = false;
		}
	}

	private void HandleEvent_RetrievedCollectionList(ProductsPageData productsPageData)
	{
		if (debugEnable && Debug.isDebugBuild)
		{
			Debug.Log(gameObject.name + " : HandleEvent_RetrievedCollectionList: ");
		}
		if (productsPageData != null)
		{
			if (debugEnable && Debug.isDebugBuild)
			{
				Debug.Log(gameObject.name + " : HandleEvent_RetrievedCollectionList: productsPageData: " + productsPageData);
			}
		}
		else if (debugEnable && Debug.isDebugBuild)
		{
			Debug.Log(gameObject.name + " : HandleEvent_RetrievedCollectionList: NULL");
		}
		// The payload is only logged. Results are read later from the manager's cache by
		// PopulateWithBookData, after products arrive.
		AmazonRDSManager.Instance.GetProductsDataBySearch(rtlCorrected, 1, HandleEvent_RetrievedProductList, HandleEvent_RetrievedProductListError);
	}

	private void HandleEvent_RetrievedCollectionListError()
	{
		if (debugEnable && Debug.isDebugBuild)
		{
			Debug.LogWarning(gameObject.name + " : HandleEvent_RetrievedCollectionListError: ");
		}
		// A collections error still goes on to the product query, so products can be shown without
		// collections.
		AmazonRDSManager.Instance.GetProductsDataBySearch(rtlCorrected, 1, HandleEvent_RetrievedProductList, HandleEvent_RetrievedProductListError);
	}

	private void HandleEvent_RetrievedProductList(ProductsPageData productsPageData)
	{
		if (debugEnable && Debug.isDebugBuild)
		{
			Debug.Log(gameObject.name + " : RetrievedProductsData: ");
		}
		if (productsPageData != null && debugEnable && Debug.isDebugBuild)
		{
			Debug.Log(gameObject.name + " : RetrievedProductsData: productsPageData: " + productsPageData);
		}
		// Builds _data from both caches. The count is taken before the scroller is rebuilt, to
		// decide whether to show the no-results message.
		PopulateWithBookData();
		int count = _data.Count;
		if (searchResultTitle != null)
		{
			searchResultTitle.text = string.Empty;
		}
		InitialiseScroller();
		ShopController.instance.ShowBusyIndicator(false);
		if (count == 0)
		{
			NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgNoProductsFound"));
		}
		EnableAllActiveInteractables(true);
		if (IAPManager.Instance != null)
		{
			IAPManager.Instance.FetchProductDetailsInQueue();
		}
		// Turns on Update's per-frame scroll tracking and paging checks.
		refreshUpdate = true;
	}

	private void HandleEvent_RetrievedProductListError()
	{
		if (debugEnable && Debug.isDebugBuild)
		{
			Debug.LogWarning(gameObject.name + " : HandleEvent_RetrievedProductListError: ");
		}
		// On error the screen still shows whatever the caches hold, and the busy indicator and
		// controls are released.
		PopulateWithBookData();
		InitialiseScroller();
		ShopController.instance.ShowBusyIndicator(false);
		EnableAllActiveInteractables(true);
		refreshUpdate = true;
	}

	public void CallbackFromCancelledUserSearchInput()
	{
		if (debugEnable)
		{
			Debug.Log(gameObject.name + ": CallbackFromCancelledUserSearchInput: ");
		}
		if (!string.IsNullOrEmpty(lastSearchWord))
		{
			textSearchWord.text = lastSearchWord;
		}
		EnableAllActiveInteractables(true);
	}

	/// <summary>
	/// Number of rows is the item count divided by columnCount, rounded up: 7 items in 3 columns
	/// give 7/3 = 2, remainder 1, so 3 rows. With columnCount 0 and any items it returns 1.
	/// </summary>
	public int GetNumberOfCells(EnhancedScroller scroller)
	{
		int result = 0;
		if (columnCount > 0)
		{
			result = _data.Count / columnCount;
			if (_data.Count % columnCount != 0)
			{
				result++;
			}
		}
		if (result == 0 && _data.Count > 0)
		{
			result = 1;
		}
		return result;
	}

	public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
	{
		return CELL_VIEW_HEIGHT;
	}

	public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
	{
		// First item index of the requested row: row 2 in 3 columns starts at 6. Update also reads
		// this value to judge how close the user is to the end of the list.
		currentCellToDataIndex = dataIndex * columnCount;
		SingleRowCellsView singleRowCellsView = null;
		// Rows past the end of _data get no view, and null is returned.
		if (currentCellToDataIndex >= 0 && currentCellToDataIndex < _data.Count)
		{
			singleRowCellsView = scroller.GetCellView(singleRowCellsViewPrefab) as SingleRowCellsView;
			singleRowCellsView.SetData(_data, currentCellToDataIndex, columnCount, cellWidth, rectWidth);
			if (refCellDataIndexToCellsViewRow.ContainsKey(currentCellToDataIndex))
			{
				refCellDataIndexToCellsViewRow.Remove(currentCellToDataIndex);
			}
			refCellDataIndexToCellsViewRow.Add(currentCellToDataIndex, singleRowCellsView);
		}
		return singleRowCellsView;
	}

	public override void LoadData(string url, ShopScreenType previousScreen, Action completeCallback)
	{
		if (debugEnable)
		{
			Debug.Log(gameObject.name + ": LoadData: ");
		}
		screenReadyCallback = completeCallback;
		if (searchResultTitle != null)
		{
			searchResultTitle.text = string.Empty;
		}
		textSearchWord.text = lastSearchWord;
		inputField.text = lastSearchWord;
		this.previousScreen = previousScreen;
		nextPageProcessing = false;
		// Returning from the Product screen keeps the saved scroll position; arriving from any
		// other screen starts at the top.
		InitialiseScroller(previousScreen != ShopScreenType.Product);
		ScreenReadyToShow();
	}

	public override void OnScrollRectValueChanged(Vector2 pos)
	{
	}

	protected override void OnRectTransformDimensionsChange()
	{
	}

	protected override void HandleDeviceResolutionChange(Vector2 newResolution)
	{
		if (debugEnable && Debug.isDebugBuild)
		{
			Debug.Log(gameObject.name + " : HandleDeviceResolutionChange: " + newResolution);
		}
		// Only flags forceRefresh, and only once timeBeforeNextRefresh has passed, so rapid
		// resolution events do not each trigger a refresh.
		if (timeBeforeNextRefresh < Time.time)
		{
			if (debugEnable && Debug.isDebugBuild)
			{
				Debug.Log(gameObject.name + " : OnRectTransformDimensionsChange: ");
			}
			forceRefresh = true;
		}
	}

	protected override void HandleDeviceOrientationChange(DeviceOrientation newOrientation)
	{
		if (debugEnable && Debug.isDebugBuild)
		{
			Debug.Log(gameObject.name + " : HandleDeviceOrientationChange: " + newOrientation);
		}
		// Same time throttle as the resolution handler; it only flags forceRefresh.
		if (timeBeforeNextRefresh < Time.time)
		{
			if (debugEnable && Debug.isDebugBuild)
			{
				Debug.Log(gameObject.name + " : OnRectTransformDimensionsChange: ");
			}
			forceRefresh = true;
		}
	}

	protected override void OnEnable()
	{
		// These subscriptions are paired with the removals in OnDisable, so the handlers are
		// attached only while the screen is enabled.
		com.dradanor.utils.DeviceUtils.OnOrientationChange += HandleDeviceOrientationChange;
		com.dradanor.utils.DeviceUtils.OnResolutionChange += HandleDeviceResolutionChange;
		LocalizationManager.OnLocalizeEvent += OnLocalisationEvent;
		enableCaretDisplay = false;
		LocaliseLabels();
		inputField.onValueChanged.AddListener(OnInputChanged);
		inputField.onEndEdit.AddListener(OnInputEndEdit);
		refreshUpdate = true;
	}

	protected override void OnDisable()
	{
		com.dradanor.utils.DeviceUtils.OnOrientationChange -= HandleDeviceOrientationChange;
		com.dradanor.utils.DeviceUtils.OnResolutionChange -= HandleDeviceResolutionChange;
		LocalizationManager.OnLocalizeEvent -= OnLocalisationEvent;
		inputField.onValueChanged.RemoveAllListeners();
		inputField.onEndEdit.RemoveAllListeners();
		// The scroll position is saved and coroutines stopped before the base class disables.
		// pollLoadingData is cleared because a stopped poll can no longer reset it.
		SaveCurrentScrollPosition();
		StopAllCoroutines();
		pollLoadingData = false;
		base.OnDisable();
		initialising = false;
	}

	private void Awake()
	{
		// Created in Awake so it exists before the scroller can call GetCellView.
		refCellDataIndexToCellsViewRow = new Dictionary<int, SingleRowCellsView>();
		if (myScroller == null)
		{
			myScroller = GetComponentInChildren<EnhancedScroller>(true);
		}
	}

	private void Start()
	{
		_data = new List<BookShopData>();
		myScroller.Delegate = this;
		currentDataQueryType = DataQueryType.searchWord;
		searchBarImage.color = AppColours.colorMenuBar;
		// Until this is set, InitialiseScroller does nothing, so calls made before Start are
		// ignored.
		startInitialised = true;
	}

	protected override void InitialiseScroller(bool resetToStartPosition = true)
	{
		if (!initialising && startInitialised)
		{
			initialising = true;
			rt = GetComponent<RectTransform>();
			// Column count is the whole number of cells that fit the width: 1000 wide with cells
			// 300 wide gives 3.33, floored to 3.
			rectWidth = rt.rect.width;
			float numberAcross = rectWidth / cellWidth;
			columnCount = Mathf.FloorToInt(numberAcross);
			myScroller.ClearAll();
			myScroller.ReloadData();
			frameCountDelay = 0;
			// When keeping position, it jumps to lastCellViewIndex, using scroller offset 0 and
			// cell offset 1 if lastCellOffset is negative. initialisedOnFirstFrame is then set so
			// Update does not snap to the top.
			if (!resetToStartPosition)
			{
				if (lastCellOffset < 0f)
				{
					myScroller.JumpToDataIndex(lastCellViewIndex, 0f, 1f);
				}
				else
				{
					myScroller.JumpToDataIndex(lastCellViewIndex);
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

	private void Update()
	{
		if (appSuspended)
		{
			return;
		}
		// One-time snap to the top after a fresh load, wrapped in canvas updates so the layout is
		// current before and after.
		if (refreshUpdate && !initialisedOnFirstFrame)
		{
			initialisedOnFirstFrame = true;
			Canvas.ForceUpdateCanvases();
			scrollRect.verticalNormalizedPosition = 1f;
			Canvas.ForceUpdateCanvases();
		}
		else if (needToRefreshCanvas)
		{
			Canvas.ForceUpdateCanvases();
			if (frameCountDelay != 0)
			{
				if (frameCountDelay > 1)
				{
					needToRefreshCanvas = false;
				}
			}
			Canvas.ForceUpdateCanvases();
			frameCountDelay++;
		}
		if (refreshUpdate)
		{
			myScrollerPosition = myScroller.ScrollPosition;
			currentCellViewIndex = myScroller.StartCellViewIndex;
			currentStartDataIndex = myScroller.StartDataIndex;
			currentEndDataIndex = myScroller.EndDataIndex;
			numberOfActiveCells = myScroller.NumberOfActiveCells;
			// Next-page trigger: with 20 items and 3 columns the threshold is 20-3-1 = 16, so
			// building the row starting at 18 requests more. nextPageProcessing blocks repeat
			// requests.
			if (!nextPageProcessing && 
				_data.Count > 0 && 
				_data.Count - columnCount - 1 <= currentCellToDataIndex)
			{
				GetNextPageOfData(currentDataQueryType);
			}
			RunGarbageCollector(false);
		}
		// Reacts only when focus changes. Gaining focus wipes the current word and all displayed
		// text and starts the caret.
		if (inputFieldInFocused != inputField.isFocused)
		{
			inputFieldInFocused = inputField.isFocused;
			if (inputFieldInFocused)
			{
				// Focusing the field while the side menu is visible also switches the shop to the
				// search screen.
				if (DynamicSideMenu.Instance.IsVisible)
				{
					ShopController.instance.GotoSearch();
				}
				if (inputFieldPlaceHolder.enabled)
				{
					inputFieldPlaceHolder.enabled = false;
				}
				textSearchWord.text = (inputField.text = (lastSearchWord = (validatedInput = string.Empty)));
				enableCaretDisplay = true;
			}
		}
		if (inputFieldInFocused && inputFieldPlaceHolder.enabled)
		{
			inputFieldPlaceHolder.enabled = false;
		}
		RefreshScrollerOnAppActive();
	}

	private void LateUpdate()
	{
		// Toggles the caret every BLINK_RATE seconds while editing, redrawing the label each time.
		if (enableCaretDisplay && blinkRate < Time.time)
		{
			caretOn = !caretOn;
			UpdateCaret(caretOn);
			blinkRate = BLINK_RATE + Time.time;
		}
	}

	private void UpdateCaret(bool caretOn)
	{
		// The caret goes before the text for right-to-left input and after it otherwise, with the
		// label aligned to match.
		string caret = caretOn ? "|" : " ";
		if (isRTL)
		{
			textSearchWord.alignment = TextAnchor.MiddleRight;
			textSearchWord.text = caret + validatedInput;
		}
		else
		{
			textSearchWord.alignment = TextAnchor.MiddleLeft;
			textSearchWord.text = validatedInput + caret;
		}
		SetFontSize(isRTL);
	}

	private void LocaliseLabels()
	{
		// Direction comes from the current language. Both labels are realigned and resized, then
		// reset to lastSearchWord.
		isRTL = LocalizationManager.IsRight2Left;
		if (isRTL)
		{
			inputFieldPlaceHolder.alignment = TextAnchor.MiddleRight;
			textSearchWord.alignment = TextAnchor.MiddleRight;
		}
		else
		{
			inputFieldPlaceHolder.alignment = TextAnchor.MiddleLeft;
			textSearchWord.alignment = TextAnchor.MiddleLeft;
		}
		SetFontSize(isRTL);
		textSearchWord.text = lastSearchWord;
		inputField.text = lastSearchWord;
	}

	private void SetFontSize(bool isRTL)
	{
		if (isRTL)
		{
			inputFieldPlaceHolder.resizeTextMaxSize = DEFAULT_RTL_FONT_SIZE;
			inputFieldPlaceHolder.fontSize = DEFAULT_RTL_FONT_SIZE;
			textSearchWord.resizeTextMaxSize = DEFAULT_RTL_FONT_SIZE;
			textSearchWord.fontSize = DEFAULT_RTL_FONT_SIZE;
		}
		else
		{
			inputFieldPlaceHolder.resizeTextMaxSize = DEFAULT_FONT_SIZE;
			inputFieldPlaceHolder.fontSize = DEFAULT_FONT_SIZE;
			textSearchWord.resizeTextMaxSize = DEFAULT_FONT_SIZE;
			textSearchWord.fontSize = DEFAULT_FONT_SIZE;
		}
	}

	private bool ValidateTextInput(string textInput, out string validatedInput, out bool isRTL)
	{
		bool hasInput = false;
		// isRTL defaults to the language direction and is overwritten by GetRTL only for non-empty
		// input; the return value tells whether there was any input.
		isRTL = LocalizationManager.IsRight2Left;
		validatedInput = string.Empty;
		if (!string.IsNullOrEmpty(textInput))
		{
			validatedInput = textInput.GetRTL(out isRTL, false);
			hasInput = true;
		}
		return hasInput;
	}

	private void OnProductTap(string appStoreID)
	{
		if (!string.IsNullOrEmpty(appStoreID))
		{
			// The ID is lowercased before the cache lookup; a missing ID or item only logs a
			// warning.
			appStoreID = appStoreID.ToLower();
			BookShopData bookShopData = AmazonRDSManager.Instance.GetBookDataByAppStoreIDFromCache(appStoreID);
			if (bookShopData != null)
			{
				ShopController.instance.GotoProduct(bookShopData);
			}
			else
			{
				Debug.LogWarning(gameObject.name + " : OnProductTap: bookData NULL !!! ");
			}
		}
		else
		{
			Debug.LogWarning(gameObject.name + " : OnProductTap: appStoreID NULL !!! ");
		}
	}

	public override void PopulateWithBookData(BookShopData bookData = null, Action completeCallback = null)
	{
		// The parameters are ignored. The two lists come from the manager's search caches, and
		// _data is cleared and refilled with collections first, then products.
		AmazonRDSManager.Instance.GetCollectionsBookDataList(DataQueryType.searchWord, ref _collectionsData);
		AmazonRDSManager.Instance.GetBookDataList(DataQueryType.searchWord, ref _productsData);
		if (_data != null)
		{
			_data.Clear();
		}
		if (_collectionsData.Count > 0)
		{
			_data.AddRange(_collectionsData);
		}
		if (_productsData.Count > 0)
		{
			_data.AddRange(_productsData);
		}
	}

	protected override void GetNextPageOfData(DataQueryType dataQueryType)
	{
		if (debugEnable && Debug.isDebugBuild)
		{
			Debug.Log(gameObject.name + " : GetNextPageOfData: " + dataQueryType);
		}
		if (!nextPageProcessing)
		{
			nextPageProcessing = true;
			currentDataQueryType = dataQueryType;
			// Chooses where to restore the view after the reload: one past the first visible
			// index, or one before the last, clamped to the visible range. For example, with
			// indices 4 to 8 the first rule gives 5.
			if (currentCellToDataIndex % columnCount == 0)
			{
				lastCellViewIndex = Mathf.Clamp(currentStartDataIndex + 1, currentStartDataIndex, currentEndDataIndex);
			}
			else
			{
				lastCellViewIndex = Mathf.Clamp(currentEndDataIndex - 1, currentStartDataIndex, currentEndDataIndex);
			}
			// No error callback is passed for either next-page request.
			AmazonRDSManager.Instance.GetNextPageCollectionsData(dataQueryType, NextCollectionPageLoaded, null);
		}
	}

	protected override void ParseJsonData()
	{
		PopulateWithBookData();
	}

	private void NextCollectionPageLoaded(ProductsPageData productsPageData)
	{
		AmazonRDSManager.Instance.GetNextPageProductsData(currentDataQueryType, NextProductsPageLoaded, null);
	}

	private void NextProductsPageLoaded(ProductsPageData productsPageData)
	{
		if (debugEnable)
		{
			Debug.Log(gameObject.name + " : NextProductsPageLoaded: _data.Count: " + _data.Count);
		}
		int count = _data.Count;
		int dataSizeCount = AmazonRDSManager.Instance.GetSizeOfDataList(currentDataQueryType);
		// The list is rebuilt only if the manager now holds more items than _data. Otherwise
		// nextPageProcessing stays true and no further page is requested.
		if (dataSizeCount > count)
		{
			PopulateWithBookData();
			if (_data.Count > 0)
			{
				needToRefreshCanvas = true;
				frameCountDelay = 0;
				// The position is saved before InitialiseScroller(false) so the reload jumps back
				// near where the user was. needToRefreshCanvas settles the layout over the next
				// frames.
				SaveCurrentScrollPosition();
				InitialiseScroller(false);
				refreshUpdate = true;
				if (IAPManager.Instance != null)
				{
					IAPManager.Instance.FetchProductDetailsInQueue();
				}
				nextPageProcessing = false;
			}
		}
	}
}
