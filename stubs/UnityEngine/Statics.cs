// Stands in for Unity's engine: Time, Application, Screen, Input, Debug, PlayerPrefs, Resources, SystemInfo, Handheld, TouchScreenKeyboard.
// Settings come from environment variables read when used: APP_DATA_PATH, APP_SCREEN, APP_DEBUG.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public static class Time
	{
		static readonly Stopwatch clock = Stopwatch.StartNew();
		static double lastReal;
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float timeScale { get; set; } = 1f;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float fixedTime { get; internal set; }
		public static float maximumDeltaTime { get; set; } = 1f / 3f;
		public static int frameCount { get; private set; }

		internal static void BeginFrame()
		{
			double now = clock.Elapsed.TotalSeconds;
			float dt = Mathf.Clamp((float)(now - lastReal), 0.0001f, maximumDeltaTime);
			lastReal = now;
			frameCount++;
			unscaledDeltaTime = dt; unscaledTime += dt;
			deltaTime = dt * timeScale; time += deltaTime;
		}

		internal static void Reset()
		{
			clock.Restart(); lastReal = 0;
			time = deltaTime = unscaledTime = unscaledDeltaTime = fixedTime = 0f;
			timeScale = 1f; frameCount = 0;
		}
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;
		/// <summary>Every URL the app opened (the `screen` command lists them).</summary>
		public static List<string> openedURLs = new List<string>();
		public static int targetFrameRate { get; set; } = -1;
		/// <summary>
		/// Always Android here, whatever machine runs the code, unlike Unity, which reports the
		/// platform actually running.
		/// </summary>
		public static RuntimePlatform platform => RuntimePlatform.Android;
		/// <summary>
		/// Fixed false: this stub never acts as the editor.
		/// </summary>
		public static bool isEditor => false;
		public static string version => "1.0";
		public static string unityVersion => "5.6.7f1";
		public static string identifier => "com.dradanor.books";
		public static string bundleIdentifier => identifier;
		/// <summary>
		/// Always reports a local network, unlike Unity, which reports the device's real connection
		/// state.
		/// </summary>
		public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;

		/// <summary>APP_DATA_PATH (default ./appdata), made if missing.</summary>
		public static string persistentDataPath => Folder(Path.GetFullPath(Env("APP_DATA_PATH", "appdata")));
		public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');
		public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");

		internal static string Env(string name, string fallback) { var v = Environment.GetEnvironmentVariable(name); return string.IsNullOrEmpty(v) ? fallback : v; }
		static string Folder(string p) { Directory.CreateDirectory(p); return p; }

		/// <summary>
		/// Nothing is opened: the URL is only recorded and printed, unlike Unity, which hands it to
		/// the system browser or app.
		/// </summary>
		public static void OpenURL(string url) { openedURLs.Add(url); Console.WriteLine("OpenURL: " + url); }
		internal static void Logged(string message, string stack, LogType type) => logMessageReceived?.Invoke(message, stack, type);
	}

	public static class Screen
	{
		static int w, h;
		static bool read;
		static ScreenOrientation m_orientation = ScreenOrientation.Portrait;
		/// <summary>
		/// A fixed density, unlike Unity, which reports the device's own.
		/// </summary>
		public static float dpi => 320f;
		public static bool autorotateToPortrait { get; set; } = true;
		public static bool autorotateToPortraitUpsideDown { get; set; } = true;
		public static bool autorotateToLandscapeLeft { get; set; } = true;
		public static bool autorotateToLandscapeRight { get; set; } = true;
		public static int width { get { Read(); return w; } }
		public static int height { get { Read(); return h; } }

		/// <summary>Setting a fixed orientation turns the screen when it is the other way.</summary>
		public static ScreenOrientation orientation
		{
			get { Read(); return m_orientation; }
			set
			{
				Read();
				m_orientation = value;
				bool wantPortrait = value == ScreenOrientation.Portrait || value == ScreenOrientation.PortraitUpsideDown;
				bool wantLandscape = value == ScreenOrientation.LandscapeLeft || value == ScreenOrientation.LandscapeRight;
				if (wantPortrait && w > h || wantLandscape && h > w) Swap();
			}
		}

		static void Read()
		{
			if (read) return;
			read = true;
			w = 1080; h = 1920;
			var parts = Application.Env("APP_SCREEN", "1080x1920").ToLowerInvariant().Split('x');
			if (parts.Length == 2 && int.TryParse(parts[0], out int pw) && int.TryParse(parts[1], out int ph) && pw > 0 && ph > 0) { w = pw; h = ph; }
			m_orientation = w > h ? ScreenOrientation.LandscapeLeft : ScreenOrientation.Portrait;
		}

		/// <summary>The device turns: width and height swap, and the UI hears OnRectTransformDimensionsChange.</summary>
		internal static void Rotate()
		{
			Read();
			bool toLandscape = h > w;
			if (m_orientation != ScreenOrientation.AutoRotation) m_orientation = toLandscape ? ScreenOrientation.LandscapeLeft : ScreenOrientation.Portrait;
			Swap();
		}

		static void Swap()
		{
			(w, h) = (h, w);
			Input.deviceOrientation = w > h ? DeviceOrientation.LandscapeLeft : DeviceOrientation.Portrait;
			Engine.Broadcast("OnRectTransformDimensionsChange");
		}

		internal static void Reset() { read = false; m_orientation = ScreenOrientation.Portrait; Read(); Input.deviceOrientation = w > h ? DeviceOrientation.LandscapeLeft : DeviceOrientation.Portrait; }
	}

	public static class Input
	{
		public static DeviceOrientation deviceOrientation { get; internal set; } = DeviceOrientation.Portrait;
		/// <summary>The player presses no keys (the app asks only for Escape, Android's back button).</summary>
		public static bool GetKeyDown(KeyCode key) => false;
	}

	public static class Debug
	{
		static readonly object gate = new object();
		/// <summary>APP_DEBUG=1 makes it true, so the app's own logs print.</summary>
		public static bool isDebugBuild => Environment.GetEnvironmentVariable("APP_DEBUG") == "1";
		public static void Log(object message) => Write(message, LogType.Log);
		public static void LogWarning(object message) => Write(message, LogType.Warning);
		public static void LogError(object message) => Write(message, LogType.Error);
		public static void LogException(Exception e) => Write(e, LogType.Exception);

		static void Write(object message, LogType type)
		{
			string text = message is Exception e ? e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace : message?.ToString() ?? "Null";
			string prefix = type == LogType.Log ? "" : type == LogType.Warning ? "Warning: " : type == LogType.Exception ? "Exception: " : "Error: ";
			lock (gate) Console.WriteLine(prefix + text);
			try { Application.Logged(message is Exception ex ? ex.GetType().Name + ": " + ex.Message : text, message is Exception ex2 ? ex2.StackTrace : "", type); } catch { }
		}
	}

	/// <summary>Unity's PlayerPrefs: kept in PlayerPrefs.txt in the data path (one "key \t type \t value" a line).</summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, (char type, string value)> prefs;
		static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
		static string Esc(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
		static string Unesc(string s)
		{
			var sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
				char c = s[++i];
				sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
			}
			return sb.ToString();
		}
		static Dictionary<string, (char, string)> Prefs
		{
			get
			{
				if (prefs != null) return prefs;
				prefs = new Dictionary<string, (char, string)>();
				if (File.Exists(FilePath))
					foreach (var line in File.ReadAllLines(FilePath))
					{
						var p = line.Split('\t');
						if (p.Length == 3 && p[1].Length == 1) prefs[Unesc(p[0])] = (p[1][0], Unesc(p[2]));
					}
				return prefs;
			}
		}
		/// <summary>
		/// Every change is written to disk at once, unlike Unity, which writes only on Save or when
		/// the application quits.
		/// </summary>
		static void Set(string key, char type, string value) { Prefs[key] = (type, value); Save(); }
		public static void SetInt(string key, int value) => Set(key, 'i', value.ToString(CultureInfo.InvariantCulture));
		public static void Save() => File.WriteAllLines(FilePath, Prefs.Select(kv => Esc(kv.Key) + "\t" + kv.Value.Item1 + "\t" + Esc(kv.Value.Item2)));
		internal static void Forget() => prefs = null;
	}

	/// <summary>Unity's Resources: a file in the app's Resources folder answers a blank asset of the asked type; anything else null.</summary>
	public static class Resources
	{
		public static Object Load(string path, Type systemTypeInstance)
		{
			if (string.IsNullOrEmpty(path)) return null;
			string full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
			string dir = Path.GetDirectoryName(full);
			if (!Directory.Exists(dir) || !Directory.EnumerateFiles(dir, Path.GetFileName(full) + ".*").Any()) return null;
			// No prefab or component ever loads here: these types give null, where Unity returns
			// the GameObject asset or component from the file.
			if (systemTypeInstance.IsAbstract || typeof(Component).IsAssignableFrom(systemTypeInstance) || systemTypeInstance == typeof(GameObject)) return null;
			if (systemTypeInstance.GetConstructor(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return null;
			var o = (Object)Activator.CreateInstance(systemTypeInstance, true);
			o.name = Path.GetFileName(path);
			return o;
		}
		/// <summary>
		/// Nothing is freed, and the operation is already done when returned; Unity unloads assets
		/// over later frames.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.m_done = true; return op; }
	}

	public static class SystemInfo
	{
		public static string operatingSystem => "Android OS 9 / API-28";
		/// <summary>Stable for this machine, like a device id.</summary>
		public static string deviceUniqueIdentifier
		{
			get
			{
				using var md5 = System.Security.Cryptography.MD5.Create();
				return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes("device:" + Environment.MachineName)).Select(b => b.ToString("x2")));
			}
		}
	}

	public static class Handheld
	{
		internal static bool activityIndicator;
		internal static AndroidActivityIndicatorStyle indicatorStyle = AndroidActivityIndicatorStyle.DontShow;
		public static void SetActivityIndicatorStyle(AndroidActivityIndicatorStyle style) => indicatorStyle = style;
		/// <summary>
		/// Only a flag is set and no spinner is drawn; the DontShow style leaves it false.
		/// </summary>
		public static void StartActivityIndicator() => activityIndicator = indicatorStyle != AndroidActivityIndicatorStyle.DontShow;
		public static void StopActivityIndicator() => activityIndicator = false;
		/// <summary>No video here: prints the file and returns at once.</summary>
		public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode)
		{
			Console.WriteLine("PlayFullScreenMovie: " + path);
			return true;
		}
	}

	/// <summary>The on-screen keyboard: Open shows it (visible) until the player types into it or cancels it (Finish).</summary>
	public class TouchScreenKeyboard
	{
		public enum Status { Visible, Done, Canceled }
		internal static TouchScreenKeyboard current;
		public static bool hideInput { get; set; }
		public static bool visible => current != null && current.active;
		public string text { get; set; }
		public bool active { get; set; }
		public bool done => status == Status.Done;
		public bool wasCanceled => status == Status.Canceled;
		public Status status { get; private set; }
		public TouchScreenKeyboardType type { get; private set; }
		public string placeholder { get; private set; }

		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default, bool autocorrection = true, bool multiline = false, bool secure = false, bool alert = false, string textPlaceholder = "")
		{
			// Autocorrection, multiline, secure and alert are ignored here, unlike Unity, which
			// passes them to the system keyboard.
			current = new TouchScreenKeyboard { text = text ?? "", active = true, status = Status.Visible, type = keyboardType, placeholder = textPlaceholder };
			return current;
		}
	}
}
