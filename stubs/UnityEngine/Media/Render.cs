// Stand-in for UnityEngine's render and physics components as plain data: Camera, Canvas, RectTransformUtility, Mesh,
// MeshFilter, Renderer, MeshRenderer, Collider2D, PolygonCollider2D. Nothing is drawn. World space of the UI is screen pixels (a root
// RectTransform is the screen), and every camera maps screen pixels to the same world points.

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		// The first enabled camera on an active object tagged "MainCamera".
		public static Camera main
		{
			get
			{
				foreach (Camera c in FindObjectsOfType<Camera>())
					if (c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
				return null;
			}
		}

		public Vector3 ScreenToWorldPoint(Vector3 position) { return position; }
		public Vector3 WorldToScreenPoint(Vector3 position) { return position; }
		public Vector3 WorldToViewportPoint(Vector3 position) { return new Vector3(position.x / Screen.width, position.y / Screen.height, position.z); }
	}

	public class Canvas : Behaviour
	{
		public Camera worldCamera { get; set; }
		// UI units are screen pixels in this stand-in, so 1 unless the code sets it
		public float scaleFactor { get; set; } = 1f;

		// Layout is not computed (the start's scenes have none), so there is nothing to bring up to date.
		public static void ForceUpdateCanvases() { }
	}

	public static class RectTransformUtility
	{
		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) { return cam == null ? (Vector2)worldPoint : (Vector2)cam.WorldToScreenPoint(worldPoint); }

		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			Vector3 world = cam == null ? (Vector3)screenPoint : cam.ScreenToWorldPoint(screenPoint);
			localPoint = rect.InverseTransformPoint(world);
			return true;
		}
	}

	public sealed class Mesh : Object
	{
		Vector3[] m_vertices = new Vector3[0];
		public Vector3[] vertices { get { return (Vector3[])m_vertices.Clone(); } set { m_vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone(); } }
		public int[] triangles { get; set; } = new int[0];
		public Color[] colors { get; set; } = new Color[0];
		public int vertexCount { get { return m_vertices.Length; } }
		public void MarkDynamic() { }
		public void Clear()
		{
			m_vertices = new Vector3[0];
			triangles = new int[0];
			colors = new Color[0];
		}
	}

	public sealed class MeshFilter : Component
	{
		public Mesh mesh { get; set; }
	}

	public class Renderer : Component
	{
		public bool enabled { get; set; } = true;
	}

	public class MeshRenderer : Renderer { }

	public class Collider2D : Behaviour { }

	public sealed class PolygonCollider2D : Collider2D
	{
		Vector2[] m_points = { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) };

		public Vector2[] points { get { return (Vector2[])m_points.Clone(); } set { m_points = value == null ? new Vector2[0] : (Vector2[])value.Clone(); } }
		public int GetTotalPointCount() { return m_points.Length; }

		// The world-space box around the points.
		public Bounds bounds
		{
			get
			{
				if (m_points.Length == 0) return new Bounds(transform.position, Vector3.zero);
				var b = new Bounds(transform.TransformPoint(m_points[0]), Vector3.zero);
				foreach (Vector2 p in m_points) b.Encapsulate(transform.TransformPoint(p));
				return b;
			}
		}
	}
}
