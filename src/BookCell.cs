using UnityEngine;
using UnityEngine.UI;

using System;
using System.Collections;
using System.Collections.Generic;

using com.dradanor.nativeMedia;
using com.dradanor.utils;
using com.dradanor.collections;

public class BookCell : MonoBehaviour 
{
	/// <summary>
	/// Raised by TriggerLongPress with this cell's appStoreID; the raise is skipped when no
	/// listener is attached.
	/// </summary>
	public event Action<string> OnLongPress;

	/// <summary>
	/// Shop record for this cell, replaced by SetData; its zipURL is the key for every
	/// BookDownloadManager query here, and UpdateState and OnButtonDeleteTap write isDownloaded
	/// back into it, but only from false to true.
	/// </summary>
	public BookShopData bookData = new BookShopData ();
	public Image img;
	public Text titleText;
	public Text buttonText;
	public Image buttonBackground;

	/// <summary>
	/// Child objects whose world positions Update turns into screen points to test whether the
	/// cell's top and bottom edges lie inside the visible band.
	/// </summary>
	public GameObject topLeftMarker;
	public GameObject bottomRightMarker;

	public Button buttonDelete;
	/// <summary>
	/// The button's RectTransform; RefreshCellDimensions sets its left and right insets from the
	/// screen ratio and orientation.
	/// </summary>
	public RectTransform buttonRecT;

	/// <summary>
	/// Screen-space points refreshed each frame by Update while updateCell is true.
	/// </summary>
	public Vector2 topLeftPos;
	public Vector2 bottomRightPos;
	public Vector2 centrePos;

	/// <summary>
	/// The y values of those points multiplied by the canvas scale factor and truncated to int,
	/// then compared against minScreenHeight and maxScreenHeight.
	/// </summary>
	public int currentTopYPos;
	public int currentBottomYPos;
	public int currentCentrePos;

	/// <summary>
	/// Product key used for IAP status, purchase, opening, deleting and the ImageDownloader
	/// callback; set by SetAppStoreID apart from bookData, and OnProductTap lowercases it in place.
	/// </summary>
	public string appStoreID;

	/// <summary>
	/// Last state returned by the button control or set directly; OnBookButtonTap picks its action
	/// from it, and Error blocks the non-edit branch of UpdateState and makes OnCellTap show the
	/// download error message.
	/// </summary>
	[SerializeField] private CellButtonState currentCellState = CellButtonState.None;

	RectTransform imgRT;
	RectTransform rt;
	[SerializeField]private BookCellButtonControl buttonControl;
	
	/// <summary>
	/// Local thumbnail file for a downloaded book; Update reloads from it when the cell comes back
	/// into the band after an unload.
	/// </summary>
	string fullPathToThumbnail = string.Empty;

	/// <summary>
	/// Filled by LoadCover; coverImageName is also the key used with ImageCacheManager and the file
	/// name the downloader writes.
	/// </summary>
	string coverUrl;
	string coverImageName;
	string coverImageFileType;

	/// <summary>
	/// Sprite built by a load and held until LateUpdate assigns it to img; UnloadSprite destroys
	/// it.
	/// </summary>
	Sprite spriteToLoad;
	[SerializeField] bool isDownloadedBook = false;
	/// <summary>
	/// imageLoading stops overlapping loads; imageLoaded tells Update whether it should unload when
	/// out of band or start a load when in band.
	/// </summary>
	[SerializeField]private bool imageLoading;
	[SerializeField]private bool imageLoaded;
	/// <summary>
	/// Gates all of Update's position work; Setup and a re-enable of an initialised cell turn it
	/// on, CleanUp, OnDisable and OnDestroy turn it off.
	/// </summary>
	[SerializeField]private bool updateCell;

	LayoutGroup layoutGroup;
	/// <summary>
	/// Visible band from RefreshCellDimensions and Update: plus and minus 1.1 times the panel top
	/// y. For a panel top y of 800 the band runs from -880 to 880.
	/// </summary>
	[SerializeField]int minScreenHeight;
	[SerializeField]int maxScreenHeight;
	[SerializeField]Vector2 panelCentrePos;

	/// <summary>
	/// Time before which Update may not unload a freshly loaded image; each successful load sets it
	/// one second ahead, giving a short grace period.
	/// </summary>
	float timeBeforeAllowingUnload = 0f;
	
	[SerializeField]private bool initialised;
	[SerializeField]private bool cleaningUp;
	/// <summary>
	/// Handoff from the loaders to LateUpdate, which applies the sprite and resizes the image once,
	/// then clears it.
	/// </summary>
	[SerializeField]private bool needToApplyLoadedImage;

	/// <summary>
	/// UpdateImageSize fits the cover into a 400 by 450 box, keeping its aspect ratio.
	/// </summary>
	private const float MAX_IMAGE_WIDTH = 400f;
	private const float MAX_IMAGE_HEIGHT = 450f;

	/// <summary>
	/// Left insets of the button; RefreshCellDimensions uses the same magnitude, negated, as the
	/// right inset, so the button stays centred.
	/// </summary>
	private const float BUTTON_NARROW_PORTRAIT_OFFSET = 75f;
	private const float BUTTON_DEFAULT_PORTRAIT_OFFSET = 65f;
	private const float BUTTON_NARROW_LANDSCAPE_OFFSET = 55f;
	private const float BUTTON_DEFAULT_LANDSCAPE_OFFSET = 45f;

	/// <summary>
	/// Poll interval stored by PollUpdateDownloadProgress, 0.5 seconds on every call path in this
	/// class.
	/// </summary>
	float progressDelay;
	const float DOWNLOAD_PERCENTAGE_REFRESH_RATE = 0.5f;
	/// <summary>
	/// True while a progress polling loop runs; UpdateDownloadProgress will not start a second
	/// loop, and clearing the flag ends the running loop at its next check.
	/// </summary>
	[SerializeField]bool updatingDownloadProgress;

	[SerializeField]DeviceUtils.ScreenRatioTypes currentScreenRatio;
	/// <summary>
	/// Set from application focus and pause; Update returns at once while it is true.
	/// </summary>
	[SerializeField]private bool appSuspended; 

	/// <summary>
	/// Marks that this cell opened the delete confirmation. The dialog events are static and reach
	/// every enabled cell, so only the cell holding this flag acts on them.
	/// </summary>
	[SerializeField]bool deleteBookRequested = false;

	private bool debugEnable;
	/// <summary>
	/// Throttle for OnRectTransformDimensionsChange, allowing RefreshCellDimensions at most once
	/// per TIME_BETWEEN_REFRESHES.
	/// </summary>
	private float timeBeforeNextRefresh;
	private const float TIME_BETWEEN_REFRESHES = 0.5f;

	#region Properties

	/// <summary>
	/// True whenever no cover or thumbnail load is in progress.
	/// </summary>
	public bool IsReady
	{
		get 
		{
			return !imageLoading;
		}
	}

	#endregion

	/// <summary>
	/// Marks the cell as a downloaded book and stores the path even when the load can't start now
	/// (empty path, a load already running, or an inactive object), so Update can retry once the
	/// cell is visible.
	/// </summary>
	public void LoadThumbnailFromPath(string fullPath)
	{
		isDownloadedBook = true;
		fullPathToThumbnail = fullPath;
		if(Debug.isDebugBuild && debugEnable) { Debug.Log (gameObject.name + " : LoadCoverFromPath: fullPath: " + fullPath + " , coverImageName: " + coverImageName + " , coverImageFileType: " + coverImageFileType); }

		if(!string.IsNullOrEmpty(fullPath) && !imageLoading && isActiveAndEnabled)
		{
			StartCoroutine(_LoadThumbnailImageFromPath(fullPath));
		}
	}

	/// <summary>
	/// Re-runs UpdateState so the button control is refreshed after a localization change.
	/// </summary>
	public void OnModifyLocalization() 
	{
		UpdateState();
	}

