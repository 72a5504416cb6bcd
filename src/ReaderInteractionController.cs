/*
 * Turns pointer input on the reader's full-screen image into reading actions. While the menu is
 * open, a drag with no hotspot selected draws a new sound hotspot point by point, and a long
 * enough horizontal drag throws a selected hotspot off screen. While the menu is closed, the same
 * drag turns to the next or previous page or comic panel. A pointer held 0.3 s without dragging
 * raises a long-press event, and a release raises tap and long-press-completed events. swipeDone
 * makes each drag act at most once, and losing focus or pausing ends any drawing and cancels the
 * pending long press.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Single live instance that takes drag and pointer events on its own Image, so it gets input only
/// while Activate has that Image enabled.
/// </summary>
public class ReaderInteractionController : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerUpHandler, IPointerDownHandler
{
	public enum DraggingDirection
	{
		None,
		Left,
		Right
	}

	public RectTransform canvasTransform;

	/// <summary>
	/// Raised once per swipe; Left means the pointer moved left of where the drag began.
	/// </summary>
	public event System.Action<DraggingDirection> onDraggingDirectionChanged;
	public event System.Action onPageMoveCompleted;
	public event System.Action onComicPanelMoveCompleted;
	public event System.Action<Vector2> onPageDoubleTapped;
	public event System.Action<Vector2> onPageTapped;
	public event System.Action<Vector2> onPageLongPressStarted;
	public event System.Action<Vector2> onPageLongPressCompleted;

	// Static instance, singleton
	public static ReaderInteractionController instance { get; private set; }

	/// <summary>
	/// Drag start in canvasTransform local space; OnDrag measures the horizontal swipe distance
	/// from it.
	/// </summary>
	private Vector2 DragStartPosition;
	/// <summary>
	/// Last point added to the outline, in the same local space, used to space out new points.
	/// </summary>
	private Vector2 PrevDrawnPoint;
	private Image img;
	/// <summary>
	/// Time.time when the outline last grew; Update checks it against a 0.1 s gap to pause the
	/// drawing sound.
	/// </summary>
	private float lastTimePointAdded = 0.0f;

	private bool _isDrawing = false;
	public bool IsDrawing { get { return _isDrawing; } }

	private float _tapBeganTime = 0.0f;
	private bool _longPressActive = false;
	private Vector2 pointerDownPos;

	private const float inchesToCentimeters = 2.54f;

	private bool appSuspended = false;
    private bool swipeDone = false;
    /// <summary>
    /// Horizontal distance in canvas local units a drag must pass to count as a swipe: a start at x
    /// 100 and a move to x 88 gives 12 and makes a left swipe.
    /// </summary>
    private float minSwipeDistance = 10f;

    /// <summary>
    /// Focus loss and pause run the same cleanup, so a drag cut short by the system leaves no
    /// outline half drawn and no long press pending.
    /// </summary>
    void OnApplicationFocus(bool hasFocus)
    {
        appSuspended = !hasFocus;

        if (appSuspended) {
            SuspendModeCleanUp();
        }
    }

    void OnApplicationPause(bool appPaused)
    {
        appSuspended = appPaused;

        if (appSuspended) {
            SuspendModeCleanUp();
        }
    }

    void OnApplicationQuit()
    {
    }

    void OnDestroy()
    {
        if (instance == this) instance = null;
    }

	void Awake()
	{
		// The first instance claims the singleton and starts with its Image off, so it catches no
		// input until Activate(true).
		if (instance == null)
		{
			instance = this;
			img = GetComponent<Image>();
			Activate(false);
		} 
		else 
		{
			Destroy(gameObject);  // Destory other instances
		}
	}

	/// <summary>
	/// Fetches the Image again if it is missing, and does nothing on an object that has none.
	/// </summary>
	public void Activate(bool show)
	{
        if (Debug.isDebugBuild) {
            Debug.Log ("ReaderInteractionController: Activate: " + show.ToString ());
        }

		if (img == null) {
			img = GetComponent<Image> ();
		}

		if (img != null) {
			img.enabled = show;
		}
			
	}

	/// <summary>
	/// Converts screen DPI to pixels per centimetre; when Screen.dpi reports 0, the 160 fallback
	/// gives 160 / 2.54 ≈ 63 pixels per cm.
	/// </summary>
	public float ScreenPixelsPerCm
	{
		get
		{
			float defaultDpi = 72f; //assume a default dpi of 72
			defaultDpi = 160f; // let's use 160 seeing we develop on Galaxy 8 which reports wrong dpi
			return (Screen.dpi == 0f? defaultDpi : Screen.dpi)/inchesToCentimeters;
		}
	}

    public void OnBeginDrag(PointerEventData eventData)
	{
        // A drag is not a long press, so the timer started in OnPointerDown is stopped.
        CancelInvoke ("TriggerLongPress");

		RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasTransform,eventData.position,Camera.main, out DragStartPosition);
        // Cleared per drag so this gesture may act once.
        swipeDone = false;
        if (ReaderUIController.instance.IsVisible)
		{
            // With the menu open and nothing selected, the drag starts a fresh outline on the next
            // free sound hotspot, mapped into page or panel coordinates.
            if (HotspotsManager.instance.SelectedHotspot == null) {	// Only if no hotspots are selected
				PrevDrawnPoint = DragStartPosition;
				_isDrawing = true;
                lastTimePointAdded = Time.time;
				HotspotsManager.instance.NextFreeSoundHotspot.ClearData();
				HotspotsManager.instance.NextFreeSoundHotspot.StartDrawing(ConvertScreenPointToHotspot(PrevDrawnPoint), PageSide.Left);
				SoundManager.instance.StartDrawingSound();
			}
		}
		else
		{
			ReaderUIController.instance.DisplayMenu(false, false);
		}
	}

	public void OnDrag(PointerEventData eventData)
	{
        Vector2 pos;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasTransform, eventData.position, Camera.main, out pos);
        // Positive when the pointer is left of the drag start.
        float dragAmountX = DragStartPosition.x - pos.x;

        // Once a swipe has fired, the remaining drag events of this gesture are ignored.
        if (swipeDone)
        {
            return;
        }

        if (ReaderUIController.instance.IsVisible) {
            if (HotspotsManager.instance.SelectedHotspot != null) {   // only when a hotspot is selected
                // Past the threshold a selected hotspot is thrown off screen in the swipe's
                // direction, unless a recording is running; swipeDone is set either way, so the
                // gesture ends.
                if (Mathf.Abs(dragAmountX) > minSwipeDistance) {
                    swipeDone = true;
                    if (!SoundManager.instance.IsRecording)
                    {
                        if (dragAmountX > 0)
                        {
                            HotspotsManager.instance.SelectedHotspot.MoveOffscreenLeft();
                        }
                        else
                        {
                            HotspotsManager.instance.SelectedHotspot.MoveOffscreenRight();
                        }
                    }
                    return;
                }
            } else {        // we are drawing
				Vector2 localPos;
				RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasTransform, eventData.position, Camera.main, out localPos);

				// Squared distance, so 50 means about 7.07 units; shorter moves are skipped so the
				// outline does not gain a point every frame.
				float distPerFrame = (PrevDrawnPoint - localPos).sqrMagnitude;
				if (distPerFrame> 50) {
					HotspotsManager.instance.NextFreeSoundHotspot.AddPoint(ConvertScreenPointToHotspot(localPos), PageSide.Left);
					PrevDrawnPoint = localPos;
					lastTimePointAdded = Time.time;
				}
			}
		}
		else
		{
            if (Mathf.Abs(dragAmountX) > minSwipeDistance) {
                swipeDone = true;

                // A left swipe moves the next page or panel to 0 and a right swipe the previous
                // one, passing the matching completion event as the callback.
                if (dragAmountX > 0) {			// swiping left
				if (onDraggingDirectionChanged != null)
				{
					onDraggingDirectionChanged(DraggingDirection.Left);
				}

                    if (ReaderController.Instance.BookViewMode == ReaderController.ViewMode.FullPages) {
                        ReaderController.Instance.NextPage.MoveTo(0, onPageMoveCompleted);
                }
                    else if (ReaderController.Instance.BookViewMode == ReaderController.ViewMode.ComicPanels) {
                    ReaderController.Instance.NextComicPanel.MoveTo(0, onComicPanelMoveCompleted);
                    }
                }
                else {							// swiping right
				if (onDraggingDirectionChanged != null)
				{
					onDraggingDirectionChanged(DraggingDirection.Right);
				}

                    if (ReaderController.Instance.BookViewMode == ReaderController.ViewMode.FullPages) {
                    ReaderController.Instance.PrevPage.MoveTo(0, onPageMoveCompleted);
                    }
                    else if (ReaderController.Instance.BookViewMode == ReaderController.ViewMode.ComicPanels) {
                        ReaderController.Instance.PrevComicPanel.MoveTo(0, onComicPanelMoveCompleted);
                    }
                }
            }
		}	
	}

    public void OnEndDrag(PointerEventData eventData)
	{
        // A drag that already swiped has acted, so nothing is finished here.
        if (swipeDone) {
            return;
        }

        // With the menu open, a drag that drew ends the outline and stops the drawing sound.
        if (ReaderUIController.instance.IsVisible && _isDrawing)
		{
			_isDrawing = false;
			HotspotsManager.instance.NextFreeSoundHotspot.FinishDrawing();
			SoundManager.instance.StopDrawingSound();
		}
		else
		{
            swipeDone = true;
		}
	}

    public void OnPointerDown(PointerEventData eventData)
	{
        // A press that arrives during a drag starts no long-press timer.
        if (eventData.dragging) {
            return;
        }

		pointerDownPos = eventData.position;
        // The screen position is kept for the long-press event; TriggerLongPress runs after 0.3 s
        // unless a drag or a release cancels it.
        Invoke("TriggerLongPress", .3f);
	}

    public void OnPointerUp(PointerEventData eventData)
	{
        CancelInvoke ("TriggerLongPress");

        // Any release without a drag counts as a tap, even one ending a long press, so both events
        // can fire on the same release; handlers get screen coordinates.
        if (!eventData.dragging) {
            Vector2 pos;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasTransform, eventData.position, eventData.pressEventCamera, out pos);
			if (onPageTapped != null) {
				onPageTapped(eventData.position);
			}
		}

		if (_longPressActive) {
			if (onPageLongPressCompleted != null) {
				onPageLongPressCompleted(eventData.position);
			}
		}

		_longPressActive = false;
	}

	/// <summary>
	/// Maps a canvas-local point into the hotspot coordinates of the current comic panel or page,
	/// by view mode.
	/// </summary>
	Vector2 ConvertScreenPointToHotspot(Vector2 pos) {
		if (ReaderController.Instance.BookViewMode == ReaderController.ViewMode.ComicPanels) {
			return ReaderController.Instance.CurrentComicPanel.ConvertScreenPointToPanelHotspot(pos);
		} else {
			return ReaderController.Instance.CurrentPage.ConvertScreenPointToPageHotspot (pos);
		}
	}

	void TriggerLongPress()
	{
		_longPressActive = true;
		if (onPageLongPressStarted != null) {
			onPageLongPressStarted(pointerDownPos);
		}

	}

    void Update()
    {
		// The argument turns true once more than 0.1 s pass with no new point, and false again
		// when the next point is added.
		if (IsDrawing)
		{
            SoundManager.instance.PauseDrawingSound(((Time.time - lastTimePointAdded) > 0.1f));
		}
    }

    private void SuspendModeCleanUp()
    {
        // Cancels every pending Invoke on this component, the long press included.
        CancelInvoke();

        if (ReaderUIController.instance.IsVisible && _isDrawing) {
            _isDrawing = false;
            HotspotsManager.instance.NextFreeSoundHotspot.FinishDrawing();
            SoundManager.instance.StopDrawingSound();
        }

        // Makes the rest of an interrupted drag do nothing, and OnEndDrag then skips its own
        // cleanup.
        swipeDone = true;
    }
}
