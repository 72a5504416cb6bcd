// Stands in for Unity's engine: UnityEngine.SceneManagement. A scene is the builder the start registered under its name (Player.RegisterScene).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
	/// <summary>
	/// Only Single exists here, unlike Unity, which also has Additive.
	/// </summary>
	public enum LoadSceneMode { Single }

	public struct Scene
	{
		internal string m_name;
		public bool IsValid() => m_name != null;
		/// <summary>
		/// Scenes compare by name here, so two loads of one scene are equal; Unity compares scene
		/// handles, so they are not.
		/// </summary>
		public static bool operator ==(Scene a, Scene b) => a.m_name == b.m_name;
		public static bool operator !=(Scene a, Scene b) => a.m_name != b.m_name;
		public override bool Equals(object o) => o is Scene s && s == this;
		public override int GetHashCode() => m_name?.GetHashCode() ?? 0;
	}

	public static class SceneManager
	{
		class SceneLoad : AsyncOperation
		{
			public string name; public LoadSceneMode mode;
			public void Done() => InvokeCompletionEvent();
		}
		static readonly List<SceneLoad> queued = new List<SceneLoad>();
		static Scene active;
		public static event Action<Scene, LoadSceneMode> sceneLoaded;
		public static event Action<Scene> sceneUnloaded;
		public static void LoadScene(string sceneName, LoadSceneMode mode) => LoadSceneAsync(sceneName, mode);
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			var op = new SceneLoad { name = sceneName, mode = mode };
			queued.Add(op);
			return op;
		}

		internal static void RunQueued()
		{
			foreach (var op in queued.ToArray())
			{
				if (!op.allowSceneActivation) continue;
				queued.Remove(op);
				LoadNow(op.name, op.mode);
				op.Done();
			}
		}

		internal static void Reset() { queued.Clear(); active = default; }

		/// <summary>Single mode destroys every object not kept by DontDestroyOnLoad (prefabs are assets and stay), then the builder runs;
		/// Awake waits until it is done and the null serialized fields are wired.</summary>
		internal static void LoadNow(string sceneName, LoadSceneMode mode)
		{
			if (!Player.scenes.TryGetValue(sceneName ?? "", out var build))
			{
				Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
				return;
			}
			if (mode == LoadSceneMode.Single)
			{
				var old = active;
				foreach (var t in Engine.roots.ToArray())
					if (!t.m_destroyed && !t.gameObject.m_keep && !t.gameObject.m_asset) Engine.DestroyNow(t.gameObject);
				try { if (old.IsValid()) sceneUnloaded?.Invoke(old); } catch (Exception e) { Debug.LogException(e); }
			}
			active = new Scene { m_name = sceneName };
			int before = Object.LastId;
			Engine.holdAwake++;
			try { build(); }
			catch (Exception e) { Debug.LogException(e); }
			try { Cloner.Wire(Engine.objects.Where(g => g.GetInstanceID() > before && !g.m_destroyed).ToList()); }
			catch (Exception e) { Debug.LogException(e); }
			Engine.holdAwake--;
			Engine.FlushPending();
			try { sceneLoaded?.Invoke(active, mode); } catch (Exception e) { Debug.LogException(e); }
		}
	}
}
