using UnityEngine;

namespace com.dradanor.nativeMedia
{
	public class NativePermissions : MonoBehaviour
	{
		public delegate void NativePermissions_Initialised();
		public static event NativePermissions_Initialised Event_Initialised;

		public delegate void NativePermissions_MicrophonePermissionRequired();
		public static event NativePermissions_MicrophonePermissionRequired Event_MicrophonePermissionRequired;

		public delegate void NativePermissions_MicrophonePermissionGranted();
		public static event NativePermissions_MicrophonePermissionGranted Event_MicrophonePermissionGranted;

		private static bool initialising = false;

		public static NativePermissions Instance { get; private set; }

		private static bool debugEnable = false;

		public static string CountryCode	{ get { return countryCode;} }
		private static string countryCode	= "GB";


		// android
		private const string NATIVE_MEDIA_PACKAGE_NAME	= "com.dradanor.nativemedia";
		private const string strClassname				= NATIVE_MEDIA_PACKAGE_NAME + ".NativePermissions";
		
		private static bool nativeAndroidInitialised = false;
		// android
		private static AndroidJavaClass nativeAndroidPlugin;
		private static AndroidJavaClass unityActivity;
		private static AndroidJavaObject unityActivityContext;
		private static AndroidJavaObject pluginInstance;
		private static AndroidJavaClass pluginClass;

		
		public void Notify_MicrophonePermissionRequired()
		{
			if (Debug.isDebugBuild && debugEnable == true)
				Debug.Log("NativePermissions: Notify_MicrophonePermissionRequired() ");

			if (Event_MicrophonePermissionRequired != null)
				Event_MicrophonePermissionRequired();
		}

		public void Notify_MicrophonePermissionGranted()
		{
			if (Debug.isDebugBuild && debugEnable == true)
				Debug.Log("NativePermissions: Notify_MicrophonePermissionGranted() ");

			if (Event_MicrophonePermissionGranted != null)
				Event_MicrophonePermissionGranted();
		}

		public static bool HasMicrophonePermission()
		{
			if (Debug.isDebugBuild && debugEnable == true)
				Debug.Log("NativePermissions: HasMicrophonePermission()");

			return AndroidNativeMedia_HasMicrophonePermission();
		}

		public static string GetCountryCode()
		{
			if (Debug.isDebugBuild && debugEnable == true)
					Debug.Log("NativePermissions: GetCountryCode()");

			string retVal = AndroidNativeMedia_GetCountryCode();

			if (Debug.isDebugBuild && debugEnable == true)
					Debug.Log("NativePermissions: GetCountryCode() countryCode: " + retVal );

			return retVal;		
		}
			
		public static void ShowDebug(bool enableDebug)
		{
			if (Debug.isDebugBuild && debugEnable == true)
				Debug.Log("NativePermissions: ShowDebug( " + enableDebug + " ) ");

			if (Application.isEditor == true || nativeAndroidInitialised == false)
				return;

			nativeAndroidPlugin.CallStatic("ShowDebug", enableDebug);
		}

		void Awake()
		{
			if (Instance == null)
			{
				//if not, set instance to this
				Instance = this;
				//Sets this to not be destroyed when reloading scene
				DontDestroyOnLoad(gameObject);
			}
			//If instance already exists and it's not this:
			else
			{
				//Then destroy this. This enforces our singleton pattern, meaning there can only ever be one instance of this class.
				Destroy(gameObject);
			}
		}

		void Start()
		{
			if (initialising == false)
				StartCoroutine(PollInitialise());
		}

		System.Collections.IEnumerator PollInitialise()
		{
			if (initialising == false)
			{
				initialising = true;

				if (Debug.isDebugBuild && debugEnable == true)
					Debug.Log("NativePermissions: PollInitialise()");
				
				InitialiseForAndroid();
			
				yield return null;

				ShowDebug(Debug.isDebugBuild);

				countryCode = GetCountryCode();

				if (Event_Initialised != null)
				{
					if (Debug.isDebugBuild && debugEnable == true)
						Debug.Log("NativePermissions: PollInitialise() Event_Initialised:");
					
					Event_Initialised();
				}

				if (Debug.isDebugBuild && debugEnable == true)
						Debug.Log("NativePermissions: CountryCode: " + CountryCode );
		
				initialising =  false;
			}
		}
	
		void OnDestroy()
		{
			if (Debug.isDebugBuild && debugEnable == true)
				Debug.Log("NativePermissions: OnDestroy()");

			if (Application.isEditor == true)
				return;

			AndroidNativeMedia_Cleanup();
		}

		private static void InitialiseForAndroid()
		{
			if (nativeAndroidInitialised == false && Application.isEditor == false)
			{
				#if UNITY_ANDROID && !UNITY_EDITOR
				unityActivity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
				unityActivityContext = unityActivity.GetStatic<AndroidJavaObject>("currentActivity");

				nativeAndroidPlugin = new AndroidJavaClass(strClassname);
				nativeAndroidPlugin.CallStatic("Init", unityActivityContext );

				if (Debug.isDebugBuild && debugEnable == true)
					Debug.Log("NativePermissions: InitialiseForAndroid() called");
				
				using (pluginClass = new AndroidJavaClass(strClassname))
				{
					if (pluginClass != null)
					{
						pluginInstance = pluginClass.CallStatic<AndroidJavaObject>("getInstance");
						pluginInstance.Call("setContext", unityActivityContext);
					}
				}
			
				nativeAndroidInitialised =  true;
				#endif
			}
		}

		private static string AndroidNativeMedia_GetCountryCode()
		{
			if (Debug.isDebugBuild && debugEnable == true)
					Debug.Log("NativePermissions: AndroidNativeMedia_GetCountryCode() called");
			
			string retVal = string.Empty;

			if (nativeAndroidInitialised == true)
			{
				retVal = nativeAndroidPlugin.CallStatic<string>("GetCountryCode");
			}

			if (Debug.isDebugBuild && debugEnable == true)
					Debug.Log("NativePermissions: AndroidNativeMedia_GetCountryCode() countryCode: " + retVal );
			return retVal;
		}

		private static bool AndroidNativeMedia_HasMicrophonePermission()
		{
			if (Debug.isDebugBuild && debugEnable == true)
					Debug.Log("NativePermissions: AndroidNativeMedia_HasMicrophonePermission() called");

			bool retVal = false;

			if (nativeAndroidInitialised == true)
			{
				retVal = nativeAndroidPlugin.CallStatic<bool>("HasMicrophonePermission");
				if (retVal == false)
				{
					unityActivityContext.Call("runOnUiThread", new AndroidJavaRunnable(() => {
						pluginInstance.Call("RequestMicrophonePermission");
					}));
				}
			}

			return retVal;
		}

		private static void AndroidNativeMedia_Cleanup()
		{
			if (nativeAndroidInitialised == true && Application.isEditor == false)
			{
				#if UNITY_ANDROID && !UNITY_EDITOR

				if (Debug.isDebugBuild && debugEnable == true)
					Debug.Log("NativePermissions: AndroidNativeMedia_Cleanup() called");

				#endif
				
				if (Debug.isDebugBuild && debugEnable == true)
					Debug.Log("NativePermissions: AndroidNativeDialogs_Cleanup() NOT IMPLEMENTED");
			}
		}

	}

}