	/// <summary>
	/// Flags recomputed from BookDownloadManager and ShopController by SetData, UpdateState, the
	/// IAP handlers and RestartAfterSuspend; serialized so they show in the inspector.
	/// </summary>
	Transform thisTransform;
	[SerializeField]bool isEditing = false;
	[SerializeField]bool isDownloaded = false;
	[SerializeField]bool isDownloading = false;
	[SerializeField]bool isAcquired = false;
	[SerializeField]bool isFree = false;
	[SerializeField]bool isMyBooksScreen = false;
	/// <summary>
	/// Caches thisTransform, which Update relies on, and subscribes to edit mode, IAP and dialog
	/// events that OnDisable removes again.
	/// </summary>
	void OnEnable()
	{
		if(ShopController.instance != null)
		{
			ShopController.instance.OnEditModeChanged += UpdateState;
		}

		thisTransform = transform;

		if(IAPManager.Instance != null)
		{
			IAPManager.Instance.OnAllProductsChanged += HandleEvent_ProductPriceUpdate;
			IAPManager.Instance.OnProductChanged += HandleEvent_ProductUpdated;
		}

		if(buttonControl == null)
		{
			buttonControl = GetComponentInChildren<BookCellButtonControl>(true);
		}

		deleteBookRequested = false;
		NativeDialogs.Event_DialogConfirmed += HandleEvent_DialogConfirmed;
		NativeDialogs.Event_DialogCancelled += HandleEvent_DialogCancelled;

		// Only a cell that has already been through Setup, that is a pooled cell being re-enabled,
		// restores its state here. It re-subscribes to download completion if it was downloading,
		// refreshes the button, resumes visibility checks, and clears imageLoading when no image
		// is shown so that Update can start a load.
		if(initialised == true)
		{
			if(currentCellState == CellButtonState.Downloading) { BookDownloadManager.Instance.OnBookDownloaded += OnBookDownloaded; }
			if(ShopController.instance != null) { UpdateState(); }
			updateCell = true;

			if(imageLoaded == false)
			{
				imageLoading = false;
			}
		}
	}
	/// <summary>
	/// Finds the button control early, including inactive children, so handlers that run before
	/// OnEnable still have it.
	/// </summary>
	void Awake()
	{
		if(buttonControl == null) { buttonControl = GetComponentInChildren<BookCellButtonControl>(true); }
	}
	// Use this for initialization
	void Start () 
	{
		if(buttonText != null) { buttonText.color = AppColours.colorButtonColor; }
	}

	/// <summary>
	/// Caches the RectTransforms, sets the band and button insets, and turns on visibility
	/// tracking. SetParent and SetImageWidth call it every time, so it must stay safe to repeat.
	/// </summary>
	protected virtual void Setup ()
	{
		if(imgRT == null && img != null) { imgRT = img.GetComponent<RectTransform>(); }
		if(rt == null) { rt = GetComponent<RectTransform>(); }

		RefreshCellDimensions();

		updateCell = true;
		initialised = true;

		if(ShopController.instance != null) { UpdateState(); }
	}

	/// <summary>
	/// Reads the panel top to build the visible band, then sets the button insets. For example a
	/// 4:3 screen in landscape gets 45 on both sides; a ratio outside FourThree and Square in
	/// portrait gets 75; top and bottom insets are always 5.
	/// </summary>
	void RefreshCellDimensions()
	{
		// get panel info
		panelCentrePos = PanelTop.Instance.GetPanelTopPosition();
		maxScreenHeight = Mathf.RoundToInt(panelCentrePos.y * 1.1f);
		minScreenHeight = Mathf.RoundToInt(-panelCentrePos.y * 1.1f);

		currentScreenRatio = DeviceUtils.GetDeviceScreenRatio();

		if(buttonRecT != null)
		{
			switch(currentScreenRatio)
			{
			case  DeviceUtils.ScreenRatioTypes.FourThree:
			case  DeviceUtils.ScreenRatioTypes.Square:
				// Wider than tall counts as landscape; a square screen size falls to the portrait
				// insets.
				if(Screen.width > Screen.height)
				{
					buttonRecT.offsetMin = new Vector2(BUTTON_DEFAULT_LANDSCAPE_OFFSET, 5f);
					buttonRecT.offsetMax = new Vector2(-45f, -5f);
				}
				else
				{
					buttonRecT.offsetMin = new Vector2(BUTTON_DEFAULT_PORTRAIT_OFFSET, 5f);
					buttonRecT.offsetMax = new Vector2(-65f, -5f);
				}
				break;

			default:
				if(Screen.width > Screen.height)
				{
					buttonRecT.offsetMin = new Vector2(BUTTON_NARROW_LANDSCAPE_OFFSET, 5f);
					buttonRecT.offsetMax = new Vector2(-55f, -5f);
				}
				else
				{
					buttonRecT.offsetMin = new Vector2(BUTTON_NARROW_PORTRAIT_OFFSET, 5f);
					buttonRecT.offsetMax = new Vector2(-75f, -5f);
				}
				break;
			}
		}
	}

	/// <summary>
	/// Stores the record and picks a first state. The book counts as downloaded if the record says
	/// so or the manager holds its zip; otherwise the manager says whether it is downloading. With
	/// no button control a downloading book leaves currentCellState unchanged; a book neither
	/// downloaded nor downloading is set to AvailableToDownload without touching the button, which
	/// SetAppStoreID and UpdateState refine.
	/// </summary>
	public void SetData (BookShopData bookShopData)
	{
		bookData = bookShopData;
		
		if(buttonControl == null) { buttonControl = GetComponentInChildren<BookCellButtonControl>(); }
		
		isEditing = ShopController.instance.IsDownloadedBookScreenAndInEditMode ();

		isDownloaded = bookShopData.isDownloaded || BookDownloadManager.Instance.IsBookDownloaded(bookShopData.zipURL);
		isDownloading = !isDownloaded;
		if(!isDownloaded)
		{
			isDownloading = BookDownloadManager.Instance.IsDownloadingBook(bookShopData);
		}

		if(isDownloading)
		{
			if(buttonControl != null)
			{
				buttonControl.SetButtonWaiting(isEditing);
				
				currentCellState = CellButtonState.Downloading;
				
				// Lets OnBookDownloaded move the cell to Downloaded or Error when this book's
				// download ends; the handler unsubscribes itself.
				BookDownloadManager.Instance.OnBookDownloaded += OnBookDownloaded;
				
				UpdateDownloadProgress();
			}
		}
		else if(isDownloaded == true)
		{
			currentCellState = CellButtonState.Downloaded;
			
			if(buttonControl != null)
			{
				buttonControl.UpdateState(ProductIDState.downloaded, bookShopData.appStoreID, bookShopData.IsCollection(), false);
			}
		}
		else
		{
			currentCellState = CellButtonState.AvailableToDownload;
		}
	}

	/// <summary>
	/// Stops visibility work and any pending sprite apply, asks ImageDownloader to drop the
	/// callback registered under appStoreID, then deactivates the object, which runs OnDisable.
	/// </summary>
	public void CleanUp()
	{
		if(Debug.isDebugBuild && debugEnable) { Debug.Log (gameObject.name + " CleanUp: : appStoreID: " + appStoreID); }
		updateCell = false;
		needToApplyLoadedImage = false;

		ImageDownloader.Instance.RemoveHandlerCallBack(appStoreID);

		gameObject.SetActive(false);
	}

	public void SetParent(RectTransform parentRT)
	{
		if(Debug.isDebugBuild && debugEnable) { Debug.Log (gameObject.name + " SetParent: "); }
		// Setup runs first because rt is assigned there.
		Setup();
		
		rt.SetParent(parentRT);
		// Transform.SetParent keeps the world transform by default, which can leave a non-unit
		// local scale under a scaled parent, so the scale is reset to one.
		rt.localScale = Vector3.one;
	}

