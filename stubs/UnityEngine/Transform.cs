// Stands in for Unity's engine: Transform and RectTransform (hierarchy, sibling order, plain positions without rotation, UI rects).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform m_parent;
		internal readonly List<Transform> m_children = new List<Transform>();
		internal Vector3 m_localPosition;
		internal Vector3 m_localScale = Vector3.one;
		internal Quaternion m_localRotation = Quaternion.identity;

		public Transform parent { get => m_parent; set => SetParent(value, true); }
		public int childCount => m_children.Count;
		public Transform GetChild(int index) => m_children[index];
		public IEnumerator GetEnumerator() => m_children.ToArray().GetEnumerator();
		public void SetParent(Transform p) => SetParent(p, true);
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (ReferenceEquals(p, m_parent)) return;
			for (var t = p; t != null; t = t.m_parent) if (t == this) { Debug.LogError("Cannot make a transform its own ancestor."); return; }
			Vector3 wp = position, ws = lossyScale;
			Engine.Siblings(m_parent).Remove(this);
			m_parent = p;
			Engine.Siblings(p).Add(this);
			// Only world position and scale are kept here; Unity also keeps world rotation, which
			// this stub does not adjust.
			if (worldPositionStays)
			{
				var ps = p != null ? p.lossyScale : Vector3.one;
				m_localScale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
				position = wp;
			}
			Engine.RefreshTree(gameObject);
		}
		static float Div(float a, float b) => b == 0f ? a : a / b;

		/// <summary>A descendant by path ("A/B/C"), inactive ones too.</summary>
		public Transform Find(string path)
		{
			if (path == null) return null;
			Transform cur = this;
			foreach (var part in path.Split('/'))
			{
				if (part.Length == 0) continue;
				Transform next = null;
				if (part == "..") next = cur.m_parent;
				else foreach (var c in cur.m_children) if (c.name == part && !c.m_destroyed) { next = c; break; }
				if (next == null) return null;
				cur = next;
			}
			return cur;
		}
		public Transform FindChild(string path) => Find(path);
		public void SetSiblingIndex(int index)
		{
			var list = Engine.Siblings(m_parent);
			list.Remove(this);
			list.Insert(Mathf.Clamp(index, 0, list.Count), this);
		}
		public void SetAsFirstSibling() => SetSiblingIndex(0);
		public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

		public virtual Vector3 localPosition { get => m_localPosition; set { m_localPosition = value; } }
		public Vector3 localScale { get => m_localScale; set { m_localScale = value; } }
		public Quaternion localRotation { get => m_localRotation; set { m_localRotation = value; } }
		public Vector3 lossyScale => m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale);
		public Quaternion rotation
		{
			get => m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation;
			set => localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
		}
		public Vector3 position
		{
			get => m_parent == null ? localPosition : m_parent.TransformPoint(localPosition);
			set => localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value);
		}
		/// <summary>Plain: scale then offset by the position (rotation is left out).</summary>
		public Vector3 TransformPoint(Vector3 p) => position + Vector3.Scale(lossyScale, p);
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			var s = lossyScale; var d = p - position;
			return new Vector3(Div(d.x, s.x), Div(d.y, s.y), Div(d.z, s.z));
		}
	}

	public sealed class RectTransform : Transform
	{
		Vector2 m_anchorMin = new Vector2(0.5f, 0.5f), m_anchorMax = new Vector2(0.5f, 0.5f), m_pivot = new Vector2(0.5f, 0.5f);
		Vector2 m_anchoredPosition, m_sizeDelta;
		float m_z;

		public Vector2 anchorMin { get => m_anchorMin; set { m_anchorMin = value; } }
		public Vector2 anchorMax { get => m_anchorMax; set { m_anchorMax = value; } }
		public Vector2 pivot { get => m_pivot; set { m_pivot = value; } }
		public Vector2 anchoredPosition { get => m_anchoredPosition; set { m_anchoredPosition = value; } }
		public Vector3 anchoredPosition3D { get => new Vector3(m_anchoredPosition.x, m_anchoredPosition.y, m_z); set { m_anchoredPosition = value; m_z = value.z; } }
		public Vector2 sizeDelta { get => m_sizeDelta; set { m_sizeDelta = value; } }
		public Vector2 offsetMin
		{
			get => m_anchoredPosition - Vector2.Scale(m_sizeDelta, m_pivot);
			set { Explicit(); var d = value - offsetMin; m_sizeDelta -= d; m_anchoredPosition += Vector2.Scale(d, Vector2.one - m_pivot); }
		}
		public Vector2 offsetMax
		{
			get => m_anchoredPosition + Vector2.Scale(m_sizeDelta, Vector2.one - m_pivot);
			set { Explicit(); var d = value - offsetMax; m_sizeDelta += d; m_anchoredPosition += Vector2.Scale(d, m_pivot); }
		}

		Rect ParentRect => m_parent is RectTransform p ? p.rect : new Rect(0, 0, Screen.width, Screen.height);
		/// <summary>The builders do no layout, so an axis with one anchor point and a zero sizeDelta stretches to the parent.</summary>
		bool Stretches(int i) => m_anchorMin[i] == m_anchorMax[i] && m_sizeDelta[i] == 0f;
		/// <summary>Before offsets are set, such an axis gets the stretch anchors (0..1) it stands for; the rect stays the same.</summary>
		void Explicit()
		{
			for (int i = 0; i < 2; i++)
				if (Stretches(i)) { m_anchorMin[i] = 0f; m_anchorMax[i] = 1f; }
		}
		/// <summary>The size per axis: Unity's anchors + sizeDelta, or the parent's size for a stretching axis.</summary>
		Vector2 Size
		{
			get
			{
				var ps = ParentRect.size; var s = Vector2.zero;
				for (int i = 0; i < 2; i++) s[i] = Stretches(i) ? ps[i] : ps[i] * (m_anchorMax[i] - m_anchorMin[i]) + m_sizeDelta[i];
				return s;
			}
		}
		/// <summary>The rect in local space, relative to the pivot.</summary>
		public Rect rect { get { var s = Size; return new Rect(-m_pivot.x * s.x, -m_pivot.y * s.y, s.x, s.y); } }
		Vector2 AnchorReference
		{
			get
			{
				var pr = ParentRect; var r = Vector2.zero;
				for (int i = 0; i < 2; i++)
				{
					if (Stretches(i)) { r[i] = pr.position[i] + pr.size[i] * m_pivot[i]; continue; }
					float lo = pr.position[i] + pr.size[i] * m_anchorMin[i], hi = pr.position[i] + pr.size[i] * m_anchorMax[i];
					r[i] = lo + (hi - lo) * m_pivot[i];
				}
				return r;
			}
		}
		public override Vector3 localPosition
		{
			get { var a = AnchorReference + m_anchoredPosition; return new Vector3(a.x, a.y, m_z); }
			set { m_anchoredPosition = (Vector2)value - AnchorReference; m_z = value.z; }
		}
		/// <summary>Corners in world space: bottom-left, top-left, top-right, bottom-right.</summary>
		public void GetWorldCorners(Vector3[] corners)
		{
			var r = rect;
			// Rotation is skipped by TransformPoint, so a rotated rect gives the corners of its
			// unrotated box, unlike Unity.
			corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin));
			corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax));
			corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax));
			corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin));
		}
		internal void CopyLayoutFrom(RectTransform o)
		{
			m_anchorMin = o.m_anchorMin; m_anchorMax = o.m_anchorMax; m_pivot = o.m_pivot;
			m_anchoredPosition = o.m_anchoredPosition; m_sizeDelta = o.m_sizeDelta; m_z = o.m_z;
			m_localScale = o.m_localScale; m_localRotation = o.m_localRotation;
		}
	}
}
