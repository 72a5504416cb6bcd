// Stands in for the Java class com.dradanor.nativemedia.NativeDialogs (the maker's Android plugin):
// a toast message, and one-button or confirm/cancel alert dialogs. A dialog stays on show (for the
// player's `screen`) until `dialog ok|cancel` answers it; the answer goes to the GameObject named
// "NativeDialogs" through UnitySendMessage, as Notify_DialogConfirmed or Notify_DialogCancelled.
namespace UnityEngine.Android
{
	internal class NativeDialogs : JavaPlugin<NativeDialogs>
	{
		private const string UNITY_OBJECT = "NativeDialogs";
		/// <summary>How long Android shows a long toast.</summary>
		private const float TOAST_SECONDS = 3.5f;

		internal void ShowMessage(string message)
		{
			if (debug) Debug.Log("NativeDialogs(Java): toast " + message);
			AndroidDevice device = AndroidDevice.Current;
			device.toast = message;
			device.toastUntil = Time.time + TOAST_SECONDS;
		}

		internal void ShowDialogMessage(string title, string message, string confirm)
		{
			ShowDialogConfirm(title, message, confirm, null);
		}

		internal void ShowDialogConfirm(string title, string message, string confirm, string cancel)
		{
			if (debug) Debug.Log("NativeDialogs(Java): dialog " + title + " | " + message);
			AndroidDevice.Current.dialogs.Add(new AndroidDevice.Dialog { title = title, message = message, confirm = confirm, cancel = cancel });
		}

		/// <summary>A tap on the top dialog's confirm (ok = true) or cancel button. Returns what happened.</summary>
		internal static string Answer(bool ok)
		{
			AndroidDevice device = AndroidDevice.IfAny;
			if (device == null || device.dialogs.Count == 0) return "no dialog on show";
			AndroidDevice.Dialog dialog = device.dialogs[device.dialogs.Count - 1];
			if (!ok && dialog.cancel == null) return "the dialog has no cancel button";
			device.dialogs.Remove(dialog);
			UnityPlayer.UnitySendMessage(UNITY_OBJECT, ok ? "Notify_DialogConfirmed" : "Notify_DialogCancelled", "");
			return "dialog: " + (ok ? dialog.confirm : dialog.cancel);
		}
	}
}
