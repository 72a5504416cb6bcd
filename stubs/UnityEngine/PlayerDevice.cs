// Stands in for the person's hand on the phone's native UI, in the console player: the command
// `dialog ok|cancel` taps a button of the native dialog on show, and `screen` lists what is native
// on show (dialog, toast message, busy indicator, audio playing, recording).
using System.Collections.Generic;
using UnityEngine.Android;

namespace UnityEngine
{
	public static partial class Player
	{
		static partial void AddDeviceCommands()
		{
			Commands["dialog"] = args =>
			{
				if (args.Length != 1 || (args[0] != "ok" && args[0] != "cancel")) return "usage: dialog ok|cancel";
				return NativeDialogs.Answer(args[0] == "ok");
			};
		}

		static partial void DescribeDevice(List<string> lines)
		{
			if (Handheld.activityIndicator) lines.Add("[busy indicator]");
			AndroidDevice device = AndroidDevice.IfAny;
			if (device == null) return;
			foreach (AndroidDevice.Dialog dialog in device.dialogs)
			{
				lines.Add("[dialog] " + dialog.title + ": " + dialog.message + "  [" + dialog.confirm + "]" + (dialog.cancel == null ? "" : " [" + dialog.cancel + "]"));
			}
			if (device.ToastOnShow) lines.Add("[message] " + device.toast);
			if (device.IsPlaying) lines.Add("[audio playing] " + device.playingPath);
			if (device.recordingPath != null) lines.Add("[recording] " + device.recordingPath);
		}
	}
}
