using UnityEngine;

namespace com.dradanor.nativeMedia
{
	#if UNITY_ANDROID && !UNITY_EDITOR
	using UnityEngine.Android;
	#endif

	public class NativeMediaPlayer : MonoBehaviour
	{
		public delegate void NativeMediaPlayer_Initialised();
		public static event NativeMediaPlayer_Initialised Event_Initialised;

		private static bool initialising = false;
		
		public static NativeMediaPlayer Instance { get; private set; }

		private static bool debugEnable = false;

		// android
		private const string NATIVE_MEDIA_PACKAGE_NAME	    = "com.dradanor.nativemedia";
		public const string strClassname_NativeAudioPlayer  = NATIVE_MEDIA_PACKAGE_NAME + ".NativeAudioPlayer";
		public const string strClassname_NativeAudioRecorder = NATIVE_MEDIA_PACKAGE_NAME + ".NativeAudioRecorder";

		private static bool nativeAndroidInitialised = false;
		// android
		private static AndroidJavaClass nativeAndroidPlugin_AudioPLayer;
		private static AndroidJavaClass nativeAndroidPlugin_AudioRecorder;
		private static AndroidJavaClass unityActivity;
		private static AndroidJavaObject unityActivityContext;
		private static AndroidJavaObject pluginInstance_AudioPlayer;
		private static AndroidJavaClass pluginClass_AudioPlayer;
		private static AndroidJavaObject pluginInstance_AudioRecorder;
		private static AndroidJavaClass pluginClass_AudioRecorder;

		
		public static string GetOriginalAndroidInstallFolder(bool isComic)
		{
			if (Debug.isDebugBuild && debugEnable == true)
				Debug.Log("NativeMediaPlayer: GetOriginalAndroidInstallFolder( " + isComic + " ) ");

			if (Application.isEditor == true)
				return string.Empty;
			else
				{ return nativeAndroidPlugin_AudioPLayer.CallStatic<string>("GetInstallFolder", isComic); }
		}
		public static void DeleteExternalFolder(string folder)
		{
			if (Debug.isDebugBuild && debugEnable == true)
				Debug.Log("NativeMediaPlayer: DeleteExternalFolder( " + folder + " ) ");

			if (nativeAndroidInitialised == false)
				return;

			nativeAndroidPlugin_AudioPLayer.CallStatic("DeleteExternalFolder", folder);
		}

		public static bool IsPlayAudio()
		{
			if (Debug.isDebugBuild && debugEnable == true)
				Debug.Log("NativeMediaPlayer: IsPlayAudio()");

			return AndroidNativeAudioPlayer_IsPlayingAudio();
		}
		public static void PlayAudio(string audioPathAndFilename)
		{
			if (Debug.isDebugBuild)
				Debug.Log("NativeMediaPlayer: PlayAudio() " + audioPathAndFilename);

			AndroidNativeAudioPlayer_Play(audioPathAndFilename);
		}
		public static void StopPlayAudio()
		{
			if (Debug.isDebugBuild)
				Debug.Log("NativeMediaPlayer: StopPlayAudio() ");

			AndroidNativeAudioPlayer_Stop();
		}
		public static bool IsRecordingAudio()
		{
			if (Debug.isDebugBuild && debugEnable == true)
				Debug.Log("NativeMediaPlayer: IsRecordingAudio()");

			return AndroidNativeAudioRecorder_IsRecording();
		}
		public static void StartRecordingAudio(string audioPathAndFilename)
		{
			if (Debug.isDebugBuild)
				Debug.Log("NativeMediaPlayer: StartRecordingAudio() " + audioPathAndFilename);

			AndroidNativeAudioRecorder_Record(audioPathAndFilename);
		}
		public static void StopRecordingAudio()
		{
			if (Debug.isDebugBuild)
				Debug.Log("NativeMediaPlayer: StopRecordingAudio() ");

			AndroidNativeAudioRecorder_Stop();
		}
			
		public static void ShowDebug(bool enableDebug)
		{
			if (Debug.isDebugBuild && debugEnable == true)
				Debug.Log("NativeMediaPlayer: ShowDebug( " + enableDebug + " ) ");

			if (Application.isEditor == true || nativeAndroidInitialised == false)
				return;

			nativeAndroidPlugin_AudioPLayer.CallStatic("ShowDebug", enableDebug);
		}


		// Unity Funcs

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
		
		void OnDestroy()
		{
			if (Debug.isDebugBuild && debugEnable == true)
				Debug.Log("NativeMediaPlayer: OnDestroy()");

			if (Application.isEditor == true)
				return;
		}

		System.Collections.IEnumerator PollInitialise()
		{
			if (initialising == false)
			{
				initialising = true;

				if (Debug.isDebugBuild && debugEnable == true)
					Debug.LogWarning("NativeMediaPlayer: PollInitialise()");
				
				InitialiseForAndroid();
			
				yield return null;

				ShowDebug(Debug.isDebugBuild);

				if (Event_Initialised != null)
				{
					if (Debug.isDebugBuild && debugEnable == true)
						Debug.LogWarning("NativeMediaPlayer: PollInitialise() Event_Initialised:");
					
					Event_Initialised();
				}
				
				initialising =  false;
			}
		}

