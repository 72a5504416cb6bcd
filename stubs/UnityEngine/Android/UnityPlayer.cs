// Stands in for the Java class com.unity3d.player.UnityPlayer (Unity's Android player): its
// currentActivity (the app's Activity: runOnUiThread, moveTaskToBack) and UnitySendMessage, by which
// Java plugins call a method of a named GameObject.
namespace UnityEngine.Android
{
	internal static class UnityPlayer
	{
		internal static readonly Activity currentActivity = new Activity();

		internal static void UnitySendMessage(string objectName, string methodName, string message)
		{
			GameObject target = GameObject.Find(objectName);
			if (target == null)
			{
				Debug.LogWarning("UnitySendMessage: no GameObject named " + objectName + " for " + methodName);
				return;
			}
			target.SendMessage(methodName, message);
		}
	}

	/// <summary>Stands in for the app's android.app.Activity.</summary>
	internal class Activity
	{
		internal void runOnUiThread(AndroidJavaRunnable runnable)
		{
			AndroidDevice.Post(() => runnable());
		}

		/// <summary>Sends the app to the background: Unity then tells the app it lost focus and paused.</summary>
		internal bool moveTaskToBack(bool nonRoot)
		{
			AndroidDevice.Post(() => Player.Command("pause"));
			return true;
		}
	}
}
