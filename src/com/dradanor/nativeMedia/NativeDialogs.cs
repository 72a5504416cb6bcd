/*
 * Wraps an Android Java plugin so Unity code can show short messages, one-button dialogs and
 * confirm/cancel dialogs, and can toggle Unity's handheld busy indicator. One persistent component
 * runs a coroutine that binds the Java class and its singleton instance to the current Unity
 * activity, then raises Event_Initialised. The static show calls hand their work to the Android UI
 * thread, and they do nothing in the editor or before binding has finished. The public Notify
 * methods are where the player's answer arrives: they raise the static events and clear IsShowing.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace com.dradanor.nativeMedia {
	//! NativeDialogs
	public class NativeDialogs : MonoBehaviour {

#region constants

	private const string NATIVE_MEDIA_PACKAGE_NAME = "com.dradanor.nativemedia";

#endregion


#region variables

	/// <summary>
	/// Set by the first component to run Awake; any later copy destroys its own GameObject, so this
	/// always points at the surviving one.
	/// </summary>
	public static NativeDialogs Instance { get; private set; }

	public delegate void NativeDialogs_Initialised();
	public static event NativeDialogs_Initialised Event_Initialised;

	public delegate void NativeDialogs_DialogConfirmed();
	public static event NativeDialogs_DialogConfirmed Event_DialogConfirmed;

	public delegate void NativeDialogs_DialogCancelled();
	public static event NativeDialogs_DialogCancelled Event_DialogCancelled;

	/// <summary>
	/// Keeps a second PollInitialise from starting while one is still waiting out its frame.
	/// </summary>
	private static bool initialising = false;
	private static bool debugEnable = false;
	/// <summary>
	/// Set true by ShowDialogMessage and ShowDialogConfirm. Cleared by either Notify method or by
	/// OnDisable. ShowMessage never changes it.
	/// </summary>
	public static bool IsShowing = false;

#endregion


#region methods

	public void Notify_DialogConfirmed() {
		if ( Debug.isDebugBuild && debugEnable ) { Debug.Log("NativeDialogs: Notify_DialogConfirmed() "); }

		// Subscribers run before the flag is cleared, so they still see IsShowing as true.
		if ( Event_DialogConfirmed != null ) { Event_DialogConfirmed(); }

		IsShowing = false;
    }

	public void Notify_DialogCancelled() {
		if ( Debug.isDebugBuild && debugEnable ) { Debug.Log("NativeDialogs: Notify_DialogCancelled() "); }

		if ( Event_DialogCancelled != null ) { Event_DialogCancelled(); }

		IsShowing = false;
	}

	// Methods
	public static void ShowMessage(string message) {
		if ( Debug.isDebugBuild ) { Debug.Log("NativeDialogs: ShowMessage() " + message); }

		// Leaves IsShowing unchanged, because this kind of message has no confirm or cancel
		// answer.
		AndroidNativeDialogs_ShowMessage(message);
	}

	public static void ShowDialogMessage(string title, string message, string dismiss) {
		if ( Debug.isDebugBuild ) { Debug.Log("NativeDialogs: ShowDialogMessage() " + title + " | " + message + " , "+ dismiss); }

		// Set before the native call and whether or not that call is made, so it stays true until
		// a Notify method or OnDisable clears it.
		IsShowing = true;

		AndroidNativeDialogs_ShowDialogMessage(title, message, dismiss);
	}

	public static void ShowDialogConfirm(string title, string message, string confirm, string cancel) {
		if ( Debug.isDebugBuild ) { Debug.Log("NativeDialogs: ShowDialogConfirm() " + title + ", " + message + " , " + cancel + " , " + confirm); }

		IsShowing = true;

        AndroidNativeDialogs_ShowDialogConfirm(title, message, confirm, cancel);
    }

	public static void ShowActivityIndicator() {
		if ( Debug.isDebugBuild && debugEnable ) { Debug.Log("NativeDialogs: ShowActivityIndicator() "); }

		// The style is set again on every call, just before the indicator starts.
		Handheld.SetActivityIndicatorStyle(AndroidActivityIndicatorStyle.Large);
		Handheld.StartActivityIndicator();
	}

	public static void HideActivityIndicator() {
		if ( Debug.isDebugBuild && debugEnable ) { Debug.Log("NativeDialogs: HideActivityIndicator() "); }

		Handheld.StopActivityIndicator();
	}

	// IsSupported()
	static private bool isSupported = true;
	static private string deviceAPILevel = string.Empty;
	static private string strClassname = "com.dradanor.nativemedia.NativeDialogs";
	public static bool IsSupported() {
		if ( Debug.isDebugBuild && debugEnable ) { Debug.Log("NativeDialogs: IsSupported() "); }

		// Once bound, asks Java on every call and overwrites the cached value; before
		// InitialiseForAndroid has bound nativeAndroidPlugin, the cached value is returned.
		if ( nativeAndroidInitialised ) { isSupported = nativeAndroidPlugin.CallStatic<bool>("IsSupported"); }

		if ( Debug.isDebugBuild && debugEnable ) { Debug.Log("NativeDialogs: IsSupported() returning state: " + isSupported); }

		return isSupported;
	}

	// GetAPILevel()
	public static string GetAPILevel() {
		if ( Debug.isDebugBuild && debugEnable ) { Debug.Log("NativeDialogs: IsSupported() SystemInfo.operatingSystem: " + SystemInfo.operatingSystem); }

		// Java returns an int, which is turned into a string here; for example, 30 becomes "30".
		// Before binding, the cached value (empty at first) is returned.
		if ( nativeAndroidInitialised ) { deviceAPILevel = nativeAndroidPlugin.CallStatic<int>("GetDeviceAPILevel").ToString(); }

		if ( Debug.isDebugBuild && debugEnable ) { Debug.Log("NativeDialogs: IsSupported() returning deviceAPILevel: " + deviceAPILevel); }

		return deviceAPILevel;
	}

	// ShowDebug(bool)
	public static void ShowDebug(bool enableDebug) { 
		if ( Debug.isDebugBuild && debugEnable ) { Debug.Log("NativeDialogs: ShowDebug( " + enableDebug + " ) "); }

		// In the editor or before binding it returns before any Java class is touched.
		if ( Application.isEditor || !nativeAndroidInitialised ) { return; }

		nativeAndroidPlugin.CallStatic("ShowDebug", enableDebug);
	}

	// Inbuilt Methods
	private void Awake() {
		// The first instance survives scene loads through DontDestroyOnLoad.
		if ( Instance == null ) {
			Instance = this;
			DontDestroyOnLoad(gameObject);
		} else { Destroy(gameObject); }
	}

	private void Start() {
		if ( !initialising ) {
			StartCoroutine( PollInitialise() );
		}
	}

	private IEnumerator PollInitialise() {
		if ( !initialising ) {

			initialising = true;

			if ( Debug.isDebugBuild && debugEnable ) { Debug.Log("NativeDialogs: PollInitialise()"); }

			// Binding is guarded by nativeAndroidInitialised, so a repeated poll only runs
			// ShowDebug and raises the event again.
			InitialiseForAndroid();

			// Waits one frame, so ShowDebug and Event_Initialised run on the frame after binding.
			yield return null;

			// Java debug output follows whether this is a debug build.
			ShowDebug(Debug.isDebugBuild);

			if ( Event_Initialised != null ) {
				if ( Debug.isDebugBuild && debugEnable ) { Debug.Log("NativeDialogs: PollInitialise() Event_Initialised:"); }

				Event_Initialised();
			}
			
			initialising = false;
		}
	}

	/// <summary>
	/// Clears the flag so a disabled component does not leave a dialog marked as showing.
	/// </summary>
	private void OnDisable() {
		IsShowing = false;
	}

	private void OnDestroy() {
		if ( Debug.isDebugBuild && debugEnable ) { Debug.Log("NativeDialogs: OnDestroy()"); }
		if ( Application.isEditor ) { return; }

		AndroidNativeDialogs_Cleanup();
	}

	// Android Native Plugin

	private static AndroidJavaClass nativeAndroidPlugin;
	private static AndroidJavaClass unityActivity;
	private static AndroidJavaObject unityActivityContext;
	private static bool nativeAndroidInitialised = false;

	private static AndroidJavaObject pluginInstance;
	private static AndroidJavaClass pluginClass;

	/// <summary>
	/// In the editor nothing happens and nativeAndroidInitialised stays false, so every Android
	/// show call quietly does nothing.
	/// </summary>
	private static void InitialiseForAndroid() {
		if ( !nativeAndroidInitialised ) { if( !Application.isEditor ) {
			// Initialise the Java classes used by the plugin.
			unityActivity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			// The running Activity read from UnityPlayer is passed both to the static Init and to
			// the instance's setContext.
			unityActivityContext = unityActivity.GetStatic<AndroidJavaObject>("currentActivity");

			nativeAndroidPlugin = new AndroidJavaClass(strClassname);
			nativeAndroidPlugin.CallStatic("Init", unityActivityContext);

			if ( Debug.isDebugBuild && debugEnable ) { Debug.Log("NativeDialogs: InitialiseForAndroid() called"); }

			// Singleton Instancing of Java Instance and updating Unity Activity context.
			using(pluginClass = new AndroidJavaClass(strClassname)) {
			  if (pluginClass != null) { 
				// The Java singleton is kept in pluginInstance for every later show call;
				// disposing the class wrapper at the end of the using block does not release it.
				pluginInstance = pluginClass.CallStatic<AndroidJavaObject>("getInstance");
				pluginInstance.Call("setContext", unityActivityContext);
			  }
			}

			// Set only after every Java call above has returned; if one of them throws, the flag
			// stays false and the show calls remain no-ops.
			nativeAndroidInitialised = true;
		} }
	}
	
	private static void AndroidNativeDialogs_ShowMessage(string message) {
		if ( Debug.isDebugBuild && debugEnable ) { Debug.Log("NativeDialogs: AndroidNativeDialogs_ShowMessage() called: " + message); }
		if ( nativeAndroidInitialised ) { if( !Application.isEditor ) {
			// Android only builds views on its UI thread, so the call is posted there. The lambda
			// captures message, and it runs after this method returns.
			unityActivityContext.Call("runOnUiThread", new AndroidJavaRunnable(() => {
				pluginInstance.Call("ShowMessage", message);
			}));
		} }
	}

	private static void AndroidNativeDialogs_ShowDialogMessage(string title, string message, string confirm) {
		if ( Debug.isDebugBuild && debugEnable ) { Debug.Log("NativeDialogs: AndroidNativeDialogs_ShowDialogMessage() called: " + title); }
		if ( nativeAndroidInitialised ) { if( !Application.isEditor ) {
			unityActivityContext.Call("runOnUiThread", new AndroidJavaRunnable(() => {
				// The dismiss label from ShowDialogMessage arrives here as confirm.
				pluginInstance.Call("ShowDialogMessage", title, message, confirm);
			}));
		} }
	}

	private static void AndroidNativeDialogs_ShowDialogConfirm(string title, string message, string confirm, string cancel) {
		if ( Debug.isDebugBuild && debugEnable ) { Debug.Log("NativeDialogs: AndroidNativeDialogs_ShowDialogConfirm() called: " + title); }
		if ( nativeAndroidInitialised ) { if( !Application.isEditor ) {
			unityActivityContext.Call("runOnUiThread", new AndroidJavaRunnable(() => {
				// The labels are passed in the order confirm, then cancel, which is the reverse of
				// the order in the debug log of ShowDialogConfirm.
				pluginInstance.Call("ShowDialogConfirm", title, message, confirm, cancel);
			}));
		} }
    }

	private static void AndroidNativeDialogs_Cleanup() {
		if ( nativeAndroidInitialised && !Application.isEditor ) {
			if ( Debug.isDebugBuild && debugEnable ) { Debug.Log("NativeDialogs: AndroidNativeDialogs_Cleanup() called"); }

			if ( Debug.isDebugBuild && debugEnable ) { Debug.Log("NativeDialogs: AndroidNativeDialogs_Cleanup() NOT IMPLEMENTED"); }
		} 
	}

#endregion
  }
}
