/*
 * Drives the reader's slide-out menu: three buttons slide between anchored zero and offscreen
 * corners, a separate menu button slides in and out with the page number, and an options panel
 * offers save and reset. Opening or closing the menu drops any hotspot selection and hides the
 * options panel, which turns ReaderInteractionController's input surface back on. Reset goes
 * through a native confirm dialog, and didRequestDialogEvent makes the confirm and cancel handlers
 * act only on an answer to a request made by ResetBook. A confirmed reset shows the loading
 * screen, hides the reader and resets the current plist.
 */
using UnityEngine;
using UnityEngine.UI;
using com.dradanor.nativeMedia;

public class ReaderUIController : MonoBehaviour
{
	/// <summary>
	/// Raised with the new state only when DisplayMenu actually changes it.
	/// </summary>
	public event System.Action<bool> onMenuVisiblityChanged;

	public RectTransform exitButtonRT;
	public RectTransform helpButtonRT;
	public RectTransform optionsButtonRT;
	public RectTransform menuParent;

	public RectTransform menuButton;

	[Space(12)]
	public RectTransform optionsTransform;

	public RectTransform pageNumberText;

	public Sprite ResetSpriteMebooks;
	public Sprite ResetSpriteAlsatro;
	public Image ResetButtonImage;

	public static ReaderUIController instance { get; private set; }		// Static instance, singleton

	/// <summary>
	/// Set only by ResetBook and cleared by the first confirm or cancel and on enable or disable,
	/// so each request has at most one answer acted on.
	/// </summary>
	bool didRequestDialogEvent;

	void Awake()
	{
		if (instance == null)
		{
			instance = this;
			// _buttonVisible and _isVisible start true, so these hide calls are not skipped; both
			// run without animation or sound.
			ResetButtonImage.sprite = ResetSpriteMebooks;
			ShowMenuButton(false, false, null);
			DisplayMenu(false, false);
			didRequestDialogEvent = false;
		} 
		else 
		{
			Destroy(gameObject);  // Destory other instances
		}
	}

	// This can be called if the MonoBehaviour is enabled or disabled
	void OnDisable() 
	{
		// Handlers are unhooked on disable and hooked again on enable, so a disabled menu ignores
		// dialogs; running slide tweens are destroyed.
		NativeDialogs.Event_DialogConfirmed -= HandleEvent_DialogConfirmed;
		NativeDialogs.Event_DialogCancelled -= HandleEvent_DialogCancelled;

		didRequestDialogEvent = false;

		if(exitTween != null)exitTween.destroy();
		if(helpTween != null)helpTween.destroy();
		if(optionsTween != null)optionsTween.destroy();
	}

	void OnEnable()
	{
		didRequestDialogEvent = false;
		NativeDialogs.Event_DialogConfirmed += HandleEvent_DialogConfirmed;
		NativeDialogs.Event_DialogCancelled += HandleEvent_DialogCancelled;
	}

    void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    void OnApplicationFocus(bool hasFocus)
    {
        
    }

    void OnApplicationPause(bool appPaused)
    {
        
    }

    void OnApplicationQuit()
    {
    }

	private AbstractGoTween exitTween;
	private AbstractGoTween helpTween;
	private AbstractGoTween optionsTween;
	/// <summary>
	/// Starts true to match the on-screen layout until Awake hides the menu.
	/// </summary>
	private bool _isVisible = true;
	public bool IsVisible {get{return _isVisible;}}
	private bool _buttonVisible = true;

	/// <summary>
	/// Offscreen targets in anchored units, each button leaving toward its own corner: exit goes
	/// 240 left and 240 up.
	/// </summary>
	private Vector2 exitButtonOffscreenPos = new Vector2(-240, 240);
	private Vector2 helpButtonOffscreenPos = new Vector2(240, -240);
	private Vector2 optionsButtonOffscreenPos = new Vector2(-240, -240);
	private float menuTweenTime = 0.15f;

	/// <summary>
	/// Flips the menu with sound and animation.
	/// </summary>
	public void ToggleMenu()
	{
		DisplayMenu (!IsVisible, true, true);
	}
	public void ShowMenuButton(bool show, bool animate = true, System.Action<AbstractGoTween> completeCallback = null)
	{
		// Returns at once when already in the requested state, in which case the callback never
		// runs; otherwise the button goes to x 0 when shown or x 240 when hidden, and the page
		// number follows its visibility at once.
		if (_buttonVisible == show)return;
		_buttonVisible = show;
		Vector2 endPos = new Vector2((show? 0:240),0);
		if (animate) {
			Go.to (menuButton, 0.3f, new GoTweenConfig ().anchoredPosition (endPos).setEaseType (GoEaseType.QuadInOut).onComplete (completeCallback));
		}
		else {
			menuButton.anchoredPosition = endPos;
		}
		pageNumberText.gameObject.SetActive (show);
	}

