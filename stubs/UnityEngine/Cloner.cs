// Stands in for Unity's engine: Instantiate (Unity's serialized copy of a hierarchy) and the scene "wiring" that stands in for the references a scene file would hold.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Cloner
	{
		static readonly Assembly engine = typeof(Object).Assembly;
		static readonly HashSet<Type> bases = new HashSet<Type> { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(RectTransform), typeof(object) };
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		/// <summary>Unity's serialized fields: public or [SerializeField], not static, readonly, const or [NonSerialized].</summary>
		internal static bool IsSerialized(FieldInfo f) =>
			!f.IsStatic && !f.IsInitOnly && !f.IsLiteral && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false));

		static IEnumerable<FieldInfo> FieldsOf(Type t)
		{
			for (; t != null && !bases.Contains(t); t = t.BaseType)
				foreach (var f in t.GetFields(Fields)) yield return f;
		}

		/// <summary>What a copy carries over: serialized fields; for the stand-in's own types every writable field (their state is what Unity serializes natively).</summary>
		static bool Copied(FieldInfo f) => f.DeclaringType.Assembly == engine ? !f.IsStatic && !f.IsInitOnly && !f.IsLiteral : IsSerialized(f);

		internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, (Vector3 pos, Quaternion rot)? pose)
		{
			if (!Object.IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject ?? (original as Component)?.gameObject;
			if (src == null)
			{
				// A shallow copy: reference-type fields of the copy point at the same objects as
				// the original, whereas Unity makes a serialized copy of them.
				var copy = (Object)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
				copy.m_id = Object.NewId(); copy.m_destroyQueued = false;
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject clone;
			Engine.holdAwake++;
			try
			{
				clone = CloneTree(src, map);
				foreach (var kv in map.ToArray())
					if (kv.Key is Component c && !(c is Transform)) CopyFields(c, kv.Value, c.GetType(), map, 0);
				clone.name = src.name + "(Clone)";
				var t = clone.m_transform;
				if (parent != null) t.SetParent(parent, worldPositionStays);
				if (pose.HasValue) { t.position = pose.Value.pos; t.rotation = pose.Value.rot; }
				Engine.RefreshTree(clone);
			}
			finally { Engine.holdAwake--; }
			Engine.FlushPending();
			return original is GameObject ? clone : (Object)map[original];
		}

		static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
		{
			var g = new GameObject(src.m_name) { tag = src.tag, layer = src.layer };
			g.m_activeSelf = src.m_activeSelf;
			map[src] = g;
			map[src.m_transform] = g.m_transform;
			g.m_transform.CopyLayoutFrom(src.m_transform);
			foreach (var c in src.m_components)
			{
				if (c is Transform || c.m_destroyed) continue;
				var nc = Engine.CreateComponent(g, c.GetType());
				if (c is Behaviour b) ((Behaviour)nc).m_enabled = b.m_enabled;
				map[c] = nc;
			}
			foreach (var ch in src.m_transform.m_children)
			{
				if (ch.m_destroyed) continue;
				var gc = CloneTree(ch.gameObject, map);
				Engine.roots.Remove(gc.m_transform);
				gc.m_transform.m_parent = g.m_transform;
				g.m_transform.m_children.Add(gc.m_transform);
			}
			return g;
		}

		static void CopyFields(object src, object dst, Type type, Dictionary<object, object> map, int depth)
		{
			foreach (var f in FieldsOf(type))
			{
				if (!Copied(f)) continue;
				if (TryCopy(f.GetValue(src), f.FieldType, map, depth, out var v)) f.SetValue(dst, v);
			}
		}

		/// <summary>A copied value: references into the original point at the clones, arrays/lists and [Serializable] classes are copied; delegates and other classes are not (they keep the initializer).</summary>
		static bool TryCopy(object v, Type declared, Dictionary<object, object> map, int depth, out object result)
		{
			result = null;
			// A null field is copied as null here; Unity's serializer instead gives a null field
			// of a [Serializable] class type a new default instance.
			if (v == null) return !typeof(Delegate).IsAssignableFrom(declared);
			if (v is Object o) { result = map.TryGetValue(o, out var m) ? m : o; return true; }
			var t = v.GetType();
			if (t.IsValueType || v is string) { result = v; return true; }
			if (v is Delegate || depth > 8) return false;
			if (v is Array a)
			{
				var et = t.GetElementType();
				var na = Array.CreateInstance(et, a.Length);
				for (int i = 0; i < a.Length; i++) if (TryCopy(a.GetValue(i), et, map, depth + 1, out var e)) na.SetValue(e, i);
				result = na; return true;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var et = t.GetGenericArguments()[0];
				var nl = (IList)Activator.CreateInstance(t);
				if (!typeof(Delegate).IsAssignableFrom(et))
					foreach (var item in (IList)v) nl.Add(TryCopy(item, et, map, depth + 1, out var e) ? e : null);
				result = nl; return true;
			}
			if (t.Assembly == engine || t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System"))
			{
				object n;
				try { n = Activator.CreateInstance(t, true); } catch { n = RuntimeHelpers.GetUninitializedObject(t); }
				for (var bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
					foreach (var f in bt.GetFields(Fields))
						if (Copied(f) && TryCopy(f.GetValue(v), f.FieldType, map, depth + 1, out var fv)) f.SetValue(n, fv);
				result = n; return true;
			}
			return false;
		}

		// ---- wiring ----
		static bool IsEngineComponent(Type t) => typeof(Component).IsAssignableFrom(t) && t.Assembly == engine && !t.IsAbstract
			&& t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour);
		static bool IsArt(Type t) => typeof(Object).IsAssignableFrom(t) && !typeof(Component).IsAssignableFrom(t) && t != typeof(GameObject) && t != typeof(Object)
			&& t.Assembly == engine && !t.IsAbstract && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;

		/// <summary>Fills the still-null serialized fields of the built objects: an engine component type gets a new child object named after the field
		/// holding that component, an art type a blank placeholder. Never GameObject fields, the app's or assets' own types, arrays or lists.</summary>
		internal static void Wire(List<GameObject> built)
		{
			var queue = new List<(Component c, int depth)>();
			foreach (var g in built) foreach (var c in g.m_components) queue.Add((c, 0));
			for (int i = 0; i < queue.Count; i++)
			{
				var (c, depth) = queue[i];
				if (c.m_destroyed || c is Transform) continue;
				bool engineOwn = c.GetType().Assembly == engine;
				if (engineOwn && depth > 1) continue;
				foreach (var f in FieldsOf(c.GetType()))
				{
					if (!IsSerialized(f)) continue;
					var ft = f.FieldType;
					if (Object.IsAlive(f.GetValue(c) as Object)) continue;
					if (IsEngineComponent(ft))
					{
						var child = new GameObject(f.Name);
						child.m_transform.SetParent(c.transform, false);
						var nc = typeof(Transform).IsAssignableFrom(ft) ? child.m_transform : child.AddComponent(ft);
						f.SetValue(c, nc);
						foreach (var cc in child.m_components) queue.Add((cc, depth + 1));
					}
					else if (IsArt(ft))
					{
						var art = (Object)Activator.CreateInstance(ft, true);
						art.name = f.Name;
						f.SetValue(c, art);
					}
				}
			}
		}
	}
}