	public void SetImageWidth(float width)
	{
		if(Debug.isDebugBuild && debugEnable) { Debug.Log (gameObject.name + " SetImageWidth: "); }
		Setup();
		
		// Changes only the width; the image keeps its current rect height.
		imgRT.sizeDelta = new Vector2 (width, imgRT.rect.height);
	}

	public void SetAppStoreID (string appStoreID) 
	{
		if(Debug.isDebugBuild && debugEnable) { Debug.Log (gameObject.name + " SetAppStoreID: " + appStoreID); }
		this.appStoreID = appStoreID;
		// Recomputes the button state right away with the new id, through the same path the IAP
		// price event uses.
		HandleEvent_ProductPriceUpdate();
	}

	public void SetTitle (string title)
	{
		if(titleText != null)
		{
			titleText.text = title;
		}
	}

	/// <summary>
	/// Default polling: every 0.5 seconds, with one progress display straight away.
	/// </summary>
	public void UpdateDownloadProgress()
	{
		UpdateDownloadProgress(DOWNLOAD_PERCENTAGE_REFRESH_RATE, true);
	}

	/// <summary>
	/// Main refresh, also run on edit mode changes. In edit mode a downloaded book shows editMode,
	/// a downloading one only recolours the button, and any other gets availableToDownload with a
	/// last argument that is always true here, since bookData.isDownloaded is false on that path.
	/// Outside edit mode it needs no Error state and a non-empty zipURL, otherwise the button is
	/// set to error while currentCellState keeps its value.
	/// </summary>
	public void UpdateState()
	{
		isEditing = ShopController.instance.IsDownloadedBookScreenAndInEditMode();

		isDownloaded = bookData.isDownloaded || BookDownloadManager.Instance.IsBookDownloaded(bookData.zipURL);
		isDownloading = !isDownloaded;
		if(!isDownloaded)
		{
			isDownloading = BookDownloadManager.Instance.IsDownloadingBook(bookData);
		}
		// Copies the result into the record only from false to true; a record that says downloaded
		// is never cleared here.
		if(!bookData.isDownloaded) { bookData.isDownloaded = isDownloaded; }

		isMyBooksScreen = ShopController.instance.IsDownloadedBookScreen();

		// Unity's overloaded equality reports a destroyed component as null, so the method stops
		// before touching the UI of a destroyed cell.
		if(this == null) { return; }

		if(buttonDelete != null) { buttonDelete.interactable = isEditing; }

		if(buttonControl == null) { buttonControl = GetComponentInChildren<BookCellButtonControl>(); }

		if(isEditing)
		{
			if(buttonControl != null)
			{
				if(isDownloaded)
				{
					currentCellState = buttonControl.UpdateState(ProductIDState.editMode, appStoreID, bookData.IsCollection(), false);
				}
				else if(isDownloading)
				{
					if(buttonControl != null) { buttonControl.SetButtonDownloadColour(true); }
				}
				else
				{
					currentCellState = buttonControl.UpdateState(ProductIDState.availableToDownload, appStoreID, bookData.IsCollection(), !bookData.isDownloaded);
				}
			}
		}
		else if(currentCellState != CellButtonState.Error && bookData != null && !string.IsNullOrEmpty(bookData.zipURL))
		{
			if(IAPManager.Instance != null)
			{
				if(isDownloaded)
				{
					if(buttonControl != null)
					{
						currentCellState = buttonControl.UpdateState(ProductIDState.downloaded, appStoreID, bookData.IsCollection(), false);
					}
				}
				else if(isMyBooksScreen)
				{
					if(!isDownloading)
					{
						if(buttonControl != null)
						{
							currentCellState = buttonControl.UpdateState(ProductIDState.availableToDownload, appStoreID, bookData.IsCollection(), false);
						}
					}
					else if(buttonControl != null)
					{
						buttonControl.SetButtonDownloadColour(false);
					}
				}
				else
				{
					// Shop screen: an acquired or free book is offered for download; only
					// otherwise is the IAP status used.
					isAcquired = BookDownloadManager.Instance.IsPurchasedOrAcquired(appStoreID);
					isFree = AmazonRDSManager.Instance.IsProductFree(appStoreID);

					if(isDownloading)
					{
						if(buttonControl != null) { buttonControl.SetButtonDownloadColour(false); }
					}
					else if(isAcquired || isFree)
					{
						if(buttonControl != null)
						{
							currentCellState = buttonControl.UpdateState(ProductIDState.availableToDownload, appStoreID, bookData.IsCollection(), false);
						}
					}
					else
					{
						ProductIDState status = IAPManager.Instance.GetStatus(appStoreID);
						if(buttonControl != null)
						{
							currentCellState = buttonControl.UpdateState(status, appStoreID, bookData.IsCollection(), false);
						}
					}
				}
			}
		}
		else if(buttonControl != null)
		{
			buttonControl.UpdateState(ProductIDState.error, bookData.appStoreID, bookData.IsCollection(), false);
		}

		// A download found running moves the cell into Downloading and subscribes to completion
		// once, on that transition only; polling then starts, which does nothing if a loop is
		// already running.
		if(currentCellState != CellButtonState.None && isDownloading)
		{
			if(currentCellState != CellButtonState.Downloading)
			{
				currentCellState = CellButtonState.Downloading;
				BookDownloadManager.Instance.OnBookDownloaded += OnBookDownloaded;
			}

			UpdateDownloadProgress(DOWNLOAD_PERCENTAGE_REFRESH_RATE, true);
		}
	}

	#region Control Functions

	/// <summary>
	/// Unity calls this whenever the cell's rect changes size. After Setup, refreshes run at most
	/// every half second: a change at Time 10.2 sets the next allowed refresh to after 10.7.
	/// </summary>
	void OnRectTransformDimensionsChange ()
	{
		if(initialised == false) { return; }

		if(timeBeforeNextRefresh < Time.time)
		{
			if(Debug.isDebugBuild && debugEnable) { Debug.Log (gameObject.name + " : OnRectTransformDimensionsChange: "); }
			timeBeforeNextRefresh = Time.time + TIME_BETWEEN_REFRESHES;
			
			RefreshCellDimensions();
		}
	}

	/// <summary>
	/// Puts the button back to availableToDownload, with true as the last argument, before asking
	/// the downloaded-books screen to delete the book; the cast assumes GetShopScreen returns that
	/// screen type.
	/// </summary>
	void OnConfirmDeleteBook()
	{
		if (Debug.isDebugBuild) { Debug.Log (gameObject.name + " OnConfirmDeleteBook: "); }

		DownloadedBooksScreen downloadedBooksScreen = (DownloadedBooksScreen)ShopController.instance.GetShopScreen(ShopScreenType.DownloadedBooks);
		currentCellState = buttonControl.UpdateState(ProductIDState.availableToDownload, appStoreID, bookData.IsCollection(), true);
		downloadedBooksScreen.DeleteBook(appStoreID);
	}

