// Stands in for Unity's engine: the object registry, the message lifecycle (Awake, OnEnable, Start, Update...), end-of-frame destroys and the frame itself.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
	/// <summary>
	/// Every GameObject and component lives in these static lists. Refresh fires Awake, OnEnable
	/// and OnDisable as state changes. Frame runs fixed steps, then Start, Update, Invokes,
	/// coroutines and LateUpdate in that order. EndOfFrame then carries out queued and timed
	/// destroys, sending OnDisable and OnDestroy before objects leave the lists.
	/// </summary>
	internal static class Engine
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Component> components = new List<Component>();
		internal static readonly List<Transform> roots = new List<Transform>();
		internal static readonly List<Object> destroyQueue = new List<Object>();
		internal static readonly List<(Object obj, float at)> delayedDestroys = new List<(Object, float)>();
		static readonly List<Component> pending = new List<Component>();
		internal static int holdAwake;
		[ThreadStatic] internal static GameObject constructingFor;
		static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
		static float fixedClock;

		internal static void Register(GameObject g) => objects.Add(g);
		internal static List<Transform> Siblings(Transform parent) => parent == null ? roots : parent.m_children;
		internal static IEnumerable<GameObject> SceneObjects() => objects.Where(g => !g.m_destroyed && !g.IsAsset).ToArray();

		internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
		{
			if (type == typeof(GameObject)) return SceneObjects().Where(g => includeInactive || g.activeInHierarchy).ToArray();
			return components.Where(c => type.IsInstanceOfType(c) && !c.m_destroyed && !c.m_go.IsAsset && (includeInactive || c.m_go.activeInHierarchy)).ToArray();
		}

		internal static Component CreateComponent(GameObject go, Type type)
		{
			var prev = constructingFor;
			constructingFor = go;
			Component c;
			try { c = (Component)Activator.CreateInstance(type, true); }
			catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
			finally { constructingFor = prev; }
			c.m_go = go;
			go.m_components.Add(c);
			components.Add(c);
			if (c is Transform t) roots.Add(t);
			return c;
		}

		// ---- lifecycle ----
		internal static bool Running(Component c) => !c.m_destroyed && c.m_onFired && !Doomed(c);

		/// <summary>Queued for destruction (itself, its object or a parent): Unity runs no Start/Update/LateUpdate on it any more.</summary>
		static bool Doomed(Component c)
		{
			if (c.m_destroyQueued) return true;
			for (Transform t = c.m_go.m_transform; t != null; t = t.m_parent) if (t.m_go.m_destroyQueued) return true;
			return false;
		}

		/// <summary>Brings a component's messages in line with its state: Awake on first activation, OnEnable/OnDisable on change.</summary>
		internal static void Refresh(Component c)
		{
			if (c.m_destroyed || c.m_go == null) return;
			var go = c.m_go;
			bool live = go.activeInHierarchy;
			if (!live && c is MonoBehaviour stopped) Coroutines.Stop(stopped, co => true);
			if (live && !c.m_awoken)
			{
				if (holdAwake > 0) { if (!c.m_pending) { c.m_pending = true; pending.Add(c); } return; }
				c.m_awoken = true;
				Call(c, "Awake");
				if (c.m_destroyed) return;
				live = go.activeInHierarchy;
			}
			if (!c.m_awoken) return;
			bool on = live && (!(c is Behaviour b) || b.m_enabled);
			if (on && !c.m_onFired) { c.m_onFired = true; Call(c, "OnEnable"); }
			else if (!on && c.m_onFired) { c.m_onFired = false; Call(c, "OnDisable"); }
		}

		internal static void RefreshTree(GameObject go)
		{
			if (go.m_destroyed) return;
			foreach (var c in go.m_components.ToArray()) Refresh(c);
			foreach (var ch in go.m_transform.m_children.ToArray()) RefreshTree(ch.gameObject);
		}

		internal static void FlushPending()
		{
			while (holdAwake == 0 && pending.Count > 0)
			{
				var batch = pending.ToArray();
				pending.Clear();
				foreach (var c in batch) { c.m_pending = false; Refresh(c); }
			}
		}

		// ---- messages by reflection ----
		internal static MethodInfo FindMethod(Type type, string name, int argc)
		{
			var key = (type, name, argc);
			lock (methods)
			{
				if (methods.TryGetValue(key, out var found)) return found;
				for (var t = type; t != null && t != typeof(Object); t = t.BaseType)
				{
					foreach (var m in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
						if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == argc) { found = m; break; }
					if (found != null) break;
				}
				methods[key] = found;
				return found;
			}
		}

		internal static object Call(Component c, string name, params object[] args)
		{
			var m = FindMethod(c.GetType(), name, args.Length);
			if (m == null) return null;
			var r = Invoke(c, m, args);
			if (r is IEnumerator e && c is MonoBehaviour mb && (name == "Start" || name == "Awake" || name == "OnEnable")) Coroutines.Start(mb, e, null);
			return r;
		}

		internal static object Invoke(object target, MethodInfo m, object[] args)
		{
			try { return m.Invoke(target, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
		}

		internal static bool SendMessageTo(Component c, string name, object value)
		{
			if (c.m_destroyed) return false;
			MethodInfo m = value != null ? FindMethod(c.GetType(), name, 1) ?? FindMethod(c.GetType(), name, 0) : FindMethod(c.GetType(), name, 0) ?? FindMethod(c.GetType(), name, 1);
			if (m == null) return false;
			var ps = m.GetParameters();
			object[] args = ps.Length == 0 ? null : new[] { value };
			if (ps.Length == 1 && value != null && !ps[0].ParameterType.IsInstanceOfType(value))
				args[0] = Convert.ChangeType(value, ps[0].ParameterType, System.Globalization.CultureInfo.InvariantCulture);
			var r = Invoke(c, m, args);
			if (r is IEnumerator e && c is MonoBehaviour mb) Coroutines.Start(mb, e, null);
			return true;
		}

		/// <summary>Sends a message to every running component (OnApplicationPause, OnRectTransformDimensionsChange...).</summary>
		internal static void Broadcast(string name, params object[] args)
		{
			foreach (var c in components.ToArray())
				if (!c.m_destroyed && c.m_awoken && c.m_go.activeInHierarchy) Call(c, name, args);
		}

		static void RunAll(string name)
		{
			foreach (var c in components.ToArray())
				if (Running(c) && c.m_started && FindMethod(c.GetType(), name, 0) != null) Call(c, name);
		}

		// ---- the frame ----
		internal static void Frame()
		{
			Time.BeginFrame();
			fixedClock += Time.deltaTime;
			int steps = 0;
			// Catch-up is capped at ten fixed steps a frame, and the remaining time stays in
			// fixedClock for later frames; Unity caps it by Time.maximumDeltaTime instead.
			while (fixedClock >= Time.fixedDeltaTime && steps++ < 10)
			{
				fixedClock -= Time.fixedDeltaTime;
				Time.fixedTime += Time.fixedDeltaTime;
				RunAll("FixedUpdate");
				Coroutines.Resume(Coroutines.Phase.Fixed);
			}
			foreach (var c in components.ToArray())
				if (Running(c) && !c.m_started) { c.m_started = true; Call(c, "Start"); }
			RunAll("Update");
			Invokes.Run();
			Coroutines.Resume(Coroutines.Phase.Update);
			RunAll("LateUpdate");
			Coroutines.Resume(Coroutines.Phase.EndOfFrame);
			EndOfFrame();
			SceneManagement.SceneManager.RunQueued();
		}

		internal static void EndOfFrame()
		{
			for (int i = delayedDestroys.Count - 1; i >= 0; i--)
				if (delayedDestroys[i].at <= Time.time) { Object.Destroy(delayedDestroys[i].obj); delayedDestroys.RemoveAt(i); }
			while (destroyQueue.Count > 0)
			{
				var batch = destroyQueue.ToArray();
				destroyQueue.Clear();
				foreach (var o in batch) DestroyNow(o);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (!Object.IsAlive(obj)) return;
			if (obj is GameObject g) DestroyTree(g);
			else if (obj is Transform) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
			else if (obj is Component c)
			{
				if (c.m_onFired) { c.m_onFired = false; Call(c, "OnDisable"); }
				if (c.m_awoken) Call(c, "OnDestroy");
				Kill(c);
				c.m_go.m_components.Remove(c);
				components.Remove(c);
			}
			else obj.m_destroyed = true;
		}

		static void DestroyTree(GameObject root)
		{
			var tree = new List<GameObject>();
			void Collect(GameObject g) { tree.Add(g); foreach (var ch in g.m_transform.m_children) Collect(ch.gameObject); }
			Collect(root);
			foreach (var g in tree) foreach (var c in g.m_components.ToArray()) if (c.m_onFired && !c.m_destroyed) { c.m_onFired = false; Call(c, "OnDisable"); }
			foreach (var g in tree) foreach (var c in g.m_components.ToArray()) if (c.m_awoken && !c.m_destroyed) Call(c, "OnDestroy");
			Siblings(root.m_transform.m_parent).Remove(root.m_transform);
			foreach (var g in tree) { g.m_destroyed = true; foreach (var c in g.m_components) Kill(c); }
			objects.RemoveAll(g => g.m_destroyed);
			components.RemoveAll(c => c.m_destroyed);
		}

		static void Kill(Component c)
		{
			c.m_destroyed = true;
			if (c is MonoBehaviour mb) { Coroutines.Stop(mb, co => true); Invokes.Cancel(mb, null); }
		}

		/// <summary>Forgets every object without messages (the test reset).</summary>
		internal static void Clear()
		{
			foreach (var g in objects) { g.m_destroyed = true; foreach (var c in g.m_components) c.m_destroyed = true; }
			objects.Clear(); components.Clear(); roots.Clear(); destroyQueue.Clear(); delayedDestroys.Clear(); pending.Clear();
			holdAwake = 0; fixedClock = 0;
			Coroutines.Clear(); Invokes.Clear();
		}
	}

	/// <summary>Invoke.</summary>
	internal static class Invokes
	{
		class Entry { public MonoBehaviour target; public string name; public float at; public bool gone; }
		static readonly List<Entry> list = new List<Entry>();

		internal static void Add(MonoBehaviour mb, string name, float time) => list.Add(new Entry { target = mb, name = name, at = Time.time + time });
		internal static void Cancel(MonoBehaviour mb, string name) { foreach (var e in list) if (e.target == (object)mb && (name == null || e.name == name)) e.gone = true; list.RemoveAll(e => e.gone); }
		internal static void Clear() => list.Clear();

		internal static void Run()
		{
			foreach (var e in list.ToArray())
			{
				if (e.gone || e.at > Time.time) continue;
				if (e.target.m_destroyed) { e.gone = true; continue; }
				e.gone = true;
				var m = Engine.FindMethod(e.target.GetType(), e.name, 0);
				if (m == null) Debug.LogError("Trying to Invoke method: " + e.target.GetType().Name + "." + e.name + " couldn't be called.");
				else Engine.Invoke(e.target, m, null);
			}
			list.RemoveAll(e => e.gone);
		}
	}
}
