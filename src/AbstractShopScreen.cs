/*
 * Base behaviour for a shop screen that shows and hides itself, loads book data and keeps its
 * scroll state across app suspends. StartUp and CleanUp switch the GameObject and the per-frame
 * flags, and Update forwards to FrameUpdate only while runUpdateEveryFrame is set. Data comes
 * either from the shared AmazonRDSManager list or from a JSON URL read by a coroutine, and
 * readiness is reported through screenReadyCallback. The empty virtual hooks
 * (PopulateWithBookData, ParseJsonData, GetNextPageOfData, InitialiseScroller) are overridden per
 * screen. On suspend the scroll position is saved; on resume forceRefresh is set so that
 * RefreshScrollerOnAppActive rebuilds the scroller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;

using SimpleJSON;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;
using PlayerPrefs = PreviewLabs.PlayerPrefs;

public class AbstractShopScreen : MonoBehaviour
{
	public ShopScreenType screenType;
	public ScrollRect scrollRect;

	protected RectTransform 						rt;

	protected Button[] 								allButtons;
	/// <summary>
	/// Parallel to allButtons by index; FindAllUIInteractableStates fills it with each button's
	/// interactable flag at snapshot time.
	/// </summary>
	protected bool[] 								buttonIsEnabled;

	protected ScrollRect[] 							allScrollers;
	protected bool[] 								scrollerIsEnabled;

	/// <summary>
	/// Copy of the array passed to StartUp, or null when StartUp got null or an empty array.
	/// </summary>
	protected object[]								originalValue;
	public bool										refreshUpdate;
	[SerializeField] protected bool					nextPageProcessing;

	public const float 								CELL_VIEW_WIDTH 		= 400;
	public const float 								CELL_VIEW_HEIGHT 		= 550;
	protected const float 							OFFSET 					= 0;

	public bool 									runUpdateEveryFrame;
	public bool 									androidBackButtonEnabled;
	public bool										androidBackButtonWasEnabled;

	protected JSONNode								rootNode;
	protected string 								jsonUrl;
	protected List<BookShopData>					bookDataList = new List<BookShopData>();
	
	protected System.Action 						animationCompleteCallback;
	protected System.Action 						screenReadyCallback;
	
	/// <summary>
	/// Set by the base PopulateWithBookData and ParseJsonData. Once true, GetDataFromRDSCache and
	/// LoadData skip loading and go straight to ScreenReadyToShow. Nothing in this class sets it
	/// back to false.
	/// </summary>
	private bool 									_dataLoaded;
	[SerializeField] protected DataQueryType		currentDataQueryType;
	[SerializeField] protected ShopScreenType		previousScreen;
	
	protected bool 									startInitialised;

	protected bool 									needToRefreshCanvas = true;
	
	protected bool 									appSuspended;
	protected bool 									forceRefresh;
	protected const float							TIME_BETWEEN_REFRESHES 	= 0.5f;
	protected float 								timeBeforeNextRefresh;

	protected bool 									nativeDialogWasShowing;
	/// <summary>
	/// Reset to 0 by RestartAfterSuspend and by a forced refresh in RefreshScrollerOnAppActive.
	/// </summary>
	protected int 									frameCountDelay;

	protected ScreenOrientation						currentOrientation;
	protected ScreenOrientation						previousOrientation;


	[SerializeField] protected EnhancedScroller		myScroller;
	[SerializeField] protected int					columnCount;

	[SerializeField] protected int					currentStartDataIndex;
	[SerializeField] protected int					currentCellToDataIndex;
	[SerializeField] protected int					currentEndDataIndex;

	[SerializeField] protected int					currentCellViewIndex;
	[SerializeField] protected int					lastCellViewIndex;
	[SerializeField] protected float 				myScrollerPosition;

	[SerializeField] protected float				cellViewBeforePosition;
	[SerializeField] protected float				cellViewAfterPosition;
	[SerializeField] protected float				cellViewDeltaPosition;


	protected bool 									debugEnable;

	protected const float DELAY_BEFORE_NEXT_GARBAGE_COLLECTION = 6f;
	/// <summary>
	/// Starts at 6, so a non-forced RunGarbageCollector call does nothing until Time.time passes 6
	/// seconds.
	/// </summary>
	protected float timeForNextGarbageCollection = DELAY_BEFORE_NEXT_GARBAGE_COLLECTION;
	private AbstractGoTween screenTween;
	
	/// <summary>
	/// Starts false and is re-armed only when the scroll leaves the bottom, so the first arrival at
	/// the bottom after enabling does not request a page.
	/// </summary>
	private bool _canLoadMore;
	[SerializeField] protected float lastCellOffset;
	[SerializeField] protected int numberOfActiveCells;

	/// <summary>
	/// 1 is the top in ScrollRect's vertical normalised position.
	/// </summary>
	[SerializeField] protected float verticalNormalisedPos = 1f;

	[SerializeField] protected int maxVisibleWholeRows;
	
	/// <summary>
	/// On losing focus the scroll position is saved. On regaining it, the restart is skipped while
	/// a native dialog is flagged or an IAP purchase is in progress.
	/// </summary>
	protected virtual void OnApplicationFocus(bool hasFocus)
	{
		appSuspended = !hasFocus;

		if (appSuspended)
		{
			SuspendModeCleanUp(true);
		}
		else
		{
			if (!nativeDialogWasShowing)
			{
				if (IAPManager.Instance != null)
				{
					if (!IAPManager.Instance.PurchaseInProgress)
					{
						RestartAfterSuspend();
					}
				}
				else
				{
					RestartAfterSuspend();
				}
	
				nativeDialogWasShowing = false;
			}
		}
	}
	
	/// <summary>
	/// Same resume rules as OnApplicationFocus, driven by the pause flag instead of the focus flag.
	/// </summary>
	protected virtual void OnApplicationPause(bool appPaused)
	{
		appSuspended = appPaused;
	
		if (appSuspended)
		{
			SuspendModeCleanUp(true);
		}
		else
		{
			if (!nativeDialogWasShowing)
			{
				if (IAPManager.Instance != null)
				{
					if (!IAPManager.Instance.PurchaseInProgress)
					{
						RestartAfterSuspend();
					}
				}
				else
				{
					RestartAfterSuspend();
				}
	
				nativeDialogWasShowing = false;
			}
		}
	}
	
	protected virtual void OnApplicationQuit()
	{
		SuspendModeCleanUp(false);
	}
	
	/// <summary>
	/// Sets forceRefresh for RefreshScrollerOnAppActive. previousOrientation is set to the other
	/// orientation family (Unknown counts as portrait), so it differs from currentOrientation after
	/// resume. Other enum values leave it unchanged.
	/// </summary>
	protected virtual void RestartAfterSuspend()
	{
		if (Debug.isDebugBuild)
		{
			Debug.Log(gameObject.name + " : RestartAfterSuspend: ");
		}
	
		frameCountDelay											= 0;
		needToRefreshCanvas 									= true;
		forceRefresh											= true;
	
		switch (currentOrientation)
		{
			case ScreenOrientation.LandscapeLeft:
			case ScreenOrientation.LandscapeRight:
				previousOrientation 							= ScreenOrientation.Portrait;
				break;
			case ScreenOrientation.Portrait:
			case ScreenOrientation.PortraitUpsideDown:
				previousOrientation 							= ScreenOrientation.LandscapeLeft;
				break;
			case ScreenOrientation.Unknown:
				previousOrientation 							= ScreenOrientation.LandscapeLeft;
				break;
		}
	}
	
	protected virtual void OnRectTransformDimensionsChange()
	{
		if (Debug.isDebugBuild && debugEnable)
		{
			Debug.Log(gameObject.name + " : OnRectTransformDimensionsChange: ");
		}
	}
	
	protected virtual void HandleDeviceResolutionChange(Vector2 newResolution)
	{
		if (Debug.isDebugBuild && debugEnable)
		{
			Debug.Log(gameObject.name + " : HandleDeviceResolutionChange: " + newResolution);
		}
	}
	
	protected virtual void HandleDeviceOrientationChange(DeviceOrientation newOrientation)
	{
		if (Debug.isDebugBuild && debugEnable)
		{
			Debug.Log(gameObject.name + " : HandleDeviceOrientationChange: " + newOrientation);
		}
	}
	
	/// <summary>
	/// The base ignores isSuspended and only saves the scroll position; overrides add their own
	/// cleanup.
	/// </summary>
	protected virtual void SuspendModeCleanUp(bool isSuspended)
	{
		SaveCurrentScrollPosition();
	}

	/// <summary>
	/// Requires ShopController.instance to exist before any screen is enabled.
	/// </summary>
	protected virtual void OnEnable()
	{
		ShopController.instance.SetScreenTitle(string.Empty);
	}

	protected virtual void OnDisable()
	{
		refreshUpdate = false;
		forceRefresh = false;
	}

	/// <summary>
	/// Activates the screen and turns on per-frame updates and back-button handling. The argument
	/// array is copied element by element, so later changes to the caller's array do not reach
	/// originalValue.
	/// </summary>
	public virtual void StartUp(object[] value = null, bool enableHomeMenuAnimaton = true)
	{
		if (Debug.isDebugBuild && debugEnable)
		{
			Debug.Log(gameObject.name + ": StartUp: ");
		}
		
		gameObject.SetActive(true);
		refreshUpdate 							= true;
		
		if (value != null && value.Length > 0)
		{
			originalValue 						= new object[value.Length];

			for (int i = 0; i < originalValue.Length; i++)
			{
				originalValue[i] 				= value[i];
			}
		}
		else
		{
			originalValue 						= null;
		}
		
		runUpdateEveryFrame 					= true;
		androidBackButtonEnabled				= true;
	}

	public virtual void FrameUpdate()
	{
		if (androidBackButtonEnabled && CheckIfBackButtonPressed())
		{
		}
	}

	/// <summary>
	/// Reverses StartUp; deactivating the GameObject also triggers OnDisable, which clears the
	/// refresh flags.
	/// </summary>
	public virtual void CleanUp(object[] value = null)
	{
		if (Debug.isDebugBuild && debugEnable)
		{
			Debug.Log(gameObject.name + ": CleanUp: ");
		}
		
		refreshUpdate 							= false;
		runUpdateEveryFrame 					= false;
		androidBackButtonEnabled				= false;

		gameObject.SetActive(false);
	}

	/// <summary>
	/// Reports Escape, which Unity maps to the Android back button, only on the frame it goes down.
	/// </summary>
	public virtual bool CheckIfBackButtonPressed()
	{
		bool foundBackButtonPressed				= false;
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			if (Debug.isDebugBuild && debugEnable)
			{
				Debug.Log(gameObject.name + ": CheckIfBackButtonPressed: backButtonPressed TRUE");
			}
				
			foundBackButtonPressed				= true;
		}
				
		return foundBackButtonPressed;
	}

	/// <summary>
	/// Assigns the shared global list by reference rather than copying it. The base
	/// PopulateWithBookData only marks the data as loaded and never calls screenReadyCallback, so
	/// an override has to call ScreenReadyToShow.
	/// </summary>
	public virtual void GetDataFromRDSCache(System.Action completeCallback)
	{
		screenReadyCallback						= completeCallback;

		if (_dataLoaded)
		{
			ScreenReadyToShow();
		}
		else
		{
			bookDataList = AmazonRDSManager.Instance.bookDataGlobalList;
			PopulateWithBookData();
		}
	}
	
	/// <summary>
	/// The coroutine is started by its string name, so it can be stopped by the same name.
	/// </summary>
	public virtual void LoadData(string url, ShopScreenType previousScreen, System.Action completeCallback)
	{
		screenReadyCallback						= completeCallback;

		if (_dataLoaded)
		{
			ScreenReadyToShow();
		}
		else
		{
			bookDataList.Clear();

			jsonUrl 								= url;
			StartCoroutine("_LoadJsonData");   
		}
	}

	public virtual void PopulateWithBookData(BookShopData bookData = null, System.Action completeCallback = null)
	{
		_dataLoaded 							= true;
	}
	
	protected virtual void GetNextPageOfData(DataQueryType dataQueryType)
	{
	
	}

	/// <summary>
	/// Throttled to one run every 6 seconds unless forced. For example, a call at Time.time 10 runs
	/// and pushes the next allowed run to after 16.
	/// </summary>
	protected virtual void RunGarbageCollector(bool force = false)
	{
		if (force || timeForNextGarbageCollection < Time.time)
		{
			timeForNextGarbageCollection = Time.time + DELAY_BEFORE_NEXT_GARBAGE_COLLECTION;
			
			Resources.UnloadUnusedAssets();
			System.GC.Collect();
		}
	}

	protected virtual void ParseJsonData()
	{
		_dataLoaded = true;
	}

	protected virtual void ScreenReadyToShow()
	{
		if (screenReadyCallback != null)
		{
			screenReadyCallback();
		}
	}

	/// <summary>
	/// On success the parsed root goes to ParseJsonData, which must report readiness itself. On
	/// error, rootNode is left as it was and ScreenReadyToShow is called directly, so the caller is
	/// still released.
	/// </summary>
	protected IEnumerator _LoadJsonData ()
	{  
		Debug.Log(gameObject.name + ": _LoadJsonData: " + jsonUrl);
	
		WWW jsonLoader 							= new WWW(jsonUrl);
		yield return jsonLoader;
	
		if (string.IsNullOrEmpty(jsonLoader.error))
		{
			rootNode = JSON.Parse(jsonLoader.text);
			ParseJsonData();
		}
		else
		{
			Debug.Log(jsonLoader.error);
			ScreenReadyToShow();
		}
	}

	/// <summary>
	/// Destroys any running tween first so only one moves the screen. Only x changes; y keeps its
	/// current anchored value. The move takes 0.3 s with QuadInOut easing, and each call replaces
	/// the completion callback.
	/// </summary>
	public void AnimateFromTo(float fromXPos, float toXpos, Action completeCallback = null)
	{
		if (screenTween != null)
		{
			screenTween.destroy();	
		}
		
		animationCompleteCallback 				= completeCallback;

		if (rt == null)
		{
			rt 									= GetComponent<RectTransform>();
		}

		rt.anchoredPosition						= new Vector2(fromXPos, rt.anchoredPosition.y);

		Vector2 toPos 							= new Vector2(toXpos, rt.anchoredPosition.y);
		
		screenTween								= Go.to(rt, 0.3f, new GoTweenConfig().anchoredPosition(toPos).setEaseType(GoEaseType.QuadInOut).onComplete(TweenComplete));
	}

	private void TweenComplete(AbstractGoTween tween)
	{
		if (animationCompleteCallback != null)
		{
			animationCompleteCallback();
		}
	}

	/// <summary>
	/// Does nothing while suspended or unless forceRefresh is set, and consumes the flag so the
	/// rebuild happens once per resume. InitialiseScroller(false) keeps the current position
	/// instead of jumping to the start.
	/// </summary>
	protected virtual void RefreshScrollerOnAppActive()
	{
		if (!appSuspended)
		{
			currentOrientation 						= Screen.orientation;

			if (forceRefresh)
			{
				forceRefresh						= false;

				if (Debug.isDebugBuild && debugEnable)
				{
					Debug.Log(gameObject.name + ": RefreshScrollerOnAppActive: forceRefresh");
				}

				previousOrientation 				= Screen.orientation;

				InitialiseScroller(false);

				needToRefreshCanvas					= true;
				frameCountDelay 					= 0;
			}
		}
	}

	protected virtual void InitialiseScroller(bool resetToStartPosition = true)
	{

	}

	/// <summary>
	/// pos.y at or below 0 is the bottom of a vertical scroll. For example, reaching 0 with
	/// _canLoadMore true requests one page and disarms; further movement at 0 does nothing until y
	/// rises above 0 again.
	/// </summary>
	public virtual void OnScrollRectValueChanged(Vector2 pos)
	{
		if (pos.y <= 0)
		{
			if (_canLoadMore)
			{
				if (!nextPageProcessing)
				{
					GetNextPageOfData(currentDataQueryType);
				}

				_canLoadMore = false;
				Debug.Log("Loading more...");
			}
		}
		else
		{
			_canLoadMore = true;
		}
	}

	/// <summary>
	/// Records the scroller's pixel span from the first to the last active cell view, then the raw
	/// scroll position. The first active row decides cellOffset: if its top and centre are clipped,
	/// or both its top and bottom are, restoring starts one row later. For example, start index 4
	/// with the first row's top and centre clipped gives lastCellViewIndex = Clamp(5, 0,
	/// currentEndDataIndex).
	/// </summary>
	protected virtual void SaveCurrentScrollPosition()
	{
		if (columnCount > 0)
		{
			cellViewBeforePosition 					= myScroller.GetScrollPositionForCellViewIndex(myScroller.StartCellViewIndex, EnhancedScroller.CellViewPositionEnum.Before);
			cellViewAfterPosition 					= myScroller.GetScrollPositionForCellViewIndex(myScroller.EndCellViewIndex, EnhancedScroller.CellViewPositionEnum.After);
			cellViewDeltaPosition 					= cellViewAfterPosition - cellViewBeforePosition;
		}

		if (myScroller != null)
		{
			myScrollerPosition 						= myScroller.ScrollPosition;
				
			int cellOffset 							= 0;
			maxVisibleWholeRows = 0;
			
			for (int j = 0; j < myScroller._activeCellViews.Count; j++)
			{
				// The direct cast throws if an active cell view is not a SingleRowCellsView.
				SingleRowCellsView cell 			= (SingleRowCellsView)myScroller._activeCellViews[j];
				
				if (cell != null)
				{
					if (j == 0)
					{
						if (Debug.isDebugBuild && debugEnable)
						{
							Debug.Log(gameObject.name + ": SaveCurrentScrollPosition: cell.topOutsideOfView: " + cell.topOutsideOfView);
						}
						
						if (Debug.isDebugBuild && debugEnable)
						{
							Debug.Log(gameObject.name + ": SaveCurrentScrollPosition: cell.bottomOutsideOfView: " + cell.bottomOutsideOfView);
						}

						if (cell.topOutsideOfView && cell.bottomOutsideOfView == false)
						{
							if (cell.centreOutsideOfView)
							{
								lastCellOffset 			= 0;
								cellOffset 				= 1;
							}
							else
							{
								lastCellOffset 			= 0;
								cellOffset 				= 0;
							}
						}
						else if (cell.topOutsideOfView && cell.bottomOutsideOfView)
						{
							lastCellOffset				= 0;
							cellOffset					= 1;
						}
						else
						{
							lastCellOffset 				= 0;
						}
							
						if (Debug.isDebugBuild && debugEnable)
						{
							Debug.LogWarning(gameObject.name + ": SaveCurrentScrollPosition: cellOffset: " + cellOffset);
						}
					}
						
					// Counts rows with neither edge clipped; the loop resets this count to 0
					// first.
					if (cell.topOutsideOfView == false && cell.bottomOutsideOfView == false)
					{
						maxVisibleWholeRows++;
					}
				}
			}

			lastCellViewIndex 							= Mathf.Clamp(currentStartDataIndex + cellOffset + (lastCellOffset < 0 ? -1 : 0), 0, currentEndDataIndex);

			if (Debug.isDebugBuild && debugEnable)
			{
				Debug.LogWarning(gameObject.name + ": SaveCurrentScrollPosition: currentStartDataIndex: " + currentStartDataIndex + " ," + "lastCellOffset: " + lastCellOffset);
			}
			
			if (Debug.isDebugBuild && debugEnable)
			{
				Debug.LogWarning(gameObject.name + ": SaveCurrentScrollPosition: lastCellViewIndex: " + lastCellViewIndex + " ," + "cellOffset: " + cellOffset);
			}
		}
		
		if (scrollRect != null)
		{
			verticalNormalisedPos				= scrollRect.verticalNormalizedPosition;
		}
	}

	/// <summary>
	/// Snapshots which buttons are interactable and which scrollers are enabled, plus the
	/// back-button flag. GetComponentsInChildren without arguments skips inactive children, so
	/// controls hidden at this moment are never toggled later.
	/// </summary>
	public void FindAllUIInteractableStates()
	{
		allButtons 								= gameObject.GetComponentsInChildren<Button>();
		buttonIsEnabled 						= new bool[allButtons.Length];
		for (int i = 0; i < buttonIsEnabled.Length; i++)
		{
			if (allButtons[i] != null)
			{
				buttonIsEnabled[i] 				= allButtons[i].interactable;
			}
		}

		allScrollers							= gameObject.GetComponentsInChildren<ScrollRect>();
		scrollerIsEnabled 						= new bool[allScrollers.Length];
		for (int i = 0; i < scrollerIsEnabled.Length; i++)
		{
			if (allScrollers[i] != null)
			{
				scrollerIsEnabled[i] 			= allScrollers[i].enabled;
			}
		}

		androidBackButtonWasEnabled				= androidBackButtonEnabled;
	}
	
	/// <summary>
	/// Toggles only the controls that were on at snapshot time, so controls that were off stay off
	/// after enable(true). Without a prior snapshot, only a warning is logged. The back button is
	/// touched only if it was enabled at snapshot time.
	/// </summary>
	public void EnableAllActiveInteractables(bool enable)
	{
		if (buttonIsEnabled != null)
		{
			for (int i = 0; i < buttonIsEnabled.Length; i++)
			{
				if (buttonIsEnabled[i])
				{
					if (allButtons[i] != null)
					{
						allButtons[i].enabled 	= enable;
					}
				}
			}
		}
		else
		{
			if (Debug.isDebugBuild && debugEnable)
			{
				Debug.LogWarning(gameObject.name + ": EnableAllActiveInteractables: buttonIsEnabled NULL");
			}
		}
		
		if (scrollerIsEnabled != null)
		{
			for (int i = 0; i < scrollerIsEnabled.Length; i++)
			{
				if (scrollerIsEnabled[i])
				{
					if (allScrollers[i] != null)
					{
						allScrollers[i].enabled	= enable;
					}
				}
			}
		}
		else
		{
			if (Debug.isDebugBuild && debugEnable)
			{
				Debug.LogWarning(gameObject.name + ": EnableAllActiveInteractables: scrollerIsEnabled NULL");
			}
		}

		if (androidBackButtonWasEnabled)
		{
			androidBackButtonEnabled				= enable;
		}
	}

	/// <summary>
	/// FrameUpdate runs only between StartUp and CleanUp, while runUpdateEveryFrame is set.
	/// </summary>
	private void Update()
	{
		if (runUpdateEveryFrame)
		{
			FrameUpdate();
		}
	}
}