	/// <summary>
	/// Opens the delete confirmation only when none is pending from this cell, the downloaded-books
	/// screen is in edit mode, and the book is downloaded. The answer arrives later through
	/// HandleEvent_DialogConfirmed or HandleEvent_DialogCancelled, which clear the overlay turned
	/// on here.
	/// </summary>
	void OnButtonDeleteTap()
	{
		bool isDownloaded = bookData.isDownloaded || BookDownloadManager.Instance.IsBookDownloaded (bookData.zipURL);
		if(!bookData.isDownloaded) { bookData.isDownloaded = isDownloaded; }

		if (Debug.isDebugBuild) { Debug.Log (gameObject.name + " : OnButtonDeleteTap: B"); } 
		if (Debug.isDebugBuild) { Debug.Log (gameObject.name + " : OnButtonDeleteTap: B: deleteBookRequested: " + deleteBookRequested); } 
		if (Debug.isDebugBuild) { Debug.Log (gameObject.name + " : OnButtonDeleteTap: B:  bookData.isDownloaded: " + bookData.isDownloaded); } 

		if(deleteBookRequested == false && ShopController.instance.IsDownloadedBookScreenAndInEditMode() && bookData.isDownloaded == true)
		{
			deleteBookRequested = true;
			
			if(ShopController.instance != null)
			{
				ShopController.instance.ShowDarkenBlockingOverlay(true);
			}
			
			string msgConfirmDialog = string.Empty;
			// A missing title is looked up from the download manager and stored in the record; if
			// it is still empty a generic prompt is used, otherwise the message is the translated
			// delete label, the translated question mark, a newline and the bracketed title.
			if(string.IsNullOrEmpty(bookData.title))
			{
				bookData.title = BookDownloadManager.Instance.GetBookTitle(bookData.appStoreID);
			}

			if(string.IsNullOrEmpty(bookData.title))
			{
				msgConfirmDialog = TranslationManager.GetTranslation("Text/MsgDeletePrompt", false);
			}
			else
			{
				msgConfirmDialog = TranslationManager.GetTranslation("Button/ButtonDelete", false) + " " + TranslationManager.GetTranslation("Text/MsgQuestionMark", false) + "\n[ " + bookData.title + " ]";
			}

			NativeDialogs.ShowDialogConfirm(TranslationManager.GetTranslation("Text/TitleDeleteItem", false), msgConfirmDialog, TranslationManager.GetTranslation("Text/MsgConfirm", false), TranslationManager.GetTranslation("Text/MsgCancel", false));
		}
	}

	/// <summary>
	/// Lowercases appStoreID in place before the cache lookup, and opens the product page with the
	/// cached record rather than bookData.
	/// </summary>
	private void OnProductTap()
	{
		if (Debug.isDebugBuild) { Debug.Log (gameObject.name + "BookCell: OnProductTap: " + appStoreID); } 
		
		if(!string.IsNullOrEmpty(appStoreID))
		{
			appStoreID = appStoreID.ToLower();
			BookShopData bookShopData = AmazonRDSManager.Instance.GetBookDataByAppStoreIDFromCache(appStoreID);
			
			if(bookShopData != null)
			{
				if (Debug.isDebugBuild) { Debug.Log (gameObject.name + ": BookCell: GetBookDataByAppStoreIDFromCache: " + bookShopData.bookID + " , " + bookShopData.appStoreID); } 
				
				ShopController.instance.GotoProduct (bookShopData);
			}
			else
			{
				Debug.LogWarning (gameObject.name + " : BookCell: bookData NULL !!! ");
			}
		}
		else
		{
			Debug.LogWarning (gameObject.name + " : BookCell: appStoreID NULL !!! ");
		}
	}

	/// <summary>
	/// Ignored without an id or while books are being deleted. On the downloaded-books screen a
	/// book whose zip is present plays the tap sound and opens through DownloadedBooksScreen, and
	/// any other is passed to OnBookButtonTap; on shop screens it opens the product page when
	/// online.
	/// </summary>
	public void OnCellTap()
	{
		if(Debug.isDebugBuild) { Debug.Log (gameObject.name + " : OnCellTap: "); }

		if(!string.IsNullOrEmpty(appStoreID) && !ShopController.instance.IsDeletingBooks)
		{
			if (Debug.isDebugBuild) { if(Debug.isDebugBuild && debugEnable) { Debug.Log (gameObject.name + " : OnCellTap: A - appStoreID: " + appStoreID); } }

			if (Debug.isDebugBuild) { if(Debug.isDebugBuild && debugEnable) { if(bookData != null) { Debug.Log (gameObject.name + " : OnCellTap: bookData.appStoreID: " + bookData.appStoreID); }  } } 
			
			if(currentCellState != CellButtonState.Error)
			{
				// MyBooks section
				if(ShopController.instance.IsDownloadedBookScreen())
				{
					if(BookDownloadManager.Instance.IsBookDownloaded(bookData.zipURL))
					{
						SoundManager.instance.PlaySfx(SoundManager.SoundEffect.Tap);

						if(ShopController.instance.IsDeletingBooks)
						{
							OnButtonDeleteTap();
						}
						else
						{
							DownloadedBooksScreen.Instance.BookTapped(appStoreID, bookData.IsCollection());
						}
					}
					else
					{
						if(Debug.isDebugBuild) { Debug.LogWarning (gameObject.name + " : OnCellTap: Pass ACTION to OnBookButtonTap() for appStoreID: " + appStoreID); } 
						
						if(!ShopController.instance.IsDeletingBooks)
						{
							OnBookButtonTap();
						}
					}
				}
				else // from cell overlay
				{
					if(ServerUtils.IsConnectedToInternet())
					{
						if(Debug.isDebugBuild && debugEnable) { Debug.Log (gameObject.name + " : OnCellTap: B - appStoreID: " + appStoreID); } 
						
						OnProductTap();
					}
					else
					{
						NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgInternetConnectionRequired", false));
					}
				}
			}
			else
			{
				NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgBookDownloadError", false));						
			}
		}
	}

	/// <summary>
	/// Recomputes the download flags, which the Downloading case uses, then routes to delete in
	/// edit mode or acts on currentCellState.
	/// </summary>
	public void OnBookButtonTap ()
	{
		isDownloaded = bookData.isDownloaded || BookDownloadManager.Instance.IsBookDownloaded(bookData.zipURL);
		isDownloading = !isDownloaded;
		if(!isDownloaded)
		{
			isDownloading = BookDownloadManager.Instance.IsDownloadingBook(bookData);
		}

		if (Debug.isDebugBuild) { Debug.Log (gameObject.name + " : OnBookButtonTap:"); }
		if (Debug.isDebugBuild && bookData != null) { Debug.Log (gameObject.name + " : OnBookButtonTap:" + bookData.appStoreID); }

		// MyBooks section
		if(ShopController.instance.IsDownloadedBookScreenAndInEditMode())
		{
			OnButtonDeleteTap();
		}
		else
		{
			if (Debug.isDebugBuild) { Debug.Log (gameObject.name + " : OnBookButtonTap: " + currentCellState.ToString()); }

			switch(currentCellState)
			{
				case CellButtonState.SubscriptionExpired:
					ShopController.instance.GotoAccount();
					break;
				
				// Needs a login under the subscription model and a connection. A single book moves
				// to Downloading, starts its download with true and starts polling; a collection
				// is not downloaded and moves to View, so the next tap opens My Books.
				case CellButtonState.AvailableToDownload:
					if(bookData != null)
					{
						if(AppBranding.isSubscriptionModel && UserEntityManager.Instance.IsUserLoggedIn() == false)
						{
							NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgLoginRequired", false));
						}
						else
						{
							if(ServerUtils.IsConnectedToInternet())
							{
								currentCellState = CellButtonState.Downloading;
								BookDownloadManager.Instance.OnBookDownloaded += OnBookDownloaded;
								
								if(bookData.IsCollection() == false)
								{
									if(Debug.isDebugBuild) { Debug.Log (gameObject.name + " : OnBookButtonTap: single product: "); }
	
									BookDownloadManager.Instance.DownloadBook (bookData, true);				
									
									UpdateDownloadProgress();
								}
								else
								{
									if(Debug.isDebugBuild) { Debug.Log (gameObject.name + " : OnBookButtonTap: collection: "); }
									currentCellState = CellButtonState.View;
								}
							}
							else
							{
								NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgInternetConnectionRequired", false));
							}
						}
					}
					break;
				
				// A collection in View opens My Books; a single book in View falls back to
				// AvailableToDownload, so the next tap downloads it.
				case CellButtonState.View:
					if(bookData != null)
					{
						if(Debug.isDebugBuild) { Debug.Log (gameObject.name + ": OnBookButtonTap: CellButtonState.View: "); }

						if(ServerUtils.IsConnectedToInternet())
						{
							if(bookData.IsCollection() == true)
							{
								if(Debug.isDebugBuild) { Debug.Log (gameObject.name + " : OnBookButtonTap: collection: "); }
								
								ShopController.instance.GotoMyBooks();
							}
							else
							{
								// weird case but put in anyway
								currentCellState = CellButtonState.AvailableToDownload;
							}
						}
						else
						{
							NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgInternetConnectionRequired", false));
						}

					}
					break;
			
				// Opens the book by appStoreID unless the subscription model requires a login that
				// is missing.
				case CellButtonState.Downloaded:
				if(AppBranding.isSubscriptionModel && UserEntityManager.Instance.IsUserLoggedIn() == false)
				{
					// show login message
					NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgLoginRequired", false));
				}
				else
				{
					AppManager.instance.GotoBook (appStoreID);
				}

					break;
				
				// Purchases go through IAP only outside the subscription model; under it the cell
				// falls back to AvailableToDownload.
				case CellButtonState.AvailableToBuy:
					if (Debug.isDebugBuild) { Debug.Log (gameObject.name + ": OnBookButtonTap: CellButtonState.AvailableToBuy: "); }

					if(AppBranding.isSubscriptionModel == false)
					{
						if(ServerUtils.IsConnectedToInternet())
						{
							if(IAPManager.Instance != null)
							{
								IAPManager.Instance.PurchaseProductID(appStoreID, bookData.bookType, bookData.title);
							}
							else if (Debug.isDebugBuild)
							{
								Debug.Log (gameObject.name + ": OnBookButtonTap: IAPManager.Instance NULL "); 
							}
						}
						else
						{
							NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgInternetConnectionRequired", false));
						}
					}
					else
					{
						if (Debug.isDebugBuild) { Debug.LogError (gameObject.name + ": ButtonTapped: CellButtonState.AvailableToBuy: invalid for SUBSCRIPTION MODEL!"); }
						currentCellState = CellButtonState.AvailableToDownload;
					}

					break;
			
				case CellButtonState.Error:
					NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgBookDownloadError", false));					
					
					break;
			
				case CellButtonState.StoreUnavailable:
					NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgDownloadNotAvailable", false));
					
					break;
			
				// Tapping a downloading single book calls DownloadBook again, with false, while
				// its zip is not yet present; a collection moves to View.
				case CellButtonState.Downloading:
					if(bookData != null)
					{
						if(AppBranding.isSubscriptionModel && UserEntityManager.Instance.IsUserLoggedIn() == false)
						{
							// show login message
							NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgLoginRequired", false));
						}
						else
						{
							if(ServerUtils.IsConnectedToInternet())
							{
								if(bookData.IsCollection() == false)
								{
									if(Debug.isDebugBuild) { Debug.Log (gameObject.name + " : OnBookButtonTap: single product: "); }
									
									if(!isDownloaded)
									{
										BookDownloadManager.Instance.DownloadBook (bookData, false);				
									}
								}
								else
								{
									if(Debug.isDebugBuild) { Debug.Log (gameObject.name + " : OnBookButtonTap: collection: "); }
									currentCellState = CellButtonState.View;
								}
							}
							else
							{
								NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgInternetConnectionRequired", false));
							}
						}
					}
					break;
			}
		}
	}

