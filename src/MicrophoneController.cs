using UnityEngine;
using com.dradanor.nativeMedia;

/// <summary>
/// Tells the reader whether it may record. It only reads the permission, through
/// NativePermissions.HasMicrophonePermission; when the permission is not granted, that call has the
/// native plugin ask the user for it, and answers false.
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
