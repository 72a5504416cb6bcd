/*
 * Wraps device services behind one persistent singleton: orientation and screen-ratio queries,
 * e-mail links, quitting or backgrounding the process, MD5 hashing, a native activity indicator
 * with an overlay, and on-screen keyboard input. Static methods keep shared state in static
 * fields, and those needing coroutines forward to Instance, so Awake must have run before
 * StartActivityIndicator or StopActivityIndicator is called. A Show method opens a keyboard and
 * stores it in keyPad, which PollForUserInput then reads each frame before reporting through a
 * callback. Orientation polling is a coroutine that raises OnResolutionChange and
 * OnOrientationChange until its flag is cleared.
 */
using System;
using System.Collections;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace com.dradanor.utils
{
	/// <summary>
	/// Device helpers: orientation, screen ratio, on-screen keyboard input, activity indicator and e-mail links.
	/// </summary>
	public class DeviceUtils : MonoBehaviour
	{
		public delegate void DeviceActivityIndicatorComplete();
		public delegate void UserInputCancelledCallback();
		public delegate void UserInputRxCallback(string userText);

		public enum ScreenRatioTypes
		{
			SixteenNine,
			SixteenTen,
			ThreeTwo,
			FourThree,
			Square,
			unknown
		}

		/// <summary>
		/// Raised by StopActivityIndicator, whether it is called directly or by the timer in
		/// PollShowActivityIndicator; CancelActivityIndicator does not raise it.
		/// </summary>
		public static event DeviceActivityIndicatorComplete EventDeviceActivityIndicatorComplete;
		public static event Action<Vector2> OnResolutionChange;
		public static event Action<DeviceOrientation> OnOrientationChange;

		public static DeviceUtils Instance { get; private set; }

		public GameObject goTransparentOverlay;
		public const string strOpenURLWebLink = "OpenURL";

		private static bool showingActivityIndicator;
		/// <summary>
		/// Static copy of goTransparentOverlay, set in Awake, so static methods can show and hide
		/// the overlay.
		/// </summary>
		private static GameObject goStaticTransparentOverlay;
		private bool initialisedMobileKeyboard;
		/// <summary>
		/// Seconds PollForUserInput spends waiting for the keyboard to become visible, reopening it
		/// meanwhile.
		/// </summary>
		private const float MAX_KEYBOARD_VISIBLE_TIME = 4f;
		private bool pollingForInput;
		private bool receivedUserText;
		private bool inputWasCancelled;
		private const float DEFAULT_POLLING_FREQUENCY = 0.2f;

		[SerializeField]
		private Vector2 currentResolution;
		[SerializeField]
		private DeviceOrientation currentOrientation;
		[SerializeField]
		private bool pollingDeviceOrientation;

		private static bool debugEnable;
		/// <summary>
		/// Last keyboard opened by a Show method; the IsKeypad, GetInputText and WasKeypadCanceled
		/// helpers read it.
		/// </summary>
		private static TouchScreenKeyboard keyPad;
		private string userText = string.Empty;

		[SerializeField]
		private float deviceOrientationPollingFrequency = DEFAULT_POLLING_FREQUENCY;

		/// <summary>
		/// Cached when a keyboard opens and on each IsKeypadDone call; GetInputText returns it when
		/// keyPad is null.
		/// </summary>
		private static string lastKeyboardText = string.Empty;
		/// <summary>
		/// Overwritten by every StartActivityIndicator call; zero or negative keeps the indicator
		/// up until it is stopped.
		/// </summary>
		private static float activityIndicatorTime = 900f;
		/// <summary>
		/// Initial text shared with PollForUserInput, so a reopened keyboard starts with the same
		/// value.
		/// </summary>
		private static string currentValueAsString = string.Empty;

		public static bool IsShowingActivityIndicator
		{
			get { return showingActivityIndicator; }
		}

		/// <summary>
		/// Portrait autorotation stays on either way; true also disables landscape and forces
		/// Portrait, while false re-enables landscape autorotation without changing the current
		/// orientation.
		/// </summary>
		public static void SetPortraitOrientationOnly(bool set)
		{
			Screen.autorotateToPortrait = true;
			Screen.autorotateToPortraitUpsideDown = true;

			if (set)
			{
				Screen.autorotateToLandscapeLeft = false;
				Screen.autorotateToLandscapeRight = false;
				Screen.orientation = ScreenOrientation.Portrait;
			}
			else
			{
				Screen.autorotateToLandscapeLeft = true;
				Screen.autorotateToLandscapeRight = true;
			}

			if (debugEnable)
				Debug.Log("DeviceUtils: SetPortraitOrientationOnly(" + set.ToString() + " ) : Screen.orientation: " + Screen.orientation.ToString());
		}

		/// <summary>
		/// The polling loop reads the frequency on each pass, so calling this while it runs changes
		/// the running interval without starting a second loop.
		/// </summary>
		public void DeviceOrientationStartCheckingProcess(float frequency = DEFAULT_POLLING_FREQUENCY)
		{
			deviceOrientationPollingFrequency = frequency;

			if (!pollingDeviceOrientation)
				StartCoroutine(PollDeviceOrientationChanges());
		}

		/// <summary>
		/// Only clears the flag; the loop exits after its current wait ends.
		/// </summary>
		public void DeviceOrientationStopCheckingProcess()
		{
			pollingDeviceOrientation = false;
		}

		public static DeviceOrientation GetDeviceOrientation()
		{
			return Input.deviceOrientation;
		}

		public static void SendEmail(string toEmailAddress, string strSubject, string strBody)
		{
			string subject = MyEscapeURL(strSubject);
			string body = MyEscapeURL(strBody);
			Application.OpenURL("mailto:" + toEmailAddress + "?subject=" + subject + "&body=" + body);
		}

		public static string MyEscapeURL(string url)
		{
			return WWW.EscapeURL(url).Replace("+", "%20");
		}

		public static ScreenRatioTypes GetDeviceScreenRatio()
		{
			ScreenRatioTypes ratioType = ScreenRatioTypes.unknown;
			float screenRatio = 0f;
			float width = Screen.width;
			float height = Screen.height;

			// Dividing the larger side by the smaller keeps the ratio at or above 1 in either
			// orientation: 1920x1080 or 1080x1920 gives 1.78, SixteenNine; 1024x768 gives 1.33,
			// FourThree.
			if (Screen.width > Screen.height)
				screenRatio = width / height;
			else
				screenRatio = height / width;

			if (debugEnable)
				Debug.Log("DeviceUtils: GetDeviceScreenRatio: screenRatio: " + screenRatio);

			if (screenRatio >= 1.7f)
			{
				if (debugEnable)
					Debug.Log("DeviceUtils: GetDeviceScreenRatio: 16:9");
				ratioType = ScreenRatioTypes.SixteenNine;
			}
			else if (screenRatio >= 1.6f)
			{
				if (debugEnable)
					Debug.Log("DeviceUtils: GetDeviceScreenRatio: 16:10");
				ratioType = ScreenRatioTypes.SixteenTen;
			}
			else if (screenRatio >= 1.5f)
			{
				if (debugEnable)
					Debug.Log("DeviceUtils: GetDeviceScreenRatio: 3:2");
				ratioType = ScreenRatioTypes.ThreeTwo;
			}
			else if (screenRatio >= 1.3f)
			{
				if (debugEnable)
					Debug.Log("DeviceUtils: GetDeviceScreenRatio: 4:3");
				ratioType = ScreenRatioTypes.FourThree;
			}
			else if (Mathf.Approximately(screenRatio, 1f))
			{
				if (debugEnable)
					Debug.Log("DeviceUtils: GetDeviceScreenRatio: 1:1");
				ratioType = ScreenRatioTypes.Square;
			}
			else if (debugEnable)
			{
				Debug.Log("DeviceUtils: GetDeviceScreenRatio: unknown");
			}

			return ratioType;
		}

		public static void QuitApplication()
		{
			if (debugEnable)
				Debug.Log("DeviceUtils: QuitApplication: ");

			// Ends the process immediately, so quit callbacks such as OnApplicationQuit do not
			// run.
			System.Diagnostics.Process.GetCurrentProcess().Kill();
		}

		public static void SuspendApplication()
		{
			if (debugEnable)
				Debug.Log("DeviceUtils: SuspendApplication: ");

			// Calls moveTaskToBack(true) on the current Android activity, sending the app to the
			// background without finishing it; the using block disposes the Java class reference.
			using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
				activity.Call<bool>("moveTaskToBack", true);
			}
		}

		public static string GetUnityVersion()
		{
			return Application.unityVersion;
		}

		public static string GetCustomDeviceUUID()
		{
			string uuid = SystemInfo.deviceUniqueIdentifier;

			if (debugEnable)
				Debug.Log("DeviceUtils: GetCustomDeviceUUID: " + uuid);

			return uuid;
		}

		public static string GetMd5Hash(string input)
		{
			// Empty input returns an empty string without hashing.
			if (input == string.Empty)
				return string.Empty;

			MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
			byte[] hash = md5.ComputeHash(Encoding.Default.GetBytes(input));
			StringBuilder sb = new StringBuilder();

			// Each of the 16 MD5 bytes becomes two lowercase hex digits, giving a 32-character
			// string.
			for (int i = 0; i < hash.Length; i++)
				sb.Append(hash[i].ToString("x2"));

			hash = null;
			return sb.ToString();
		}

		public static void StartActivityIndicator(float stopInSeconds = -1f)
		{
			if (debugEnable)
				Debug.Log("DeviceUtils: StartActivityIndicator: showingActivityIndicator: " + showingActivityIndicator.ToString());

			// Stored before forwarding because the coroutine reads this static value, not its
			// argument.
			activityIndicatorTime = stopInSeconds;
			Instance.InstanceStartActivityIndicator(stopInSeconds);
		}

		public static void StopActivityIndicator()
		{
			if (debugEnable)
				Debug.Log("DeviceUtils: StopActivityIndicator: showingActivityIndicator: " + showingActivityIndicator.ToString());

			if (showingActivityIndicator)
				Instance.InstanceStopActivityIndicator();

			if (EventDeviceActivityIndicatorComplete != null)
				EventDeviceActivityIndicatorComplete();
		}

		/// <summary>
		/// Unlike StopActivityIndicator, this neither stops the coroutine nor raises the completion
		/// event.
		/// </summary>
		public static void CancelActivityIndicator()
		{
			if (debugEnable)
				Debug.Log("DeviceUtils: StopActivityIndicator: CancelActivityIndicator: " + showingActivityIndicator.ToString());

			if (showingActivityIndicator)
			{
				Handheld.StopActivityIndicator();

				if (goStaticTransparentOverlay != null)
					goStaticTransparentOverlay.SetActive(false);

				showingActivityIndicator = false;
			}
		}

		public static void Vibrate()
		{
		}

		public static void ShowTextKeyboard(string currentText, string promptMsg, bool hideInput, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.ASCIICapable)
		{
			lastKeyboardText = string.Empty;
			TouchScreenKeyboard.hideInput = hideInput;
			// Opens a single-line keyboard without autocorrection, uses hideInput as the secure
			// flag and the prompt as placeholder, then caches its text at once.
			keyPad = TouchScreenKeyboard.Open(currentText, keyboardType, false, false, hideInput, true, promptMsg);
			lastKeyboardText = keyPad.text;
		}

		public static void ShowNumericKeypad(string currentText, string promptMsg, bool hideInput)
		{
			lastKeyboardText = string.Empty;
			TouchScreenKeyboard.hideInput = hideInput;
			keyPad = TouchScreenKeyboard.Open(currentText, TouchScreenKeyboardType.NumberPad, false, false, hideInput, true, promptMsg);
			lastKeyboardText = keyPad.text;
		}

		public static void ShowNumericAndPunctuationKeypad(string currentText, string promptMsg, bool hideInput)
		{
			lastKeyboardText = string.Empty;
			TouchScreenKeyboard.hideInput = hideInput;
			keyPad = TouchScreenKeyboard.Open(currentText, TouchScreenKeyboardType.NumbersAndPunctuation, false, false, hideInput, true, promptMsg);
			lastKeyboardText = keyPad.text;
		}

		public static bool IsTouchKeyboardVisible()
		{
			return TouchScreenKeyboard.visible;
		}

		public void GetUserInput(UserInputRxCallback callback, UserInputCancelledCallback cancelledCallback, int maxLength, GameObject panelInput = null, string strInputMsg = "", string currentValue = "", Text textInputArea = null, bool hideInput = false, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default)
		{
			if (!IsTouchKeyboardVisible())
			{
				// The passed value is used only when textInputArea exists and already holds text;
				// otherwise the keyboard opens empty.
				currentValueAsString = textInputArea != null && textInputArea.text.Length > 0 ? currentValue : string.Empty;
				ShowTextKeyboard(currentValueAsString, strInputMsg, hideInput, keyboardType);
			}

			// StartCoroutine runs PollForUserInput up to its first yield, which sets
			// pollingForInput at once, so repeated calls while input is pending start no second
			// poll.
			if (!pollingForInput)
				StartCoroutine(PollForUserInput(callback, cancelledCallback, maxLength, panelInput, strInputMsg, textInputArea, hideInput, keyboardType));
		}

		public static bool IsKeypadActive()
		{
			if (keyPad != null)
				return keyPad.active;
			return false;
		}

		public static string GetInputText()
		{
			if (keyPad != null)
				return keyPad.text;
			return lastKeyboardText;
		}

		public static bool IsKeypadDone()
		{
			if (keyPad != null)
			{
				lastKeyboardText = keyPad.text;
				return keyPad.done;
			}
			// With no keyboard opened yet, input counts as done.
			return true;
		}

		public static bool WasKeypadCanceled()
		{
			if (keyPad != null)
				return keyPad.wasCanceled;
			return false;
		}

		public void InitialiseMobileKeyboard(bool isEmailAddress = false)
		{
			if (!initialisedMobileKeyboard)
				StartCoroutine(PollInitialiseMobileKeyboard(isEmailAddress));
		}

		void OnDestroy()
		{
			pollingDeviceOrientation = false;
		}

		void Awake()
		{
			// Keeps the first instance across scene loads and destroys later copies, so Instance
			// refers to one object.
			if (Instance == null)
			{
				Instance = this;
				DontDestroyOnLoad(gameObject);

				if (goTransparentOverlay != null)
				{
					goStaticTransparentOverlay = goTransparentOverlay;
					// The overlay starts hidden until an activity indicator is shown.
					goStaticTransparentOverlay.SetActive(false);
				}
			}
			else
			{
				Destroy(gameObject);
			}
		}

		void Start()
		{
		}

		private void InstanceStartActivityIndicator(float stopInSeconds)
		{
			// Stopping first clears showingActivityIndicator; without it the new coroutine would
			// see the flag set and do nothing while the old timer kept running.
			if (showingActivityIndicator)
				InstanceStopActivityIndicator();

			// Started and stopped by name, because StopCoroutine with a string only stops
			// coroutines that were started with that string.
			StartCoroutine("PollShowActivityIndicator");
		}

		private void InstanceStopActivityIndicator()
		{
			StopCoroutine("PollShowActivityIndicator");
			Handheld.StopActivityIndicator();
			showingActivityIndicator = false;

			if (goStaticTransparentOverlay != null)
				goStaticTransparentOverlay.SetActive(false);
		}

		private IEnumerator PollShowActivityIndicator()
		{
			if (!showingActivityIndicator)
			{
				showingActivityIndicator = true;

				if (goStaticTransparentOverlay != null)
					goStaticTransparentOverlay.SetActive(true);

				Handheld.SetActivityIndicatorStyle(AndroidActivityIndicatorStyle.Large);
				Handheld.StartActivityIndicator();
				// Waits one frame after starting the native indicator before the optional timer.
				yield return null;

				// With a positive time the indicator stops itself after that many seconds and
				// raises the completion event through StopActivityIndicator.
				if (activityIndicatorTime > 0f)
				{
					yield return new WaitForSeconds(activityIndicatorTime);
					StopActivityIndicator();
					showingActivityIndicator = false;
				}
			}
		}

		private IEnumerator PollInitialiseMobileKeyboard(bool isEmailAddress)
		{
			if (!initialisedMobileKeyboard)
			{
				// Set once, so later InitialiseMobileKeyboard calls start nothing.
				initialisedMobileKeyboard = true;
				yield return null;
			}
		}

		private IEnumerator PollForUserInput(UserInputRxCallback callback, UserInputCancelledCallback cancelledCallback, int maxLength, GameObject panelInput = null, string strInputMsg = "", Text textInputArea = null, bool hideInput = false, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.ASCIICapable)
		{
			// The flag is set before the first yield, so a second start while one is running exits
			// at once.
			if (pollingForInput)
				yield break;

			pollingForInput = true;
			userText = string.Empty;
			string reversed = string.Empty;

			// Wait for the keyboard to appear, re-opening it if needed
			float timeOut = Time.time + MAX_KEYBOARD_VISIBLE_TIME;
			// Checks every 0.3 seconds until the 4-second deadline, reopening the keyboard after
			// each check that finds it hidden.
			bool keyboardVisible = false;
			while (!keyboardVisible && timeOut > Time.time)
			{
				yield return new WaitForSeconds(0.3f);
				keyboardVisible = IsTouchKeyboardVisible();

				if (!keyboardVisible)
					ShowTextKeyboard(currentValueAsString, strInputMsg, hideInput, keyboardType);
			}

			receivedUserText = false;
			inputWasCancelled = false;
			bool isRightLeftLanguage = false;

			if (panelInput != null)
				panelInput.SetActive(true);

			if (textInputArea != null)
				textInputArea.text = strInputMsg;

			bool isRTL = false;
			// Runs once per frame until the keypad reports done or cancelled, or the keyboard is
			// hidden or inactive; ending any other way calls neither callback.
			while (!receivedUserText && !inputWasCancelled && IsTouchKeyboardVisible() && IsKeypadActive())
			{
				yield return null;

				string userInput = GetInputText();
				// Text mirrored into textInputArea is cut to maxLength, and the prompt shows again
				// while the input is empty.
				userInput = StringExtensions.Truncate(userInput, maxLength);
				isRightLeftLanguage = StringExtensions.IsRightToLeftLanguage(userInput);

				if (textInputArea != null)
				{
					if (isRightLeftLanguage)
					{
						// Right-to-left input passes through GetRTL before display, and again
						// before being returned.
						reversed = StringExtensions.GetRTL(userInput, out isRTL, false);
						textInputArea.text = string.IsNullOrEmpty(userInput) ? strInputMsg : reversed;
					}
					else
					{
						textInputArea.text = string.IsNullOrEmpty(userInput) ? strInputMsg : userInput;
					}
				}

				if (IsKeypadDone())
					receivedUserText = true;

				if (WasKeypadCanceled())
					inputWasCancelled = true;
			}

			if (panelInput != null)
				panelInput.SetActive(false);

			// Cancellation is checked first, so if done and cancelled are both seen in the same
			// frame only cancelledCallback runs.
			if (inputWasCancelled)
			{
				if (cancelledCallback != null)
					cancelledCallback();

				if (debugEnable)
					Debug.Log(gameObject.name + " PollForUserInput() - Cancelled by user ");
			}
			else if (receivedUserText)
			{
				// Uses the right-to-left result from the last polled frame, then reads and
				// truncates the final text again.
				if (isRightLeftLanguage)
				{
					string truncatedInput = StringExtensions.Truncate(GetInputText(), maxLength);
					reversed = StringExtensions.GetRTL(truncatedInput, out isRTL, false);
					userText = reversed;
				}
				else
				{
					userText = StringExtensions.Truncate(GetInputText(), maxLength);
				}

				if (debugEnable)
					Debug.Log(gameObject.name + " PollForUserInput() - userText: " + userText);

				if (callback != null)
					callback(userText);
			}

			// Cleared last, so a new GetUserInput can start polling only after this one has
			// reported.
			pollingForInput = false;
		}

		private IEnumerator PollDeviceOrientationChanges()
		{
			// The flag is set before the first yield, so a second start while running exits at
			// once.
			if (pollingDeviceOrientation)
				yield break;

			pollingDeviceOrientation = true;
			currentResolution = new Vector2(Screen.width, Screen.height);
			currentOrientation = Input.deviceOrientation;

			while (pollingDeviceOrientation)
			{
				// Any width or height change raises OnResolutionChange with the new size, e.g.
				// when rotation swaps 1080x1920 to 1920x1080.
				if (currentResolution.x != Screen.width || currentResolution.y != Screen.height)
				{
					currentResolution = new Vector2(Screen.width, Screen.height);

					if (OnResolutionChange != null)
						OnResolutionChange(currentResolution);
				}

				// Flat and unknown readings leave currentOrientation at its last upright value, so
				// laying the device down raises no event.
				switch (Input.deviceOrientation)
				{
					// Ignore flat and unknown orientations
					case DeviceOrientation.FaceUp:
					case DeviceOrientation.FaceDown:
					case DeviceOrientation.Unknown:
						break;
					default:
						// A start reading of FaceUp is stored as is, so the first upright reading
						// afterwards raises OnOrientationChange.
						if (currentOrientation != Input.deviceOrientation)
						{
							currentOrientation = Input.deviceOrientation;

							if (OnOrientationChange != null)
								OnOrientationChange(currentOrientation);
						}
						break;
				}

				yield return new WaitForSeconds(deviceOrientationPollingFrequency);
			}

			pollingDeviceOrientation = false;
		}
	}
}
