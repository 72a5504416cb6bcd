// Stands in for the phone itself behind the Java plugins: its UI thread (work posted to it runs on the
// next frame) and what is on show or running natively (dialog, toast, audio playing, recording).
// It lives on a hidden object of the running player, so a player reset ends all of it, as a restart would.
using System;
using System.Collections.Generic;

namespace UnityEngine.Android
{
	internal class AndroidDevice : MonoBehaviour
	{
		/// <summary>A dialog on show: its title, message and buttons (cancel is null for one button).</summary>
		internal class Dialog
		{
			internal string title, message, confirm, cancel;
		}

		private static AndroidDevice current;

		/// <summary>Dialogs on show, the newest (on top) last.</summary>
		internal readonly List<Dialog> dialogs = new List<Dialog>();
		internal string toast;
		internal float toastUntil;
		internal string playingPath;
		internal float playingUntil;
		internal string recordingPath;
		internal float recordingSince;

		private readonly List<KeyValuePair<int, Action>> posted = new List<KeyValuePair<int, Action>>();

		/// <summary>The device of the running player (made when first needed).</summary>
		internal static AndroidDevice Current
		{
			get
			{
				if (current == null)
				{
					GameObject go = new GameObject("AndroidDevice");
					DontDestroyOnLoad(go);
					current = go.AddComponent<AndroidDevice>();
				}
				return current;
			}
		}

		/// <summary>The device if the player has one now, else null (nothing is on show).</summary>
		internal static AndroidDevice IfAny
		{
			get { return current == null ? null : current; }
		}

		/// <summary>Runs the action on the UI thread, which here is the next frame.</summary>
		internal static void Post(Action action)
		{
			Current.posted.Add(new KeyValuePair<int, Action>(Time.frameCount, action));
		}

		private void Update()
		{
			// Work posted before this frame began runs now; work posted during it waits for the next.
			List<Action> due = new List<Action>();
			posted.RemoveAll(p => { if (p.Key < Time.frameCount) { due.Add(p.Value); return true; } return false; });
			foreach (Action action in due)
			{
				try { action(); }
				catch (Exception e) { Debug.LogException(e); }
			}
		}

		internal bool IsPlaying
		{
			get { return playingPath != null && Time.time < playingUntil; }
		}

		internal bool ToastOnShow
		{
			get { return toast != null && Time.time < toastUntil; }
		}
	}
}
