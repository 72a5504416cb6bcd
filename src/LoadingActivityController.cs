/*
 * Shows a full-screen loading overlay with a spinner on demand, and on its own whenever its rect
 * changes size, then hides it after a delay. The first instance becomes the static Instance and
 * survives scene loads. Accepted size changes go through ObscureDeviceScreenRotation, which shows
 * the overlay and schedules DisableLoadingScreen by name through Invoke.
 */
using UnityEngine;
using UnityEngine.UI;
using com.dradanor.utils;

public class LoadingActivityController : MonoBehaviour 
{
	public static LoadingActivityController Instance{ get; private set; }

	public	Image			backgroundImage;
	public	GameObject		spinner;

    public bool IsShowing { get; private set; }

	private static LoadingActivityController instance;
    private const float ROTATION_HIDE_TIME = 2.5f;
    private const float TIME_BETWEEN_REFRESHES = 0.5f;

    private float timeBeforeNextRefresh = 0;
	
	private bool appSuspended = false;
    private bool debugEnable = false;

    /// <summary>
    /// Restarts the hide timer: any pending DisableLoadingScreen is cancelled before a new one is
    /// scheduled, so only the latest call decides when the overlay closes.
    /// </summary>
    public void DelayDisableLoadingScreen(float delayTime = 1f)
    {
        CancelInvoke("DisableLoadingScreen");
        Invoke("DisableLoadingScreen", delayTime);
    }

	public void ShowLoadingScreen(bool show)
    {
        // Cancelling first means an explicit show is not closed by a timer set earlier.
        CancelInvoke("DisableLoadingScreen");

        IsShowing = show;
        if (backgroundImage != null) backgroundImage.enabled = show;
		if (spinner != null) spinner.SetActive (show);
	}

	void OnApplicationFocus( bool hasFocus )
    {
		appSuspended = !hasFocus;
		if (!appSuspended)
        {
        }
	}
	
	void OnApplicationPause( bool appPaused )
    {
        appSuspended = appPaused;
		if (!appSuspended)
        { 
        }
	}

    private void OnRectTransformDimensionsChange()
    {
        // Ignores events within 0.5 seconds of the last accepted one: an event at 10.0 sets the
        // next allowed time to 10.5, so one at 10.3 is dropped and one at 10.6 is handled.
        if (timeBeforeNextRefresh < Time.time)
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log (gameObject.name + " : OnRectTransformDimensionsChange: ");
            }


            timeBeforeNextRefresh = Time.time + TIME_BETWEEN_REFRESHES;


            ObscureDeviceScreenRotation();
        }
    }

    void HandleDeviceResolutionChange(Vector2 newResolution)
    {
        if (Debug.isDebugBuild)
        {
            Debug.Log (gameObject.name + " : HandleDeviceResolutionChange: " + newResolution.ToString());
        }

        ObscureDeviceScreenRotation();
    }

    void HandleDeviceOrientationChange(DeviceOrientation newOrientation)
    {
        if (Debug.isDebugBuild)
        {
            Debug.Log(gameObject.name + " : HandleDeviceOrientationChange: ");
        }

        ObscureDeviceScreenRotation();
    }

    private void ObscureDeviceScreenRotation()
    {
        if (Debug.isDebugBuild)
        {
            Debug.Log(gameObject.name + " : ObscureDeviceScreenRotation: ");
        }

        // The show must come before the delayed hide, because ShowLoadingScreen cancels pending
        // hides; reversed, the overlay would stay up.
        ShowLoadingScreen(true);
        DelayDisableLoadingScreen(ROTATION_HIDE_TIME);
    }

    void OnEnable()
    {
    }

    void OnDisable()
    {
    }

	void Awake()
    {
		// Later copies destroy themselves so Instance keeps the first; unassigned fields fall back
		// to the children at Loading and Loading/Spinner.
		if (Instance == null)
        {
			Instance = this;

            if(backgroundImage == null) 
            {
                backgroundImage = transform.FindChild("Loading").GetComponent<Image>();
            }

            if(spinner == null) 
            {
                spinner = transform.FindChild("Loading/Spinner").gameObject;
            }

			DontDestroyOnLoad( gameObject );
		}
        else
        {
            Destroy (gameObject);
        }
	}

  	// Use this for initialization
	void Start () 
	{
	}
	

    private void DisableLoadingScreen()
    {
        if(debugEnable && Debug.isDebugBuild)
        {
            Debug.Log (gameObject.name + ": DisableLoadingScreen");
        }

        IsShowing = false;
        spinner.SetActive(false);
        backgroundImage.enabled = false;
    }

	// Update is called once per frame
	void Update () 
	{
	}
}