	/// <summary>
	/// Runs on every IAP product change and from SetAppStoreID. Unlike UpdateState it ignores edit
	/// mode and bookData.isDownloaded, and it treats the My Books screen like an owned book. The
	/// order is downloaded, downloading, acquired or free or My Books, then IAP status; without
	/// IAPManager the button shows storeUnavailable.
	/// </summary>
	public void HandleEvent_ProductPriceUpdate()
	{
		if(Debug.isDebugBuild && debugEnable) { Debug.Log ("BookCell: HandleEvent_ProductPriceUpdate: "); }
		
		if(buttonControl != null)
		{
			isDownloaded = BookDownloadManager.Instance.IsBookDownloaded(bookData.zipURL);
			isDownloading = !isDownloaded;
			if(!isDownloaded)
			{
				isDownloading = BookDownloadManager.Instance.IsDownloadingBook(bookData);
			}
			isMyBooksScreen = ShopController.instance.IsDownloadedBookScreen();

			isFree = AmazonRDSManager.Instance.IsProductFree(bookData.appStoreID);
			isAcquired = BookDownloadManager.Instance.IsPurchasedOrAcquired(bookData.appStoreID);

			if(Debug.isDebugBuild && debugEnable) { Debug.Log ("BookCell: HandleEvent_ProductPriceUpdate: " + bookData.appStoreID + " ,isDownloading: " + isDownloading); }

			if(isDownloaded == true)
			{
				currentCellState = buttonControl.UpdateState(ProductIDState.downloaded, bookData.appStoreID, bookData.IsCollection(), false);
			}
			else if(isDownloading == true)
			{
				if(buttonControl != null) { buttonControl.SetButtonDownloadColour(false); }
				UpdateDownloadProgress();
			}
			else if(isAcquired == true || isFree == true || isMyBooksScreen == true)
			{
				currentCellState = buttonControl.UpdateState(ProductIDState.availableToDownload, bookData.appStoreID, bookData.IsCollection(), false);
			}
			else if(IAPManager.Instance != null)
			{
				ProductIDState status = IAPManager.Instance.GetStatus(appStoreID);
				
				if(Debug.isDebugBuild && debugEnable) { Debug.Log ("BookCell: HandleEvent_ProductPriceUpdate: status: " + status); }
				
				currentCellState = buttonControl.UpdateState (status, appStoreID, bookData.IsCollection(), false);
			}
			else
			{
				if(Debug.isDebugBuild) { Debug.LogError ("BookCell: HandleEvent_ProductPriceUpdate: " + bookData.appStoreID + " , IAPManager.Instance NULL "); }
				currentCellState = buttonControl.UpdateState (ProductIDState.storeUnavailable, appStoreID, bookData.IsCollection(), false);
			}
		}
	}
	
	/// <summary>
	/// Acts only when productID equals appStoreID exactly, case included. It uses the same order as
	/// HandleEvent_ProductPriceUpdate, but the last branch uses the status carried by the event
	/// instead of querying IAPManager.
	/// </summary>
	public void HandleEvent_ProductUpdated(string productID, ProductIDState status, bool success)
	{
		// only update if productID is for this book
		if (productID.Equals (appStoreID))
		{
			if (Debug.isDebugBuild) { Debug.Log ("BookCell: HandleEvent_ProductUpdated: productID: " + productID); }

			if(buttonControl != null)
			{
				// check if downloaded
				isDownloaded = BookDownloadManager.Instance.IsBookDownloaded (bookData.zipURL);
				isDownloading = !isDownloaded;
				if(!isDownloaded)
				{
					isDownloading = BookDownloadManager.Instance.IsDownloadingBook(bookData);
				}

				isAcquired = BookDownloadManager.Instance.IsPurchasedOrAcquired(bookData.appStoreID);
				isFree = AmazonRDSManager.Instance.IsProductFree(bookData.appStoreID);
				isMyBooksScreen = ShopController.instance.IsDownloadedBookScreen();

				if(isDownloaded == true)
				{
					currentCellState = buttonControl.UpdateState (ProductIDState.downloaded, bookData.appStoreID, bookData.IsCollection(), false);
				}
				else if(isDownloading == true)
				{
					if(buttonControl != null) { buttonControl.SetButtonDownloadColour(false); }
					UpdateDownloadProgress();
				}
				else if(isAcquired == true || isFree == true || isMyBooksScreen == true)
				{
					currentCellState = buttonControl.UpdateState (ProductIDState.availableToDownload, bookData.appStoreID, bookData.IsCollection(), false);
				}
				else
				{
					currentCellState = buttonControl.UpdateState (status, appStoreID, bookData.IsCollection(), false);
				}
			}
		}
	}

	/// <summary>
	/// Zeroes only the z of the anchored position; rt must already be set by Setup.
	/// </summary>
	public void ResetZ()
	{
		rt.anchoredPosition3D = new Vector3 (rt.anchoredPosition3D.x, rt.anchoredPosition3D.y, 0);
	}

