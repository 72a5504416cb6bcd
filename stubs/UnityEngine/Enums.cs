// Stands in for Unity's engine: its enums (device and screen orientation, platform, reachability, keys...).
namespace UnityEngine
{
	/// <summary>
	/// Only some members of each enum appear here, each at Unity's number.
	/// </summary>
	public enum DeviceOrientation { Unknown, Portrait, LandscapeLeft = 3, FaceUp = 5, FaceDown }
	public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, Landscape = 3, LandscapeRight = 4, AutoRotation = 5 }
	public enum RuntimePlatform { OSXPlayer = 1, IPhonePlayer = 8, Android = 11 }
	public enum NetworkReachability { ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork }
	public enum KeyCode { Escape = 27 }
	public enum LogType { Error, Warning = 2, Log, Exception }
	public enum SendMessageOptions { RequireReceiver }
	public enum TouchScreenKeyboardType { Default, ASCIICapable, NumbersAndPunctuation, NumberPad = 4 }
	public enum FullScreenMovieControlMode { Full }
	public enum AndroidActivityIndicatorStyle { DontShow = -1, Large = 0 }
}
