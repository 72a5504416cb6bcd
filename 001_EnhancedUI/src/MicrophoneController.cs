using UnityEngine;
using com.dradanor.nativeMedia;

/// <summary>
/// Tells the reader whether it may record: the native plugin answers, and asks the user for the
/// microphone when it has not been granted yet.
/// </summary>
public class MicrophoneController : MonoBehaviour
{
	public static MicrophoneController instance;

	void Awake()
	{
		if (instance == null)
		{
			instance = this;
		}
		else
		{
			Destroy(gameObject);
		}
	}

	void OnDestroy()
	{
		if (instance == this) instance = null;
	}

	public bool HasMicrophoneUsage()
	{
		bool granted = NativePermissions.HasMicrophonePermission();
		if (Debug.isDebugBuild) Debug.Log("MicrophoneController: HasMicrophoneUsage: " + granted);
		return granted;
	}
}