	/// <summary>
	/// Clears the flag before deleting, so a second confirm event can't delete twice, then removes
	/// the overlay that OnButtonDeleteTap showed.
	/// </summary>
	public void HandleEvent_DialogConfirmed()
	{
		if(deleteBookRequested)
		{
			deleteBookRequested = false;
			
			OnConfirmDeleteBook();
			
			if(ShopController.instance != null)
			{
				ShopController.instance.ShowDarkenBlockingOverlay(false);
			}
		}
	}

	/// <summary>
	/// Cancelling only clears this cell's pending request and the overlay; the book is left
	/// untouched.
	/// </summary>
	public void HandleEvent_DialogCancelled()
	{
		if(deleteBookRequested)
		{
			deleteBookRequested = false;
			if(ShopController.instance != null)
			{
				ShopController.instance.ShowDarkenBlockingOverlay(false);
			}
		}
	}
	#endregion

	#region Possibly Unnecessary

	void TriggerLongPress()
	{
		if (OnLongPress != null) 
		{
			OnLongPress(appStoreID);
		}
	}

	#endregion

	#region Image Functions

	/// <summary>
	/// Takes the file name after the last '/' and the type after the last '.'. For
	/// "covers/book12.jpg" the name is "book12.jpg" and the type "jpg"; a name with no dot gives a
	/// type equal to the whole name.
	/// </summary>
	public void LoadCover (string bookStoreID, string coverPath)
	{
		coverUrl = coverPath;
		string[] breakdown = coverPath.Split('/');

		coverImageName = string.Empty;
		coverImageFileType = string.Empty;

		if(breakdown.Length > 0)
		{
			// get file name from url
			coverImageName = breakdown[breakdown.Length - 1];

			// get file extension from url
			string[] coverImageNameArray = coverImageName.Split('.');
			if(coverImageNameArray.Length > 0)
			{
				coverImageFileType = coverImageNameArray[coverImageNameArray.Length - 1];
			}
		}

		if (Debug.isDebugBuild && debugEnable) { Debug.Log (gameObject.name + " : LoadCover: coverPath: " + coverPath + " , coverImageName: " + coverImageName + " , coverImageFileType: " + coverImageFileType); }

		LoadCoverImage (bookStoreID, coverPath, coverImageFileType);
	}

	/// <summary>
	/// Starts a load only with a cover name, no load running, and an active object, because Unity
	/// can't start a coroutine on an inactive object.
	/// </summary>
	void LoadCoverImage(string bookStoreID, string coverUrl, string coverImageFileType)
	{
		if(!string.IsNullOrEmpty(coverImageName) && !imageLoading && isActiveAndEnabled)
		{
			StartCoroutine(_LoadCoverImage (bookStoreID, coverUrl, coverImageName, coverImageFileType));
		}
	}

	/// <summary>
	/// Marks the load as running and waits a frame before checking the image cache. A cached file
	/// is loaded straight away; otherwise, when online, the cover is downloaded and
	/// HandleDownloadImageComplete finishes the load and clears imageLoading.
	/// </summary>
	private IEnumerator _LoadCoverImage(string appStoreID, string coverUrl, string coverImageName, string coverImageFileType)
	{
		if(!imageLoading)
		{
			imageLoading = true;
			
			yield return null;

			string fullPathAndFilename = string.Empty;
			
			if(!ImageCacheManager.Instance.IsImageCachedOrStored(coverImageName, out fullPathAndFilename))
			{
				if(ServerUtils.IsConnectedToInternet() && !string.IsNullOrEmpty(appStoreID) && !string.IsNullOrEmpty(coverUrl) && !string.IsNullOrEmpty(coverImageFileType))
				{
					if (Debug.isDebugBuild && debugEnable) { Debug.Log (gameObject.name + "_LoadCoverImage: coverUrl: " + coverUrl); }

					// The lowercase compare makes "HTTP" and "https" count as absolute URLs; any
					// other path is resolved first through the downloaded entity's thumbnailURL,
					// then the cached collection or book record's coverURL.
					if(!coverUrl.ToLower().StartsWith("http"))
					{
						string coverUrlFound = string.Empty;
						
						DownloadedBookEntity downloadedBookEntity = BookDownloadManager.Instance.GetDownloadedBookEntity(appStoreID);
						if(downloadedBookEntity != null)
						{
							coverUrlFound = downloadedBookEntity.thumbnailURL;
						}
						
						if(string.IsNullOrEmpty(coverUrlFound))
						{
							BookShopData bookShopData = null;

							// Ids containing "_collection_" are looked up in the collection cache,
							// all others in the book cache.
							if(appStoreID.Contains("_collection_"))
							{
								bookShopData = AmazonRDSManager.Instance.GetCollectionByAppStoreIDFromCache(appStoreID);
							}
							else
							{							
								bookShopData = AmazonRDSManager.Instance.GetBookDataByAppStoreIDFromCache(appStoreID);
							}

							if(bookShopData != null)
							{									
								coverUrlFound = bookShopData.coverURL;
							}
						}
						
						// The relative path is replaced only when a URL was found; otherwise it is
						// passed to the downloader unchanged.
						if(!string.IsNullOrEmpty(coverUrlFound))
						{
							coverUrl = coverUrlFound;
						}
					}
					
					if(!string.IsNullOrEmpty(coverUrl) && !string.IsNullOrEmpty(coverImageName))
					{
						// load and cache image
						ImageDownloader.Instance.Download (coverUrl, coverImageFileType, coverImageName, HandleDownloadImageComplete);
					}
					else
					{
						imageLoading = false;
					}
				}
				else
				{
					if (Debug.isDebugBuild) { Debug.LogError (gameObject.name + "_LoadCoverImage: CONNECTION ERROR: coverUrl: " + coverUrl); }
					imageLoading = false;
				}
			}
			else if(ImageUtils.LoadImageAsSpriteFromFile(string.Empty , fullPathAndFilename, ref spriteToLoad))
			{
				// load image from cache
				ImageCacheManager.Instance.AddImageToCache(coverImageName);

				needToApplyLoadedImage = true;

				imageLoaded = true;
				imageLoading = false;
			}
		}
	}

	/// <summary>
	/// Handles the cover image downloading complete.
	/// </summary>
	/// <param name="downloadedBookEntity">Downloaded book entity.</param>
	/// <param name="success">If set to <c>true</c> success.</param>
	/// <param name="errorMsg">Error message.</param>
	/// <param name="coverImageName">Cover image name.</param>
	public void HandleDownloadImageComplete (DownloadedBookEntity downloadedBookEntity, bool success, string errorMsg, string coverImageName)
	{
		// Unity throws when gameObject is read on a destroyed component, so the catch returns for
		// a destroyed cell; an inactive cell also returns, leaving the flags that OnDisable
		// already reset.
		try
		{
			if ( ( gameObject ) && (!isActiveAndEnabled) ) 
			{ 
				return; 
			}
		}
		catch
		{
			return;
		}

		if (success == true)
		{
			// The downloader wrote the image under coverImageName in the "TempCache" folder, so
			// the sprite is read back from there.
			string fullPathAndFilename = FileUtils.GetFullPathToFile("TempCache",  coverImageName);
			if(ImageUtils.LoadImageAsSpriteFromFile(string.Empty, fullPathAndFilename, ref spriteToLoad))
			{
				ImageCacheManager.Instance.AddImageToCache(coverImageName);
				needToApplyLoadedImage = true;

				imageLoaded = true;
			}

			// Starts the one-second grace period on any successful download, even when the file
			// could not be turned into a sprite.
			timeBeforeAllowingUnload = Time.time + 1.0f;
		}
		else
		{
			if (Debug.isDebugBuild) { Debug.LogError (gameObject.name + "HandleDownloadImageComplete: ERROR: " + errorMsg + " : " + coverUrl); }
		}

		imageLoading = false;
	}

