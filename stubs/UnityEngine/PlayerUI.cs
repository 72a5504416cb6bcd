// Stands in for the person's finger and eyes on the Unity UI, in the console player: `screen` prints what is shown, `click`, `type`,
// `drag` and `press` send the pointer and input events that Unity's input module would send.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
	public static partial class Player
	{
		static partial void DescribeDevice(List<string> lines);

		static partial void AddUICommands()
		{
			Commands["screen"] = a => Screen_();
			Commands["click"] = a =>
			{
				if (a.Length != 1) return "usage: click PATH";
				GameObject go;
				string error = Target(a[0], out go);
				if (error != null) return error;
				Selectable s = go.GetComponent<Selectable>();
				if (s != null && !s.IsInteractable()) return "Error: " + a[0] + " is not interactable";
				// The path as it is before the tap (a tap may reload a list and destroy the object).
				string path = PathOf(go);
				var pointer = new Pointer(go, Centre(go));
				Step();
				pointer.Up();
				Step();
				return "Clicked " + path;
			};
			Commands["type"] = a =>
			{
				if (a.Length < 1) return "usage: type PATH TEXT";
				GameObject go;
				string error = Target(a[0], out go);
				if (error != null) return error;
				InputField field = go.GetComponent<InputField>();
				if (field == null || !field.IsActive()) return "Error: " + a[0] + " has no enabled InputField";
				if (!field.IsInteractable()) return "Error: " + a[0] + " is not interactable";
				field.ActivateInputField();
				Step();
				field.text = string.Join(" ", a.Skip(1));
				Step();
				field.DeactivateInputField();
				Step();
				return "Typed into " + PathOf(go) + ": " + field.text;
			};
			Commands["drag"] = a =>
			{
				float[] n;
				// Through more points (X3 Y3 ...) the finger draws a line from point to point, e.g. an outline.
				if (a.Length < 5 || a.Length % 2 == 0 || !Numbers(a.Skip(1), out n)) return "usage: drag PATH X1 Y1 X2 Y2 [X3 Y3 ...]";
				GameObject go;
				string error = Target(a[0], out go);
				if (error != null) return error;
				Vector2 from = new Vector2(n[0], n[1]), to = from;
				var pointer = new Pointer(go, from);
				Step();
				const int steps = 10;
				for (int p = 2; p < n.Length; p += 2)
				{
					from = to;
					to = new Vector2(n[p], n[p + 1]);
					for (int i = 1; i <= steps; i++)
					{
						pointer.Move(Vector2.Lerp(from, to, (float)i / steps));
						Step();
					}
				}
				pointer.Up();
				Step();
				return "Dragged " + PathOf(go) + " from " + n[0] + "," + n[1] + " to " + string.Join(" to ", Enumerable.Range(1, n.Length / 2 - 1).Select(i => n[2 * i] + "," + n[2 * i + 1]));
			};
			Commands["press"] = a =>
			{
				float[] n;
				if (a.Length != 4 || !Numbers(a.Skip(1), out n)) return "usage: press PATH X Y SECONDS";
				GameObject go;
				string error = Target(a[0], out go);
				if (error != null) return error;
				var pointer = new Pointer(go, new Vector2(n[0], n[1]));
				Wait(n[2]);
				pointer.Up();
				Step();
				return "Pressed " + PathOf(go) + " for " + n[2] + " s";
			};
		}

		static void Step() { Wait(FrameSeconds); }

		static string Target(string path, out GameObject go)
		{
			go = FindForCommand(path);
			if (go == null) return "Error: no object (or more than one: pick one with PATH#N) at " + path;
			if (!go.activeInHierarchy) return "Error: " + path + " is not active";
			// As in Unity, a disabled graphic takes no touch.
			Graphic graphic = go.GetComponent<Graphic>();
			if (graphic != null && !graphic.enabled) return "Error: " + path + " takes no touch (its graphic is disabled)";
			return null;
		}

		static bool Numbers(IEnumerable<string> words, out float[] values)
		{
			var list = new List<float>();
			foreach (string w in words)
			{
				float f;
				if (!float.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out f)) { values = null; return false; }
				list.Add(f);
			}
			values = list.ToArray();
			return true;
		}

		// The centre of the object's rect in screen pixels (the UI's world space).
		static Vector2 Centre(GameObject go)
		{
			var rt = (RectTransform)go.transform;
			return rt.TransformPoint(rt.rect.center);
		}

		// One finger on the object, as Unity's touch input module sends it: down, moves (begin drag past the threshold, drag), up (click).
		class Pointer
		{
			readonly GameObject target;
			readonly PointerEventData data;

			public Pointer(GameObject target, Vector2 position)
			{
				this.target = target;
				data = new PointerEventData(EventSystem.current)
				{
					position = position, pressPosition = position, delta = Vector2.zero, eligibleForClick = true,
					button = PointerEventData.InputButton.Left
				};
				data.pointerPress = ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerDownHandler)
					?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
				data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(target);
			}

			public void Move(Vector2 position)
			{
				data.delta = position - data.position;
				data.position = position;
				if (data.pointerDrag == null) return;
				int threshold = EventSystem.current != null ? EventSystem.current.pixelDragThreshold : 10;
				if (!data.dragging && (!data.useDragThreshold || (position - data.pressPosition).magnitude >= threshold))
				{
					ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.beginDragHandler);
					data.dragging = true;
				}
				if (!data.dragging) return;
				if (data.pointerPress != data.pointerDrag)
				{
					ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
					data.eligibleForClick = false;
					data.pointerPress = null;
				}
				ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.dragHandler);
			}

			public void Up()
			{
				data.delta = Vector2.zero;
				ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
				GameObject clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
				if (data.pointerPress != null && data.pointerPress == clickHandler && data.eligibleForClick)
					ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerClickHandler);
				if (data.pointerDrag != null && data.dragging) ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.endDragHandler);
				data.eligibleForClick = false;
				data.pointerPress = null;
				data.dragging = false;
				data.pointerDrag = null;
			}
		}

		// Each active object with something shown, in hierarchy order, then the device's dialogs and the URLs opened.
		static string Screen_()
		{
			var lines = new List<string>();
			var paths = CommandPaths();
			foreach (GameObject root in Engine.SceneObjects().Where(g => g.transform.parent == null))
				Describe(root, lines, paths);
			var device = new List<string>();
			DescribeDevice(device);
			lines.AddRange(device);
			foreach (string url in Application.openedURLs) lines.Add("[opened URL] " + url);
			return lines.Count == 0 ? "(nothing on screen)" : string.Join(Environment.NewLine, lines);
		}

		static void Describe(GameObject go, List<string> lines, Dictionary<GameObject, string> paths)
		{
			if (!go.activeInHierarchy) return;
			var parts = new List<string>();
			foreach (Component c in go.GetComponents<Component>())
			{
				var b = c as Behaviour;
				if (b != null && !b.enabled) continue;
				if (c is Text t) parts.Add("Text " + Quote(t.text));
				else if (c is InputField f) parts.Add("InputField " + Quote(f.text) + (f.isFocused ? " (focused)" : ""));
				else if (c is Button button) parts.Add("Button" + (button.IsInteractable() ? "" : " (not interactable)"));
				else if (c is Image image && image.sprite != null)
					parts.Add("Image " + (image.sprite.texture != null ? image.sprite.rect.width + "x" + image.sprite.rect.height + Shown(image.sprite) : "(" + image.sprite.name + ")"));
			}
			if (parts.Count > 0) lines.Add(paths[go] + ": " + string.Join(" | ", parts));
			for (int i = 0; i < go.transform.childCount; i++) Describe(go.transform.GetChild(i).gameObject, lines, paths);
		}

		// The image file a sprite shows, and the part of it when it shows only a part (a comic's half spread, a panel).
		static string Shown(Sprite sprite)
		{
			Texture2D t = sprite.texture;
			string part = sprite.rect.width == t.width && sprite.rect.height == t.height ? "" : " at " + sprite.rect.x + "," + sprite.rect.y;
			return (t.name.Length > 0 ? " " + t.name : "") + part;
		}

		static string Quote(string s) { return "\"" + (s ?? "").Replace("\r", "").Replace("\n", "\\n") + "\""; }
	}
}
