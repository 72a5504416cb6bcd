/*
 * Swaps one Image between a menu sprite and a back sprite, either at once or with a short fade. In
 * the faded path the image fades out, the sprite changes in the tween's completion callback, and a
 * second tween fades it back in. The alpha is driven through MenuButtonAlpha, which the Go tweens
 * address by its name string.
 */
using UnityEngine;
using UnityEngine.UI;

public class HambugerButton : MonoBehaviour
{

    public Sprite menuSprite;
    public Sprite backSprite;
    public Image menuButton;

    [SerializeField]
    private bool _backButtonVisible = false;

    private float _menuButtonAlpha = 1f;
    /// <summary>
    /// Setting this rewrites the whole colour, so any tint on the image becomes white at this
    /// alpha; renaming the property breaks the string-based tweens.
    /// </summary>
    public float MenuButtonAlpha
    {
        get
        {
            return _menuButtonAlpha;
        }
        set
        {
            _menuButtonAlpha = value;
            menuButton.color = new Color(1f, 1f, 1f, _menuButtonAlpha);
        }
    }

    
    public bool IsBackButtonVisible
    {
        get {
            return _backButtonVisible;
        }
    }

    public void ShowBackButton(bool show, bool immediately = false)
    {
        // The flag changes before any fade ends, so IsBackButtonVisible reports the target state
        // during the animation.
        _backButtonVisible = show;

        if (immediately)
        {
            menuButton.sprite = (show) ? backSprite : menuSprite;
            
            MenuButtonAlpha = 1f;
        }
        else
        {
            // Resetting to 1 makes the fade-out start from fully visible; the swap takes about 0.3
            // s: 0.1 s out, a 0.1 s delay, then 0.1 s in.
            MenuButtonAlpha = 1f;

            if (show)
            {
                Go.to(this, 0.1f, new GoTweenConfig()
                .floatProp("MenuButtonAlpha", 0f)
                .onComplete(SwitchToBackButton)
                );
            }
            else
            {
                Go.to(this, 0.1f, new GoTweenConfig()
                .floatProp("MenuButtonAlpha", 0f)
                .onComplete(SwitchToMenuButton)
                );
            }
        }
    }

    private void SwitchToBackButton(AbstractGoTween tween)
    {
        menuButton.sprite = backSprite;

        Go.to(this, 0.1f, new GoTweenConfig()
        .floatProp("MenuButtonAlpha", 1f)
        .setDelay(0.1f)
        );
    }

    private void SwitchToMenuButton(AbstractGoTween tween)
    {
        menuButton.sprite = menuSprite;

        Go.to(this, 0.1f, new GoTweenConfig()
        .floatProp("MenuButtonAlpha", 1f)
        .setDelay(0.1f)
        );
    }

	// Use this for initialization
	void Awake ()
    {
        // Falls back to the first Image on this object or its children when none is assigned.
        if (menuButton == null)
        {
            menuButton = GetComponentInChildren<Image>();
        }
	}

}