	/// <summary>
	/// Loads synchronously inside the coroutine: the sprite is shown at once, and LateUpdate still
	/// runs through needToApplyLoadedImage to resize it.
	/// </summary>
	private IEnumerator _LoadThumbnailImageFromPath(string fullPathAndFilename)
	{
		if(!imageLoading)
		{
			imageLoading = true;

			if(ImageUtils.LoadImageAsSpriteFromFile(string.Empty, fullPathAndFilename, ref spriteToLoad))
			{
				img.sprite = spriteToLoad;
				SetImageAlpha(1.0f);

				ImageCacheManager.Instance.AddImageToCache(coverImageName);

				if(Debug.isDebugBuild && debugEnable) { Debug.Log (gameObject.name + " : _LoadThumbnailImageFromPath: Cached image loaded"); }

				needToApplyLoadedImage = true;

				imageLoaded = true;

				timeBeforeAllowingUnload = Time.time + 1.0f;

				imageLoading = false;
			}
			else
			{
				if (Debug.isDebugBuild) { Debug.LogError (gameObject.name + " : _LoadThumbnailImageFromPath: STORED IMAGE DOES NOT EXIST: " + fullPathAndFilename); }
				imageLoading = false;
			}
	
			yield return null;
		}
		else
		{
			if (Debug.isDebugBuild) { Debug.LogError (gameObject.name + "_LoadThumbnailImageFromPath: imageLoading FALSE "); }		
		}
	}

	/// <summary>
	/// Clears img before destroying the sprite it points at, hides the empty image with alpha 0,
	/// and clears imageLoaded so Update reloads when the cell returns to the band.
	/// </summary>
	void UnloadSprite ()
	{
		img.sprite = null;

		if(spriteToLoad != null)
		{
			Destroy (spriteToLoad);
			spriteToLoad = null;
		}

		SetImageAlpha(0);

		imageLoaded = false;
	}

	/// <summary>
	/// Graphic.color returns a copy of the Color struct, so the alpha is set on a copy and written
	/// back.
	/// </summary>
	void SetImageAlpha(float alpha)
	{
		Color imgColor = img.color;
		imgColor.a = alpha;
		img.color = imgColor;
	}

	#endregion

	#region Show Download Progress

	/// <summary>
	/// Downloads of other books are ignored. For this book the handler unsubscribes, sets Error on
	/// failure and Downloaded otherwise, and then UpdateState refreshes the button; an Error state
	/// also shows the download error message.
	/// </summary>
	void OnBookDownloaded(DownloadedStatusType status, string bookUrl)
	{
		// only bother if downloading
		if(bookData == null || !bookUrl.Equals(bookData.zipURL)) { return; }

		BookDownloadManager.Instance.OnBookDownloaded -= OnBookDownloaded;

		if(status == DownloadedStatusType.failed)
		{
			if(Debug.isDebugBuild && debugEnable) { Debug.LogError (gameObject.name + " : OnBookDownloaded: CellButtonState.Error"); }
			
			currentCellState = CellButtonState.Error;
		}
		else
		{
			currentCellState = CellButtonState.Downloaded;
		}

		if(string.IsNullOrEmpty(bookUrl) || bookData.zipURL.Contains(bookUrl))
		{
			UpdateState();

			if(currentCellState == CellButtonState.Error )
			{
				NativeDialogs.ShowMessage(TranslationManager.GetTranslation("Text/MsgBookDownloadError", false));	
			}
		}
	}
	
	/// <summary>
	/// Updates download progress: sets a delay for next poll and an optional immediate update
	/// </summary>
	/// <param name="delay">Delay.</param>
	/// <param name="showImmediate">If set to <c>true</c> show immediate.</param>
	void UpdateDownloadProgress(float delay, bool showImmediate = false)
	{
		if(!updatingDownloadProgress && this != null && isActiveAndEnabled)
		{
			StartCoroutine(PollUpdateDownloadProgress(delay, showImmediate));
		}
	}

	/// <summary>
	/// Shows progress once on request, then loops while the book is downloading: it waits the
	/// delay, shows progress and checks again. With a 0.5 delay the button updates twice a second.
	/// The loop ends when the download ends or when OnDisable, a pause or a focus loss clears
	/// updatingDownloadProgress.
	/// </summary>
	IEnumerator PollUpdateDownloadProgress(float delay, bool showImmediate)
	{
		progressDelay = delay;

		if(showImmediate == true)
		{
			ShowDownloadProgress();
		}

		if(!updatingDownloadProgress)
		{
			updatingDownloadProgress = true;

			if(bookData != null)
			{
				yield return new WaitForSeconds (progressDelay);
				
				bool isDownloaded = BookDownloadManager.Instance.IsBookDownloaded(bookData.zipURL);
				bool isDownloading = !isDownloaded;
				if(!isDownloaded)
				{
					isDownloading = BookDownloadManager.Instance.IsDownloadingBook(bookData);
				}

				while(updatingDownloadProgress == true && isDownloading == true)
				{
					ShowDownloadProgress();

					yield return new WaitForSeconds (progressDelay);

					isDownloaded = BookDownloadManager.Instance.IsBookDownloaded(bookData.zipURL);
					isDownloading = !isDownloaded;
					if(!isDownloaded)
					{
						isDownloading = BookDownloadManager.Instance.IsDownloadingBook(bookData);
					}
				}
			}
			
			updatingDownloadProgress = false;
		}
	}

	/// <summary>
	/// Puts the button into the waiting look, then asks the manager for an integer percentage and
	/// whether to show it. A value of 37 shows "37%"; 0 shows the translated waiting label.
	/// </summary>
	bool ShowDownloadProgress()
	{
		bool showProgress = true;
		if(Debug.isDebugBuild && debugEnable) { Debug.Log (gameObject.name + " : ShowDownloadProgress: "); }

		buttonControl.SetButtonWaiting (ShopController.instance.IsDeletingBooks);

		int downloadProgress = BookDownloadManager.Instance.GetDownloadProgressAsInteger(bookData, out showProgress);
		if(showProgress == true && buttonControl != null)
		{
			buttonControl.SetButtonDownloadColour(ShopController.instance.IsDownloadedBookScreenAndInEditMode());
			
			if(downloadProgress > 0)
			{
				buttonControl.SetButtonText(downloadProgress.ToString() + "%");
			}
			else
			{
				buttonControl.SetButtonText (TranslationManager.GetTranslation ("Button/ButtonWaiting", true));
			}
		}

		return showProgress;
	}

	#endregion

	#region Updated Cell Functions

	/// <summary>
	/// Undoes OnEnable's subscriptions, cancels any pending delete and its overlay, and resets
	/// every image and polling flag so a reused cell starts clean. Unity stops the cell's
	/// coroutines on deactivation, so clearing updatingDownloadProgress here lets a new poll start
	/// on re-enable.
	/// </summary>
	void OnDisable()
	{
		if(IAPManager.Instance != null)
		{
			IAPManager.Instance.OnAllProductsChanged -= HandleEvent_ProductPriceUpdate;
			IAPManager.Instance.OnProductChanged -= HandleEvent_ProductUpdated;
		}

		if(ShopController.instance != null)
		{
			ShopController.instance.OnEditModeChanged -= UpdateState;
		}

		if(BookDownloadManager.Instance != null)
		{
			BookDownloadManager.Instance.OnBookDownloaded -= OnBookDownloaded;
		}

		deleteBookRequested = false;
		if(ShopController.instance != null)
		{
			ShopController.instance.ShowDarkenBlockingOverlay(false);
		}
		NativeDialogs.Event_DialogConfirmed -= HandleEvent_DialogConfirmed;
		NativeDialogs.Event_DialogCancelled -= HandleEvent_DialogCancelled;

		ImageDownloader.Instance.RemoveHandlerCallBack(appStoreID);

		isDownloadedBook = false;
		fullPathToThumbnail = string.Empty;
		
		updateCell = false;
		
		imageLoaded = false;
		imageLoading = false;
		
		needToApplyLoadedImage = false;

		updatingDownloadProgress = false;

		UnloadSprite ();
	}
	
