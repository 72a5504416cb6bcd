/*
 * Runs a page reader for one book at a time as a scene singleton. Three page controllers and three
 * comic-panel controllers take the Prev, Current and Next roles through index arrays, and those
 * arrays rotate after each swipe. LoadBook slides the page container in and asks DataManager to
 * open the book. It then loads the current spread, and fills the neighbouring controllers once the
 * menu button appears. Input arrives as ReaderInteractionController events: the drag direction is
 * stored first, and the move-complete handlers read it to step indexes, refill the controller
 * moving to the far side and rotate roles. Double taps on a comic open or close a zoomed panel,
 * single taps play or select sound hotspots, and rotation or resume rebuilds the view from
 * CurrentPageIndex.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using com.dradanor.nativeMedia;

#pragma warning disable 31415


public class ReaderController : MonoBehaviour
{
	/// <summary>
	/// Maps the roles Prev, Current and Next (array positions 0, 1 and 2) to slots in
	/// landscapePanels. The array is rotated after each page swipe, so the same three controllers
	/// are reused and only the one moving to the far side is reloaded.
	/// </summary>
	int[] landscapeControllerIndexes = new int[] { 0, 1, 2 };
	/// <summary>
	/// Same role mapping as landscapeControllerIndexes, but into comicPanels for the zoomed panel
	/// view.
	/// </summary>
	int[] comicPanelControllerIndexes = new int[] { 0, 1, 2 };

	public enum ViewMode { FullPages, ComicPanels };

	public Text pageText;
	public Canvas myCanvas;
	public RectTransform panelsParent;
	public PanelController[] landscapePanels;
	public PanelController[] comicPanels;

	public RectTransform zoomInPanel;
	public Image zoomInImage;

	public GameObject loadingActivity;

	public static ReaderController Instance { get; private set; }
	public bool IsReady { get; private set; }

	/// <summary>
	/// Orientation the current layout was built for. OnRectTransformDimensionsChange compares it
	/// with AppManager.IsLandscape and rewires pages only when the two differ.
	/// </summary>
	ScreenOrientation currentOrientation = ScreenOrientation.Landscape;
	float transitionTime = 0.3f;

	ViewMode _currentViewMode = ViewMode.FullPages;
	bool _isVisible = true;
	/// <summary>
	/// Set by OnPanelDraggingDirectionChanged and read later by OnPageMoveComplete and
	/// OnPanelMoveComplete, which take no parameter and rely on it to decide which way to step.
	/// CloseComicPanel writes it directly so it can reuse OnPageMoveComplete.
	/// </summary>
	ReaderInteractionController.DraggingDirection lastSwipeDir = ReaderInteractionController.DraggingDirection.None;
	int currentPageTurnSoundIndex = 0;

	bool _bookIsLoaded = false;

	/// <summary>
	/// Page number, and panel number within that page, of the comic panel on screen. They are kept
	/// in step with CurrentComicPanelIndex through DataManager's conversions.
	/// </summary>
	int _comicPageNum = 0;
	int _comicPanelNum = 0;

	bool _isQuitting = false;
	const float ORIENTATION_CHECK_TIME = 0.1f;

	bool appSuspended = false;
	/// <summary>
	/// ReloadPagesOnResume raises forceReload and forceDisableReloadSFx together. The first makes
	/// BookLoaded schedule LoadNeighbors itself, and the second suppresses the book-loaded sound in
	/// _bookReady. resumeShowOptions records whether the menu was open so _bookReady can reopen it.
	/// </summary>
	bool forceReload = false;
	bool forceDisableReloadSFx = false;
	bool resumeShowOptions = false;

	#region On Pause / Focus

	/// <summary>
	/// Losing focus saves DataManager's data, and regaining it rebuilds the pages unless a native
	/// dialog is showing. OnApplicationPause routes the same way, so a resume can reach
	/// ReloadPagesOnResume from either callback.
	/// </summary>
	void OnApplicationFocus(bool hasFocus)
	{
		if ( Debug.isDebugBuild ) Debug.Log(gameObject.name + " : OnApplicationFocus: " + hasFocus);

		appSuspended = !hasFocus;

		if (!appSuspended)
		{
			if (!NativeDialogs.IsShowing)
				ReloadPagesOnResume();
		}
		else
			DataManager.Instance.SaveCurrentPlist();
	}

	void OnApplicationPause(bool appPaused)
	{
		if ( Debug.isDebugBuild ) Debug.Log(gameObject.name + " : OnApplicationPause: " + appPaused);

		appSuspended = appPaused;

		if (!appSuspended)
		{
			if (!NativeDialogs.IsShowing)
				ReloadPagesOnResume();
		}
		else
			DataManager.Instance.SaveCurrentPlist();
	}

	/// <summary>
	/// Setting _isQuitting makes OnRectTransformDimensionsChange only flag, not apply, layout
	/// changes that arrive during shutdown.
	/// </summary>
	void OnApplicationQuit()
	{
		UnregisterEvents();

		_isQuitting = true;
	}

	#endregion

	#region On Start up

	/// <summary>
	/// Removes every handler that SubscribeToEvents adds. Each source is null-checked, so this can
	/// run when either controller instance is gone.
	/// </summary>
	void UnregisterEvents()
	{
		if (ReaderInteractionController.instance != null)
		{
			ReaderInteractionController.instance.onDraggingDirectionChanged -= OnPanelDraggingDirectionChanged;
			ReaderInteractionController.instance.onPageMoveCompleted -= OnPageMoveComplete;
			ReaderInteractionController.instance.onComicPanelMoveCompleted -= OnPanelMoveComplete;

			ReaderInteractionController.instance.onPageTapped -= SingleTapAction;
			ReaderInteractionController.instance.onPageLongPressStarted -= LongPressAction;
			ReaderInteractionController.instance.onPageLongPressCompleted -= LongPressActionCompleted;
		}
		if (ReaderUIController.instance != null)
		{
			ReaderUIController.instance.onMenuVisiblityChanged -= OnPageMenuShow;
		}
	}

	void OnDestroy()
	{
		if (Instance == this) Instance = null;
	}

	void OnEnable()
	{
	}

	/// <summary>
	/// Clears the reload flags so a later enable starts with no pending resume reload. It also
	/// destroys a running slide tween so the tween stops driving PageY.
	/// </summary>
	void OnDisable()
	{
		IsReady = false;

		forceReload = false;
		forceDisableReloadSFx = false;
		resumeShowOptions = false;

		UnregisterEvents();

		if (pageTween != null)
			pageTween.destroy();
	}

	/// <summary>
	/// Start waits for ReaderInteractionController.instance to exist before calling this.
	/// </summary>
	void SubscribeToEvents()
	{
		ReaderInteractionController.instance.onDraggingDirectionChanged += OnPanelDraggingDirectionChanged;
		ReaderInteractionController.instance.onPageMoveCompleted += OnPageMoveComplete;
		ReaderInteractionController.instance.onComicPanelMoveCompleted += OnPanelMoveComplete;

		ReaderInteractionController.instance.onPageTapped += SingleTapAction;
		ReaderInteractionController.instance.onPageLongPressStarted += LongPressAction;
		ReaderInteractionController.instance.onPageLongPressCompleted += LongPressActionCompleted;

		ReaderUIController.instance.onMenuVisiblityChanged += OnPageMenuShow;
	}

	/// <summary>
	/// Keeps the first ReaderController as Instance. Any later one destroys its whole GameObject,
	/// so other components on that object go with it.
	/// </summary>
	void Awake()
	{
		if (Instance == null)
		{
			Instance = this;
		}
		else
		{
			Destroy(gameObject);
		}
	}

	/// <summary>
	/// Polls once per frame until the interaction controller exists, then subscribes, resets the
	/// panels and only then raises IsReady, with a frame between each step. Callers should check
	/// IsReady before using the reader.
	/// </summary>
	IEnumerator Start()
	{
		do
		{
			yield return null;
		}
		while (ReaderInteractionController.instance == null);
		yield return null;

		SubscribeToEvents();
		yield return null;

		Reset();
		yield return null;

		if ( Debug.isDebugBuild ) Debug.Log(gameObject.name + ": Start: IsReady TRUE");
		IsReady = true;
	}

	#endregion

	void OnPageMenuShow(bool isVisible)
	{
		HotspotsManager.instance.ShowHotspots(isVisible);
	}

	/// <summary>
	/// Returns all six panel controllers to their reset state, blocks input and hides the
	/// container. _isVisible is cleared so that the next Show(true) is not skipped by its equality
	/// check.
	/// </summary>
	public void Reset()
	{
		if ( Debug.isDebugBuild ) Debug.Log(gameObject.name + ": Reset: ");
		for (int i = 0; i < landscapePanels.Length; i++) { landscapePanels[i].Reset(); }
		for (int i = 0; i < comicPanels.Length; i++) { comicPanels[i].Reset(); }
		ReaderInteractionController.instance.Activate(false);

		if ( Debug.isDebugBuild ) Debug.Log(gameObject.name + ": Reset: setting panelsParent FALSE");
		panelsParent.gameObject.SetActive(false);

		_isVisible = false;
	}

	/// <summary>
	/// Does nothing when the state already matches, and both directions start from Reset. Hiding
	/// clears hotspots, menu, sound and view mode and leaves PageY at 0. Showing activates the
	/// container and parks it one container height below (PageY = -height), which is the start
	/// point for the slide-in tween in OnInitialPageLoaded. A layout change deferred while hidden
	/// is replayed at the end once a book is loaded.
	/// </summary>
	public void Show(bool show)
	{
		if ( Debug.isDebugBuild ) Debug.Log(gameObject.name + ": Show: " + show + ", _isVisible: " + _isVisible);
		if (_isVisible == show) return;

		Reset();

		if ( Debug.isDebugBuild ) Debug.Log(gameObject.name + ": Show: setting panelsParent " + show);
		panelsParent.gameObject.SetActive(show);

		_isVisible = show;
		if (!show)
		{
			HotspotsManager.instance.ShowHotspots(false, false);
			HotspotsManager.instance.Reset();
			_currentViewMode = ViewMode.FullPages;
			ReaderUIController.instance.DisplayMenu(false, false);
			ReaderUIController.instance.ShowMenuButton(false, true);
			ReaderInteractionController.instance.Activate(false);
			PageY = 0;
			SoundManager.instance.StopSound();
		}
		else
		{
			PageY = -panelsParent.rect.height;
		}
		if (_bookIsLoaded && _updateRectTransformLater)
			OnRectTransformDimensionsChange();
	}

	public bool IsVisible { get { return _isVisible; } }
	public bool IsLoaded { get { return _bookIsLoaded; } }

	/// <summary>
	/// ForceUpdateCanvases runs first so rect sizes reflect the resumed screen. This acts only when
	/// a loaded book is visible. It records whether the menu was open, resets, sets both reload
	/// flags and reopens the same book at CurrentPageIndex. The empty path makes LoadBook fall back
	/// to DataManager.BookName.
	/// </summary>
	void ReloadPagesOnResume()
	{
		if ( Debug.isDebugBuild ) Debug.Log(gameObject.name + ": ReaderController: ReloadPagesOnResume: ");

		Canvas.ForceUpdateCanvases();
		
		if (IsLoaded && IsVisible && ReaderUIController.instance != null && DataManager.Instance != null)
		{
			LoadingActivityController.Instance.ShowLoadingScreen(true);

			resumeShowOptions = ReaderUIController.instance.IsVisible;
			Reset();

			forceReload = forceDisableReloadSFx = true;

			LoadBook(string.Empty, CurrentPageIndex);
			ReaderUIController.instance.DisplayMenu(false, false);
		}
	}

	/// <summary>
	/// _bookIsLoaded is cleared before Show, so any layout change during loading is deferred rather
	/// than applied to half-loaded pages. pagesRead starts empty on every load. The index is set
	/// before DataManager.Open because its callback, BookLoaded, reads it.
	/// </summary>
	public void LoadBook(string path, int pageToShow = 0)
	{
		if(string.IsNullOrEmpty(path)) path = DataManager.Instance.BookName;
			
		if ( Debug.isDebugBuild ) Debug.Log(gameObject.name + "LoadBook: " + path);

		currentOrientation = AppManager.IsLandscape ? ScreenOrientation.Landscape : ScreenOrientation.Portrait;

		_bookIsLoaded = false;

		Show(true);

		pagesRead = new List<int>();
		CurrentPageIndex = pageToShow;

		DataManager.Instance.Open(path, BookLoaded);
	}

	/// <summary>
	/// The current index is made even in either orientation, so 5 becomes 4 and is loaded as
	/// LoadPage(4, NextPageIndex). Only the current controller is loaded here; the neighbours are
	/// parked at x = -2048 and 2048. LoadNeighbors fills them, scheduled by OnMenuButtonShow or, on
	/// a resume reload, directly here. CancelInvoke drops any pending call first so it runs once.
	/// </summary>
	void BookLoaded()
	{
		currentOrientation = AppManager.IsLandscape ? ScreenOrientation.Landscape : ScreenOrientation.Portrait;

		if (CurrentPageIndex % 2 != 0) CurrentPageIndex = PrevPageIndex;
		CurrentPage.LoadPage(CurrentPageIndex, NextPageIndex, OnInitialPageLoaded);
		CurrentPage.rt.SetAsLastSibling();

		CurrentPage.PageX = 0;
		PrevPage.PageX = -2048;
		NextPage.PageX = 2048;

		if (forceReload)
		{
			forceReload = false;
			CancelInvoke("LoadNeighbors");
			Invoke("LoadNeighbors", 0.3f);
		}
	}

	#region page interactions

	/// <summary>
	/// Recording starts only while the reader menu is visible and the press lands on a sound
	/// hotspot. LongPressActionCompleted ends it.
	/// </summary>
	void LongPressAction(Vector2 touchPos)
	{
		if (!ReaderUIController.instance.IsVisible) return;
		SoundHotspot hotspot = HotspotsManager.instance.FindSoundHotspot(touchPos);
		if (hotspot != null)
		{
			SoundManager.instance.StartRecording(hotspot);
		}
		else
		{
			Debug.Log("Hotspot not found");
		}
	}

	void LongPressActionCompleted(Vector2 touchPos)
	{
		if (SoundManager.instance.IsRecording)
		{
			SoundManager.instance.FinishRecording();
		}
	}

	/// <summary>
	/// Taps within _maxDurationForTapConsideration (0.5 s) of the first tap of a window are counted
	/// together. firstTappedHotspot holds the hotspot hit by that first tap.
	/// </summary>
	float _tapBeganTime = 0;
	int _performedTapsCount = 0;
	[SerializeField] private SoundHotspot firstTappedHotspot = null;

	float _maxDurationForTapConsideration = 0.5f;
	/// <summary>
	/// Every tap first cancels any pending PlayHotspotAudio, so a second tap within 0.3 s stops the
	/// first tap's audio from starting. Taps are ignored while recording. Example: taps at t = 10.0
	/// and 10.3 get counts 1 and 2, while a tap at 10.6 is past 10.5 and starts a new window at
	/// count 1.
	/// </summary>
	void SingleTapAction(Vector2 touchPos)
	{
		if ( Debug.isDebugBuild ) Debug.Log("ReaderController: SingleTapAction: " + touchPos);
		CancelInvoke("PlayHotspotAudio");
		if (SoundManager.instance.IsRecording)
		{
			return;
		}

		if (Time.time > _tapBeganTime + _maxDurationForTapConsideration)
		{
			_performedTapsCount = 0;
			_tapBeganTime = Time.time;
			firstTappedHotspot = null;
		}
		_performedTapsCount++;

		// A double tap with the menu hidden toggles the comic panel view. CloseComicPanel leaves
		// _currentViewMode at ComicPanels until its zoom-out finishes, so the next check cannot
		// reopen a panel on the same tap.
		if (!ReaderUIController.instance.IsVisible && IsComic && _currentViewMode == ViewMode.ComicPanels && _performedTapsCount > 1)
		{
			CloseComicPanel();
		}

		if (!ReaderUIController.instance.IsVisible && IsComic && _currentViewMode == ViewMode.FullPages && _performedTapsCount > 1)
		{
			// Value is passed as the page number and Key as the panel number. A negative Key means
			// the tap hit no panel.
			KeyValuePair<int, int> pageAndPanel = GetPageAndPanelForScreenPoint(touchPos);
			if (pageAndPanel.Key >= 0)
			{
				OpenComicPanel(pageAndPanel.Value, pageAndPanel.Key);
			}
			else
			{
				if (Debug.isDebugBuild) Debug.LogWarning("panel not found");
			}
		}

		// With the menu visible, any tap first stops sound and clears the selected hotspot.
		if (ReaderUIController.instance.IsVisible && HotspotsManager.instance.SelectedHotspot != null)
		{
			SoundManager.instance.StopSound();
			HotspotsManager.instance.SelectedHotspot.Select(false, true);
			HotspotsManager.instance.SelectedHotspot = null;
			if ( Debug.isDebugBuild ) Debug.Log("ReaderController: SingleTapAction: StopSound: lastHotspotID: " + lastHotspotID);
		}

		SoundHotspot hotspot = HotspotsManager.instance.FindSoundHotspot(touchPos);
		if (hotspot != null)
		{
			if ( Debug.isDebugBuild ) Debug.Log("ReaderController: SingleTapAction: PlayHotspotAudio: currentHotspotID: " + hotspot.name);
			currentHotspotID = hotspot.gameObject.GetInstanceID();
			// The first tap on a hotspot delays playback 0.3 s so that a follow-up tap can cancel
			// it. A later tap in the same window, with the menu visible and on a hotspot with the
			// same SoundHotspotIndex, selects that hotspot instead.
			if (_performedTapsCount == 1)
			{
				firstTappedHotspot = hotspot;
				Invoke("PlayHotspotAudio",0.3f);
				if ( Debug.isDebugBuild ) Debug.Log("ReaderController: SingleTapAction: PlayHotspotAudio: currentHotspotID: " + currentHotspotID);
			}
			else if (ReaderUIController.instance.IsVisible && _performedTapsCount > 1 && hotspot != null && firstTappedHotspot != null && hotspot.SoundHotspotIndex == firstTappedHotspot.SoundHotspotIndex)
			{
				HotspotsManager.instance.SelectedHotspot = hotspot;
				HotspotsManager.instance.SelectedHotspot.Select(true, true);
				if ( Debug.isDebugBuild ) Debug.Log("ReaderController: SingleTapAction: SelectedHotspot: currentHotspotID: " + currentHotspotID);
			}

			lastHotspotID = currentHotspotID;
		}
	}

	[SerializeField] int lastHotspotID = -1;
	[SerializeField] int currentHotspotID = -1;
	/// <summary>
	/// Called by name through Invoke, so renaming it breaks SingleTapAction. Plays the hotspot
	/// stored by the first tap of the window.
	/// </summary>
	void PlayHotspotAudio()
	{
		firstTappedHotspot.PlayAudio();
	}

	/// <summary>
	/// Converts a screen point to coordinates local to the canvas pivot, then adds half the canvas
	/// size. With a centred pivot, this moves the origin to the bottom-left corner. Example: a 1024
	/// x 768 canvas and local point (0, 0) give (512, 384).
	/// </summary>
	KeyValuePair<int, int> GetPageAndPanelForScreenPoint(Vector2 screenPos)
	{
		RectTransform cRT = myCanvas.GetComponent<RectTransform>();
		Vector2 pos;
		RectTransformUtility.ScreenPointToLocalPointInRectangle(cRT, screenPos, myCanvas.worldCamera, out pos);
		Vector2 bottomLeftAnchor = pos + new Vector2(cRT.rect.width * 0.5f, cRT.rect.height * 0.5f);

		return CurrentPage.GetPanelIndexForPosition(bottomLeftAnchor, myCanvas);
	}

	bool _updateRectTransformLater = false;
	float lastTimeGCCollectCalled = 0;
	/// <summary>
	/// Until a book is loaded and visible, and while quitting, a size change is only flagged; Show
	/// and _bookReady replay it. Pages are resized on every change, but the page wiring changes
	/// only when the orientation flips.
	/// </summary>
	void OnRectTransformDimensionsChange()
	{
		if ( Debug.isDebugBuild ) Debug.Log(gameObject.name + ": ReaderController: OnRectTransformDimensionsChange: ");

		if (!_bookIsLoaded || !_isVisible || _isQuitting)
		{
			_updateRectTransformLater = true;
			return;
		}
		_updateRectTransformLater = false;

		for (int i = 0; i < landscapePanels.Length; i++) { landscapePanels[i].UpdatePageSize(); }

		ScreenOrientation newOrientation = AppManager.IsLandscape ? ScreenOrientation.Landscape : ScreenOrientation.Portrait;
		if (currentOrientation != newOrientation)
		{
			if ( Debug.isDebugBuild ) Debug.Log(gameObject.name + ": OnRectTransformDimensionsChange: CurrentPageIndex: " + CurrentPageIndex);
			if ( Debug.isDebugBuild ) Debug.Log(gameObject.name + ": OnRectTransformDimensionsChange: _preSwapPageIndex: " + _preSwapPageIndex);

			if (AppManager.IsLandscape)
			{
				if ( Debug.isDebugBuild ) Debug.Log(gameObject.name + ": OnRectTransformDimensionsChange: Landscape: ");
				// Entering landscape on an odd page stores the index in _preSwapPageIndex so a
				// return to portrait can restore it. The current controller swaps its panels
				// instead of reloading, and LoadNeighbors later steps the index back to the even
				// one.
				if (CurrentPageIndex % 2 != 0)
				{
					if ( Debug.isDebugBuild ) Debug.Log(gameObject.name + ": OnRectTransformDimensionsChange: Landscape: odd page");
					_preSwapPageIndex = CurrentPageIndex;
					if(!IsArabic) CurrentPage.SwapPanels();
				}
				else
				{
					if ( Debug.isDebugBuild ) Debug.Log(gameObject.name + ":  OnRectTransformDimensionsChange: Landscape: even page");
					// With IsArabic, the current controller toggles its swap state in both
					// orientations instead of reloading.
					if (IsArabic)
					{
						if (CurrentPage.IsSwapped) CurrentPage.ResetSwap();
						else CurrentPage.SwapPanels();
					}
					else CurrentPage.LoadPage(CurrentPageIndex, NextPageIndex);
				}
			}
			else
			{
				if ( Debug.isDebugBuild ) Debug.Log(gameObject.name + ":  OnRectTransformDimensionsChange: Portrait: ");
				// Returning to portrait after an odd-page landscape view: with _preSwapPageIndex 5
				// and CurrentPageIndex 4, the index goes back to 5 and the controller loads (5,
				// PrevPageIndex) = (5, 4).
				if (_preSwapPageIndex > CurrentPageIndex)
				{
					if(!IsArabic)
					{
						CurrentPageIndex = _preSwapPageIndex;
						CurrentPage.LoadPage(CurrentPageIndex, PrevPageIndex);
					}
					else
					{
						if ( Debug.isDebugBuild ) Debug.Log(gameObject.name + ":  OnRectTransformDimensionsChange: Portrait: IsArabic");
					}
				}
				if (IsArabic)
				{
					if (CurrentPage.IsSwapped) CurrentPage.ResetSwap();
					else CurrentPage.SwapPanels();
				}
			}
			// Neighbours are rebuilt 0.3 s later, after the current controller has been rewired.
			Invoke("LoadNeighbors", 0.3f);

			// Set new current orientation
			currentOrientation = newOrientation;

			UpdatePageText();
		}
		HotspotsManager.instance.UpdateSoundHotspots();
		if (ReaderUIController.instance.IsVisible) HotspotsManager.instance.ShowHotspots(true, false);
	}

	/// <summary>
	/// A drag locks input until a move-complete handler reactivates it. The stored direction is
	/// what those handlers read.
	/// </summary>
	void OnPanelDraggingDirectionChanged(ReaderInteractionController.DraggingDirection dir)
	{
		ReaderInteractionController.instance.Activate(false);
		lastSwipeDir = dir;
	}
	#endregion

	AbstractGoTween pageTween;
	float nextY;

	#region load page

	/// <summary>
	/// The tween finds PageY by its name and animates it from the parked -height to 0 over
	/// transitionTime (0.3 s), with QuadOut easing after a 0.05 s delay. Renaming PageY breaks the
	/// tween.
	/// </summary>
	void OnInitialPageLoaded(int pageNum)
	{
		pageTween = Go.to(this, transitionTime, new GoTweenConfig()
			.floatProp("PageY", 0, false)
			.setEaseType(GoEaseType.QuadOut)
			.onComplete(OnBookShowCompleted)
			.setDelay(0.05f)
		);
	}

	void OnBookShowCompleted(AbstractGoTween tween = null)
	{
		StartCoroutine(_bookReady());
	}

	/// <summary>
	/// Waits ORIENTATION_CHECK_TIME, then hides the shop, shows the menu button (whose callback
	/// loads neighbours), enables input and marks the book loaded. Three seconds later it clears
	/// goingToBook and reopens the menu if a resume recorded it open. It also hides the loading
	/// screen and plays the load sound unless a resume suppressed it. A layout change that arrived
	/// during loading is replayed last.
	/// </summary>
	IEnumerator _bookReady()
	{
		yield return new WaitForSeconds(ORIENTATION_CHECK_TIME);
		ShopController.instance.Show(false, ShopScreenType.Main);

		ReaderUIController.instance.ShowMenuButton(true, true, OnMenuButtonShow);
		ReaderInteractionController.instance.Activate(true);
		UpdatePageText();

		_bookIsLoaded = true;
		ReaderInteractionController.instance.Activate(true);

		float timeDelay = 1.0f;
timeDelay = 3.0f;
		yield return new WaitForSeconds(timeDelay);

		AppManager.instance.goingToBook = false;

		if (resumeShowOptions)
		{
			resumeShowOptions = false;
			ReaderUIController.instance.DisplayMenu(true, false);
		}

		LoadingActivityController.Instance.ShowLoadingScreen(false);

		if (!forceDisableReloadSFx)
			SoundManager.instance.PlaySfx(SoundManager.SoundEffect.BookLoaded);
		forceDisableReloadSFx = false;

		if (_updateRectTransformLater)
			OnRectTransformDimensionsChange();
	}

	/// <summary>
	/// Runs when the menu button's show animation ends. Neighbours load ORIENTATION_CHECK_TIME
	/// later.
	/// </summary>
	void OnMenuButtonShow(AbstractGoTween tween)
	{
		HotspotsManager.instance.UpdateSoundHotspots();
		Invoke("LoadNeighbors", ORIENTATION_CHECK_TIME);
	}

	/// <summary>
	/// Fills the Prev and Next controllers around CurrentPageIndex, with ClampPage wrapping past
	/// either end. Landscape with 10 pages and current 4: Prev gets (2, 3) and Next gets (6, 7). At
	/// current 0, PrevPageIndex is 9, so Prev gets (8, 9) and Next gets (2, 3). With IsArabic the
	/// two controllers trade contents, so the earlier spread sits in Next.
	/// </summary>
	void LoadNeighbors()
	{
		if ( Debug.isDebugBuild ) Debug.Log(gameObject.name + ":  LoadNeighbors: A) CurrentPageIndex: " + CurrentPageIndex);
		if ( Debug.isDebugBuild ) Debug.Log(gameObject.name + ":  LoadNeighbors: A) _preSwapPageIndex: " + _preSwapPageIndex);

		if (AppManager.IsLandscape)
		{
			if ( Debug.isDebugBuild ) Debug.Log(gameObject.name + ":  LoadNeighbors: Landscape ");
			// Landscape needs an even current index, so 7 becomes 6.
			if (CurrentPageIndex % 2 != 0) { CurrentPageIndex = PrevPageIndex; }
			if (IsArabic)
			{
				NextPage.LoadPage(ClampPage(PrevPageIndex - 1), ClampPage(PrevPageIndex), OnPageLoaded);
				PrevPage.LoadPage(ClampPage(NextPageIndex + 1), ClampPage(NextPageIndex + 2), OnPageLoaded);
			}
			else
			{
				PrevPage.LoadPage(ClampPage(PrevPageIndex - 1), ClampPage(PrevPageIndex), OnPageLoaded);
				NextPage.LoadPage(ClampPage(NextPageIndex + 1), ClampPage(NextPageIndex + 2), OnPageLoaded);
			}
		}
		else
		{
			if ( Debug.isDebugBuild ) Debug.Log(gameObject.name + ":  LoadNeighbors: portrait ");
			// Portrait examples: current 4 gives Prev (3, 2) and Next (5, 4); current 5 gives Prev
			// (4, 3) and Next (6, 7).
			if (CurrentPageIndex % 2 == 0)
			{
				if (IsArabic)
				{
					NextPage.LoadPage(ClampPage(PrevPageIndex), ClampPage(PrevPageIndex - 1), OnPageLoaded);
					PrevPage.LoadPage(ClampPage(NextPageIndex), ClampPage(CurrentPageIndex), OnPageLoaded);
				}
				else
				{
					PrevPage.LoadPage(ClampPage(PrevPageIndex), ClampPage(PrevPageIndex - 1), OnPageLoaded);
					NextPage.LoadPage(ClampPage(NextPageIndex), ClampPage(CurrentPageIndex), OnPageLoaded);
				}
			}
			else
			{
				if (IsArabic)
				{
					NextPage.LoadPage(ClampPage(PrevPageIndex), ClampPage(CurrentPageIndex), OnPageLoaded);
					PrevPage.LoadPage(ClampPage(NextPageIndex), ClampPage(NextPageIndex + 1), OnPageLoaded);
				}
				else
				{
					PrevPage.LoadPage(ClampPage(PrevPageIndex), ClampPage(PrevPageIndex - 1), OnPageLoaded);
					NextPage.LoadPage(ClampPage(NextPageIndex), ClampPage(NextPageIndex + 1), OnPageLoaded);
				}
			}
		}
		HotspotsManager.instance.UpdateSoundHotspots();
		if (ReaderUIController.instance.IsVisible) HotspotsManager.instance.ShowHotspots(true, false);
		if ( Debug.isDebugBuild ) Debug.Log(gameObject.name + ":  LoadNeighbors: B) CurrentPageIndex: " + CurrentPageIndex);
	}

	/// <summary>
	/// Counts a loaded page as read once. Page 0 is never counted, and nothing is counted while the
	/// current index is 0. In landscape an even page also counts the odd page before it: loading 6
	/// records 6 and 5, and loading 2 records 2 and 1. Asset unloading is throttled to once every 3
	/// seconds across all page loads.
	/// </summary>
	void OnPageLoaded(int pageNum)
	{
		if (CurrentPageIndex > 0 && pageNum > 0 && !pagesRead.Contains(pageNum))
		{
			pagesRead.Add(pageNum);

			if (currentOrientation == ScreenOrientation.Landscape)
			{
				if (pageNum % 2 == 0)
				{
					int prevPage = pageNum - 1;
					if (prevPage > 0)
					{
						if (!pagesRead.Contains(prevPage)) pagesRead.Add(prevPage);
					}
				}
			}
		}

		if (Time.time - lastTimeGCCollectCalled > 3)
		{
			Resources.UnloadUnusedAssets();
			lastTimeGCCollectCalled = Time.time;
		}
	}

	#endregion

	/// <summary>
	/// A left swipe moves to the next panel on the same page, then to the right page of the spread,
	/// then to later spreads. A right swipe mirrors this backwards and lands on the last panel of
	/// the earlier page. Spreads with no panels are skipped by calling OnPageMoveComplete, which
	/// rotates the page controllers one spread in lastSwipeDir so the full-page view follows the
	/// panel. The skip loops run at most DataManager.Instance.NumPages times.
	/// </summary>
	void OnPanelMoveComplete()
	{
		int tempPage = 0;
		int tempPanel = 0;
		bool nextPageIsRightSide = false;

		if (lastSwipeDir == ReaderInteractionController.DraggingDirection.Left)
		{
			tempPanel = _comicPanelNum + 1;
			if (AppManager.IsLandscape)
			{
				PageData leftPage = CurrentPage.GetPageData(0);
				PageData rightPage = CurrentPage.GetPageData(1);

				if (_comicPageNum == leftPage.pageNumber)
				{
					tempPage = leftPage.pageNumber;
					if (tempPanel >= leftPage.PanelList.Count)
					{
						if (rightPage.PanelList.Count > 0)
						{
							tempPanel = 0;
							tempPage = rightPage.pageNumber;
							nextPageIsRightSide = true;
						}
						else
						{
							// both pages on this controller are over
							// get pages from next controller and load it up

							PageData nextLeftPage = NextPage.GetPageData(0);
							PageData nextRightPage = NextPage.GetPageData(1);
							for (int i = 0; i < DataManager.Instance.NumPages; i++)
							{
								if((nextLeftPage.PanelList == null || nextLeftPage.PanelList.Count == 0) && (nextRightPage.PanelList == null || nextRightPage.PanelList.Count == 0))
								{
									OnPageMoveComplete();
									nextLeftPage = NextPage.GetPageData(0);
									nextRightPage = NextPage.GetPageData(1);
								}
								else
									break;
							}

							if (nextLeftPage.PanelList.Count > 0)
							{
								tempPanel = 0;
								tempPage = nextLeftPage.pageNumber;

								OnPageMoveComplete();

								nextPageIsRightSide = false;
							}
							else if (nextRightPage.PanelList.Count > 0)
							{
								tempPanel = 0;
								tempPage = nextRightPage.pageNumber;

								OnPageMoveComplete();

								nextPageIsRightSide = true;
							}
							else
							{
								Debug.LogWarning("No panels on next page!");
							}
						}
					}
				}
				else if (_comicPageNum == rightPage.pageNumber)
				{
					nextPageIsRightSide = true;
					tempPage = rightPage.pageNumber;
					if (tempPanel >= rightPage.PanelList.Count)
					{
						// both pages on this controller are over
						// get pages from next controller and load it up

						PageData nextLeftPage = NextPage.GetPageData(0);
						PageData nextRightPage = NextPage.GetPageData(1);
						for (int i = 0; i < DataManager.Instance.NumPages; i++)
						{
							if((nextLeftPage.PanelList == null || nextLeftPage.PanelList.Count == 0) && (nextRightPage.PanelList == null || nextRightPage.PanelList.Count == 0))
							{
								OnPageMoveComplete();
								nextLeftPage = NextPage.GetPageData(0);
								nextRightPage = NextPage.GetPageData(1);
							}
							else
								break;
						}

						if (nextLeftPage.PanelList.Count > 0)
						{
							tempPanel = 0;
							tempPage = nextLeftPage.pageNumber;

							OnPageMoveComplete();

							nextPageIsRightSide = false;
						}
						else if (nextRightPage.PanelList.Count > 0)
						{
							tempPanel = 0;
							tempPage = nextRightPage.pageNumber;

							OnPageMoveComplete();

							nextPageIsRightSide = true;
						}
						else
						{
							Debug.LogWarning("No panels on next page!");
						}
					}
				}
			}
			else
			{
				if (tempPanel >= CurrentPage.GetPageData(0).PanelList.Count)
				{
					PageData nextPageData = NextPage.GetPageData(0);
					for (int i = 0; i < DataManager.Instance.NumPages; i++)
					{
						if(nextPageData.PanelList == null || nextPageData.PanelList.Count == 0)
						{
							OnPageMoveComplete();
							nextPageData = NextPage.GetPageData(0);
						}
						else
							break;
					}

					if (nextPageData.PanelList.Count > 0)
					{
						tempPanel = 0;
						tempPage = nextPageData.pageNumber;
						OnPageMoveComplete();
					}
				}
			}

			// The global panel index steps one panel, with wrap, and steps the other way for
			// IsArabic. The controller that was Prev is refilled with the panel after the new
			// current one, then the roles rotate.
			if (IsArabic)
				CurrentComicPanelIndex--;
			else
				CurrentComicPanelIndex++;

			KeyValuePair<int, int> pair = DataManager.Instance.GetPageAndPanelFromPanelIndex(NextComicPanelIndex);
			PrevComicPanel.LoadPanel(pair.Key, pair.Value);

			comicPanelControllerIndexes = ArrayUtil.ShiftLeft(comicPanelControllerIndexes);
		}
		else if (lastSwipeDir == ReaderInteractionController.DraggingDirection.Right)
		{
			tempPanel = _comicPanelNum - 1;
			if (AppManager.IsLandscape)
			{
				PageData leftPage = CurrentPage.GetPageData(0);
				PageData rightPage = CurrentPage.GetPageData(1);

				if (_comicPageNum == leftPage.pageNumber)
				{
					nextPageIsRightSide = false;
					tempPage = leftPage.pageNumber;
					if (tempPanel < 0)
					{
						// Going back from the left page first checks the right-hand page of the
						// previous spread (slot 1) and lands on its last panel. If that page has
						// no panels, it checks the left page (slot 0).
						PageData nextLeftPage = PrevPage.GetPageData(1);
						PageData nextRightPage = PrevPage.GetPageData(0);
						for (int i = 0; i < DataManager.Instance.NumPages; i++)
						{
							if((nextLeftPage.PanelList == null || nextLeftPage.PanelList.Count == 0) && (nextRightPage.PanelList == null || nextRightPage.PanelList.Count == 0))
							{
								OnPageMoveComplete();
								nextLeftPage = PrevPage.GetPageData(1);
								nextRightPage = PrevPage.GetPageData(0);
							}
							else
								break;
						}
						if (nextLeftPage.PanelList.Count > 0)
						{
							tempPanel = nextLeftPage.PanelList.Count - 1;
							tempPage = nextLeftPage.pageNumber;
							nextPageIsRightSide = true;
							OnPageMoveComplete();
						}
						else if (nextRightPage.PanelList.Count > 0)
						{
							tempPanel = nextRightPage.PanelList.Count - 1;
							tempPage = nextRightPage.pageNumber;
							nextPageIsRightSide = false;
							OnPageMoveComplete();
						}
					}
				}
				else if (_comicPageNum == rightPage.pageNumber)
				{
					nextPageIsRightSide = true;
					tempPage = rightPage.pageNumber;
					if (tempPanel < 0)
					{
						// Going back from the right page first tries the left page of the same
						// spread.
						if (leftPage.PanelList.Count > 0)
						{
							tempPanel = leftPage.PanelList.Count - 1;
							tempPage = leftPage.pageNumber;
							nextPageIsRightSide = false;
						}
						else
						{
							PageData nextLeftPage = PrevPage.GetPageData(1);
							PageData nextRightPage = PrevPage.GetPageData(0);
							for (int i = 0; i < DataManager.Instance.NumPages; i++)
							{
								if((nextLeftPage.PanelList == null || nextLeftPage.PanelList.Count == 0) && (nextRightPage.PanelList == null || nextRightPage.PanelList.Count == 0))
								{
									OnPageMoveComplete();
									nextLeftPage = PrevPage.GetPageData(1);
									nextRightPage = PrevPage.GetPageData(0);
								}
								else
									break;
							}

							if (nextLeftPage.PanelList.Count > 0)
							{
								tempPanel = nextLeftPage.PanelList.Count - 1;
								tempPage = nextLeftPage.pageNumber;
								nextPageIsRightSide = true;
								OnPageMoveComplete();
							}
							else if (nextRightPage.PanelList.Count > 0)
							{
								tempPanel = nextRightPage.PanelList.Count - 1;
								tempPage = nextRightPage.pageNumber;
								nextPageIsRightSide = false;
								OnPageMoveComplete();
							}
						}
					}
				}
			}
			else
			{
				if (tempPanel < 0)
				{
					PageData nextPageData = PrevPage.GetPageData(0);
					for (int i = 0; i < DataManager.Instance.NumPages; i++)
					{
						if(nextPageData.PanelList == null || nextPageData.PanelList.Count == 0)
						{
							OnPageMoveComplete();
							nextPageData = PrevPage.GetPageData(0);
						}
						else
							break;
					}
					
					if (nextPageData.PanelList.Count > 0)
					{
						tempPanel = nextPageData.PanelList.Count - 1;
						tempPage = nextPageData.pageNumber;
						OnPageMoveComplete();
					}
				}
			}

			if (IsArabic)
				CurrentComicPanelIndex++;
			else
				CurrentComicPanelIndex--;

			KeyValuePair<int, int> pair = DataManager.Instance.GetPageAndPanelFromPanelIndex(PrevComicPanelIndex);
			NextComicPanel.LoadPanel(pair.Key, pair.Value);

			comicPanelControllerIndexes = ArrayUtil.ShiftRight(comicPanelControllerIndexes);
		}

		if ( Debug.isDebugBuild ) Debug.Log(gameObject.name + ": OnPanelMoveComplete: tPage: " + tempPage + " , rightSide: " + nextPageIsRightSide);
		// Page and panel numbers are read back from the global index, so zoom-out and hotspot code
		// see the panel actually shown. The three comic controllers are then placed at x = 0, 2048
		// and -2048.
		KeyValuePair<int, int> comicPanelPair = DataManager.Instance.GetPageAndPanelFromPanelIndex(CurrentComicPanelIndex);
		_comicPageNum = comicPanelPair.Key;
		_comicPanelNum = comicPanelPair.Value;
		CurrentComicPanel.rt.SetAsLastSibling();

		CurrentComicPanel.PageX = 0;
		NextComicPanel.PageX = 2048;
		PrevComicPanel.PageX = -2048;

		ReaderInteractionController.instance.Activate(true);
		HotspotsManager.instance.UpdateSoundHotspots();
		UpdatePageText();
	}

	/// <summary>
	/// Landscape left swipe with 10 pages and current 4: the index becomes NextPageIndex + 1 = 6,
	/// and Prev, which becomes Next after the rotation, loads (8, 9). A right swipe from 6 gives 4,
	/// and Next loads (2, 3). From 8 a left swipe gives 10, which the setter wraps to 0. Portrait
	/// moves one page. Afterwards positions and alpha are reset, _preSwapPageIndex follows the
	/// index and input is re-enabled.
	/// </summary>
	void OnPageMoveComplete()
	{
		// Update SoundHotspots in current for each dragging direction
		HotspotsManager.instance.SelectedHotspot = null;
		if ( Debug.isDebugBuild ) Debug.Log(gameObject.name + ":  OnPageMoveComplete: CurrentPageIndex: " + CurrentPageIndex);

		if (lastSwipeDir == ReaderInteractionController.DraggingDirection.Left)
		{
			if (AppManager.IsLandscape)
			{
				if (IsArabic)
				{
					CurrentPageIndex = PrevPageIndex - 1;
					if (CurrentPageIndex % 2 != 0) { CurrentPageIndex = PrevPageIndex; }
					PrevPage.LoadPage(ClampPage(PrevPageIndex - 1), ClampPage(PrevPageIndex), OnPageLoaded);
				}
				else
				{
					CurrentPageIndex = NextPageIndex + 1;
					if (CurrentPageIndex % 2 != 0) { CurrentPageIndex = PrevPageIndex; }
					PrevPage.LoadPage(ClampPage(NextPageIndex + 1), ClampPage(NextPageIndex + 2), OnPageLoaded);
				}
			}
			else
			{
				if (IsArabic)
				{
					CurrentPageIndex--;
					if (CurrentPageIndex % 2 == 0) PrevPage.LoadPage(ClampPage(PrevPageIndex), ClampPage(PrevPageIndex - 1), OnPageLoaded);
					else PrevPage.LoadPage(ClampPage(PrevPageIndex), ClampPage(CurrentPageIndex), OnPageLoaded);
				}
				else
				{
					CurrentPageIndex++;
					if (CurrentPageIndex % 2 == 0) PrevPage.LoadPage(ClampPage(NextPageIndex), ClampPage(CurrentPageIndex), OnPageLoaded);
					else PrevPage.LoadPage(ClampPage(NextPageIndex), ClampPage(NextPageIndex + 1), OnPageLoaded);
				}
			}
			landscapeControllerIndexes = ArrayUtil.ShiftLeft(landscapeControllerIndexes);
		}
		else if (lastSwipeDir == ReaderInteractionController.DraggingDirection.Right)
		{
			if (AppManager.IsLandscape)
			{
				if (IsArabic)
				{
					CurrentPageIndex = NextPageIndex + 1;
					if (CurrentPageIndex % 2 != 0) { CurrentPageIndex = PrevPageIndex; }
					NextPage.LoadPage(ClampPage(NextPageIndex + 1), ClampPage(NextPageIndex + 2), OnPageLoaded);
				}
				else
				{
					CurrentPageIndex = PrevPageIndex - 1;
					if (CurrentPageIndex % 2 != 0) { CurrentPageIndex = PrevPageIndex; }
					NextPage.LoadPage(ClampPage(PrevPageIndex - 1), ClampPage(PrevPageIndex), OnPageLoaded);
				}
			}
			else
			{
				if (IsArabic)
				{
					CurrentPageIndex++;
					if (CurrentPageIndex % 2 == 0) NextPage.LoadPage(ClampPage(NextPageIndex), ClampPage(CurrentPageIndex), OnPageLoaded);
					else NextPage.LoadPage(ClampPage(NextPageIndex), ClampPage(NextPageIndex + 1), OnPageLoaded);
				}
				else
				{
					CurrentPageIndex--;
					if (CurrentPageIndex % 2 == 0) NextPage.LoadPage(ClampPage(PrevPageIndex), ClampPage(PrevPageIndex - 1), OnPageLoaded);
					else NextPage.LoadPage(ClampPage(PrevPageIndex), ClampPage(CurrentPageIndex), OnPageLoaded);
				}
			}
			landscapeControllerIndexes = ArrayUtil.ShiftRight(landscapeControllerIndexes);
		}

		CurrentPage.PageX = 0;
		CurrentPage.rt.SetAsLastSibling();

		NextPage.PageX = 2048;
		PrevPage.PageX = -2048;

		CurrentPage.PanelAlpha = 1;
		NextPage.PanelAlpha = 1;
		PrevPage.PanelAlpha = 1;

		_preSwapPageIndex = CurrentPageIndex;
		ReaderInteractionController.instance.Activate(true);
		HotspotsManager.instance.UpdateSoundHotspots();
		UpdatePageText();
	}

	void UpdatePageText()
	{
		pageText.text = string.Empty;
	}

	/// <summary>
	/// With 10 pages (NumPages 9), page 3 gives "Page 4" normally. With IsArabic it gives "Page 6"
	/// in the landscape full-page view and "Page 7" otherwise.
	/// </summary>
	string CalculatePageNumber(int pageNum)
	{
		string s = string.Empty;
		if (IsArabic)
		{
			if (AppManager.IsLandscape && _currentViewMode == ViewMode.FullPages)
			{
				s = "Page " + (NumPages - pageNum);
			}
			else
			{
				s = "Page " + (NumPages - pageNum + 1);
			}
		}
		else
		{
			s = "Page " + (pageNum + 1);
		}
		return s;
	}

	/// <summary>
	/// Returns texture slot 0 of whichever controller holds the page in either slot, checking
	/// Current, then Prev, then Next. Returns null if none holds it.
	/// </summary>
	public Texture2D GetTextureForPage(int pageNum)
	{
		if (pageNum == CurrentPage.GetPageData(0).pageNumber || pageNum == CurrentPage.GetPageData(1).pageNumber)
			return CurrentPage.GetTexture(0);
		else if (pageNum == PrevPage.GetPageData(0).pageNumber || pageNum == PrevPage.GetPageData(1).pageNumber)
			return PrevPage.GetTexture(0);
		else if (pageNum == NextPage.GetPageData(0).pageNumber || pageNum == NextPage.GetPageData(1).pageNumber)
			return NextPage.GetTexture(0);

		return null;
	}

	#region comic panels

	/// <summary>
	/// Ignored if already in panel view. The three comic controllers are placed first, then the
	/// current page's controller zooms into the panel on that page's side.
	/// ZoomToComicStripCompleted then loads the panel, and OnPanelOpened loads its neighbours.
	/// </summary>
	void OpenComicPanel(int pageNum, int panelNum)
	{
		if (_currentViewMode == ViewMode.ComicPanels) return;
		_currentViewMode = ViewMode.ComicPanels;

		ReaderInteractionController.instance.Activate(false);
		CurrentComicPanel.PageX = 0;
		NextComicPanel.PageX = 2048;
		PrevComicPanel.PageX = -2048;

		SoundManager.instance.StopSound();

		HotspotsManager.instance.Reset();
		
		_comicPageNum = pageNum;
		_comicPanelNum = panelNum;
		CurrentComicPanelIndex = DataManager.Instance.GetPanelIndexFromPageAndPanel(_comicPageNum, _comicPanelNum);

		ReaderInteractionController.instance.Activate(true);

		PageSide side = CurrentPage.GetPageDataByPageNumber(pageNum).side;
		CurrentPage.ZoomInToComicStrip(panelNum, side, ZoomToComicStripCompleted);

		SoundManager.instance.PlaySfx(SoundManager.SoundEffect.PanelOpen);
		UpdatePageText();
	}

	void ZoomToComicStripCompleted()
	{
		CurrentComicPanel.LoadPanel(_comicPageNum, _comicPanelNum, OnPanelOpened, false);
	}

	/// <summary>
	/// Raises all three comic controllers above the pages, then loads the panels before and after
	/// the current one through the wrapping global panel index.
	/// </summary>
	void OnPanelOpened(int pageNum)
	{
		CurrentComicPanel.rt.SetAsLastSibling();
		NextComicPanel.rt.SetAsLastSibling();
		PrevComicPanel.rt.SetAsLastSibling();

		HotspotsManager.instance.UpdateSoundHotspots();

		KeyValuePair<int, int> prevPair = DataManager.Instance.GetPageAndPanelFromPanelIndex(PrevComicPanelIndex);
		KeyValuePair<int, int> nextPair = DataManager.Instance.GetPageAndPanelFromPanelIndex(NextComicPanelIndex);
		PrevComicPanel.LoadPanel(prevPair.Key, prevPair.Value, null, false);
		NextComicPanel.LoadPanel(nextPair.Key, nextPair.Value, null, false);

		ReaderInteractionController.instance.Activate(true);
	}

	/// <summary>
	/// In portrait, panel swipes may have left the panel on a neighbouring page. If that page is
	/// held by Prev or Next, lastSwipeDir is set and OnPageMoveComplete rotates one page toward it,
	/// so the zoom-out starts from the page holding the panel. The zoom-out itself waits 0.025 s.
	/// </summary>
	void CloseComicPanel()
	{
		if (_currentViewMode == ViewMode.FullPages) return;

		SoundManager.instance.StopSound();

		ReaderInteractionController.instance.Activate(false);
		
		if (!AppManager.IsLandscape)
		{
			if (_comicPageNum != CurrentPage.GetPageData(0).pageNumber)
			{
				if (_comicPageNum == PrevPage.GetPageData(0).pageNumber)
				{
					lastSwipeDir = ReaderInteractionController.DraggingDirection.Right;
					OnPageMoveComplete();
				}
				else if (_comicPageNum == NextPage.GetPageData(0).pageNumber)
				{
					lastSwipeDir = ReaderInteractionController.DraggingDirection.Left;
					OnPageMoveComplete();
				}
			}
		}
		StartCoroutine(_zoomOutAfterOneFrame());
	}

	IEnumerator _zoomOutAfterOneFrame()
	{
		yield return new WaitForSeconds(0.025f);

		CurrentPage.PageX = 0;
		CurrentPage.rt.SetAsLastSibling();

		PageSide side = CurrentPage.GetPageDataByPageNumber(_comicPageNum).side;

		SoundManager.instance.PlaySfx(SoundManager.SoundEffect.PanelOpen);
		CurrentPage.ZoomOutFromComicStrip(_comicPanelNum, side, ZoomOutToPagesCompleted);
	}

	/// <summary>
	/// Pages go back on top, comic controllers are sent behind and alpha is restored. The view mode
	/// is reset last, which lets the double-tap handler open a panel again.
	/// </summary>
	void ZoomOutToPagesCompleted()
	{
		CurrentPage.rt.SetAsLastSibling();
		HotspotsManager.instance.UpdateSoundHotspots();

		CurrentComicPanel.rt.SetAsFirstSibling();
		NextComicPanel.rt.SetAsFirstSibling();
		PrevComicPanel.rt.SetAsFirstSibling();

		CurrentPage.PanelAlpha = 1;
		NextPage.PanelAlpha = 1;
		PrevPage.PanelAlpha = 1;

		_currentViewMode = ViewMode.FullPages;
		HotspotsManager.instance.UpdateSoundHotspots();
		ReaderInteractionController.instance.Activate(true);
	}

	#endregion

	[SerializeField] List<int> pagesRead;

	/// <summary>
	/// Reports the percentage read as the ceiling of pagesRead.Count / NumPages x 100: 7 pages with
	/// NumPages 9 gives 77.8, reported as 78. It then clears tracking, resets the neighbour
	/// controllers and hides the menu and hotspots. The slide-out starts when the menu button
	/// finishes hiding.
	/// </summary>
	public void CloseBook()
	{
		int totalNumberOfPages = NumPages;
		int percentageRead = Mathf.CeilToInt((float)pagesRead.Count / totalNumberOfPages * 100f);

		if ( Debug.isDebugBuild ) Debug.Log(gameObject.name + ": CloseBook: pagesRead.Count : " + pagesRead.Count);
		if ( Debug.isDebugBuild ) Debug.Log(gameObject.name + ": CloseBook: NumPages: " + NumPages);

		if ( Debug.isDebugBuild ) Debug.Log(gameObject.name + ": CloseBook: totalNumberOfPages: " + totalNumberOfPages);
		if ( Debug.isDebugBuild ) Debug.Log(gameObject.name + ": CloseBook: percentageRead: " + percentageRead);

		GameAnalytics.LogBookPercentageRead(DataManager.Instance.BookName, percentageRead);

		pagesRead.Clear();
		pagesRead.TrimExcess();

		PrevPage.Reset();
		NextPage.Reset();

		HotspotsManager.instance.ShowHotspots(false, false);
		ReaderInteractionController.instance.Activate(false);
		_currentViewMode = ViewMode.FullPages;
		ReaderUIController.instance.DisplayMenu(false, false);
		ReaderUIController.instance.ShowMenuButton(false, true, OnMenuButtonHide);

		PageY = 0;
		SoundManager.instance.StopSound();

		_bookIsLoaded = false;
	}

	/// <summary>
	/// Slides the container down by its height after ORIENTATION_CHECK_TIME. OnBookCloseCompleted
	/// then saves and returns to the downloaded-books screen.
	/// </summary>
	void OnMenuButtonHide(AbstractGoTween tween)
	{
		float heightToTranslate = -panelsParent.rect.height;
		
		pageTween = Go.to(this, transitionTime, new GoTweenConfig()
			.floatProp("PageY", heightToTranslate, false)
			.setEaseType(GoEaseType.QuadIn)
			.onComplete(OnBookCloseCompleted)
			.setDelay(ORIENTATION_CHECK_TIME)
		);
	}

	void OnBookCloseCompleted(AbstractGoTween tween)
	{
		Resources.UnloadUnusedAssets();
		DataManager.Instance.SaveCurrentPlist();
		AppManager.instance.ReturnFromReaderToDownloadedBooks();
	}

	#region book properties

	/// <summary>
	/// Wraps one lap past either end, with pages numbered 0 to NumPages. With NumPages 9, 10
	/// becomes 0, 11 becomes 1 and -1 becomes 9. Inputs more than one lap out stay out of range: 25
	/// gives 15.
	/// </summary>
	public int ClampPage(int pageIndex)
	{
		if (pageIndex > NumPages) { return pageIndex - NumPages - 1; }
		if (pageIndex < 0) { return NumPages + pageIndex + 1; }
		return pageIndex;
	}

	/// <summary>
	/// Index of the last page, one less than the page count.
	/// </summary>
	public int NumPages
	{
		get { return DataManager.Instance.GetBookData().pages.Count - 1; }
	}

	/// <summary>
	/// Neighbour indexes wrap: the last page's next is 0, and page 0's previous is the last page.
	/// </summary>
	public int NextPageIndex
	{
		get
		{
			if (CurrentPageIndex + 1 < DataManager.Instance.GetBookData().pages.Count)
			{
				return CurrentPageIndex + 1;
			}
			else
				return 0;
		}
	}

	public int PrevPageIndex
	{
		get
		{
			if (CurrentPageIndex - 1 >= 0)
			{
				return CurrentPageIndex - 1;
			}
			else
				return DataManager.Instance.GetBookData().pages.Count - 1;
		}
	}

	[SerializeField] int _currentPageIndex = 0;
	/// <summary>
	/// The setter wraps out-of-range values to the opposite end: -1 becomes the last index, and
	/// anything past the last becomes 0.
	/// </summary>
	public int CurrentPageIndex
	{
		get { return _currentPageIndex; }
		set
		{
			_currentPageIndex = value;
			if (_currentPageIndex < 0)
			{
				_currentPageIndex = DataManager.Instance.GetBookData().pages.Count - 1;
			}
			if (_currentPageIndex > DataManager.Instance.GetBookData().pages.Count - 1)
			{
				_currentPageIndex = 0;
			}
		}
	}

	[SerializeField] int _preSwapPageIndex = 0;

	int _currentPanelIndex = 0;
	/// <summary>
	/// Index over all panels of the book. It wraps the same way, using
	/// DataManager.Instance.NumPanels.
	/// </summary>
	public int CurrentComicPanelIndex
	{
		get { return _currentPanelIndex; }
		set
		{
			_currentPanelIndex = value;
			if (_currentPanelIndex < 0)
			{
				_currentPanelIndex = DataManager.Instance.NumPanels - 1;
			}
			if (_currentPanelIndex > DataManager.Instance.NumPanels - 1)
			{
				_currentPanelIndex = 0;
			}
		}
	}

	/// <summary>
	/// Next and Prev panel indexes swap directions when IsArabic is set, and both wrap at the ends.
	/// </summary>
	public int NextComicPanelIndex
	{
		get
		{
			if (IsArabic)
			{
				if (CurrentComicPanelIndex - 1 >= 0)
				{
					return CurrentComicPanelIndex - 1;
				}
				else
					return DataManager.Instance.NumPanels - 1;
			}
			else
			{
				if (CurrentComicPanelIndex + 1 < DataManager.Instance.NumPanels)
				{
					return CurrentComicPanelIndex + 1;
				}
				else
					return 0;
			}
		}
	}

	public int PrevComicPanelIndex
	{
		get
		{
			if (IsArabic)
			{
				if (CurrentComicPanelIndex + 1 < DataManager.Instance.NumPanels)
				{
					return CurrentComicPanelIndex + 1;
				}
				else
					return 0;
			}
			else
			{
				if (CurrentComicPanelIndex - 1 >= 0)
				{
					return CurrentComicPanelIndex - 1;
				}
				else
					return DataManager.Instance.NumPanels - 1;
			}
		}
	}

	#endregion

	#region panel properties

	/// <summary>
	/// Role lookups go through the index arrays, so after a rotation the same property returns a
	/// different controller.
	/// </summary>
	public PanelController CurrentPage
	{
		get { return landscapePanels[landscapeControllerIndexes[1]]; }
	}

	public PanelController NextPage
	{
		get { return landscapePanels[landscapeControllerIndexes[2]]; }
	}

	public PanelController PrevPage
	{
		get { return landscapePanels[landscapeControllerIndexes[0]]; }
	}

	public PanelController CurrentComicPanel
	{
		get { return comicPanels[comicPanelControllerIndexes[1]]; }
	}

	public PanelController NextComicPanel
	{
		get { return comicPanels[comicPanelControllerIndexes[2]]; }
	}

	public PanelController PrevComicPanel
	{
		get { return comicPanels[comicPanelControllerIndexes[0]]; }
	}

	public ViewMode BookViewMode
	{
		get { return _currentViewMode; }
	}

	/// <summary>
	/// A book whose assets are not single pages counts as a comic, which enables the panel view.
	/// </summary>
	public bool IsComic
	{
		get { return !DataManager.Instance.AssetsAreSinglePages; }
	}

	public bool IsArabic
	{
		get { return DataManager.Instance.IsArabic; }
	}

	/// <summary>
	/// Moves the container vertically, with x fixed at 0. The slide tweens animate this property by
	/// its name.
	/// </summary>
	public float PageY
	{
		get { return nextY; }
		set
		{
			nextY = value;
			panelsParent.anchoredPosition = new Vector2(0, nextY);
		}
	}
	#endregion

	/// <summary>
	/// Picks the hotspot conversion for the current view: comic pages, picture-book pages, or the
	/// zoomed panel.
	/// </summary>
	public Vector2 ConvertHotspotPoint(Vector2 pos, PageSide side)
	{
		if (_currentViewMode == ViewMode.FullPages)
		{
			if (IsComic)
				return CurrentPage.ConvertHotspotPointForComic(pos, side, myCanvas);
			else
				return CurrentPage.ConvertHotspotPointForPictureBook(pos, side, myCanvas);
		}
		else
			return CurrentComicPanel.ConvertHotspotPointForComicStrip(pos, side, myCanvas);
	}
}