		private static void InitialiseForAndroid()
		{
			if (nativeAndroidInitialised == false && Application.isEditor == false)
			{
				#if UNITY_ANDROID && !UNITY_EDITOR
				unityActivity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
				unityActivityContext = unityActivity.GetStatic<AndroidJavaObject>("currentActivity");

				nativeAndroidPlugin_AudioPLayer = new AndroidJavaClass(strClassname_NativeAudioPlayer);
				nativeAndroidPlugin_AudioPLayer.CallStatic("Init", unityActivityContext );
				nativeAndroidPlugin_AudioRecorder = new AndroidJavaClass(strClassname_NativeAudioRecorder);
				nativeAndroidPlugin_AudioRecorder.CallStatic("Init", unityActivityContext );

				if (Debug.isDebugBuild && debugEnable == true)
					Debug.Log("NativeMediaPlayer: InitialiseForAndroid() called");
				
				using (pluginClass_AudioPlayer = new AndroidJavaClass(strClassname_NativeAudioPlayer))
				{
					if (pluginClass_AudioPlayer != null)
					{
						pluginInstance_AudioPlayer = pluginClass_AudioPlayer.CallStatic<AndroidJavaObject>("getInstance");
						pluginInstance_AudioPlayer.Call("setContext", unityActivityContext);
					}
				}
				using (pluginClass_AudioRecorder = new AndroidJavaClass(strClassname_NativeAudioRecorder))
				{
					if (pluginClass_AudioRecorder != null)
					{
						pluginInstance_AudioRecorder = pluginClass_AudioRecorder.CallStatic<AndroidJavaObject>("getInstance");
						pluginInstance_AudioRecorder.Call("setContext", unityActivityContext);
					}
				}
				
				nativeAndroidInitialised =  true;
				#endif
			}
		}

		

		// android

		private static void AndroidNativeAudioPlayer_LoadAudioFile(string pathAndFilename)
		{
			if (Debug.isDebugBuild && debugEnable == true)
				Debug.Log("NativeMediaPlayer: AndroidNativeAudioPlayer_LoadAudioFile() : " + pathAndFilename);

			if (nativeAndroidInitialised == true && Application.isEditor == false)
			{
				#if UNITY_ANDROID && !UNITY_EDITOR
				unityActivityContext.Call("runOnUiThread", new AndroidJavaRunnable(() => {
					pluginInstance_AudioPlayer.Call("LoadAudioPlayer", pathAndFilename);
				}));
				#endif
			}
		}

		private static bool AndroidNativeAudioPlayer_Play(string fullPathAndFilename)
		{
			bool retVal = false;

			if (Debug.isDebugBuild && debugEnable == true)
				Debug.Log("NativeMediaPlayer: AndroidNativeAudioPlayer_Play() " +  fullPathAndFilename);

			if (nativeAndroidInitialised == true)
			{
				if (Application.isEditor == false)
					{ retVal = nativeAndroidPlugin_AudioPLayer.CallStatic<bool>("Play", fullPathAndFilename); }
				else
				{
					return true;	// fill in for Editor
				}
			}
			return retVal;	
		}

		private static void AndroidNativeAudioPlayer_Stop()
		{
			if (Debug.isDebugBuild && debugEnable == true)
				Debug.Log("NativeMediaPlayer: AndroidNativeAudioPlayer_Stop()");

			if (nativeAndroidInitialised == true && Application.isEditor == false)
				{ nativeAndroidPlugin_AudioPLayer.CallStatic("Stop"); }
		}

	
		private static bool AndroidNativeAudioPlayer_IsPlayingAudio()
		{
			if (Debug.isDebugBuild && debugEnable == true)
				Debug.Log("NativeMediaPlayer: AndroidNativeAudioPlayer_IsPlayingAudio()");

			bool retVal = false;

			if (nativeAndroidInitialised == true)
			{
				if (Application.isEditor == false)
					{ retVal = nativeAndroidPlugin_AudioPLayer.CallStatic<bool>("IsPlaying"); }
				else
				{
					return true;	// fill in for Editor
				}
			}
			return retVal;	
		}


		private static bool AndroidNativeAudioRecorder_Record(string fullPathAndFilename)
		{
			bool retVal = false;

			if (Debug.isDebugBuild && debugEnable == true)
				Debug.Log("NativeMediaPlayer: AndroidNativeAudioRecorder_Record() " +  fullPathAndFilename);

			if (nativeAndroidInitialised == true)
			{
				if (Application.isEditor == false)
					{ retVal = nativeAndroidPlugin_AudioRecorder.CallStatic<bool>("StartRecording3GP", fullPathAndFilename); }
				else
				{
					return true;	// fill in for Editor
				}
			}
			return retVal;	
		}

		private static void AndroidNativeAudioRecorder_Stop()
		{
			if (Debug.isDebugBuild && debugEnable == true)
				Debug.Log("NativeMediaPlayer: AndroidNativeAudioRecorder_Stop()");

			if (nativeAndroidInitialised == true && Application.isEditor == false)
				{ nativeAndroidPlugin_AudioRecorder.CallStatic("Stop"); }
		}
	
		private static bool AndroidNativeAudioRecorder_IsRecording()
		{
			if (Debug.isDebugBuild && debugEnable == true)
				Debug.Log("NativeMediaPlayer: AndroidNativeAudioRecorder_IsRecording()");

			bool retVal = false;

			if (nativeAndroidInitialised == true)
			{
				if (Application.isEditor == false)
					{ retVal = nativeAndroidPlugin_AudioRecorder.CallStatic<bool>("IsRecording"); }
				else
				{
					return true;	// fill in for Editor
				}
			}
			return retVal;	
		}

	}

}
