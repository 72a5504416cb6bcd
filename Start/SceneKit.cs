// The start: what the scene builders share. A Unity scene holds objects, their components and the
// references set in the inspector; these helpers make the objects and set the references (by
// reflection where the field is private, as the scene's serialized data would).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace AppStart
{
	static class SceneKit
	{
		static readonly List<GameObject> made = new List<GameObject>();

		/// <summary>A new object, under parent when one is given.</summary>
		public static GameObject Obj(string name, GameObject parent = null)
		{
			GameObject go = new GameObject(name);
			if (parent != null)
			{
				go.transform.SetParent(parent.transform);
			}
			made.Add(go);
			return go;
		}

		/// <summary>
		/// Ends a scene: a scene file holds a value for every serialized field of the app's
		/// components, so a string the inspector left alone is "" and a list or array is empty,
		/// never null, and a field of a [Serializable] class holds an instance (its own fields
		/// filled the same way). Gives the fields of the objects made since the last call those values.
		/// </summary>
		public static void Finish()
		{
			made.RemoveAll(go => go == null);
			foreach (GameObject go in made)
			{
				foreach (MonoBehaviour c in go.GetComponents<MonoBehaviour>())
				{
					if (c.GetType().Assembly != typeof(GameObject).Assembly)
					{
						FillSerialized(c);
					}
				}
			}
			made.Clear();
		}

		static void FillSerialized(object c, int depth = 0)
		{
			for (Type t = c.GetType(); t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					bool serialized = (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsInitOnly && (f.Attributes & FieldAttributes.NotSerialized) == 0;
					if (!serialized || f.GetValue(c) != null)
					{
						continue;
					}
					Type ft = f.FieldType;
					if (ft == typeof(string))
					{
						f.SetValue(c, string.Empty);
					}
					else if (ft.IsArray)
					{
						f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
					}
					else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
					{
						f.SetValue(c, (IList)Activator.CreateInstance(ft));
					}
					else if (depth < 7 && ft.IsClass && !ft.IsAbstract && ft.IsDefined(typeof(SerializableAttribute), false) && ft.Assembly != typeof(object).Assembly
						&& !typeof(UnityEngine.Object).IsAssignableFrom(ft) && !typeof(Delegate).IsAssignableFrom(ft) && ft.GetConstructor(Type.EmptyTypes) != null)
					{
						object value = Activator.CreateInstance(ft);
						FillSerialized(value, depth + 1);
						f.SetValue(c, value);
					}
				}
			}
		}

		/// <summary>A new object that starts inactive, as it is saved in the scene.</summary>
		public static GameObject Inactive(string name, GameObject parent)
		{
			GameObject go = Obj(name, parent);
			go.SetActive(false);
			return go;
		}

		/// <summary>A prefab asset: out of the scene, inactive, cloned by Instantiate.</summary>
		public static GameObject Prefab(string name)
		{
			return Player.MakePrefab(Obj(name));
		}

		/// <summary>An object with a Text, the way a label sits in a scene.</summary>
		public static Text Label(string name, GameObject parent)
		{
			return Obj(name, parent).AddComponent<Text>();
		}

		/// <summary>A button (an image that takes taps).</summary>
		public static Button MakeButton(string name, GameObject parent)
		{
			GameObject go = Obj(name, parent);
			go.AddComponent<Image>();
			return go.AddComponent<Button>();
		}

		/// <summary>A button with its label child "Text".</summary>
		public static Button MakeButton(string name, GameObject parent, out Text label)
		{
			Button button = MakeButton(name, parent);
			label = Label("Text", button.gameObject);
			return button;
		}
	}
}