	/// <summary>
	/// Stops coroutines first so no load or poll resumes on a destroyed cell, then releases the
	/// sprite.
	/// </summary>
	void OnDestroy()
	{
		StopAllCoroutines();

		if(ImageDownloader.Instance != null)
		{
			ImageDownloader.Instance.RemoveHandlerCallBack(appStoreID);
		}

		needToApplyLoadedImage = false;
		updateCell = false;
		
		buttonControl = null;
		
		UnloadSprite ();
	}

	/// <summary>
	/// Losing focus counts as a suspend: polling stops at its next check and Update idles;
	/// regaining focus restarts through RestartAfterSuspend.
	/// </summary>
	void OnApplicationFocus(bool hasFocus)
	{
		appSuspended = !hasFocus;
	
		if(appSuspended)
		{
			updatingDownloadProgress = false;
		}
		else
		{
			RestartAfterSuspend();
		}
	}
	
	/// <summary>
	/// Pause and resume are handled the same way as focus loss and gain.
	/// </summary>
	void OnApplicationPause(bool appPaused)
	{
		appSuspended = appPaused;
		
		if(appSuspended)
		{
			updatingDownloadProgress = false;
		}
		else
		{
			RestartAfterSuspend();
		}
	}

	void OnApplicationQuit()
	{
		updatingDownloadProgress = false;

		StopAllCoroutines();
		
		if(IAPManager.Instance != null)
		{
			IAPManager.Instance.OnAllProductsChanged -= HandleEvent_ProductPriceUpdate;
			IAPManager.Instance.OnProductChanged -= HandleEvent_ProductUpdated;
		}

		if(ShopController.instance != null)
		{
			ShopController.instance.OnEditModeChanged -= UpdateState;
		}

		if(BookDownloadManager.Instance != null)
		{
			BookDownloadManager.Instance.OnBookDownloaded -= OnBookDownloaded;
		}
	}

	/// <summary>
	/// A cell counts as out of view when its top lies below the band or its bottom above it. With a
	/// band of -880 to 880, a top y of -900 is out, and the sprite is unloaded once the grace
	/// period has passed. A cell in view with no image and no load running starts one from the
	/// local file or from the web.
	/// </summary>
	void Update()
	{
		// if screen has been suspended (device asleep) ignore update
		if(appSuspended == true) { return; }

		if(updateCell)
		{
			// get main on screen positions
			topLeftPos = UIUtils.WorldToScreenPoint(topLeftMarker.transform.TransformPoint(Vector3.zero));
			bottomRightPos = UIUtils.WorldToScreenPoint(bottomRightMarker.transform.TransformPoint(Vector3.zero));
			centrePos = UIUtils.WorldToScreenPoint(thisTransform.TransformPoint(Vector3.zero));
		
			// store scaler value on screen positions
			currentTopYPos = (int)(topLeftPos.y * UIUtils.canvasScaler.scaleFactor);
			currentBottomYPos = (int)(bottomRightPos.y * UIUtils.canvasScaler.scaleFactor);
			currentCentrePos = (int)(centrePos.y * UIUtils.canvasScaler.scaleFactor);

			// get details from PanelTop singelton
			panelCentrePos = PanelTop.Instance.GetPanelTopPosition();

			maxScreenHeight = Mathf.RoundToInt(panelCentrePos.y * 1.1f);
			minScreenHeight = Mathf.RoundToInt(-panelCentrePos.y * 1.1f);

			// check cell positions on screen and handle image loading and unloading
			if(currentTopYPos < minScreenHeight || currentBottomYPos > maxScreenHeight)
			{
				if(imageLoaded && timeBeforeAllowingUnload < Time.time)
				{
					UnloadSprite ();
				}
			}
			else
			{
				if(!imageLoaded && !imageLoading)
				{
					if(isDownloadedBook == true)
					{
						// show downloaded book from local file
						LoadThumbnailFromPath(fullPathToThumbnail);
					}
					else
					{
						// show image from web
						LoadCoverImage (appStoreID, coverUrl, coverImageFileType);
					}
				}
			}
		}
	}

	/// <summary>
	/// Applies the sprite in LateUpdate, after Update's visibility pass; it is skipped while
	/// ShopController.instance is absent and retried on later frames.
	/// </summary>
	void LateUpdate () 
	{
		if(needToApplyLoadedImage && ShopController.instance != null)
		{
			img.sprite = spriteToLoad;
			SetImageAlpha(1.0f);
			UpdateImageSize();
			
			needToApplyLoadedImage = false;
		}
	}
	
	#endregion

	#region Polling Functions

	/// <summary>
	/// Recomputes the download flags (both false without a record) and clears the image flags, so
	/// Update loads the cover again when the cell is visible; polling restarts only for a book
	/// still downloading.
	/// </summary>
	void RestartAfterSuspend()
	{
		if(bookData != null)
		{
			isDownloaded = bookData.isDownloaded || BookDownloadManager.Instance.IsBookDownloaded(bookData.zipURL);
			isDownloading = !isDownloaded;
			if(!isDownloaded)
			{
				isDownloading = BookDownloadManager.Instance.IsDownloadingBook(bookData);
			}
		}
		else
		{
			isDownloaded = false;
			isDownloading = false;
		}

		imageLoaded = false;
		imageLoading = false;
		
		if(isDownloading == true)
		{
			UpdateDownloadProgress();
		}
	}

	/// <summary>
	/// Turns off Update work, yields once (in Unity a yielded bool only waits a frame), then
	/// deactivates the object; cleaningUp stops a second run from overlapping.
	/// </summary>
	IEnumerator PollCleanUp()
	{
		if(!cleaningUp)
		{
			cleaningUp = true;
		
			// prevent further Update function calls
			updateCell = false;
		
			// poll to see if any actions must be completed before disabling cell
			yield return imageLoading;
		
			cleaningUp = false;
			gameObject.SetActive(false);
		}
	}

	#endregion

	#region Helper Functions

	/// <summary>
	/// Half alpha for a book that was deleted and is not downloaded, on the downloaded-books
	/// screen; full alpha otherwise.
	/// </summary>
	float GetImageAlpha()
	{
		return (ShopController.instance.IsDownloadedBookScreen() && bookData.isDownloaded == false && bookData.wasDeleted == true) ? 0.50f : 1.0f;
	}

	[SerializeField]float spriteWidthOverHeightRatio;
	[SerializeField]float spriteHeightOverWidthRatio;

	[SerializeField]float imgWidth;
	[SerializeField]float imgHeight;
	
	[SerializeField]Vector2 originalImageSize;

	/// <summary>
	/// Fits the image's current rect into 400 by 450, keeping its aspect. A 300 by 600 rect gives
	/// ratio 0.5, so 450 high and 225 wide. An 800 by 400 rect gives 900 wide at full height, which
	/// is too wide, so it becomes 400 wide and 200 high.
	/// </summary>
	public void UpdateImageSize()
	{
		if(imageLoaded == true)
		{
			// get image's original size from RectTransform
			originalImageSize = img.rectTransform.rect.size;
			imgWidth = img.rectTransform.rect.size.x;
			
			// get ratio
			spriteWidthOverHeightRatio = originalImageSize.x / originalImageSize.y;
			
			// set image size based on height
			imgHeight = MAX_IMAGE_HEIGHT;
			imgWidth = MAX_IMAGE_HEIGHT * spriteWidthOverHeightRatio;
			
			// check to see if width exceeds width and force to use width to set image size
			if(imgWidth > MAX_IMAGE_WIDTH)
			{
				spriteHeightOverWidthRatio = originalImageSize.y / originalImageSize.x;
				
				imgWidth = MAX_IMAGE_WIDTH;
				imgHeight = MAX_IMAGE_WIDTH * spriteHeightOverWidthRatio;
			}
			
			// force image to size
			if(imgRT == null && img != null) { imgRT = img.GetComponent<RectTransform>(); }
			if(imgRT != null) { imgRT.sizeDelta = new Vector2 (imgWidth, imgHeight); }
		}
	}
	#endregion
}
