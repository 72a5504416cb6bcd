// Stands in for Unity's engine: Object (Unity's null semantics, Destroy, Instantiate, Find), GameObject, Component, Behaviour, MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		static int s_nextId;
		internal static int LastId => s_nextId;
		internal bool m_destroyed;
		internal bool m_destroyQueued;
		internal string m_name = "";
		internal int m_id = System.Threading.Interlocked.Increment(ref s_nextId);
		internal static int NewId() => System.Threading.Interlocked.Increment(ref s_nextId);

		public string name { get => GetName(); set => SetName(value); }
		internal virtual string GetName() => m_name;
		internal virtual void SetName(string value) { m_name = value; }
		public int GetInstanceID() => m_id;
		internal static bool IsAlive(Object o) => !ReferenceEquals(o, null) && !o.m_destroyed;

		public static bool operator ==(Object x, Object y)
		{
			bool xn = !IsAlive(x), yn = !IsAlive(y);
			if (xn || yn) return xn && yn;
			return ReferenceEquals(x, y);
		}
		public static bool operator !=(Object x, Object y) => !(x == y);
		public static implicit operator bool(Object o) => IsAlive(o);
		public override bool Equals(object other) => other is Object o ? this == o : (other == null && !IsAlive(this));
		public override int GetHashCode() => m_id;
		public override string ToString() => m_destroyed ? "null" : name + " (" + GetType().FullName + ")";

		public static void Destroy(Object obj) => Destroy(obj, 0f);
		public static void Destroy(Object obj, float t)
		{
			if (!IsAlive(obj)) return;
			if (t > 0f) Engine.delayedDestroys.Add((obj, Time.time + t));
			else if (!obj.m_destroyQueued) { obj.m_destroyQueued = true; Engine.destroyQueue.Add(obj); }
		}
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (!IsAlive(go)) return;
			go.Root().m_keep = true;
		}

		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
		public static Object FindObjectOfType(Type type) => Engine.FindObjects(type, false).FirstOrDefault();
		public static T[] FindObjectsOfType<T>() where T : Object => Engine.FindObjects(typeof(T), false).Cast<T>().ToArray();

		public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Instantiate(original, null, false, null);
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal RectTransform m_transform;
		internal bool m_activeSelf = true;
		internal bool m_asset, m_keep;
		string m_tag = "Untagged";
		public int layer;

		public GameObject(string name) : this(name, new Type[0]) { }
		public GameObject(string name, params Type[] components)
		{
			m_name = name ?? "";
			Engine.Register(this);
			m_transform = (RectTransform)Engine.CreateComponent(this, typeof(RectTransform));
			foreach (var t in components) AddComponent(t);
		}

		public Transform transform => m_transform;
		public string tag { get => m_tag; set => m_tag = value ?? "Untagged"; }
		public bool CompareTag(string t) => m_tag == t;
		public bool activeSelf => m_activeSelf;
		public bool activeInHierarchy => !m_destroyed && m_activeSelf && (m_transform.m_parent == null ? !m_asset : m_transform.m_parent.gameObject.activeInHierarchy);
		internal GameObject Root() { Transform t = m_transform; while (t.m_parent != null) t = t.m_parent; return t.gameObject; }
		internal bool IsAsset => Root().m_asset;
		/// <summary>Active up the chain, asset or not (a prefab's contents answer GetComponentInChildren as in a scene).</summary>
		internal bool ActiveChain => !m_destroyed && m_activeSelf && (m_transform.m_parent == null || m_transform.m_parent.gameObject.ActiveChain);

		public void SetActive(bool value)
		{
			if (m_destroyed || m_activeSelf == value) return;
			m_activeSelf = value;
			Engine.RefreshTree(this);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type)
		{
			if (type == typeof(Transform) || type == typeof(RectTransform)) return m_transform;
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
					if (req != null && GetComponent(req) == null) AddComponent(req);
			var c = Engine.CreateComponent(this, type);
			Engine.Refresh(c);
			return c;
		}

		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		public Component GetComponent(Type type) { foreach (var c in m_components) if (type.IsInstanceOfType(c) && !c.m_destroyed) return c; return null; }
		public T[] GetComponents<T>() => m_components.Where(c => c is T && !c.m_destroyed).Cast<T>().ToArray();

		IEnumerable<GameObject> Below(bool includeInactive)
		{
			if (!includeInactive && !ActiveChain) yield break;
			yield return this;
			foreach (var ch in m_transform.m_children.ToArray()) foreach (var g in ch.gameObject.Below(includeInactive)) yield return g;
		}
		public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
		public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
		public Component GetComponentInChildren(Type type, bool includeInactive) { foreach (var g in Below(includeInactive)) { var c = g.GetComponent(type); if (c != null) return c; } return null; }
		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive) => Below(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			bool found = false;
			foreach (var c in m_components.ToArray()) found |= Engine.SendMessageTo(c, methodName, value);
			if (!found && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		/// <summary>An active object by name, or by path ("A/B", "/Root/B") from a root.</summary>
		public static GameObject Find(string name)
		{
			if (name == null) return null;
			if (name.Contains("/"))
			{
				bool rooted = name.StartsWith("/");
				string path = name.TrimStart('/');
				int slash = path.IndexOf('/');
				string first = slash < 0 ? path : path.Substring(0, slash);
				foreach (var g in Engine.SceneObjects())
				{
					if (!g.activeInHierarchy) continue;
					if (rooted && g.m_transform.m_parent != null) continue;
					if (g.name != first) continue;
					if (slash < 0) return g;
					var t = g.m_transform.Find(path.Substring(slash + 1));
					if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
				}
				return null;
			}
			return Engine.SceneObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
		}
		public static GameObject FindGameObjectWithTag(string tag) => Engine.SceneObjects().FirstOrDefault(g => g.tag == tag && g.activeInHierarchy);
	}

	public class Component : Object
	{
		internal GameObject m_go;
		internal bool m_awoken, m_onFired, m_started, m_pending;
		public Component() { m_go = Engine.constructingFor; }

		internal override string GetName() => m_go != null ? m_go.name : m_name;
		internal override void SetName(string value) { if (m_go != null) m_go.name = value; else m_name = value; }
		public GameObject gameObject => m_go;
		public Transform transform => m_go?.m_transform;
		public bool CompareTag(string t) => m_go.CompareTag(t);
		public T GetComponent<T>() => m_go.GetComponent<T>();
		public T GetComponentInChildren<T>() => m_go.GetComponentInChildren<T>();
		public T GetComponentInChildren<T>(bool includeInactive) => m_go.GetComponentInChildren<T>(includeInactive);
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => m_go.SendMessage(methodName, value, options);
	}

	public class Behaviour : Component
	{
		internal bool m_enabled = true;
		public bool enabled
		{
			get => m_enabled;
			set { if (m_enabled == value) return; m_enabled = value; if (!m_destroyed && m_go != null) Engine.Refresh(this); }
		}
		public bool isActiveAndEnabled => !m_destroyed && m_enabled && m_go != null && m_go.activeInHierarchy && m_awoken;
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine) => Coroutines.Start(this, routine, null);
		public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
		public Coroutine StartCoroutine(string methodName, object value)
		{
			var m = Engine.FindMethod(GetType(), methodName, value == null ? 0 : 1) ?? Engine.FindMethod(GetType(), methodName, 1);
			if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType)) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
			var routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
			return Coroutines.Start(this, routine, methodName);
		}
		public void StopCoroutine(IEnumerator routine) => Coroutines.Stop(this, c => c.Holds(routine));
		public void StopCoroutine(string methodName) => Coroutines.Stop(this, c => c.methodName == methodName);
		public void StopAllCoroutines() => Coroutines.Stop(this, c => true);

		public void Invoke(string methodName, float time) => Invokes.Add(this, methodName, time);
		public void CancelInvoke() => Invokes.Cancel(this, null);
		public void CancelInvoke(string methodName) => Invokes.Cancel(this, methodName);
	}
}