    public void DisplayMenu(bool show, bool playSound = true, bool animate = false)
    {
		// No change means no sound, tween or event.
		if (_isVisible == show)return;

        if (HotspotsManager.instance != null && HotspotsManager.instance.SelectedHotspot != null) {   // A hotspot is selected. Move and clear selected hotspot
            HotspotsManager.instance.SelectedHotspot.Select(false, false, false);
            HotspotsManager.instance.SelectedHotspot = null;
        }

		// Also turns the interaction surface back on through ShowResetOptions.
		ShowResetOptions (false);

		_isVisible = show;
		if (!animate) {
			if (show) {
				exitButtonRT.anchoredPosition = Vector2.zero;
				helpButtonRT.anchoredPosition = Vector2.zero;
				optionsButtonRT.anchoredPosition = Vector2.zero;
			} else {
				exitButtonRT.anchoredPosition = exitButtonOffscreenPos;
				helpButtonRT.anchoredPosition = helpButtonOffscreenPos;
				optionsButtonRT.anchoredPosition = optionsButtonOffscreenPos;
			}
		} else {
			if (show) {
				// Tweens are kept so OnDisable can destroy them; showing eases out and hiding
				// eases in, each over 0.15 s.
				exitTween = Go.to (exitButtonRT, menuTweenTime, new GoTweenConfig ().anchoredPosition (Vector2.zero).setEaseType (GoEaseType.QuadOut));
				helpTween = Go.to (helpButtonRT, menuTweenTime, new GoTweenConfig ().anchoredPosition (Vector2.zero).setEaseType (GoEaseType.QuadOut));
				optionsTween = Go.to (optionsButtonRT, menuTweenTime, new GoTweenConfig ().anchoredPosition (Vector2.zero).setEaseType (GoEaseType.QuadOut));
			} else {
				exitTween = Go.to (exitButtonRT, menuTweenTime, new GoTweenConfig ().anchoredPosition (exitButtonOffscreenPos).setEaseType (GoEaseType.QuadIn));
				helpTween = Go.to (helpButtonRT, menuTweenTime, new GoTweenConfig ().anchoredPosition (helpButtonOffscreenPos).setEaseType (GoEaseType.QuadIn));
				optionsTween = Go.to (optionsButtonRT, menuTweenTime, new GoTweenConfig ().anchoredPosition (optionsButtonOffscreenPos).setEaseType (GoEaseType.QuadIn));
			}
		}

        if (playSound) {
            // The same MenuOpen sound plays on closing as well.
            SoundManager.instance.PlaySfx(SoundManager.SoundEffect.MenuOpen);
        }
	 
		if (onMenuVisiblityChanged != null) {
			onMenuVisiblityChanged (show);
		}
    }

	/// <summary>
	/// The options panel and the interaction surface are exclusive: showing options turns off the
	/// reader's Image, so touches no longer reach the page.
	/// </summary>
	public void ShowResetOptions(bool show)
	{
		if (ReaderInteractionController.instance != null) {
			ReaderInteractionController.instance.Activate(!show);
		}
		optionsTransform.gameObject.SetActive(show);
	}

	public void HandleEvent_DialogConfirmed()
	{
		if (didRequestDialogEvent) {
			didRequestDialogEvent = false;

			// Hides the menu button, options and reader behind the loading screen before the plist
			// is reset.
			LoadingActivityController.Instance.ShowLoadingScreen(true);		// If this fails make sure there is a loading screen active!
			ShowMenuButton(false, false, null);
			ShowResetOptions(false);
			ReaderController.Instance.Show(false);
			DataManager.Instance.ResetCurrentPlist();
		}
	}
	
	public void HandleEvent_DialogCancelled()
	{
		if (didRequestDialogEvent) {
			didRequestDialogEvent = false;

			// A cancelled reset only closes the options panel.
			ShowResetOptions(false);
		}
	}

	public void ResetBook()
	{
        if (Debug.isDebugBuild) {
            Debug.Log (this.transform.name + ": ResetBook() ");
        }

		// Ignored until the book has loaded; the flag is set before the dialog opens so its answer
		// is accepted.
		if (!ReaderController.Instance.IsLoaded) {	// book not loaded yet
			return;
		}
		
		didRequestDialogEvent = true;
		
		NativeDialogs.ShowDialogConfirm(
			TranslationManager.GetTranslation("Text/TitleResetBook"), 
			TranslationManager.GetTranslation("Text/MsgResetBookInfo"), 
			TranslationManager.GetTranslation("Text/MsgOk"), 
			TranslationManager.GetTranslation("Text/MsgCancel")
			);
	}

	public void SaveBook()
	{
		// Saves, then closes the options panel.
		DataManager.Instance.SaveCurrentPlist();
        ShowResetOptions(false);
	}

	public void PlayHelpVideo()
	{
        // Picks the comic or picture-book tutorial by book type and plays it full screen with full
        // controls.
        if (ReaderController.Instance.IsComic) {
            if (Debug.isDebugBuild) {
                Debug.Log ("ReaderUIController: PlayHelpVideo() COMICS");
            }
            Handheld.PlayFullScreenMovie("MeComicsTutorial.mp4", Color.black, FullScreenMovieControlMode.Full);
        }
        else {
            if (Debug.isDebugBuild) {
                Debug.Log ("ReaderUIController: PlayHelpVideo() BOOKS");
            }
            Handheld.PlayFullScreenMovie("MeBooksTutorial.mp4", Color.black, FullScreenMovieControlMode.Full);
        }
	}

	public void CloseBook()
	{
		ReaderController.Instance.CloseBook();
	}

	public void ExitResetMode()
	{
        if (Debug.isDebugBuild) {
            Debug.Log (this.transform.name + ": ExitResetMode() ");
        }

        // Undoes what a confirmed reset hid: shows the menu button without animation, closes
        // options and shows the reader again.
        ShowMenuButton (true, false);
		ShowResetOptions(false);

		ReaderController.Instance.Show (true);
	}
}
